/*
 * Plain data holders describing a timeline (its key, type names, groups and activities) plus a
 * separate last-change value; they hold no logic, so any property left unset stays null, zero or
 * false.
 */
using Oblatix.CyveTor.Server.Handlers.WebSite;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics
{
    public class TimelineDetailsGroupViewModel
    {
        public string Key { get; set; }
        public int GroupId { get; set; }
        public string DisplayName { get; set; }
        public bool IsBillable { get; set; }
        public string Color { get; set; }
        public byte ReportGroupType { get; set; }
    }

    public class TimelineDetailsViewModel
    {
        public string TimelineKey { get; set; }
        public string TimelineTypeName { get; set; }
        public string TimelineTypeDisplayName { get; set; }
        /// <summary>
        /// Null until assigned rather than empty, so code reading it should check before iterating.
        /// </summary>
        public TimelineDetailsGroupViewModel[] Groups { get; set; }
        public TimelineDetailsActivityViewModel[] Activities { get; set; }
    }
    
    public class TimelineLastChangeViewModel
    {
        public string TimelineKey { get; set; }
        public string LastChange { get; set; }
    }
}
