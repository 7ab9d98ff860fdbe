/*
 * A target user: its sign-in username and display name.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetUserDto
    {
        public string Username { get; set; }

        public string Name { get; set; }
    }
}
