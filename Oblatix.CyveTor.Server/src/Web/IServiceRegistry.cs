/*
 * Registers service types as scoped, given either as a generic argument or as a Type.
 */
using System;

namespace Oblatix.CyveTor.Server.Web;

public interface IServiceRegistry
{
	void RegisterScope<TService>();

	void RegisterScope(Type serviceType);
}
