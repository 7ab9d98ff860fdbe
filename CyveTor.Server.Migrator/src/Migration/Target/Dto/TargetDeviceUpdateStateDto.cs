/*
 * A device's update state, given as a key with its data text.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetDeviceUpdateStateDto
    {
        public string UpdateKey { get; set; }

        public string UpdateData { get; set; }
    }
}
