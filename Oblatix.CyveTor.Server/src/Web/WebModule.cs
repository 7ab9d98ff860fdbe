using Autofac;
using Oblatix.CyveTor.Server.Web.ScopedTasks;

namespace Oblatix.CyveTor.Server.Web;

public class WebModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		// One runner on the root container, so its scopes outlive any request.
		builder.RegisterType<ScopedTaskRunner>().As<IScopedTaskRunner>().SingleInstance();
	}
}
