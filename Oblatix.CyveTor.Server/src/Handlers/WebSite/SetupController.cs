/*
 * An ASP.NET Core controller under ui-api/setup that reads, checks and writes the deployment
 * settings that tracker clients use. Get returns the current deployment content. CheckUser reports
 * whether a client account would work, either through the local user database or through domain
 * credential validation. Post builds a new DeploymentFileDto from form fields, commits it through
 * a global-scope updater and returns it as a downloadable JSON attachment. All three actions go
 * through the injected authorizer. CheckUser and Post both reuse the stored server password when
 * the caller does not supply a new one.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;
using Oblatix.CyveTor.Server.Handlers.WebSite.Settings;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
    [Route("ui-api/setup")]
    public class SetupController : Controller
    {
        private readonly IAuthorizer _authorizer;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserDatabase _userDatabase;

        public SetupController(IAuthorizer authorizer, GlobalAppSettings globalAppSettings,
            IUserDatabase userDatabase)
        {
            _authorizer = authorizer;
            _globalAppSettings = globalAppSettings;
            _userDatabase = userDatabase;
        }

        [Authorize]
        [HttpGet("")]
        public async Task<object> Get(CancellationToken cancellationToken)
        {
            // The authorization check runs before any settings are read.
            await _authorizer.AssertAuthorizationAsync(Operation.CreateSetup, cancellationToken);

            var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
            deploymentContent.AssertValid(true);
            return deploymentContent;
        }


        [Authorize]
        [HttpGet("checkUser")]
        public async Task<object> CheckUser(string clientUsername, string clientPassword,
            bool updateClientPassword, CancellationToken cancellationToken)
        {
            // Callers authorized for ModifyNotAllowed get Success at once, with no user lookup or
            // credential check.
            if(await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, cancellationToken)) {
                return ClientValidStatus.Success;
            }

            // Any exception, whether from validation, the database or the domain, is logged and
            // reported as Invalid instead of being thrown.
            try
            {
                if (string.IsNullOrEmpty(clientUsername))
                {
                    return ClientValidStatus.Invalid;
                }

                var settings = _globalAppSettings.GetSnapshot();

                if (settings.AuthenticationType() == "CyveTor")
                {
                    // The key is lowercased, so "Alice" and "alice" find the same record, and
                    // users marked as deleted are excluded.
                    var users = await _userDatabase.GetAsync(
                        UserDatabaseQuery.AllNotMarkedAsDeleted
                            .WithUserTypeAndKey("CyveTor", clientUsername.ToLower()),
                        cancellationToken);

                    if (users.Length == 0)
                    {
                        return ClientValidStatus.Invalid;
                    }

                    // Only records without a LockSecret count as active. If a single locked record
                    // matches, user is null and UserNotActive results. If two unlocked records
                    // match, SingleOrDefault throws and the catch returns Invalid.
                    var user = users.Where(a => a.LockSecret == null).SingleOrDefault();

                    return user == null ? ClientValidStatus.UserNotActive : ClientValidStatus.Success;
                }
                else
                {
                    var split = clientUsername.Split('\\');

                    if (split.Length != 2)
                    {
                        return ClientValidStatus.Invalid;
                    }

                    // When no new password is being supplied, the password already stored in the
                    // deployment file is checked instead. It is null if that file has no server
                    // section.
                    if (!updateClientPassword)
                    {
                        var deploymentFile = settings.GetDeploymentFile();
                        deploymentFile.AssertValid();
                        clientPassword = deploymentFile?.Server?.Password;
                    }

                    using PrincipalContext pc = new PrincipalContext(ContextType.Domain, split[0]);
                    // The context is bound to the domain part, and only the user part is passed as
                    // the account name.
                    return pc.ValidateCredentials(split[1], clientPassword)
                        ? ClientValidStatus.Success
                        : ClientValidStatus.Invalid;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return ClientValidStatus.Invalid;
            }
        }


        [Authorize]
        [HttpPost("")]
        public async Task<object> Post([FromForm] SetupPostViewModel model)
        {
            await _authorizer.AssertAuthorizationAsync(Operation.CreateSetup);

            // Starts from an empty DTO, so any section not filled below stays null and is omitted
            // from the returned JSON.
            DeploymentFileDto settingsFile = new DeploymentFileDto();

            // A custom data folder is recorded only when the option is "custom" and a folder is
            // given. Otherwise Paths stays unset.
            if (model.DataFolderOption == "custom")
            {
                if (!string.IsNullOrEmpty(model.DataFolder))
                {
                    settingsFile.Paths = new PathsSettings(){
                        DataDir = model.DataFolder
                    };
                }
            }

            // The server section is written only when the URL is non-blank after trimming, and it
            // is stored trimmed.
            if (!string.IsNullOrEmpty(model.ServerUrl?.Trim()))
            {
                SettingsServer server = new SettingsServer();
                server.Url = model.ServerUrl.Trim();

                if (_globalAppSettings.GetSnapshot().AuthenticationType() ==
                    "CyveTor")
                {
                    if (!string.IsNullOrEmpty(model.ClientUsername?.Trim()))
                    {
                        server.Username = model.ClientUsername.Trim();

                        var users = await _userDatabase
                            .GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted
                                .WithUserTypeAndKey("CyveTor", model.ClientUsername.ToLower()));

                        // The access token comes from the single unlocked matching user and is
                        // unprotected before being written. With no such user, AccessToken stays
                        // null.
                        var user = users.Where(a => a.LockSecret == null).SingleOrDefault();

                        server.AccessToken = user?.Token == null ? null : SecretProtector.Unprotect(user.Token);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(model.ClientUsername?.Trim()))
                    {
                        server.Username = model.ClientUsername.Trim();

                        if (!string.IsNullOrEmpty(server.Username))
                        {
                            // This follows the same rule as CheckUser: the form password is used
                            // only when UpdateClientPassword is set. Otherwise the password from
                            // the current deployment file is carried over.
                            if (model.UpdateClientPassword)
                            {
                                server.Password = model.ClientPassword;
                            }
                            else
                            {
                                var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentFile();
                                deploymentFile.AssertValid();
                                server.Password = deploymentFile?.Server?.Password;
                            }
                        }
                        else
                        {
                            server.Password = null;
                        }
                    }
                }

                settingsFile.Server = server;
            }

            // The whole DTO is validated before anything is committed.
            settingsFile.AssertValid();

            var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

            // SetDeploymentContent must come before CommitAsync, and the updater is disposed once
            // the commit finishes.
            using (updater) {
                updater.SetDeploymentContent(settingsFile);
                await updater.CommitAsync();
            }

            // The attachment header makes a browser save the response as
            // CyveTorTrackerSettings.json instead of displaying it.
            Response.Headers.Add("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");
            Response.ContentType = MediaTypes.ApplicationJson;

            // The JSON is indented, uses camelCase property names and leaves out null values, so
            // unset sections do not appear.
            return Json(settingsFile, new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }
    }
}
