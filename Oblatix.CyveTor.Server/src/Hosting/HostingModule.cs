/*
 * Registers the web host as a single shared IWebHost and AspNetWebRequest as IWebRequest, with one
 * instance per lifetime scope, so request data is captured once per scope.
 */
using Autofac;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class HostingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AspNetWebListenerWebHost>().As<IWebHost>().SingleInstance();
            builder.RegisterType<AspNetWebRequest>().As<IWebRequest>().InstancePerLifetimeScope();
        }
    }
}
