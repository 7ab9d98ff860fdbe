using System;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// A user as the server stores it. Changes return a changed copy to be saved. Password is a
    /// PasswordHasher hash, CookieSecret and LockSecret are SHA-256 hashes, and Token and
    /// PasswordResetSecret are protected by SecretProtector.
    /// </summary>
    public record ServerUser
    {
        public int UserId { get; init; }

        public string UserType { get; init; }

        public string UserKey { get; init; }

        public string Username { get; init; }

        public string DisplayName { get; init; }

        public string Password { get; init; }

        public string Token { get; init; }

        public string CookieSecret { get; init; }

        /// <summary>
        /// Set while the account is locked (not yet activated, or locked again).
        /// </summary>
        public string LockSecret { get; init; }

        public string PasswordResetSecret { get; init; }

        public DateTime? PasswordResetDate { get; init; }

        /// <summary>
        /// Null means the default server role (permissions.defaultServerRoleId).
        /// </summary>
        public int? ServerRoleId { get; init; }

        public string MailError { get; init; }

        public bool MarkedAsDeleted { get; init; }

        public static ServerUser CreateNew(string userType, string userKey, string username, string displayName,
            string password, string token, string cookieSecret, string lockSecret, int? serverRoleId, string mailError)
        {
            return new ServerUser
            {
                UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Password = password,
                Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret, ServerRoleId = serverRoleId, MailError = mailError
            };
        }

        public ServerUser Update(string username, string displayName) => this with { Username = username, DisplayName = displayName };

        public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

        public ServerUser Unlock(string password, string token, string cookieSecret) =>
            this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };

        public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
            this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

        public ServerUser ResetPassword(string password, string token, string cookieSecret) =>
            RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

        public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

        public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

        public ServerUser SetMailError(string mailError) => this with { MailError = mailError };

        public ServerUser Deactivate() => this with { MarkedAsDeleted = true };
    }
}
