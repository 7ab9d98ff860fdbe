namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class DisplayAppSettingsExtensions
    {
        /// <summary>
        /// The culture name of the web app's translation, e.g. "en".
        /// </summary>
        public static string GetDisplayLanguage(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("display.language");
    }
}
