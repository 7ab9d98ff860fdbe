/*
 * A web host that is initialized with a startup type, extra controller assemblies and
 * configuration files, and is then started and stopped.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Oblatix.CyveTor.Server.Web;

public interface IWebHost
{
	string Url { get; }

	void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, IEnumerable<string> configurationFiles) where TStartup : class;

	bool Start();

	void Stop();
}
