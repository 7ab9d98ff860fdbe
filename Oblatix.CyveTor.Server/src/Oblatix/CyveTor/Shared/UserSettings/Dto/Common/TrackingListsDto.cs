/*
 * Whitelists and blacklists for processes, websites, documents and window titles, plus whether
 * child processes are included. Each list is a string array, and a null list is left out of the
 * JSON.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TrackingListsDto
    {
        public bool? IncludeChildProcesses { get; set; }

        public string[] ProcessWhitelist { get; set; }

        public string[] ProcessBlacklist { get; set; }

        public string[] WebsiteWhitelist { get; set; }

        public string[] WebsiteBlacklist { get; set; }

        public string[] DocumentWhitelist { get; set; }

        public string[] DocumentBlacklist { get; set; }

        public string[] TitleWhitelist { get; set; }

        public string[] TitleBlacklist { get; set; }
    }
}
