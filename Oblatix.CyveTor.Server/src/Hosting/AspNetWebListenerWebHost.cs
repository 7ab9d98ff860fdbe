/*
 * Runs the web application on ASP.NET Core. Initialize builds the host once: on Windows outside
 * Docker it uses HttpSys, with Windows authentication unless settings say otherwise, and elsewhere
 * it uses the default Kestrel builder. Both paths share the global settings and the Autofac
 * container through the static Startup. Start first ensures an http.sys URL reservation exists, by
 * probing with an HttpListener and, if needed, running netsh elevated. It then starts the host and
 * publishes the listening URL as a read-only setting. Stop and Dispose tear down the host and then
 * the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Autofac;
using Oblatix.CyveTor.Server.AppSettings;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;
using Oblatix.CyveTor.Shared.AppSettings.StartupArguments;
using CyveTor.Server.Migrator.Infrastructure.ConsoleLogging;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Microsoft.AspNetCore;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using AuthenticationSchemes = Microsoft.AspNetCore.Server.HttpSys.AuthenticationSchemes;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class AspNetWebListenerWebHost : Web.IWebHost
    {
        /// <summary>
        /// Native error code (ERROR_CANCELLED) the Win32Exception carries when the elevation prompt
        /// for netsh is declined; used only to keep that case off the console.
        /// </summary>
        private const int Win32ErrorCanceledByUser = 1223;
        private readonly ServerStartupArguments _startupArguments;
        private readonly WebHostConfiguration _configuration;
        private readonly Autofac.IContainer _container;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ServerSettingsScopesAccessor _serverSettingsScopesAccessor;
        /// <summary>
        /// Null until Initialize builds the host and again after Stop. It blocks a second
        /// Initialize and makes Stop return early when nothing is running.
        /// </summary>
        private Microsoft.AspNetCore.Hosting.IWebHost _webHost;

        /// <summary>
        /// Set by Start: the configured URL outside Docker, otherwise the first address the server
        /// reports.
        /// </summary>
        public string Url { get; private set; }

        public AspNetWebListenerWebHost(ServerStartupArguments startupArguments, WebHostConfiguration configuration, Autofac.IContainer container, GlobalAppSettings globalAppSettings, ServerSettingsScopesAccessor serverSettingsScopesAccessor)
        {
            _startupArguments = startupArguments;
            _configuration = configuration;
            _container = container;
            _globalAppSettings = globalAppSettings;
            _serverSettingsScopesAccessor = serverSettingsScopesAccessor;
        }

        /// <summary>
        /// Start relies on this having built the host. additionalControllerAssemblies may be null.
        /// </summary>
        public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, IEnumerable<string> configurationFiles)
            where TStartup : class
        {
            if (_webHost != null) {
                throw new InvalidOperationException("Host already started.");
            }

            // These static assignments happen before Build below, so Startup code run by
            // UseStartup<TStartup> already sees the container and extra application parts.
            _globalAppSettings.ScopesAccessor = _serverSettingsScopesAccessor;
            Startup.Container = _container;

            if (additionalControllerAssemblies != null) {
                additionalControllerAssemblies.Each(i => Startup.ApplicationParts.Add(i));
            }

            // One snapshot supplies the authentication type here and, inside the HttpSys options
            // callback, the demo flag and protocol list, so all three come from the same settings
            // state.
            var settingsSnapshot = _globalAppSettings.GetSnapshot(ignoreOutdatedReadOnlySources: false);
            var authenticationType = settingsSnapshot.AuthenticationType();

            IWebHostBuilder webHostBuilder;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && HostEnvironment.Type != HostEnvironmentType.Docker) {
                webHostBuilder = new WebHostBuilder()
                    .UseHttpSys(options => {
                        // Windows authentication needs both the "Windows" type and demo mode off;
                        // either condition failing falls to the anonymous branch.
                        if (authenticationType.EqualsIgnoringCase("Windows") && !settingsSnapshot.DemoEnabled()) {
                            // Names are parsed case-insensitively and OR-ed together: no setting
                            // gives ["ntlm","negotiate"] → NTLM | Negotiate, and ["basic","foo"]
                            // gives Basic because an unparseable name becomes None and adds
                            // nothing. If every name fails, Schemes stays None while anonymous
                            // access is still refused.
                            options.Authentication.Schemes =
                                (settingsSnapshot.AuthenticationProtocols() ?? new[] { "ntlm", "negotiate" })
                                    .Select(i => Enum.TryParse(i, true, out AuthenticationSchemes authentication) ? authentication : AuthenticationSchemes.None)
                                    .Aggregate(AuthenticationSchemes.None, (r, c) => r | c);
                            options.Authentication.AllowAnonymous = false;
                            ApplicationLog.WriteInfo($"Authentication configured: HttpSys, Windows [{options.Authentication.Schemes}]");
                        } else {
                            // With no schemes, HttpSys performs no Windows challenge and requests
                            // reach the application unauthenticated.
                            options.Authentication.Schemes = AuthenticationSchemes.None;
                            ApplicationLog.WriteInfo("Authentication configured: HttpSys, CyveTor");
                        }
                    })
                    .ConfigureAppConfiguration((context, builder) => {
                        var hostingEnvironment = context.HostingEnvironment;
                        // Later sources override earlier ones: command-line arguments beat
                        // environment variables, which beat the environment-specific JSON, which
                        // beats appsettings.json.
                        builder
                            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                            .AddJsonFile($"appsettings.{hostingEnvironment.EnvironmentName}.json", optional: true, reloadOnChange: true)
                            .AddEnvironmentVariables()
                            .AddCommandLine(_startupArguments.CommandLineArguments);
                    })
                    .ConfigureLogging((context, logging) => {
                        logging.AddConfiguration(context.Configuration.GetSection("Logging"));
                        logging.AddConsole();
                        logging.AddDebug();
                        logging.AddEventSourceLogger();
                    });

                // The working directory is used only when no content root came from the builder's
                // own settings, such as an ASPNETCORE_CONTENTROOT environment variable.
                if (string.IsNullOrEmpty(webHostBuilder.GetSetting(WebHostDefaults.ContentRootKey))) {
                    webHostBuilder.UseContentRoot(Directory.GetCurrentDirectory());
                }
            } else {
                // The default builder brings Kestrel plus its own JSON, environment, command-line
                // and logging setup, so none of the manual configuration above is repeated here.
                webHostBuilder = WebHost.CreateDefaultBuilder(_startupArguments.CommandLineArguments);
                ApplicationLog.WriteInfo("Authentication configured: Kestrel, CyveTor");
            }

            // In Docker the listening address is left to the container's own settings rather than
            // the configured host and port. Kestrel takes no path in its address: Startup sets the
            // virtual directory as the path base there.
            if (HostEnvironment.Type != HostEnvironmentType.Docker) {
                webHostBuilder.UseUrls($"{_configuration.Protocol}://{_configuration.HostName}:{_configuration.PortNumber}/" +
                                       (_configuration.VirtualDir == string.Empty || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? string.Empty : $"{_configuration.VirtualDir}/"));
            }

            _webHost = webHostBuilder.UseWebRoot(FileServer.ContentFolder)
                .ConfigureAppConfiguration(a => a.Sources.Insert(index: 0, new GlobalAppSettingsConfigurationSource(_globalAppSettings)))
                .ConfigureLogging((context, logging) => logging.AddFileLogger(_globalAppSettings, "CyveTorServer"))
                .UseStartup<TStartup>().Build();

            // From here on ApplicationLog writes through the host's logger factory, including the
            // console, debug, event source and file providers added above.
            ApplicationLog.SetLogger(_webHost.Services.GetService<ILoggerFactory>());
        }

        /// <summary>
        /// Returns whether Start may proceed. Docker and an existing reservation need nothing.
        /// Otherwise, only Windows can fix the reservation, via netsh.
        /// </summary>
        private bool Configure()
        {
            if (HostEnvironment.Type == HostEnvironmentType.Docker)
                return true; // Inside container no extra configuration necessary

            var httpConfigurationState = GetHttpConfigurationState();
            if (httpConfigurationState == HttpConfigurationState.Registered) {
                // Everything already configured
                return true;
            }

            // Configure listener
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                // Not supported on platform
                return false;
            }

            var commands = new List<string>();
            if (httpConfigurationState == HttpConfigurationState.Conflict) {
                // Remove conflicting https/http
                commands.Add($@"http delete urlacl {(_configuration.Protocol == "https" ? "http" : "https")}://+:{_configuration.PortNumber}/");
            }
            commands.Add($@"http add urlacl {_configuration.Protocol}://+:{_configuration.PortNumber}/ user=""{WindowsIdentity.GetCurrent().Name}""");
            return RunNetSh(commands);
        }

        /// <summary>
        /// Returns true only when netsh exits with code 0. The batch file is deleted in the finally
        /// block on every path, including exceptions and a null process.
        /// </summary>
        private bool RunNetSh(List<string> commands)
        {
            // Store netsh to temp file
            var batchFile = Path.GetTempFileName();
            File.WriteAllLines(batchFile, commands);
            try {
                // The runas verb requests elevation and only takes effect with UseShellExecute
                // true; netsh -f executes every line of the temp file.
                var info = new ProcessStartInfo {
                    Verb = "runas",
                    Arguments = "-f \"" + batchFile + "\"",
                    FileName = "netsh",
                    UseShellExecute = true
                };

                ConsoleWriter.Info("Updating URL reservation...");
                foreach (var command in commands) {
                    ConsoleWriter.Info(command);
                }

                try {
                    using var process = Process.Start(info);
                    if (process == null) {
                        return false;
                    }

                    // Waiting is required before ExitCode can be read.
                    process.WaitForExit();

                    if (process.ExitCode == 0) {
                        ConsoleWriter.Success("URL reservation update successful.");
                    } else {
                        ConsoleWriter.Error("URL reservation update failed. Exit code: " + process.ExitCode);
                    }

                    return process.ExitCode == 0;
                } catch (Exception exception) {
                    ApplicationLog.WriteError(exception);
                    if (!(exception is Win32Exception win32Exception) || win32Exception.NativeErrorCode != Win32ErrorCanceledByUser) {
                        Console.WriteLine(exception);
                    }
                    ConsoleWriter.Error("URL reservation update failed.");
                    return false;
                }
            } finally {
                File.Delete(batchFile);
            }
        }

        /// <summary>
        /// Returns false, without starting the host, when the URL reservation could not be ensured.
        /// </summary>
        public bool Start()
        {
            if (!Configure()) {
                return false;
            }

            _webHost.Start();
            var environment = _webHost.Services.GetService<IWebHostEnvironment>();
            ConsoleWriter.Info("Hosting environment: " + environment.EnvironmentName);
            ConsoleWriter.Info($"Content root path: {environment.ContentRootPath}");
            ConsoleWriter.Info($"Web root path: {environment.WebRootPath}");

            if (HostEnvironment.Type != HostEnvironmentType.Docker) {
                Url = _configuration.Url;
                ConsoleWriter.Info("Listening on: " + Url);
            } else {
                // First() assumes the server reports at least one address; the remaining addresses
                // are only printed.
                var serverAddressesFeature = _webHost.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();
                Url = serverAddressesFeature.Addresses.First();
                foreach (var address in serverAddressesFeature.Addresses) {
                    ConsoleWriter.Info("Listening on: " + address);
                }
            }

            SetListeningUrl(Url);
            return true;
        }

        /// <summary>
        /// Exposes the URL as the "web.listeningUrl" setting by adding an in-memory read-only
        /// source. Each call to Start adds one more source.
        /// </summary>
        private void SetListeningUrl(string url)
        {
            var source = new MemorySettingsSource(
                new DynamicSettings()
                    .UpdateOrNull("web.listeningUrl", url, _globalAppSettings.Defaults)
            );
            _globalAppSettings.AddReadOnlySource(source);
        }

        /// <summary>
        /// Used only for the reservation probe. Unlike UseUrls, this prefix includes the virtual
        /// dir on every platform.
        /// </summary>
        private HttpListener CreateListener()
        {
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add($"{_configuration.Protocol}://{_configuration.HostName}:{_configuration.PortNumber}/" +
                (_configuration.VirtualDir == string.Empty ? string.Empty : $"{_configuration.VirtualDir}/"));
            return httpListener;
        }

        /// <summary>
        /// StopApplication signals shutdown, and the wait returns once the stopping token is
        /// cancelled. The field is cleared before Dispose so a repeated Stop returns early. The
        /// Startup container is disposed after the host that uses it.
        /// </summary>
        public void Stop()
        {
            if (_webHost == null)
                return;
            var applicationLifetime = _webHost.Services.GetService<IHostApplicationLifetime>();
            applicationLifetime.StopApplication();
            applicationLifetime.ApplicationStopping.WaitHandle.WaitOne();
            var host = _webHost;
            _webHost = null;
            host?.Dispose();
            Startup.Container.Dispose();
            ConsoleWriter.Info("Stopped listening: " + Url);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Probes by briefly starting a listener on the configured prefix. Success means the URL
        /// can be bound; access denied means there is no reservation for this user; "already
        /// exists" means a conflicting registration. Any other listener error propagates out of
        /// Start.
        /// </summary>
        private HttpConfigurationState GetHttpConfigurationState()
        {
            using (var listener = CreateListener()) {
                try {
                    listener.Start();
                    listener.Stop();
                    return HttpConfigurationState.Registered;
                } catch (HttpListenerException exception) {
                    if (exception.ErrorCode == HttpConfigurationResult.ERROR_ACCESS_DENIED) {
                        return HttpConfigurationState.NotRegistered;
                    }
                    if (exception.ErrorCode == HttpConfigurationResult.ERROR_ALREADY_EXISTS) {
                        return HttpConfigurationState.Conflict;
                    }
                    throw;
                }
            }
        }
    }
}
