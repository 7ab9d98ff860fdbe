/*
 * Two choices, Utc and Local, for how exported date-time values are written.
 */
namespace Oblatix.CyveTor.Shared.DataExport
{
    public enum ExportDateTimeFormat
    {
        Utc,
        Local
    }
}
