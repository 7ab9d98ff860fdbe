/*
 * Describes the running program and the machine it runs on, either from given values or, for
 * Current, gathered from the process and the runtime. Current is built once, when the type is
 * first initialized. Its ApplicationStartTime is that moment in UTC, not the time the process
 * started.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// The running program and the machine it runs on. Current is made from the process at first
    /// use.
    /// </summary>
    public class SystemInfo
    {
        public static SystemInfo Current { get; } = CreateFromProcess();

        public DateTime ApplicationStartTime { get; }

        public string[] CommandLineArguments { get; }

        public string[] ConfigurationArguments { get; }

        public string OperatingSystem { get; }

        public string Platform { get; }

        public string DeviceSystemName { get; }

        public string CurrentUser { get; }

        public string[] InstalledDotNetVersions { get; }

        public string ApplicationName { get; }

        public Version ApplicationVersion { get; }

        public string ApplicationVersionString => ApplicationVersion.ToString();

        public SystemInfo(DateTime applicationStartTime, string[] commandLineArguments, string[] configurationArguments, string operatingSystem,
            string platform, string deviceSystemName, string currentUser, string[] installedDotNetVersions, string applicationName, Version applicationVersion)
        {
            ApplicationStartTime = applicationStartTime;
            CommandLineArguments = commandLineArguments;
            ConfigurationArguments = configurationArguments;
            OperatingSystem = operatingSystem;
            Platform = platform;
            DeviceSystemName = deviceSystemName;
            CurrentUser = currentUser;
            InstalledDotNetVersions = installedDotNetVersions;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        private static SystemInfo CreateFromProcess()
        {
            var assembly = typeof(SystemInfo).Assembly;
            // Skip(1) drops the program path that GetCommandLineArgs puts first. The configuration
            // arguments are only those starting with "--", kept with the prefix: the arguments
            // "--a" and "b" give ["--a"].
            var arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
            // InstalledDotNetVersions holds only the runtime this process runs on.
            return new SystemInfo(DateTime.UtcNow, arguments, arguments.Where(i => i.StartsWith("--")).ToArray(), RuntimeInformation.OSDescription,
                RuntimeInformation.ProcessArchitecture.ToString(), Environment.MachineName, Environment.UserName, new[] { RuntimeInformation.FrameworkDescription },
                assembly.GetName().Name, assembly.GetName().Version);
        }
    }
}
