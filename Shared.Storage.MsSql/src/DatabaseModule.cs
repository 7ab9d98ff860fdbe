using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Shared.Storage.MsSql.DatabaseInitialization;
using Shared.Storage.MsSql.DatabaseRegistry;

namespace Shared.Storage.MsSql
{
    /// <summary>
    /// The program's database on SQL Server: the registry and document databases over one pooled
    /// database, and the DatabaseInitializer that creates or updates it at start (version 1 the
    /// Registry table, version 2 the Document table). The database is the file "CyveTor" in the
    /// data folder that the "paths.dataDir" setting names.
    /// </summary>
    public class DatabaseModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new SqlConnectionInfo(
                $"Data Source={c.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().GetDataDir()};Initial Catalog=CyveTor")).SingleInstance();
            builder.RegisterType<MsSqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<MsSqlDatabaseUpdateProviderFactory>().As<ISqlDatabaseUpdaterProviderFactory>().SingleInstance();
            builder.RegisterType<MsSqlDatabaseRegistryTableProvider>().As<IDatabaseRegistryTableProvider>().SingleInstance();
            builder.RegisterType<DatabaseRegistryTable>().SingleInstance();
            builder.Register(c => c.Resolve<MsSqlDatabaseProvider>().GetDatabase(c.Resolve<SqlConnectionInfo>())).SingleInstance();
            builder.RegisterType<DocumentDatabase>().SingleInstance();
            builder.RegisterType<DocumentDatabaseWithCachingFactory>().SingleInstance();
            builder.Register(c => new SqlScriptDatabaseVersionUpdater(1, c.Resolve<IDatabaseRegistryTableProvider>().CreateScript())).As<ISqlDatabaseVersionUpdater>();
            builder.Register(c => new SqlScriptDatabaseVersionUpdater(2, DocumentDatabase.CreateTableScript)).As<ISqlDatabaseVersionUpdater>();
            builder.RegisterType<DatabaseInitializer>().SingleInstance();
        }
    }
}
