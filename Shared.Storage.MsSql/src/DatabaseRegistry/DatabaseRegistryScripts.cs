/*
 * Holds the registry-creation SQL script, read once from a named resource when the class
 * initializes.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.MsSql.DatabaseRegistry
{
    public static class DatabaseRegistryScripts
    {
        public static readonly string CreateDatabaseRegistry = ResourceHelper.GetStringResource("DatabaseRegistry.Scripts.CreateDatabaseRegistry.sql");
    }
}
