namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The mail providers the settings page offers by id; Custom is a server given by host name.
    /// </summary>
    public class PredefinedSmtpProviderDic
    {
        public const int Custom = 0;
    }
}
