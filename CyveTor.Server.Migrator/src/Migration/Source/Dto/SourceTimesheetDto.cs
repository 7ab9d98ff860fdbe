/*
 * A legacy timesheet, which carries only its name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceTimesheetDto
    {
        public string Name { get; set; }
    }
}
