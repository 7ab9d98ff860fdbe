namespace Oblatix.CyveTor.Shared.DatabaseVersioning
{
    public enum DatabaseVersionCheckResult
    {
        UpToDate,
        UpdateRequired,
        /// <summary>
        /// The database was written or used by a newer program than this one.
        /// </summary>
        DatabaseIsNewer
    }
}
