/*
 * Reads a member of an ExpandoObject through its dictionary view, so a missing member and a member
 * set to null both read as null.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace CyveTor.Server.Migrator.Infrastructure
{
    public static class ExpandoObjectExtensions
    {
        public static object GetDictionaryValueOrDefault(this ExpandoObject expandoObject, string key)
            => ((IDictionary<string, object>)expandoObject).TryGetValue(key, out var value) ? value : null;
    }
}
