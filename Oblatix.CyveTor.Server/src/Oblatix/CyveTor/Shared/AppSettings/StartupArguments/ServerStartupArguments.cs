using System;
using System.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings.StartupArguments
{
    /// <summary>
    /// The server's command line: "--testMode" lets a Test-User header name the caller, and
    /// "--key.name=value" sets a setting ("--web.url=http://127.0.0.1:5080/").
    /// </summary>
    public class ServerStartupArguments
    {
        public string[] CommandLineArguments { get; }

        public bool TestMode { get; }

        public DynamicSettings Settings { get; }

        public ServerStartupArguments(string[] commandLineArguments)
        {
            CommandLineArguments = commandLineArguments;
            Settings = new DynamicSettings();
            foreach (var argument in commandLineArguments.Where(i => i.StartsWith("--")).Select(i => i.Substring(2)))
            {
                var separator = argument.IndexOf('=');
                var dot = argument.IndexOf('.');
                if (argument.Equals("testMode", StringComparison.OrdinalIgnoreCase))
                    TestMode = true;
                else if (dot > 0 && dot < separator)
                    Settings = Settings.Update(argument.Substring(0, separator), argument.Substring(separator + 1));
            }
        }
    }
}
