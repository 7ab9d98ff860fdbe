using Autofac;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

public class ScopedTasksModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		// One runner on the root container, so its scopes outlive any request.
		builder.RegisterType<ScopedTaskRunner>().As<IScopedTaskRunner>().SingleInstance();
	}
}
