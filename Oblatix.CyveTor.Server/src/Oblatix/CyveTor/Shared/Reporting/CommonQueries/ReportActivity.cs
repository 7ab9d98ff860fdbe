using System;

namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries
{
    /// <summary>
    /// A user's activity in a timeline, with the key of its groups (the tag combination, the
    /// application, the website) and the group's category.
    /// </summary>
    public record ReportActivity(int UserId, DateTime Start, DateTime End, string Key, string Category);
}
