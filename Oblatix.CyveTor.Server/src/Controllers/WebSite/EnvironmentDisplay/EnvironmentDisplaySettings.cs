/*
 * Holds the environment display items passed in at construction, exposed through a get-only
 * property.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.EnvironmentDisplay
{
    public class EnvironmentDisplaySettings
    {
        public EnvironmentDisplayItem[] Environments { get; }

        public EnvironmentDisplaySettings(EnvironmentDisplayItem[] environments)
        {
            Environments = environments;
        }
    }
}
