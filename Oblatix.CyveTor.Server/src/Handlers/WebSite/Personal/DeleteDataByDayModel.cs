/*
 * Request body for deleting data on one day. ActivityTimeIntervals is rebuilt from TimeIntervals
 * on every read, in the same order, so TimeIntervals must be set first.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
  public class DeleteDataByDayModel
  {
    public TimeInterval[] TimeIntervals { get; set; }

    public string Date { get; set; }

    public string[] EnvironmentIds { get; set; }

    public ActivityTimeInterval[] ActivityTimeIntervals
    {
      get { return TimeIntervals.Select(a => ActivityTimeInterval.CreateValidOrNull(a.From, a.To)).ToArray(); }
    }
  }
}
