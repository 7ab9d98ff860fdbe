/*
 * Kinds of host the program tells apart; Default covers every host not detected as Docker.
 */
namespace Oblatix.CyveTor.Shared
{
    public enum HostEnvironmentType
    {
        Default,
        Docker
    }
}
