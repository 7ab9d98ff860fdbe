using Autofac;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    public class ApiControllersModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApiConfigurationStartupService>().As<IStartupService>().SingleInstance();
            builder.RegisterType<TagCombinationListControllerHelper>().InstancePerLifetimeScope();
            builder.RegisterType<ClientStateControllerHelper>().InstancePerLifetimeScope();
            // One container for the server, so every request sees the states that clients sent.
            builder.RegisterType<ClientStateContainer>().SingleInstance();
        }
    }
}
