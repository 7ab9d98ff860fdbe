using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The settings the server hands to clients ("clientSettings.*") and the deployment files
    /// ("deployment.*"). Secrets are stored protected and read back plain (masked in demo mode).
    /// </summary>
    public static class ClientSettingsAppSettingsExtensions
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);

        public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
        {
            var content = snapshot.Get<string>("clientSettings.content");
            // The raw JSON is kept so that fields the DTO does not model survive. Only the secret
            // fields are written back into it.
            var settings = new ClientSettings(content, snapshot.Get<bool>("clientSettings.enabled")).DeserializeSettings();
            // In demo mode the secrets come back masked, not plain.
            ServerSettingsSecretsRedactor.UnprotectSecrets(settings, snapshot.DemoEnabled());
            ServerSettingsSecretsRedactor.UnprotectSecrets(settings.Licensing);
            // The returned content differs from the stored one only in the secret fields.
            return new ClientSettings(WithSecrets(content, settings), snapshot.Get<bool>("clientSettings.enabled"));
        }

        public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings)
        {
            // The secrets of a deserialized copy are protected, and only those are written into
            // the given content. Fields the DTO drops stay in the saved text.
            var settings = clientSettings.DeserializeSettings();
            ServerSettingsSecretsRedactor.ProtectSecrets(settings);
            ServerSettingsSecretsRedactor.ProtectSecrets(settings.Licensing);
            updater.Set("clientSettings.content", WithSecrets(clientSettings.Content, settings));
            updater.Set("clientSettings.enabled", clientSettings.Enabled);
        }

        /// <summary>
        /// The deployment content the setup page edits; empty when none was saved.
        /// </summary>
        public static DeploymentFileDto GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
        {
            // A missing entry yields a new empty DTO, never null.
            var content = snapshot.Get<DeploymentFileDto>("deployment.content") ?? new DeploymentFileDto();
            ServerSettingsSecretsRedactor.UnprotectSecrets(content, snapshot.DemoEnabled());
            return content;
        }

        public static void SetDeploymentContent(this IGlobalAppSettingsUpdater updater, DeploymentFileDto content)
        {
            // Protection is applied to a deep copy, so the caller's object keeps its plain values.
            var copy = Copy(content);
            ServerSettingsSecretsRedactor.ProtectSecrets(copy);
            updater.Set("deployment.content", copy);
        }

        /// <summary>
        /// The obsolete setup page's deployment file; null when none was saved.
        /// </summary>
        public static JsonDeploymentFile GetDeploymentFile(this IGlobalAppSettingsSnapshot snapshot)
        {
            var file = snapshot.Get<JsonDeploymentFile>("deployment.file");
            if (file != null)
                ServerSettingsSecretsRedactor.UnprotectSecrets(file, snapshot.DemoEnabled());
            return file;
        }

        public static void SetDeploymentFile(this IGlobalAppSettingsUpdater updater, JsonDeploymentFile file)
        {
            // As with the deployment content, the caller's file keeps its plain values.
            var copy = Copy(file);
            ServerSettingsSecretsRedactor.ProtectSecrets(copy);
            updater.Set("deployment.file", copy);
        }

        /// <summary>
        /// A JSON round trip through the shared serializer. Anything the serializer leaves out is
        /// lost in the copy.
        /// </summary>
        private static T Copy<T>(T value) => JToken.FromObject(value, Serializer).ToObject<T>(Serializer);

        /// <summary>
        /// Writes the secret fields of <paramref name="settings"/> into the stored JSON, leaving the
        /// rest of it as it is.
        /// </summary>
        private static string WithSecrets(string content, ClientSettingsDto settings)
        {
            var result = new DynamicSettings(content);
            // Only secrets that are present are written. A null keeps whatever the stored JSON
            // already has at that key.
            if (settings.Database?.ForcedPassword != null)
                result = result.Update("database.forcedPassword", settings.Database.ForcedPassword);
            if (settings.Server?.Password != null)
                result = result.Update("server.password", settings.Server.Password);
            if (settings.Connection?.Proxy?.Password != null)
                result = result.Update("connection.proxy.password", settings.Connection.Proxy.Password);
            if (settings.Licensing?.License != null)
                result = result.Update("licensing.license", settings.Licensing.License);
            return result.Content;
        }
    }
}
