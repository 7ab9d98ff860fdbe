using Autofac;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The service is created per lifetime scope, while the database configurator is a single shared
/// instance.
/// </summary>
public class TagCombinationListsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TagCombinationListService>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListDocumentDbConfigurator>().SingleInstance();
    }
}
