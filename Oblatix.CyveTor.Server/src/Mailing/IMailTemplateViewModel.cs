/*
 * A mail view model that names its template and carries a settable subject.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public interface IMailTemplateViewModel
{
	string Subject { get; set; }

	string TemplateName { get; }
}
