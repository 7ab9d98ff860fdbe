namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// What counts as active work time ("workTime.activeTime").
    /// </summary>
    public class ServerActiveTimeSettings
    {
        public ActiveTimeSource Source { get; set; }

        public ServerActiveTimeSettings()
        {
        }

        public ServerActiveTimeSettings(ServerActiveTimeSettings original)
        {
            Source = original.Source;
        }
    }
}
