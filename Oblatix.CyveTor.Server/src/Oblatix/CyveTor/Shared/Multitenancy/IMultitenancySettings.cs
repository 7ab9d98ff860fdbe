/*
 * Exposes a single read-only flag saying whether multitenancy is on.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy
{
    public interface IMultitenancySettings
    {
        bool Enabled { get; }
    }
}
