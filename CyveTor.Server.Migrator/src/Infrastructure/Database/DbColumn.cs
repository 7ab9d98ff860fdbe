/*
 * Describes one column of a database table by its name and CLR type; instances come only from the
 * generic Create.
 */
using System;

namespace CyveTor.Server.Migrator.Infrastructure.Database
{
    public class DbColumn
    {
        public string Name { get; }

        public Type Type { get; }

        private DbColumn(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public static DbColumn Create<T>(string name) => new DbColumn(name, typeof(T));
    }
}
