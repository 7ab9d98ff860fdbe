/*
 * Starts the server and keeps it running until the process is asked to stop. Start builds the
 * settings from defaults and startup arguments and builds the Autofac container. It then
 * initializes the database, loads the stored settings, and gives the environment an id if it has
 * none. Finally it starts the web host and then every IStartupService. Main blocks until SIGTERM
 * or Ctrl+C. It then stops the wrapper that Start returns, which stops the startup services before
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Autofac;
using CyveTor.Server.Migrator;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.AppSettings.StartupArguments;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // This switch runs in place of the server and exits with 0 without starting anything
            // else.
            if (args.Contains("--migration-example"))
            {
                MigrationExample.Run();
                return 0;
            }

            var webHost = Start(args);
            // Exit code 1 means the web host did not start.
            if (webHost == null)
                return 1;

            using var stopped = new ManualResetEventSlim();
            // Setting Cancel stops the runtime's default termination, so control returns to Main
            // and webHost.Stop runs; the Ctrl+C handler below does the same.
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.Set(); });
            Console.CancelKeyPress += (sender, eventArgs) => { eventArgs.Cancel = true; stopped.Set(); };
            stopped.Wait();
            webHost.Stop();
            return 0;
        }

        /// <summary>
        /// Builds the settings and the container and starts the web host; null when it could not
        /// start.
        /// </summary>
        public static IWebHost Start(string[] args)
        {
            var startupArguments = new ServerStartupArguments(args);
            var globalAppSettings = new GlobalAppSettings();
            globalAppSettings.SetServerDefaults();
            globalAppSettings.AddReadOnlySource(new MemorySettingsSource(startupArguments.Settings));
            // This snapshot is taken before LoadAsync, so the web URL below comes from the
            // defaults and startup arguments only, not from stored settings.
            var snapshot = globalAppSettings.GetSnapshotForGlobalScope();

            IContainer container = null;
            var builder = new ContainerBuilder();
            // The lambda reads the variable when it is resolved, after Build has assigned it, so
            // resolving IContainer yields this container. ExternallyOwned keeps the container from
            // disposing itself.
            builder.Register(c => container).As<IContainer>().ExternallyOwned();
            builder.RegisterInstance(startupArguments);
            builder.RegisterInstance(globalAppSettings);
            // Registered as a factory with Autofac's default lifetime, so each resolution takes a
            // fresh snapshot and sees settings changed after startup.
            builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
            builder.RegisterInstance(new WebHostConfiguration(snapshot.GetWebUrl()));
            builder.RegisterSource<FrameworkServicesSource>();
            builder.RegisterAssemblyModules(typeof(Program).Assembly);
            container = builder.Build();
            // The database is initialized before the settings store is read on the next line.
            container.Resolve<DatabaseInitializer>().InitializeAsync(CancellationToken.None).GetAwaiter().GetResult();
            globalAppSettings.LoadAsync(container.Resolve<IAppSettingsStore>(), CancellationToken.None).GetAwaiter().GetResult();
            // A new global snapshot is taken here because the one above predates the stored
            // settings.
            if (globalAppSettings.GetSnapshotForGlobalScope().GetEnvironmentEnvironmentId() == null)
            {
                // The server's own environment (its tag timelines live there) gets its id once.
                using var updater = globalAppSettings.GetUpdaterForGlobalScopeAsync().GetAwaiter().GetResult();
                // Format "N" gives 32 hex digits with no hyphens.
                updater.Set("environment.environmentId", Guid.NewGuid().ToString("N"));
                updater.CommitAsync().GetAwaiter().GetResult();
            }

            var webHost = container.Resolve<IWebHost>();
            webHost.Initialize<Startup>(new[] { typeof(Program).Assembly }, Array.Empty<string>());
            if (!webHost.Start())
                return null;

            // Services start one by one in registration order, only after the host has started; an
            // exception from one leaves the rest unstarted and propagates out of Start.
            var startupServices = container.Resolve<IEnumerable<IStartupService>>().ToArray();
            foreach (var startupService in startupServices)
                startupService.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
            return new StartupServicesWebHost(webHost, startupServices);
        }

        /// <summary>
        /// The started web host; Stop stops the startup services, last started first, before the
        /// host itself.
        /// </summary>
        private class StartupServicesWebHost : IWebHost
        {
            private readonly IWebHost _webHost;
            private readonly IStartupService[] _startupServices;

            public StartupServicesWebHost(IWebHost webHost, IStartupService[] startupServices)
            {
                _webHost = webHost;
                _startupServices = startupServices;
            }

            public string Url => _webHost.Url;

            public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, IEnumerable<string> configurationFiles) where TStartup : class =>
                _webHost.Initialize<TStartup>(additionalControllerAssemblies, configurationFiles);

            public bool Start() => _webHost.Start();

            public void Stop()
            {
                // Reverse order, so a service stops before the services it was started after.
                foreach (var startupService in _startupServices.Reverse())
                    startupService.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
                _webHost.Stop();
            }
        }
    }
}
