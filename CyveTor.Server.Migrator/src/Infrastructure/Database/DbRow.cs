namespace CyveTor.Server.Migrator.Infrastructure.Database
{
    /// <summary>
    /// Values in the order of the table's columns.
    /// </summary>
    public class DbRow
    {
        public object[] Values { get; }

        private DbRow(object[] values)
        {
            Values = values;
        }

        public static DbRow Create(params object[] values) => new DbRow(values);
    }
}
