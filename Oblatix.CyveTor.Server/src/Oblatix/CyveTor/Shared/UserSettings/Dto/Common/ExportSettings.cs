/*
 * Holds the optional export date-time format; Json.NET skips it while it is null.
 */
using Oblatix.CyveTor.Shared.DataExport;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ExportSettings
    {
        public ExportDateTimeFormat? DateTimeFormat { get; set; }
    }
}
