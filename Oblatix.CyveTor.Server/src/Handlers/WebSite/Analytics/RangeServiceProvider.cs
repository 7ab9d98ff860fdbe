/*
 * Builds a RangeService from the current first-day-of-week setting and the single stored
 * work-free-dates document. The constructor registers that document type with the database, so the
 * later read by id "0" can find it. Each CreateAsync call reads both sources again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Migrator.Migration.Target.Dto;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// A RangeService from the first day of the week setting and the "WorkFreeDates" document (id 0).
/// </summary>
public class RangeServiceProvider
{
  private readonly GlobalAppSettings _globalAppSettings;
  private readonly DocumentDatabase _documentDatabase;

  public RangeServiceProvider(GlobalAppSettings globalAppSettings, DocumentDatabase documentDatabase)
  {
    _globalAppSettings = globalAppSettings;
    _documentDatabase = documentDatabase;
    // Every document of this type is given the id "0", so each write of work-free dates goes to
    // that one id.
    _documentDatabase.Configure(DocumentConfiguration.Create<WorkFreeDatesDto>()
      .SetDocumentType("WorkFreeDates")
      .SetComputedId(a => "0"));
  }

  public async Task<RangeService> CreateAsync(CancellationToken cancellationToken)
  {
    // SingleOrDefault gives null when no document has been saved yet; the empty array then yields
    // a RangeService with no work-free dates.
    var documents = await _documentDatabase.GetAsync<WorkFreeDatesDto>(DocumentQuery.All.WithIds("0"), cancellationToken).ConfigureAwait(false);
    // The settings snapshot is taken on each call, so a changed first day of week applies to the
    // next RangeService built.
    return new RangeService(_globalAppSettings.GetSnapshot().GetGeneralFirstDayOfWeek(),
      documents.SingleOrDefault()?.WorkFreeDates ?? new DateTime[0]);
  }
}
