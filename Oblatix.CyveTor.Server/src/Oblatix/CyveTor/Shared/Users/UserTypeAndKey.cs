/*
 * Joins a user type and key into one string: Format("Test", "k1") gives "Test/k1".
 */
namespace Oblatix.CyveTor.Shared.Users
{
    public static class UserTypeAndKey
    {
        public static string Format(string userType, string userKey) => userType + "/" + userKey;
    }
}
