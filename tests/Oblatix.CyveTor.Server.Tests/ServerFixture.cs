using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Oblatix.CyveTor.Server.Web;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests
{
    /// <summary>
    /// One server for the whole run, started the way the README starts it (test mode, 127.0.0.1,
    /// a fresh data folder, telemetry sampling set), so tests talk to it over HTTP.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "cyvetor-tests-" + Guid.NewGuid().ToString("N"));

        public IWebHost WebHost { get; }

        public HttpClient Client { get; }

        public ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            WebHost = Program.Start(new[]
            {
                $"--web.url=http://127.0.0.1:{port}/", $"--paths.dataDir={DataDir}", "--testMode", "--appInsights.sampling.percentage=0.0001",
                "--appInsights.sampling.excludedCategories.0=Oblatix", "--appInsights.sampling.excludedMinSeverityLevel=Warning"
            });
            Client = new HttpClient { BaseAddress = new Uri(WebHost.Url) };
        }

        public void Dispose()
        {
            Client.Dispose();
            WebHost.Stop();
        }
    }

    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "Server";
    }
}
