/*
 * Outcome of a migration: failed, succeeded or completed with errors.
 */
namespace CyveTor.Server.Migrator.Migration
{
    public enum MigratorResult
    {
        Failed,
        Success,
        CompletedWithErrors
    }
}
