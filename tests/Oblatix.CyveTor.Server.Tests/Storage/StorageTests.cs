/*
 * Tests the SQL storage layer directly, without the shared server. xUnit creates a new instance
 * for each test and disposes it afterwards, so every test gets its own temporary folder. That
 * folder is both the data directory in the settings and the Data Source of the connection.
 * BuildContainer registers those settings together with DatabaseModule, and StartContainer also
 * runs the database initializer, which is needed before any table is used. The tests cover
 * database creation and the version check, upgrader selection, registry rows guarded by a
 * timestamp, document create/read/update/delete with a concurrency check, and a caching wrapper
 * that rereads documents changed through the plain database.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DatabaseVersioning;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Shared.Storage.MsSql;
using Shared.Storage.MsSql.DatabaseInitialization;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Storage
{
    public class StorageTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets a
        /// distinct folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cyvetor-storage-" + Guid.NewGuid().ToString("N"));
        private readonly SqlConnectionInfo _connectionInfo;

        public StorageTests()
        {
            // This points at the same folder and the catalog CyveTor that the container's
            // initializer creates, so the test can open the database without the container.
            _connectionInfo = new SqlConnectionInfo($"Data Source={_folder};Initial Catalog=CyveTor");
        }

        public void Dispose()
        {
            // Releases pooled connections before the folder is deleted, so no pooled connection
            // keeps the database files open.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            // Only the data directory is set. The tests show that the database file ends up in
            // this folder.
            builder.RegisterInstance(new GlobalAppSettings { Defaults = new DynamicSettings().Update("paths.dataDir", _folder) });
            builder.RegisterModule<DatabaseModule>();
            return builder.Build();
        }

        private IContainer StartContainer()
        {
            var container = BuildContainer();
            // Wait blocks until initialization finishes. Its result is dropped, and any failure
            // surfaces wrapped in an AggregateException.
            container.Resolve<DatabaseInitializer>().InitializeAsync(None).Wait();
            return container;
        }

        [Fact]
        public async Task OpeningTwiceCreatesTheDatabaseThenFindsItUpToDate()
        {
            using (var first = BuildContainer())
            {
                // An empty folder has no database yet, so the first initialization reports
                // UpdateRequired.
                Assert.Equal(DatabaseVersionCheckResult.UpdateRequired, await first.Resolve<DatabaseInitializer>().InitializeAsync(None));
            }
            Assert.True(File.Exists(Path.Combine(_folder, "CyveTor")));

            var provider = new MsSqlDatabaseUpdateProviderFactory(new MsSqlDatabaseProvider()).Create(_connectionInfo);
            // The display name joins the Data Source and the catalog with ", ".
            Assert.Equal(_folder + ", CyveTor", provider.DatabaseName);
            using (var connection = provider.OpenConnection())
            {
                // In SQL Server's sys.databases, a snapshot_isolation_state of 1 means snapshot
                // isolation is ON.
                var snapshotIsolation = await connection.ExecuteScalarAsync("select snapshot_isolation_state FROM sys.databases WHERE name = @DatabaseName",
                    new[] { DbQueryParameter.Create("DatabaseName", "CyveTor") }, None);
                Assert.Equal(1, snapshotIsolation.AsInt32());
                // Views are excluded and the names are ordered, so exactly the two tables Document
                // and Registry must exist.
                var tables = await connection.QueryAsync("select table_name from INFORMATION_SCHEMA.TABLES where table_type <> 'view' order by table_name", null, None);
                Assert.Equal(new[] { "Document", "Registry" }, tables.Select(a => (string)a[0]));
            }

            using (var second = BuildContainer())
            {
                // A second container on the same folder finds the schema already current.
                Assert.Equal(DatabaseVersionCheckResult.UpToDate, await second.Resolve<DatabaseInitializer>().InitializeAsync(None));
            }
        }

        [Fact]
        public void InvalidConnectionStringGivesItsDisplayName()
        {
            // A string that cannot be parsed still yields a provider, and its name is a fixed
            // placeholder instead of an exception.
            var provider = new MsSqlDatabaseUpdateProviderFactory(new MsSqlDatabaseProvider()).Create(new SqlConnectionInfo("not a connection string"));

            Assert.Equal("(invalid connection string)", provider.DatabaseName);
        }

        [Fact]
        public void DatabaseLastUsedByANewerProgramIsNewer()
        {
            // Two updaters with empty scripts, for versions 1 and 2.
            var updaters = new ISqlDatabaseVersionUpdater[] { new SqlScriptDatabaseVersionUpdater(1, ""), new SqlScriptDatabaseVersionUpdater(2, "") };

            // A last-use row with version 3 is above the highest updater version known here (2),
            // so the check reports DatabaseIsNewer.
            Assert.Equal(DatabaseVersionCheckResult.DatabaseIsNewer,
                SqlUpgradeHelper.CheckDatabaseVersion(new DatabaseVersionRow { Version = 2 }, new DatabaseLastUseRow { Version = 3 }, updaters));
            // The database is at version 1 and has no last-use row, so only the updater for
            // version 2 is returned. Updaters up to the stored version are skipped.
            Assert.Equal(new[] { 2 }, SqlUpgradeHelper.GetUpgraders(new DatabaseVersionRow { Version = 1 }, null, updaters).Select(a => a.Version));
        }

        [Fact]
        public async Task RegistryGuardsUpdateAndDeleteWithTheTimestamp()
        {
            using (var container = StartContainer())
            using (var connection = await container.Resolve<MsSqlDatabase>().OpenConnectionAsync(None))
            {
                var registry = container.Resolve<DatabaseRegistryTable>();
                // The created row is kept so its timestamp can be replayed as a stale value below.
                var created = await registry.CreateAsync(connection, "Test/a", "1", None);
                await registry.CreateAsync(connection, "Test/b", "2", None);
                await registry.CreateAsync(connection, "Other", "3", None);

                Assert.Equal("1", (await registry.GetAsync(connection, "Test/a", None)).Value);
                // The prefix "Test/" excludes "Other". The result is sorted because its order is
                // not asserted.
                Assert.Equal(new[] { "Test/a", "Test/b" }, (await registry.GetByKeyStartAsync(connection, "Test/", None)).Select(a => a.RegistryKey).OrderBy(a => a));

                // The current timestamp matches, so one row is updated and the stored timestamp
                // moves on.
                Assert.Equal(1, await registry.UpdateAsync(connection, "Test/a", "10", created.Timestamp, None));
                // The same old timestamp no longer matches, so both this update and the delete
                // below affect 0 rows and the value stays "10".
                Assert.Equal(0, await registry.UpdateAsync(connection, "Test/a", "11", created.Timestamp, None));
                Assert.Equal(0, await registry.DeleteAsync(connection, "Test/a", created.Timestamp, None));

                var current = await registry.GetAsync(connection, "Test/a", None);
                Assert.Equal("10", current.Value);
                // After one update, the stored timestamp is the next value of the RandomSequence
                // parsed from the created timestamp.
                Assert.Equal(RandomSequence.Parse(created.Timestamp).Next().Format(), current.Timestamp);
            }
        }

        [Fact]
        public async Task DocumentCreatedReadUpdatedGuardedAndDeleted()
        {
            using (var container = StartContainer())
            {
                var documents = container.Resolve<DocumentDatabase>();
                // Timestamps are computed as the next sequence value and are kept out of the
                // serialized body. The metadata callback copies the stored timestamp back onto the
                // object that is returned.
                documents.Configure(DocumentConfiguration.Create<NoteDto>()
                    .SetDocumentType("Note")
                    .SetId(a => a.Id, false)
                    .SetOwner(a => a.Owner, false)
                    .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                    .SetUpdatedUtcTime(a => a.UpdatedUtcTime, false)
                    .DoNotSerialize(a => a.Timestamp)
                    .SetUpdateDocumentMetadata((a, m) =>
                    {
                        a.Timestamp = m.Timestamp;
                        return a;
                    }));

                var created = await documents.CreateAsync(new NoteDto { Owner = "u1", Text = "first" }, None);
                await documents.CreateAsync(new NoteDto { Owner = "u2", Text = "other" }, None);
                // On a fresh database the first created document gets id 1.
                Assert.Equal(1, created.Id);

                // The owner filter leaves out the "u2" document.
                var read = (await documents.GetAsync<NoteDto>(DocumentQuery.All.WithOwner("u1"), None)).Single();
                Assert.Equal("first", read.Text);
                Assert.Equal(created.Timestamp, read.Timestamp);

                read.Text = "second";
                var updated = await documents.UpdateAsync(read, None);
                Assert.Equal("second", (await documents.GetAsync<NoteDto>(DocumentQuery.All.WithIds("1"), None)).Single().Text);

                created.Text = "stale";
                // created still holds the timestamp from before the update, so updating it throws
                // DBConcurrencyException.
                await Assert.ThrowsAsync<DBConcurrencyException>(() => documents.UpdateAsync(created, None));

                await documents.DeleteAsync<NoteDto>(DocumentQuery.All.WithIds(updated.Id.ToString()), None);
                // After the delete, only the "u2" document remains.
                Assert.Equal(new[] { "u2" }, (await documents.GetAsync<NoteDto>(DocumentQuery.All, None)).Select(a => a.Owner));
            }
        }

        [Fact]
        public async Task CachedDocumentsAreReadAgainWhenChangedElsewhere()
        {
            using (var container = StartContainer())
            {
                // This is the same Note configuration as in the test above, without the owner and
                // updated-time settings.
                var configuration = DocumentConfiguration.Create<NoteDto>().SetDocumentType("Note")
                    .SetId(a => a.Id, false).SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                    .SetUpdateDocumentMetadata((a, m) =>
                    {
                        a.Timestamp = m.Timestamp;
                        return a;
                    });
                // The generic arguments give int as the key type, and Convert.ToInt32 and
                // Convert.ToString are passed to convert ids to and from strings. The timestamp is
                // parsed as a RandomSequence.
                var cached = container.Resolve<DocumentDatabaseWithCachingFactory>().Create(DocumentDatabaseWithCachingConfiguration.Create<NoteDto, int, NoteDto>(
                    configuration, Convert.ToInt32, a => a, a => a, Convert.ToString, a => a.Id, a => RandomSequence.Parse(a.Timestamp), a => a.UpdatedUtcTime, TimeSpan.Zero));
                var created = await cached.CreateAsync(new NoteDto { Text = "cached" }, None);
                // This first read goes through the caching wrapper.
                Assert.Equal("cached", (await cached.GetSingleAsync(created.Id, None)).Text);

                // The update goes straight to the plain DocumentDatabase and bypasses the cache.
                // It passes the current timestamp so the concurrency check accepts it.
                await container.Resolve<DocumentDatabase>().UpdateAsync(new NoteDto { Id = created.Id, Text = "elsewhere", Timestamp = created.Timestamp }, None);

                // The cached read returns the new text, so the cache picked up the change made
                // outside it.
                Assert.Equal("elsewhere", (await cached.GetAllAsync(None)).Single().Text);
            }
        }

        /// <summary>
        /// Timestamp is excluded from serialization in the first document test. UpdatedUtcTime is
        /// mapped only there.
        /// </summary>
        public class NoteDto
        {
            public int Id { get; set; }
            public string Owner { get; set; }
            public string Text { get; set; }
            public string Timestamp { get; set; }
            public DateTime UpdatedUtcTime { get; set; }
        }
    }
}
