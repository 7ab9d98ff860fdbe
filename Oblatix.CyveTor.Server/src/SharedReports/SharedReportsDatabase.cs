/*
 * Stores shared reports in a cached document database keyed by int id, and publishes a
 * SharedReportSaved event after each create, update or delete. Reads by id or of all reports go
 * through the cache. Lookups by hash or owner load every report and filter in memory. Writes for
 * the same id key are serialized by a keyed async lock, and the event is raised only after that
 * lock is released.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Profiling;

namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReportsDatabase
{
    /// <summary>
    /// Wraps the document store with a cache configured in the constructor with a five-minute
    /// invalidation interval.
    /// </summary>
    private readonly DocumentDatabaseWithCaching<SharedReport, int, SharedReportDto> _documentDatabase;
    private readonly IObserver<SharedReportSaved> _sharedReportSavedObserver;
    /// <summary>
    /// Keyed by the report id as a string, so saves and deletes of one report run one at a time.
    /// </summary>
    private readonly AsyncLockWithKey _updateLock = new AsyncLockWithKey(true);

    public SharedReportsDatabase(DocumentDatabaseWithCachingFactory documentDatabaseFactory, IObserver<SharedReportSaved> sharedReportSavedObserver)
    {
        _sharedReportSavedObserver = sharedReportSavedObserver;
        // Id, Hash, OwnerId, Timestamp and UpdatedUtcTime are mapped to document metadata.
        // Timestamp is left out of the serialized body, and the computed timestamp is the parsed
        // current one advanced by Next.
        var documentConfiguration = DocumentConfiguration
            .Create<SharedReportDto>()
            .SetDocumentType("SharedReport")
            .SetId(a => a.Id, false)
            .SetKey(a => a.Hash, false)
            .SetOwner(a => a.OwnerId, false)
            .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
            .SetUpdatedUtcTime(a => a.UpdatedUtcTime, writeOnly: false)
            .DoNotSerialize(a => a.Timestamp)
            .SetUpdateDocumentMetadata((a, m) =>
            {
                // Metadata from storage overwrites these DTO fields, so id, hash, owner, timestamp
                // and update time reflect storage rather than the serialized body.
                a.Id = Convert.ToInt32(m.Id);
                a.Hash = m.Key;
                a.OwnerId = m.Owner;
                a.Timestamp = m.Timestamp;
                a.UpdatedUtcTime = m.UpdatedUtcTime;
                return a;
            });
        // Conversions for the caching layer: ids are parsed with Convert.ToInt32 and formatted
        // with Convert.ToString, and reports convert to and from SharedReportDto.
        _documentDatabase = documentDatabaseFactory.Create(DocumentDatabaseWithCachingConfiguration.Create<SharedReport, int, SharedReportDto>(
            documentConfiguration: documentConfiguration,
            idFromDto: Convert.ToInt32,
            dtoToDocument: a => a.CreateSharedReport(),
            documentToDto: SharedReportDto.CreateFromSharedReport,
            idToString: Convert.ToString,
            idFromDocument: a => a.Id,
            timestampFromDocument: a => a.Timestamp,
            updatedUtcTimeFromDocument: a => a.UpdatedUtcTime,
            cacheInvalidationInterval: TimeSpan.FromMinutes(5)));
    }

    public async Task<SharedReport[]> GetSharedReportsAsync(CancellationToken cancellationToken)
    {
        using (Profiler.Task("SharedReportsDatabase.GetAll"))
        {
            return await _documentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        }
    }
        
    public async Task<SharedReport> GetSharedReportAsync(int id, CancellationToken cancellationToken)
    { 
        using (Profiler.Task("SharedReportsDatabase.Get"))
        {
            return await _documentDatabase.GetSingleAsync(id, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<SharedReport> GetSharedReportByHashAsync(string hash, CancellationToken cancellationToken)
    {
        using (Profiler.Task("SharedReportsDatabase.GetByHash"))
        {
            var sharedReports = await GetSharedReportsAsync(cancellationToken).ConfigureAwait(false);
            // Returns null when nothing matches. Every stored report needs a non-null Hash, since
            // Equals is called on it; the comparison is case-sensitive.
            return sharedReports.FirstOrDefault(a => a.Hash.Equals(hash));
        }
    }

    public async Task<SharedReport[]> GetSharedReportByOwnerAsync(string ownerId, CancellationToken cancellationToken)
    {
        using (Profiler.Task("SharedReportsDatabase.GetForOwner"))
        {
            var sharedReports = await GetSharedReportsAsync(cancellationToken).ConfigureAwait(false);
            // Returns an empty array when the owner has no reports.
            return sharedReports.Where(a => a.OwnerId == ownerId).ToArray();
        }
    }

    public async Task<SharedReport> SaveSharedReportAsync(SharedReport sharedReport, CancellationToken cancellationToken)
    {
        using (Profiler.Task("SharedReportsDatabase.Save"))
        {
            SharedReport sharedReportBefore;
            SharedReport sharedReportAfterSave;
            // Reports from CreateNew carry Id 0, so concurrent creates all share the key "0" and
            // run one at a time.
            using (await _updateLock.LockAsync(sharedReport.Id.ToString(), cancellationToken).ConfigureAwait(false))
            {
                // A null Timestamp marks a report that was never stored, so it is created and has
                // no before-state.
                if (sharedReport.Timestamp == null)
                {
                    sharedReportBefore = null;
                    sharedReportAfterSave = await _documentDatabase.CreateAsync(sharedReport, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Before-state is the version read back from storage, not the report object
                    // passed in, which the caller may have changed.
                    sharedReportBefore = await _documentDatabase.GetStoredAsync(sharedReport.Id, cancellationToken).ConfigureAwait(false);
                    sharedReportAfterSave = await _documentDatabase.UpdateAsync(sharedReport, cancellationToken).ConfigureAwait(false);
                }
            }
                
            // Notification happens outside the lock, so a slow observer does not hold up other
            // writes to the same id. If the create or update throws, no event is sent.
            _sharedReportSavedObserver.OnNext(new SharedReportSaved(sharedReportBefore, sharedReportAfterSave));
            return sharedReportAfterSave;
        }
    }

    public async Task DeleteSharedReportAsync(int id, CancellationToken cancellationToken)
    {
        using (Profiler.Task("SharedReportsDatabase.Delete"))
        {
            SharedReport sharedReportBefore;
            using (await _updateLock.LockAsync(id.ToString(), cancellationToken).ConfigureAwait(false))
            {
                // A missing report ends the call without deleting anything or notifying the
                // observer.
                sharedReportBefore = await _documentDatabase.GetSingleAsync(id, cancellationToken).ConfigureAwait(false);
                if (sharedReportBefore == null)
                {
                    return;
                }
                await _documentDatabase.DeleteAsync(sharedReportBefore, cancellationToken).ConfigureAwait(false);
            }
                
            // A null after-state tells observers the report was deleted.
            _sharedReportSavedObserver.OnNext(new SharedReportSaved(sharedReportBefore, null));
        }
    }
}
