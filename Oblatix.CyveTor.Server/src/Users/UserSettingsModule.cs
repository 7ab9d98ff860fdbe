/*
 * Autofac module that registers the user-related services. The Windows user finder, user database,
 * user cache, password hasher and user service are registered as single shared instances.
 */
using Autofac;
using Oblatix.CyveTor.Server.Authentication.CookieAuthentication;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Server.Users
{
    public class UserSettingsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WindowsUserFinder>()
                .As<IWindowsUserFinder>()
                .SingleInstance();
            // RequestStore and CookieValidator are scoped, so each lifetime scope resolves its own
            // instance, unlike the singletons registered around them.
            builder.RegisterType<RequestStore>().InstancePerLifetimeScope();
            builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
            builder.RegisterType<UserCache>().SingleInstance();
            builder.RegisterType<PasswordHasher>().SingleInstance();
            builder.RegisterType<CookieValidator>().InstancePerLifetimeScope();
            builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
        }
    }
}
