using Autofac;

namespace Oblatix.CyveTor.Server.Users
{
    /// <summary>
    /// Registers the Windows user finder for Autofac.
    /// </summary>
    public class UserSettingsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One shared finder serves all callers, so it keeps no per-request state.
            builder.RegisterType<WindowsUserFinder>()
                .As<IWindowsUserFinder>()
                .SingleInstance();
        }
    }
}
