/*
 * Holds a client's or the server's environment description as a string map of lower-camel keys
 * such as deviceName, application and environmentId. It can be built in three ways: from a legacy
 * ExpandoObject, from the server's own SystemInfo and settings, or from CyveTor-Env- request
 * headers. Typed properties read and write single keys. Application and operatingSystem values
 * pack a name and a version separated by ';', and read-only properties split them back apart.
 * Every write through Set drops the key on null, so an absent key and a null value read the same.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CyveTor.Server.Migrator.Infrastructure;
using Microsoft.Extensions.Primitives;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// Being a Dictionary, it can carry keys that have no typed property, such as dotNet.
    /// </summary>
    public class SystemEnvironment : Dictionary<string, string>
    {
        public const string OsWindows = "Windows";


        public string DeviceAddress
        {
            // Reads go through GetValueOrDefault, so a missing key gives null rather than
            // throwing; setting null removes the key.
            get => this.GetValueOrDefault("deviceAddress");
            set => Set("deviceAddress", value);
        }


        public string DeviceSystemName
        {
            get => this.GetValueOrDefault("deviceSystemName");
            set => Set("deviceSystemName", value);
        }


        public string DeviceName
        {
            get => this.GetValueOrDefault("deviceName");
            set => Set("deviceName", value);
        }


        /// <summary>
        /// For example: "client;1.0"
        /// </summary>
        public string Application
        {
            get => this.GetValueOrDefault("application");
            set => Set("application", value);
        }


        public string EnvironmentId
        {
            get => this.GetValueOrDefault("environmentId");
            set => Set("environmentId", value);
        }



        public string ApplicationVersion
        {
            // Takes the second ';'-separated segment, so "client;1.0" gives "1.0"; a value without
            // ';', or no application key, gives null.
            get => this.GetValueOrDefault("application")
                       ?.Split(';')
                       .Skip(1)
                       .FirstOrDefault();
        }

        public string OperatingSystem
        {
            // Takes the text before the first ';', so "Windows;10" gives "Windows" and a value
            // without ';' is returned whole.
            get => this.GetValueOrDefault("operatingSystem")
                       ?.Split(';')
                       .FirstOrDefault();
        }


        /// <summary>
        /// Maps legacy field names onto the current keys, for example databaseId to environmentId,
        /// and skips any field that is missing or empty.
        /// </summary>
        public static SystemEnvironment CreateFromLegacy(ExpandoObject systemEnvironment)
        {
            var applicationName = systemEnvironment.GetDictionaryValueOrDefault("applicationName")?.ToString();
            var applicationVersion = systemEnvironment.GetDictionaryValueOrDefault("applicationVersion")?.ToString();
            var databaseId = systemEnvironment.GetDictionaryValueOrDefault("databaseId")?.ToString();
            var deviceName = systemEnvironment.GetDictionaryValueOrDefault("deviceName")?.ToString();
            var deviceSystemName = systemEnvironment.GetDictionaryValueOrDefault("deviceSystemName")?.ToString();
            var operatingSystem = systemEnvironment.GetDictionaryValueOrDefault("operatingSystem")?.ToString();
            var operatingSystemVersion = systemEnvironment.GetDictionaryValueOrDefault("operatingSystemVersion")?.ToString();
            var dotNetVersion = systemEnvironment.GetDictionaryValueOrDefault("dotNetVersion")?.ToString();
            var deviceAddress = systemEnvironment.GetDictionaryValueOrDefault("deviceAddress")?.ToString();

            var result = new SystemEnvironment();

            if (!string.IsNullOrEmpty(deviceAddress))
                result.DeviceAddress = deviceAddress;

            if (!string.IsNullOrEmpty(deviceSystemName))
                result.DeviceSystemName = deviceSystemName;

            if (!string.IsNullOrEmpty(deviceName))
                result.DeviceName = deviceName;

            if (!string.IsNullOrEmpty(operatingSystem))
                result.Add("operatingSystem", operatingSystem + (string.IsNullOrEmpty(operatingSystemVersion) ? null : ';' + operatingSystemVersion));

            if (!string.IsNullOrEmpty(dotNetVersion))
                result.Add("dotNet", ReformatLegacyDotNetVersion(dotNetVersion));

            if (!string.IsNullOrEmpty(applicationName))
                result.Add("application", applicationName + (string.IsNullOrEmpty(applicationVersion) ? null : ';' + applicationVersion));

            if (!string.IsNullOrEmpty(databaseId))
                result.EnvironmentId = databaseId;

            return result;
        }


        /// <summary>
        /// Turns "name:version,info" into "name;version;info"; for example "X:1.2,a,b" gives
        /// "X;1.2;a,b", and "1.2" with no colon gives ";1.2" with an empty name.
        /// </summary>
        private static string ReformatLegacyDotNetVersion(string dotNetVersion)
        {
            var separator1 = dotNetVersion.IndexOf(':');
            var runtimeName = separator1 == -1 ? string.Empty : dotNetVersion.Substring(0, separator1);
            var versionAndMoreInfo = separator1 == -1 ? dotNetVersion : dotNetVersion.Substring(separator1 + 1);
            var separator2 = versionAndMoreInfo.IndexOf(',');
            var version = separator2 == -1 ? versionAndMoreInfo : versionAndMoreInfo.Substring(0, separator2);
            var moreInfo = separator2 == -1 ? string.Empty : versionAndMoreInfo.Substring(separator2 + 1);

            // Only the first comma splits, so any later commas stay inside the info part.
            return runtimeName + ";" + version + (moreInfo == string.Empty ? null : ";" + moreInfo);
        }


        /// <summary>
        /// The server's own environment: its application name and version, and its environment id.
        /// </summary>
        public static SystemEnvironment CreateCurrent(SystemInfo systemInfo, EnvironmentSettings environmentSettings)
        {
            // When environmentSettings is null, EnvironmentId is assigned null, which Set turns
            // into a removal, so the key is simply absent.
            return new SystemEnvironment
            {
                Application = systemInfo.ApplicationName + ";" + systemInfo.ApplicationVersionString,
                EnvironmentId = environmentSettings?.EnvironmentId
            };
        }

        /// <summary>
        /// Returns a separate plain Dictionary, so later edits to this instance do not show in the
        /// copy.
        /// </summary>
        public Dictionary<string, string> ToDictionary() => new Dictionary<string, string>(this);

        /// <summary>
        /// The environment that a client reports in its CyveTor-Env-Xxx request headers (as the
        /// server reports its own), under the key xxx; null when there is none.
        /// </summary>
        public static SystemEnvironment CreateFromHeaders(IEnumerable<KeyValuePair<string, StringValues>> headers)
        {
            const string prefix = "CyveTor-Env-";
            var result = new SystemEnvironment();
            // The length check guarantees at least one character after the prefix; lowering that
            // character turns "CyveTor-Env-DeviceName" into "deviceName", and when two headers map
            // to the same key, the later one wins.
            foreach (var header in headers.Where(a => a.Key.Length > prefix.Length && a.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                result.Set(char.ToLowerInvariant(header.Key[prefix.Length]) + header.Key.Substring(prefix.Length + 1), header.Value.ToString());
            // Returning null rather than an empty instance lets callers tell that no environment
            // headers were sent.
            return result.Count == 0 ? null : result;
        }

        private void Set(string key, string value)
        {
            // Removing instead of storing null keeps the rule that no key ever maps to null.
            if (value == null)
            {
                this.Remove(key);
                return;
            }

            this[key] = value;
        }
    }
}
