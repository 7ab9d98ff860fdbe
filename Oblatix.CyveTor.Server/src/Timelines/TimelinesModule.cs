/*
 * Registers the timeline services with Autofac. Databases and services are SingleInstance, one for
 * the whole container. The helpers, Uris and UrlHelper are created once per lifetime scope, so
 * each scope, such as a task scope of ScopedTaskRunner, gets its own.
 */
using Autofac;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.Timelines
{
    /// <summary>
    /// The timelines, their change logs, environments and locks, and the API's addresses.
    /// </summary>
    public class TimelinesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ChangeLogDatabase>().SingleInstance();
            builder.RegisterType<TimelineEnvironmentDatabase>().SingleInstance();
            // Exposed only as its interfaces, such as the ITimelineService that
            // TimelinesHandlerHelper takes; resolving TimelineService itself would fail.
            builder.RegisterType<TimelineService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TimelineLockService>().SingleInstance();
            builder.RegisterType<TimelineServiceHelper>().InstancePerLifetimeScope();
            builder.RegisterType<TimelineHandlerHelper>().InstancePerLifetimeScope();
            builder.RegisterType<TimelinesHandlerHelper>().InstancePerLifetimeScope();
            builder.RegisterType<ServerTagTimelineService>().SingleInstance();
            // Resolvable only as IUris.
            builder.RegisterType<Uris>().As<IUris>().InstancePerLifetimeScope();
            builder.RegisterType<UrlHelper>().InstancePerLifetimeScope();
        }
    }
}
