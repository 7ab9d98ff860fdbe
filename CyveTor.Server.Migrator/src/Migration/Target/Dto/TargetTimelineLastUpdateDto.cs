/*
 * Holds the system environment of a timeline's last update.
 */
using Oblatix.CyveTor.Shared.SystemInformation;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineLastUpdateDto
    {
        public SystemEnvironment Environment { get; set; }
    }
}
