/*
 * Screenshot storage settings: new instances are enabled with a three-day retention, no directory
 * and no blur, and the copy constructor duplicates all four fields.
 */
namespace Oblatix.CyveTor.Server.Settings
{
    public class ServerScreenshotsSettings
    {
        public bool Enabled { get; set; }
        public string Dir { get; set; }
        public int? KeepDays { get; set; }
        public bool Blur { get; set; }

        public ServerScreenshotsSettings()
        {
            Enabled = true;
            KeepDays = 3;
        }

        public ServerScreenshotsSettings(ServerScreenshotsSettings original)
        {
            Enabled = original.Enabled;
            Dir = original.Dir;
            KeepDays = original.KeepDays;
            Blur = original.Blur;
        }
    }
}
