/*
 * Wires Application Insights sampling at startup from the bound AppInsightsSamplingSettings. When
 * a percentage is set, it can add ExtendedSamplingTelemetryProcessor to the default sink's
 * processor chain, then adds fixed-rate sampling after it, builds the chain and logs the settings.
 */
using System.Linq;
using Oblatix.CyveTor.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Oblatix.CyveTor.Server.AppInsights
{
	public static class AppInsightsConfigurationExtensions
	{
		public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
		{
			var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>().Value;

			// A null Percentage fails both comparisons, as does a value outside 0 to 100, so in
			// either case the chain is left untouched and nothing is logged.
			if (settings.Percentage >= 0 && settings.Percentage <= 100)
			{
				var config = app.ApplicationServices.GetService<TelemetryConfiguration>();
				var chainBuilder = config.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

				if (settings.ExcludedCategories != null || settings.ExcludedMinSeverityLevel != null)
				{
					// This is registered before UseSampling so it marks items ahead of the
					// sampling step, and it is skipped when no category or severity exclusion is
					// set.
					chainBuilder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
				}

				// The sampler takes a single comma-separated string, so ["Request", "Exception"]
				// becomes "Request,Exception".
				var excludedTypesValue = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);
				chainBuilder.UseSampling(settings.Percentage.Value, excludedTypesValue);

				// The processors added above are not applied to the sink until the chain is built.
				chainBuilder.Build();

				var logger = app.ApplicationServices.GetService<ILoggerFactory>().CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName);
				logger.LogInformation("Sampling enabled: " + settings.ToJson());
			}

			return app;
		}
	}

	public class AppInsightsSamplingSettings
	{
		public double? Percentage { get; set; }
		public string[] ExcludedTypes { get; set; }
		public string[] ExcludedCategories { get; set; }
		public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
	}
}
