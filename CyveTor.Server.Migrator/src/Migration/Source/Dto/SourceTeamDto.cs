/*
 * A legacy team's numeric id and its name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceTeamDto
    {
        public int TeamId { get; set; }

        public string Name { get; set; }
    }
}
