using System.Linq;
using Oblatix.CyveTor.Shared.DatabaseVersioning;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization.Sql
{
    public static class SqlUpgradeHelper
    {
        /// <summary>
        /// A database without a version row counts as version 0. It is newer than this program when
        /// its version, or the version of the program that last used it, is above the highest
        /// updater's.
        /// </summary>
        public static DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            var programVersion = GetProgramVersion(updaters);
            var databaseVersion = latestVersionRow?.Version ?? 0;
            if (databaseVersion > programVersion || lastUseRow?.Version > programVersion)
            {
                return DatabaseVersionCheckResult.DatabaseIsNewer;
            }

            return databaseVersion < programVersion ? DatabaseVersionCheckResult.UpdateRequired : DatabaseVersionCheckResult.UpToDate;
        }

        public static ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            var databaseVersion = latestVersionRow?.Version ?? 0;
            return updaters.Where(a => a.Version > databaseVersion).OrderBy(a => a.Version).ToArray();
        }

        public static int GetProgramVersion(ISqlDatabaseVersionUpdater[] updaters)
        {
            return updaters.Select(a => a.Version).DefaultIfEmpty(0).Max();
        }
    }
}
