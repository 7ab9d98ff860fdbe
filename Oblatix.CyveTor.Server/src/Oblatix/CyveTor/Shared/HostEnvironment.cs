using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Where the program runs: Docker sets DOTNET_RUNNING_IN_CONTAINER in its .NET images.
    /// </summary>
    public static class HostEnvironment
    {
        public static HostEnvironmentType Type { get; } =
            Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true" ? HostEnvironmentType.Docker : HostEnvironmentType.Default;
    }
}
