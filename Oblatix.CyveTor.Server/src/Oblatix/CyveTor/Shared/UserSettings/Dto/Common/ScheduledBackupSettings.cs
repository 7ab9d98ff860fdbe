/*
 * Schedule of automatic backups: whether it is on, the weekday or daily, the time of day, the
 * target file and folder, how many backups to keep, and which Features are included. Null entries
 * are not serialized.
 */
using System;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ScheduledBackupSettings
    {
        public bool? Enabled { get; set; }

        /// <summary>
        /// Null for a daily backup.
        /// </summary>
        public int? DayOfWeek { get; set; }

        public TimeSpan? TimeOfDay { get; set; }

        public string FileName { get; set; }

        public string Folder { get; set; }

        /// <summary>
        /// 0 keeps every backup.
        /// </summary>
        public int? KeepCount { get; set; }

        public string[] Features { get; set; }
    }
}
