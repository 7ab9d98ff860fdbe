using System;

namespace Oblatix.CyveTor.Shared.Databases
{
    public interface IDatabaseConnection : IDatabaseQueryable, IDisposable
    {
    }
}
