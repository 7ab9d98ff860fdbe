using Autofac;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The service is created per lifetime scope, while the database configurator is a single shared
/// instance, and so is the file watcher that the program starts.
/// </summary>
public class TagCombinationListsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TagCombinationListService>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListDocumentDbConfigurator>().SingleInstance();
        builder.RegisterType<TagCombinationListFileWatcher>().AsSelf().As<IStartupService>().SingleInstance();
    }
}
