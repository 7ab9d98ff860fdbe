/*
 * Sends one mail asynchronously, and can be told to throw on the first error.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Mailing;

public interface IMailSender
{
	Task SendAsync(Mail mail, bool throwOnFirstError, CancellationToken cancellationToken);
}
