namespace Oblatix.CyveTor.Shared.Users
{
    public class UserDetails
    {
        public IUserSource Source { get; }

        /// <summary>
        /// The display name; null when the source does not know it.
        /// </summary>
        public string Name { get; }

        public UserDetails(IUserSource source, string name)
        {
            Source = source;
            Name = name;
        }
    }
}
