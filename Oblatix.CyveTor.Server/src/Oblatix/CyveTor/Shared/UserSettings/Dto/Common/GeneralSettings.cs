/*
 * General client options as nullable values, so an unset option stays null and Json.NET omits it.
 * FirstDayOfWeek uses System.DayOfWeek, where Sunday is 0 and Saturday is 6.
 */
using System;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GeneralSettings
    {
        public bool? AllowEditSettings { get; set; }

        /// <summary>
        /// The deployment file's name for AllowEditSettings.
        /// </summary>
        public bool? AllowEdit { get; set; }

        public bool? KeepUiRunningWhenClosed { get; set; }

        public bool? AlwaysRunMinimized { get; set; }

        public bool? StartWhenWindowsStarts { get; set; }

        public bool? ProcessMonitorEnabled { get; set; }

        public DayOfWeek? FirstDayOfWeek { get; set; }
    }
}
