/*
 * Registers the team services with Autofac as singletons, with the resource name provider keyed by
 * ResourceType.Team.
 */
using Autofac;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams
{
    public class TeamsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TeamDeviceMemberUpdater>().SingleInstance();
            builder.RegisterType<DeviceNameChangeWatcher>().SingleInstance();
            // Resolving the watcher in a build callback creates it as soon as the container is
            // built rather than on first use.
            builder.RegisterBuildCallback(a => a.Resolve<DeviceNameChangeWatcher>());
            builder.RegisterType<TeamDatabase>().SingleInstance();
            builder.RegisterType<TeamResourceNameProvider>().Keyed<IResourceNameProvider>(ResourceType.Team).SingleInstance();
        }
    }
}
