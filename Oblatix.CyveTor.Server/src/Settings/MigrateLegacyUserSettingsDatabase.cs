namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// SettingsServiceModule registers it; nothing resolves it, so it has no members.
    /// </summary>
    public class MigrateLegacyUserSettingsDatabase
    {
    }
}
