using Autofac;
using Oblatix.CyveTor.Server.LatestVersionChecks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// What the settings pages need: the settings store in the database, the licence check and the
    /// latest-version check.
    /// </summary>
    public class SettingsPagesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RegistryAppSettingsStore>().As<IAppSettingsStore>().SingleInstance();
            builder.RegisterType<InfralutionLicenseProvider>().As<IInfralutionLicenseProvider>().SingleInstance();
            builder.RegisterType<LatestVersionChecker>().SingleInstance();
        }
    }
}
