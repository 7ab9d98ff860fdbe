// Stand-in for System.Data.SqlClient over SQLite: a named value handed to the SQLite command.
namespace System.Data.SqlClient
{
    public class SqlParameter
    {
        public string ParameterName { get; }

        public object Value { get; }

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }
}
