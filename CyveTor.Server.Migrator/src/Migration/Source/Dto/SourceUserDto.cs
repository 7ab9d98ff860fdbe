/*
 * A legacy user: numeric id, string key, sign-in username and display name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceUserDto
    {
        public int UserId { get; set; }

        public string UserKey { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }
    }
}
