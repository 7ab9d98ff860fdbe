/*
 * Checks the Application Insights sampling of the running server. The default sink's channel is
 * swapped for an in-memory Collector, three traces are tracked, and the original channel is
 * restored in finally so later telemetry goes back to it. Only traces that get through the
 * processor chain in front of the channel reach Collector.Send.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Web
{
    /// <summary>
    /// The server runs with appInsights.sampling set (ServerFixture): a tiny percentage, the
    /// "Oblatix" category and Warning severity excluded.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class SamplingTests
    {
        [Fact]
        public void Excluded_category_and_severity_pass_sampling_others_are_sampled_out()
        {
            var configuration = Startup.HostServices.GetRequiredService<TelemetryConfiguration>();
            var sink = configuration.DefaultTelemetrySink;
            var channel = sink.TelemetryChannel;
            var passed = new Collector();
            sink.TelemetryChannel = passed;
            try
            {
                var client = new TelemetryClient(configuration);
                // The category here begins with a lower-case "oblatix", and it still passes, so
                // the excluded category is matched regardless of case.
                client.TrackTrace(new TraceTelemetry("sampling a", SeverityLevel.Information) { Properties = { ["CategoryName"] = "oblatix.CyveTor.Server.X" } });
                client.TrackTrace(new TraceTelemetry("sampling b", SeverityLevel.Warning));
                // A trace with an ordinary category at Information severity is expected to be
                // sampled out at the configured tiny percentage.
                client.TrackTrace(new TraceTelemetry("sampling c", SeverityLevel.Information) { Properties = { ["CategoryName"] = "Microsoft.AspNetCore" } });
            }
            finally
            {
                sink.TelemetryChannel = channel;
            }

            // The server may send its own telemetry through the same channel during the test, so
            // only messages with the "sampling " prefix are compared, in the order they were
            // tracked.
            Assert.Equal(new[] { "sampling a", "sampling b" }, passed.Items.OfType<TraceTelemetry>().Select(a => a.Message).Where(a => a.StartsWith("sampling ")));
        }

        /// <summary>
        /// A channel that only keeps what it is sent; Flush and Dispose have nothing to do because
        /// nothing leaves memory.
        /// </summary>
        private class Collector : ITelemetryChannel
        {
            public List<ITelemetry> Items { get; } = new List<ITelemetry>();

            public bool? DeveloperMode { get; set; }

            public string EndpointAddress { get; set; }

            public void Send(ITelemetry item) => Items.Add(item);

            public void Flush()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
