/*
 * Extra legacy timeline data: the display name of its device.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceTimelineDetailsDto
    {
        public string DeviceDisplayName { get; set; }
    }
}
