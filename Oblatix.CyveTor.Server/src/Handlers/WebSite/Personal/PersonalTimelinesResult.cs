/*
 * Personal timelines payload: the day start shift, user details, and whether a server timeline
 * exists.
 */
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
  public class PersonalTimelinesResult
  {
    public int ShiftDayStart { get; set; }

    public UserDetailsViewModel[] Users { get; set; }

    public bool ServerTimelineExists { get; set; }
  }
}
