/*
 * Runs ahead of sampling and exempts chosen items from it by setting their sampling percentage to
 * 100, then forwards every item to the next processor. An item is exempt when it supports sampling
 * and either is a trace at or above the configured minimum severity or has a CategoryName property
 * that starts with one of the configured prefixes.
 */
using System;
using System.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.CyveTor.Server.AppInsights
{
	public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
	{
		private readonly ITelemetryProcessor _next;
		private readonly string[] _excludedCategories;
		private readonly SeverityLevel? _excludedMinSeverityLevel;
		
		public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[] excludedCategories, SeverityLevel? excludedMinSeverityLevel)
		{
			_next = next ?? throw new ArgumentNullException(nameof(next));
			_excludedCategories = excludedCategories;
			_excludedMinSeverityLevel = excludedMinSeverityLevel;
		}
				
		public void Process(ITelemetry telemetry)
		{
			if (telemetry is ISupportSampling supportSampling &&
				(IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry)))
			{
				supportSampling.SamplingPercentage = 100; // 100% -> disabled sampling for the current item
			}

			_next.Process(telemetry);
		}

		private bool IsExcludedSeverityLevel(ITelemetry telemetry)
		{
			if (_excludedMinSeverityLevel != null)
			{
				if (telemetry is TraceTelemetry traceTelemetry)
				{
					// A trace with no severity compares false. With a minimum of Warning, an Error
					// trace is exempt and an Information trace is not.
					return traceTelemetry.SeverityLevel >= _excludedMinSeverityLevel;
				}
			}

			return false;
		}

		private bool IsExcludedCategory(ITelemetry telemetry)
		{
			// A null or empty list turns the category check off.
			if (_excludedCategories?.Any() == true)
			{
				if (telemetry is ISupportProperties supportProperties &&
					supportProperties.Properties.TryGetValue("CategoryName", out var categoryName) &&
					!string.IsNullOrWhiteSpace(categoryName))
				{
					// Prefix match, ignoring case: "Oblatix" keeps "Oblatix.CyveTor.Server.X".
					// An empty entry would match every category.
					return _excludedCategories.Any(c => categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
				}
			}

			return false;
		}
	}
}
