using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// An immutable tree of settings addressed by dotted keys ("web.listeningUrl"); every Update
    /// returns a new instance.
    /// </summary>
    public class DynamicSettings
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);
        private readonly JObject _root;

        public DynamicSettings() : this(new JObject())
        {
        }

        /// <summary>
        /// Null or empty text gives an empty tree. Any other text must be a JSON object, or parsing
        /// throws.
        /// </summary>
        public DynamicSettings(string content) : this(string.IsNullOrEmpty(content) ? new JObject() : JObject.Parse(content))
        {
        }

        private DynamicSettings(JObject root)
        {
            _root = root;
        }

        /// <summary>
        /// Compact JSON, without indentation.
        /// </summary>
        public string Content => _root.ToString(Formatting.None);

        public JToken GetToken(string key)
        {
            JToken current = _root;
            foreach (var part in key.Split('.'))
            {
                // A missing part, or a step through a non-object such as an array, yields null.
                current = (current as JObject)?[part];
                if (current == null)
                    return null;
            }
            // A stored JSON null reads the same as a missing key.
            return current.Type == JTokenType.Null ? null : current;
        }

        public T Get<T>(string key)
        {
            var token = GetToken(key);
            // A missing key gives default(T): false, 0 or null.
            return token == null ? default : token.ToObject<T>(Serializer);
        }

        public DynamicSettings Update(string key, object value)
        {
            // Works on a deep clone, so earlier instances never change.
            var root = (JObject)_root.DeepClone();
            var parts = key.Split('.');
            var parent = root;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                // Missing parents are created. A non-object in the way is replaced by an empty
                // object, and its value is dropped.
                if (!(parent[parts[i]] is JObject child))
                    parent[parts[i]] = child = new JObject();
                parent = child;
            }
            // A null value stores an explicit JSON null, which Merge ignores, so the layer below
            // shows through.
            parent[parts[parts.Length - 1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
            return new DynamicSettings(root);
        }

        /// <summary>
        /// Stores the value, or null when it equals the default, so that the default keeps
        /// applying.
        /// </summary>
        public DynamicSettings UpdateOrNull(string key, object value, DynamicSettings defaults)
        {
            var token = value == null ? null : JToken.FromObject(value, Serializer);
            // Example: if defaults hold 5 at "a.b", storing 5 writes null, while 6 is stored as 6.
            return Update(key, token != null && JToken.DeepEquals(token, defaults?.GetToken(key)) ? null : token);
        }

        /// <summary>
        /// Values of <paramref name="other"/> win; nulls in it leave this instance's values.
        /// </summary>
        public DynamicSettings Merge(DynamicSettings other)
        {
            var root = (JObject)_root.DeepClone();
            // Arrays are replaced whole, not merged item by item.
            root.Merge(other._root, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
            return new DynamicSettings(root);
        }

        /// <summary>
        /// Returns a clone, so callers cannot alter this instance.
        /// </summary>
        public JObject ToJObject() => (JObject)_root.DeepClone();
    }
}
