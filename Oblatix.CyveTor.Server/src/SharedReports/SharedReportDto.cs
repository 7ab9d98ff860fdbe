/*
 * Storage form of SharedReport, identical except that the timestamp is kept as a string. It
 * converts to and from the domain object for the caching document database.
 */
using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReportDto
{
    public int Id { get; set; }
        
    public string Hash { get; set; }
        
    public string OwnerId { get; set; }
        
    public string Name { get; set; }
        
    public string[] TagCombinations { get; set; }
        
    public int BillableFilterType { get; set; }
        
    public string Timestamp { get; set; }
        
    public DateTime UpdatedUtcTime { get; set; }

    public SharedReport CreateSharedReport()
    {
        // Used as dtoToDocument by SharedReportsDatabase; the stored timestamp string goes back
        // through RandomSequence.Parse.
        return SharedReport.CreateFromValues(Id, Hash, OwnerId, Name, TagCombinations, BillableFilterType, RandomSequence.Parse(Timestamp), UpdatedUtcTime);
    }
        
    /// <summary>
    /// Null input gives null output. A report with no Timestamp, such as one from CreateNew, gets a
    /// null Timestamp string.
    /// </summary>
    public static SharedReportDto CreateFromSharedReport(SharedReport report)
    {
        if (report == null)
        {
            return null;
        }
        return new SharedReportDto
        {
            Id = report.Id,
            Hash = report.Hash,
            OwnerId = report.OwnerId,
            Name = report.Name,
            TagCombinations = report.TagCombinations,
            BillableFilterType = report.BillableFilterType,
            Timestamp = report.Timestamp?.Format(),
            UpdatedUtcTime = report.UpdatedUtcTime,
        };
    }
}
