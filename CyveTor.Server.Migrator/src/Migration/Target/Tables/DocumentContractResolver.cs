/*
 * Makes Newtonsoft.Json write property names in camel case by lowering the leading run of capital
 * letters.
 */
using Newtonsoft.Json.Serialization;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public class DocumentContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName) => ToCamelCase(propertyName);

        private static string ToCamelCase(string s)
        {
            // Null, empty or names not starting with a capital are returned unchanged.
            if (string.IsNullOrEmpty(s) || !char.IsUpper(s[0]))
                return s;

            var chars = s.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                var hasNext = (i + 1 < chars.Length);
                // The loop stops at a capital that begins the next word. "URLValue" becomes
                // "urlValue" because at index 3 the next char 'a' is lowercase.
                if (i > 0 && hasNext && !char.IsUpper(chars[i + 1]))
                    break;

                chars[i] = char.ToLowerInvariant(chars[i]);
            }

            return new string(chars);
        }
    }
}
