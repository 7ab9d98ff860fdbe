/*
 * A target category group named by its key, with a byte group type.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetCategoryGroupDto
    {
        public string Key { get; set; }

        public byte GroupType { get; set; }
    }
}
