/*
 * Registers the client settings cache once per Autofac container, so all consumers share one
 * cache.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<Settings.ClientSettingsCache>()
            .SingleInstance();
    }
}
