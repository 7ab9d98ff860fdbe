/*
 * Starts an empty configuration for documents of type T, ready for the fluent setters.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb
{
    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }
    }
}
