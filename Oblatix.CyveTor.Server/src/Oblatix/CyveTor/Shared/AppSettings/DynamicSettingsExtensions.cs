namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class DynamicSettingsExtensions
    {
        /// <summary>
        /// The settings as JSON text.
        /// </summary>
        public static string Serialize(this DynamicSettings settings) => settings.Content;
    }
}
