namespace Oblatix.CyveTor.Server.ErrorReports;

/// <summary>
/// What IErrorReportService.Save gives back; nothing in the program saves error reports yet.
/// </summary>
public class SendErrorReportDetails
{
}
