/*
 * Runs the tag features over HTTP against the shared server fixture. Each request names its user
 * in the Test-User header. SaveRoleAsync first makes a user known by sending a request as that
 * user, then saves a role that contains only that user's id. The tests cover manual tag text and
 * its per-user sections, the tag combination list API with its ETag and its Service source, the
 * File source being reread after the file changes, and whether client state is kept depending on
 * the caller's role.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Tags
{
    /// <summary>
    /// Over HTTP as the README runs the server. Each test leaves the list empty with the Manual
    /// source, as a new server has it.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class TagListTests
    {
        /// <summary>
        /// These usernames are sent in the Test-User header. The server creates each user on its
        /// first request.
        /// </summary>
        private const string Admin = "tags-admin";
        private const string Alice = "tags-alice";
        private readonly ServerFixture _server;

        public TagListTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A null user sends no Test-User header. The If-None-Match value is added without
        /// validation, so the ETag string is sent exactly as received.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string user, HttpContent content = null, string ifNoneMatch = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (user != null)
                request.Headers.Add("Test-User", user);
            if (ifNoneMatch != null)
                request.Headers.TryAddWithoutValidation("If-None-Match", ifNoneMatch);
            return await _server.Client.SendAsync(request);
        }

        /// <summary>
        /// Requires a 200 response before parsing, so a refusal fails here rather than as a JSON
        /// parse error.
        /// </summary>
        private async Task<JObject> GetJsonAsync(string path, string user)
        {
            var response = await SendAsync(HttpMethod.Get, path, user);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Always posts as Admin. Missing values are sent as empty strings, so all three form
        /// fields are always present.
        /// </summary>
        private Task<HttpResponseMessage> PostEditTagsAsync(string inputType, string fileLocation = null, string manualTags = null) =>
            SendAsync(HttpMethod.Post, "ui-api/tags/editTags", Admin, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["inputType"] = inputType, ["fileLocation"] = fileLocation ?? "", ["manualTags"] = manualTags ?? ""
            }));

        /// <summary>
        /// Serializes an anonymous object into a JSON body with the plain application/json media
        /// type.
        /// </summary>
        private static StringContent Json(object value) => new StringContent(JObject.FromObject(value).ToString(), Encoding.UTF8, "application/json");

        private static string[] Strings(JToken token) => token.ToObject<string[]>();

        /// <summary>
        /// Makes the user known to the server (its first request creates it) and returns it.
        /// </summary>
        private async Task<ServerUser> GetUserAsync(string username)
        {
            await SendAsync(HttpMethod.Get, "ui-api/tags", username);
            // Single throws if the first request did not create the user.
            return (await Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(a => a.Username == username);
        }

        private async Task SaveRoleAsync(ServerRole role, string username)
        {
            var user = await GetUserAsync(username);
            // The with expression copies the role and replaces UserIds with just this user's id.
            await Startup.Container.Resolve<ServerRoleDatabase>().SaveAsync(role with { UserIds = new[] { user.UserId } }, CancellationToken.None);
        }

        [Fact]
        public async Task Tags_page_and_tag_combination_list_api()
        {
            // Admin needs the Administrator role to edit tags.
            await SaveRoleAsync(ServerRole.Administrator, Admin);
            Assert.False((bool)(await GetJsonAsync("ui-api/tags", Admin))["areTagsDefined"]);

            // The text has a comment line, two lines for everyone separated by a blank line, and a
            // section headed by "@tags-alice" with one line.
            const string typed = "# for everyone\nProject A, Design\n\nClient B, Support\n\n@tags-alice\nProject C";
            Assert.Equal(HttpStatusCode.OK, (await PostEditTagsAsync("Manual", manualTags: typed)).StatusCode);
            var tags = await GetJsonAsync("ui-api/tags", Admin);
            Assert.True((bool)tags["areTagsDefined"]);
            // The stored list drops the comment and the blank line, and it prefixes Alice's line
            // with "[tags-alice] ".
            Assert.Equal(new[] { "Project A, Design", "Client B, Support", "[tags-alice] Project C" }, Strings(tags["manualTags"]));
            // The edit view returns the text line by line, with the blank line between the two
            // lines for everyone removed. The expected value is six entries: the comment, "Project
            // A, Design", "Client B, Support", "", "@tags-alice" and "Project C".
            Assert.Equal(typed.Replace("\n\nClient", "\nClient").Split('\n'), Strings((await GetJsonAsync("ui-api/tags/editTags", Admin))["manualTags"]));
            // An "@" name inside a combination line is refused with 400.
            var refused = await PostEditTagsAsync("Manual", manualTags: "Project B, @nobody");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Invalid tag name", await refused.Content.ReadAsStringAsync());

            var response = await SendAsync(HttpMethod.Get, "api/tagcombinationlist", Alice);
            // The ETag is kept so it can be replayed as If-None-Match.
            var eTag = response.Headers.ETag.Tag;
            // Alice gets the lines for everyone plus her own line without the bracketed prefix.
            Assert.Equal(new[] { "Project A, Design", "Client B, Support", "Project C" }, Strings(JObject.Parse(await response.Content.ReadAsStringAsync())["tagCombinations"]));
            Assert.Equal(HttpStatusCode.NotModified, (await SendAsync(HttpMethod.Get, "api/tagcombinationlist", Alice, ifNoneMatch: eTag)).StatusCode);
            // getAll is refused with 403 for a user who is not an administrator.
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Get, "api/tagcombinationlist?getAll=true", Alice)).StatusCode);

            var list = new { tagCombinations = new[] { "Service tag" }, userTagCombinationLists = new[] { new { users = new[] { Alice }, tagCombinations = new[] { "Alice tag" } } } };
            // Posting a list is refused with 400 while the source is Manual, and it is accepted
            // once the source is switched to Service.
            Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, "api/tagcombinationlist", Admin, Json(list))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await PostEditTagsAsync("Service")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "api/tagcombinationlist", Admin, Json(list))).StatusCode);
            // Alice receives the general entry and then the entry addressed to her.
            Assert.Equal(new[] { "Service tag", "Alice tag" }, Strings((await GetJsonAsync("api/tagcombinationlist", Alice))["tagCombinations"]));

            // Restores the Manual source with empty tags.
            await PostEditTagsAsync("Manual");
        }

        [Fact]
        public async Task File_source_is_read_when_the_file_is_written_and_changed()
        {
            await SaveRoleAsync(ServerRole.Administrator, Admin);
            var folder = Path.Combine(_server.DataDir, "tag-files");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "tags.txt");
            // The file does not exist yet when it is chosen as the source.
            Assert.Equal(HttpStatusCode.OK, (await PostEditTagsAsync("File", file)).StatusCode);

            File.WriteAllText(file, "From file");
            // The tags are read after the write, so the test polls until they appear.
            await WaitForTagsAsync("From file");
            File.WriteAllText(file, "From file, changed\nSecond");
            await WaitForTagsAsync("From file, changed", "Second");

            // Another file, the same size and time as the first, is read and watched.
            var other = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "other")).FullName, "tags.txt");
            File.WriteAllText(other, "From file, CHANGED\nSecond");
            File.SetLastWriteTimeUtc(other, File.GetLastWriteTimeUtc(file));
            Assert.Equal(HttpStatusCode.OK, (await PostEditTagsAsync("File", other)).StatusCode);
            // This content differs from the first file only in letter case, so the expected tags
            // prove that the new file was read.
            await WaitForTagsAsync("From file, CHANGED", "Second");
            File.WriteAllText(other, "Other file");
            await WaitForTagsAsync("Other file");

            await PostEditTagsAsync("Manual");
        }

        /// <summary>
        /// Polls at most 100 times, 100 ms apart (about 10 seconds), and stops as soon as the tags
        /// match. A null list before the first poll counts as empty.
        /// </summary>
        private async Task WaitForTagsAsync(params string[] expected)
        {
            string[] tags = null;
            for (var i = 0; i < 100 && !(tags ?? new string[0]).SequenceEqual(expected); i++)
            {
                await Task.Delay(100);
                tags = Strings((await GetJsonAsync("ui-api/tags", Admin))["manualTags"]);
            }
            Assert.Equal(expected, tags);
        }

        [Fact]
        public async Task Client_state_is_kept_for_a_user_but_not_for_a_caller_who_may_not_modify()
        {
            // Role id 100 grants only ModifyNotAllowed and is given to "tags-anonymous" alone.
            await SaveRoleAsync(new ServerRole { ServerRoleId = 100, Name = "Anonymous", Operations = new[] { Operation.ModifyNotAllowed } }, "tags-anonymous");
            // The environment id matches the one in the posted state, so the lookup below finds
            // that state.
            var environment = new SystemEnvironment { EnvironmentId = "tags-device" };
            var state = new { clientEnvironment = new { environmentId = "tags-device" }, stopwatchState = new { isRunning = true, tagCombination = "Project A" } };

            foreach (var username in new[] { Alice, "tags-anonymous" })
                Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "api/clientstate", username, Json(state))).StatusCode);

            var container = Startup.Container.Resolve<ClientStateContainer>();
            Assert.Equal("Project A", container.Get((await GetUserAsync(Alice)).UserId, environment).TagCombination);
            // No state is stored for the caller whose role has ModifyNotAllowed.
            Assert.Null(container.Get((await GetUserAsync("tags-anonymous")).UserId, environment));
        }
    }
}
