/*
 * Exposes a settable array of header titles and is contravariant in T.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public interface IHeaderGenerator<in T>
{
	string[] Titles { get; set; }
}
