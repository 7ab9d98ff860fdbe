/*
 * Configures the ASP.NET Core host on top of an Autofac container the host sets up beforehand.
 * ConfigureServices registers telemetry, authentication, authorization and MVC, then returns a
 * child scope of Container filled with those services as the request service provider. Configure
 * builds the middleware chain: API requests get their own branch, and requests outside /api and
 * /ui-api fall through to the single-page app's files.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.AppSettings;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Authentication.OAuth;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ServerVersioning;
using Oblatix.CyveTor.Server.SpaFileServing;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server
{
    /// <summary>
    /// The request pipeline. AspNetWebListenerWebHost sets the container and the controller
    /// assemblies before the host is built; the framework's services join the container in a
    /// child scope, so controllers and middleware get the program's classes, and the program's
    /// classes get the framework's services through FrameworkServicesSource.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Must be set before ConfigureServices and Configure run, since both read it.
        /// </summary>
        public static IContainer Container { get; set; }

        /// <summary>
        /// Each assembly is added as an MVC application part so its controllers are found; entries
        /// added after ConfigureServices are not seen.
        /// </summary>
        public static List<Assembly> ApplicationParts { get; } = new List<Assembly>();

        /// <summary>
        /// The scope that holds the framework's services; FrameworkServicesSource reads them here.
        /// </summary>
        public static IServiceProvider HostServices { get; private set; }

        public IServiceProvider ConfigureServices(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            // Without the SDK's adaptive sampling, the sampling that ConfigureAppInsights sets up decides.
            services.AddApplicationInsightsTelemetry(new ApplicationInsightsServiceOptions { EnableAdaptiveSampling = false });
            services.AddOptions<AppInsightsSamplingSettings>().BindConfiguration("appInsights:sampling");
            services.AddServerAuthentication();
            services.AddServerAuthorization();
            var mvc = services.AddControllersWithViews(a => a.Filters.Add(new ApiExceptionFilter())).AddNewtonsoftJson();
            ApplicationParts.ForEach(i => mvc.AddApplicationPart(i));

            // The framework services go into a child scope of Container, not into Container
            // itself, so they resolve only through this scope.
            HostServices = new AutofacServiceProvider(Container.BeginLifetimeScope(builder => builder.Populate(services)));
            return HostServices;
        }

        public void Configure(IApplicationBuilder app)
        {
            var virtualDir = Container.Resolve<WebHostConfiguration>().VirtualDir;
            // Only off Windows does a non-empty VirtualDir become a path base: e.g. "reports"
            // makes "/reports/api/x" reach the pipeline as "/api/x".
            if (virtualDir != string.Empty && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                app.UsePathBase("/" + virtualDir);
            app.ConfigureAppInsights();
            app.UseMiddleware<AddServerVersionMiddleware>();
            app.UseWhen(a => ApiHelper.IsApiRequest(a.Request), a => a
                .UseMiddleware<RequestDecompressionMiddleware>()
                .UseMiddleware<ContentFormatSelectorMiddleware>()
                .Use(async (context, next) =>
                {
                    // Sets the per-request environment from the request headers;
                    // TimelineHandlerHelper passes RequestStore.Environment on when it deletes a
                    // timeline.
                    context.RequestServices.GetRequiredService<RequestStore>().Environment = SystemEnvironment.CreateFromHeaders(context.Request.Headers);
                    await next();
                }));
            app.UseMiddleware<AddClientSettingsEtagMiddleware>();
            app.UseMiddleware<RopcgResponseMiddleware>();
            app.UseRouting();
            app.UseAuthentication();
            // UserMiddleware and SettingsScopeMiddleware sit between authentication and
            // authorization, so the authenticated user is already on the context and no
            // authorization policy has run yet.
            app.UseMiddleware<UserMiddleware>();
            app.UseMiddleware<SettingsScopeMiddleware>();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
            // Controller endpoints are handled first; an unmatched request whose path is outside
            // /api and /ui-api is served the SPA's static files from FileServer.ContentFolder.
            app.MapWhen(c => !c.Request.Path.StartsWithSegments("/api") && !c.Request.Path.StartsWithSegments("/ui-api"),
                spaApp => spaApp.UseSpa(spa => spa.ApplicationBuilder.UseStaticFiles(
                    spa.Options.ConfigureSpaFileServing(app.ApplicationServices.GetService<IHttpContextAccessor>(), FileServer.ContentFolder).DefaultPageStaticFileOptions)));
        }
    }
}
