  /*
   * Registers the screenshot services with Autofac. The diagnostics service gets one instance per
   * lifetime scope, while every other type here is a single shared instance.
   */
  using Autofac;
using Oblatix.CyveTor.Shared.Screenshots.Caching.DayCache;
using Oblatix.CyveTor.Shared.Screenshots.Caching.StorageCache;
using Oblatix.CyveTor.Shared.Screenshots.Storage;

namespace Oblatix.CyveTor.Server.Screenshots
{
	public class ScreenshotsModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ScreenshotsDatabase>().SingleInstance();
			builder.RegisterType<ScreenshotsDatabaseCache>().SingleInstance();
			builder.RegisterType<ScreenshotsDeleteService>().SingleInstance();
			builder.RegisterType<ScreenshotsDiagnosticsService>().InstancePerLifetimeScope();
			// Consumers resolve the URL builder only through IScreenshotUrlProvider, not by its
			// concrete type.
			builder.RegisterType<ScreenshotUrlProvider>().As<IScreenshotUrlProvider>().SingleInstance();
			builder.RegisterType<ScreenshotDeviceService>().SingleInstance();
			builder.RegisterType<ScreenshotUserService>().SingleInstance();
			builder.RegisterType<ScreenshotStorageCacheService>().SingleInstance();
			builder.RegisterType<ScreenshotCacheReader>().SingleInstance();
			builder.RegisterType<ScreenshotCaptureFileService>().SingleInstance();
		}
	}
}
