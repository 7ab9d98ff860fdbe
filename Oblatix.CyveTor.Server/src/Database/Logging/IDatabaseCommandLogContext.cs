/*
 * A disposable scope around one logged command that records either the affected rows or an error.
 */
using System;

namespace Oblatix.CyveTor.Server.Database.Logging;

public interface IDatabaseCommandLogContext : IDisposable
{
	void SetRowsAffected(int rowsAffected);

	void SetError(Exception error);
}
