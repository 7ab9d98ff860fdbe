/*
 * Change event sent to the observer: a null before-state means the report was created, a null
 * after-state means it was deleted, and both set means it was updated.
 */
using System;

namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReportSaved
{
    public SharedReportSaved(SharedReport sharedReportBeforeSave, SharedReport sharedReportAfterSave)
    {
        // At least one side must be present, so SharedReportId always has a report to read the id
        // from.
        if (sharedReportBeforeSave == null && sharedReportAfterSave == null)
        {
            throw new ArgumentNullException(nameof(sharedReportAfterSave));
        }
        SharedReportBeforeSave = sharedReportBeforeSave;
        SharedReportAfterSave = sharedReportAfterSave;
    }

    public int SharedReportId => SharedReportBeforeSave?.Id ?? SharedReportAfterSave.Id;

    public SharedReport SharedReportBeforeSave { get; }

    public SharedReport SharedReportAfterSave { get; }
}
