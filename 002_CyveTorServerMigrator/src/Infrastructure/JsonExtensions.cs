using Newtonsoft.Json;

namespace CyveTor.Server.Migrator.Infrastructure
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
    }
}
