/*
 * The kinds of change a legacy record holds, stored as one byte.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public enum LegacyChangeType : byte
    {
        New = 1,
        Modified = 2,
        Removed = 3
    }
}
