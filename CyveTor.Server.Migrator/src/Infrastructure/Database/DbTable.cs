/*
 * Names a database table and holds its columns in order; DbRow values are matched to these columns
 * by position.
 */
namespace CyveTor.Server.Migrator.Infrastructure.Database
{
    public class DbTable
    {
        public string Name { get; }

        public DbColumn[] Columns { get; }

        private DbTable(string name, DbColumn[] columns)
        {
            Name = name;
            Columns = columns;
        }

        public static DbTable Create(string name, params DbColumn[] columns) => new DbTable(name, columns);
    }
}
