/*
 * Registers the server-role types: the role database as one shared instance, and
 * ServerRoleAuthorizer as IAuthorizer once per lifetime scope.
 */
using Autofac;
using Oblatix.CyveTor.Server.Security.ServerRoles;

namespace Oblatix.CyveTor.Server.Security
{
    public class SecurityModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ServerRoleDatabase>().SingleInstance();
            // One authorizer per lifetime scope, built with the RequestStore resolved in that
            // scope.
            builder.RegisterType<ServerRoleAuthorizer>().As<IAuthorizer>().InstancePerLifetimeScope();
        }
    }
}
