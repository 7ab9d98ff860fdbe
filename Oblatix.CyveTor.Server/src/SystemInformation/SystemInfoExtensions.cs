/*
 * Builds a new SystemInfo from the given one's start time, arguments, operating system, platform,
 * device, user, .NET versions and application name, with the supplied version in place of its own.
 */
using System;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.SystemInformation;

public static class SystemInfoExtensions
{
    public static SystemInfo WithVersion(this SystemInfo systemInfo, Version version)
    {
        return new SystemInfo(systemInfo.ApplicationStartTime,
            systemInfo.CommandLineArguments,
            systemInfo.ConfigurationArguments,
            systemInfo.OperatingSystem,
            systemInfo.Platform,
            systemInfo.DeviceSystemName,
            systemInfo.CurrentUser,
            systemInfo.InstalledDotNetVersions,
            systemInfo.ApplicationName,
            version);
    }
}
