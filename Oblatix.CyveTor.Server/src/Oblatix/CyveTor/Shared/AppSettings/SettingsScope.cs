using System;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// A level that settings are stored at: the global one, or one named by a type and key such
    /// as ("User", "12").
    /// </summary>
    public class SettingsScope : IEquatable<SettingsScope>
    {
        public static readonly SettingsScope Global = new SettingsScope("Global", string.Empty);

        public static readonly SettingsScope[] GlobalScopes = { Global };

        public string Type { get; }

        public string Key { get; }

        public SettingsScope(string type, string key)
        {
            Type = type;
            Key = key;
        }

        public override string ToString() => Key == string.Empty ? Type : Type + "/" + Key;

        public bool Equals(SettingsScope other) => other != null && Type == other.Type && Key == other.Key;

        public override bool Equals(object obj) => Equals(obj as SettingsScope);

        public override int GetHashCode() => HashCode.Combine(Type, Key);
    }
}
