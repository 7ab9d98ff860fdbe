namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// Registered for moving a legacy user settings database into the settings; the moving itself
    /// is done by the migration part (002).
    /// </summary>
    public class MigrateLegacyUserSettingsDatabase
    {
    }
}
