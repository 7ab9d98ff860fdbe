/*
 * Saves an error report built from an email address, a comment and the error details.
 */
namespace Oblatix.CyveTor.Server.ErrorReports;

public interface IErrorReportService
{
	SendErrorReportDetails Save(string emailAddress, string comment, string errorDetails);
}
