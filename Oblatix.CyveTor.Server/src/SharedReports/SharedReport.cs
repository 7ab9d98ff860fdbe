/*
 * Shared report record holding an owner, a name, tag combinations, a billable filter type, a
 * random hash and a RandomSequence timestamp. CreateNew builds an unstored report whose null
 * Timestamp tells SharedReportsDatabase.SaveSharedReportAsync to create rather than update.
 * CreateFromValues rebuilds a report from stored values.
 */
using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReport
{
    public int Id { get; set; }
        
    public string Hash { get; set; }
        
    public string OwnerId { get; set; }
        
    public string Name { get; set; }

    public string[] TagCombinations { get; set; }

    public int BillableFilterType { get; set; }
        
    public RandomSequence Timestamp { get; set; }
        
    public DateTime UpdatedUtcTime { get; set; }
        
    /// <summary>
    /// Id stays 0 here, and the hash and update time are set at creation.
    /// </summary>
    public static SharedReport CreateNew(string ownerId, string name, string[] tagCombinations, int billableFilterType)
    {
        return new SharedReport
        {
            Name = name,
            OwnerId = ownerId,
            Hash = GenerateHashCode(),
            TagCombinations = tagCombinations,
            BillableFilterType = billableFilterType,
            Timestamp = null,
            UpdatedUtcTime = DateTime.UtcNow,
        };
    }
        
    public static SharedReport CreateFromValues(int id, string hash, string ownerId, string name, string[] tagCombinations, int billableFilterType, RandomSequence timestamp, DateTime updatedUtcTime)
    {
        return new SharedReport
        {
            Id = id,
            Name = name,
            OwnerId = ownerId,
            Hash = hash,
            TagCombinations = tagCombinations,
            BillableFilterType = billableFilterType,
            Timestamp = timestamp,
            UpdatedUtcTime = updatedUtcTime,
        };
    }

    /// <summary>
    /// A new hash means lookups by the old hash in GetSharedReportByHashAsync no longer find this
    /// report.
    /// </summary>
    public void ResetHash()
    {
        Hash = GenerateHashCode();
    }

    private static string GenerateHashCode()
    {
        // The "N" format gives 32 hex digits with no hyphens.
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Changes only the user-editable fields; Id, Hash, OwnerId, Timestamp and UpdatedUtcTime keep
    /// their values.
    /// </summary>
    public void Update(string name, string[] tagCombinations, int billableFilterType)
    {
        Name = name;
        TagCombinations = tagCombinations;
        BillableFilterType = billableFilterType;
    }
}
