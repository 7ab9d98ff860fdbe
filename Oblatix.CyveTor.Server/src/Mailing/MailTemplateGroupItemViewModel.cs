/*
 * Holds one item of a top-groups list in a report mail, copied from a TopGroupReportItem, with its
 * time formatted for the reader's decimal separator.
 */
using System;
using System.Globalization;
using Oblatix.CyveTor.Server.ExcelExport;

namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailTemplateGroupItemViewModel
    {
        public string DisplayName { get; set; }

        public int Percentage { get; set; }

        public string DisplayValue { get; set; }

        /// <summary>
        /// The empty constructor lets callers set each property themselves.
        /// </summary>
        public MailTemplateGroupItemViewModel()
        {
        }

        /// <summary>
        /// The item's time in hours with one decimal, e.g. "2.5h".
        /// </summary>
        public MailTemplateGroupItemViewModel(TopGroupReportItem item, string decimalSeparator)
        {
            DisplayName = item.DisplayName;
            Percentage = item.Percentage;
            // A null separator falls back to "."; for example, 5400 seconds is 1.5 hours, giving
            // "1.5h", or "1,5h" with ",".
            DisplayValue = TimeSpan.FromSeconds(item.Seconds).TotalHours.ToString("0.0", new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator ?? "." }) + "h";
        }
    }
}
