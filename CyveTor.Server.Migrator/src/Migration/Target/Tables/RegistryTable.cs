/*
 * Defines the Registry table and creates a row for a key with a null value, a new random sequence
 * as Timestamp, and the current UTC time tagged as Local kind.
 */
using Oblatix.CyveTor.Shared;
using CyveTor.Server.Migrator.Infrastructure.Database;
using System;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public static class RegistryTable
    {
        public static readonly DbTable Table = DbTable.Create("Registry",
            DbColumn.Create<string>("RegistryKey"),
            DbColumn.Create<string>("Value"),
            DbColumn.Create<string>("Timestamp"),
            DbColumn.Create<DateTime>("UpdatedUtcTime"));

        public static DbRow CreateDbRow(string registryKey)
            => DbRow.Create(registryKey, null, RandomSequence.CreateNew().Format(),
                DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Local));
    }
}
