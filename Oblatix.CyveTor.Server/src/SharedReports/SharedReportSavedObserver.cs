using System;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.SharedReports;

/// <summary>
/// Writes each saved or deleted shared report to the program's log.
/// </summary>
public class SharedReportSavedObserver : IObserver<SharedReportSaved>
{
    public void OnNext(SharedReportSaved value)
    {
        var change = value.SharedReportBeforeSave == null ? "created" : value.SharedReportAfterSave == null ? "deleted" : "updated";
        ApplicationLog.WriteInfo("Shared report {0} {1}", value.SharedReportId, change);
    }

    public void OnError(Exception error)
    {
        ApplicationLog.WriteError(error);
    }

    public void OnCompleted()
    {
    }
}
