/*
 * The period a mailed report covers: annual, monthly or weekly.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public enum MailReportType
{
	Annual,
	Monthly,
	Weekly
}
