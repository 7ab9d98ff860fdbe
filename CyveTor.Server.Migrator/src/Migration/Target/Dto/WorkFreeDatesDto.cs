/*
 * Holds a list of work-free dates.
 */
using System;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class WorkFreeDatesDto
    {
        public DateTime[] WorkFreeDates { get; set; }
    }
}
