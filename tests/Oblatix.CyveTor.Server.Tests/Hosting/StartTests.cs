/*
 * Smoke test on the server shared through the ServerCollection fixture. It checks that the server
 * listens on loopback over plain HTTP, that an unknown api route answers 404, and that even this
 * reply carries exactly one CyveTor-Env-Application header.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Hosting
{
    [Collection(ServerCollection.Name)]
    public class StartTests
    {
        private readonly ServerFixture _server;

        public StartTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Started_server_answers_over_http()
        {
            Assert.StartsWith("http://127.0.0.1:", _server.WebHost.Url);
            var response = await _server.Client.GetAsync("api/no/such/route");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.StartsWith("Oblatix.CyveTor.Server;", Assert.Single(response.Headers.GetValues("CyveTor-Env-Application")));
        }
    }
}
