using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Oblatix.CyveTor.Server.AppInsights;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Web
{
    public class SamplingTests
    {
        [Fact]
        public void Excluded_category_and_severity_pass_sampling_others_are_sampled_out()
        {
            var passed = new List<ITelemetry>();
            var sampler = new SamplingTelemetryProcessor(new Collector(passed)) { SamplingPercentage = 0.0001 };
            var processor = new ExtendedSamplingTelemetryProcessor(sampler, new[] { "Oblatix" }, SeverityLevel.Warning);

            var excludedCategory = new TraceTelemetry("a", SeverityLevel.Information) { Properties = { ["CategoryName"] = "oblatix.CyveTor.Server.X" } };
            var severe = new TraceTelemetry("b", SeverityLevel.Warning);
            var other = new TraceTelemetry("c", SeverityLevel.Information) { Properties = { ["CategoryName"] = "Microsoft.AspNetCore" } };
            foreach (var item in new[] { excludedCategory, severe, other })
                processor.Process(item);

            Assert.Equal(new ITelemetry[] { excludedCategory, severe }, passed);
        }

        private class Collector : ITelemetryProcessor
        {
            private readonly List<ITelemetry> _items;

            public Collector(List<ITelemetry> items)
            {
                _items = items;
            }

            public void Process(ITelemetry item) => _items.Add(item);
        }
    }
}
