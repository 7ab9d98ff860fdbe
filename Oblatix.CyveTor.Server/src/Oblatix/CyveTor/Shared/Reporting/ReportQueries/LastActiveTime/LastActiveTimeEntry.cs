/*
 * A user's earliest activity start and latest activity end; both nullable.
 */
using System;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime
{
    public record LastActiveTimeEntry(int UserId, DateTime? FirstActiveTime, DateTime? LastActiveTime);
}
