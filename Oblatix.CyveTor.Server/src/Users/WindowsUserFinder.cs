/*
 * Resolves Windows accounts into WindowsUser objects by name or by SID, translating between
 * NTAccount and SecurityIdentifier so each result holds both forms. Every user created here gets
 * GetDisplayNameAsync as its display-name lookup. That lookup queries the local machine and then
 * the domain on a separate task, logging errors and returning null.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Windows;

namespace Oblatix.CyveTor.Server.Users
{
    [SupportedOSPlatform("windows")]
    public class WindowsUserFinder : IWindowsUserFinder
    {
        public WindowsUser? Find(string username)
        {
            // A bare name such as "someuser" becomes "<machine NetBIOS domain>\someuser". Names
            // already containing a backslash or "@" are used as typed.
            string usernameToFind = username.Contains('\\') || username.Contains('@')
                ? username // local machine alias \ username or email address
                : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username;

            try
            {
                NTAccount account = new NTAccount(usernameToFind);

                var identity = account.Translate(typeof(SecurityIdentifier));

                return FindByIdentityReference(identity);
            }
            catch (SystemException)
            {
                // Translate failures, including IdentityNotMappedException for unknown names,
                // derive from SystemException and are reported here as not found.
                return null;
            }
        }

        public WindowsUser? FindBySecurityId(string securityIdentifier)
        {
            // An invalid SID string throws from this constructor and is not caught in this method.
            var sid = new SecurityIdentifier(securityIdentifier);

            return FindByIdentityReference(sid);
        }

        public Task<string?> GetDisplayNameAsync(string securityIdentifier, CancellationToken cancellationToken)
        {
            // The directory queries are synchronous, so they run on a task. The token given to
            // StartNew only keeps the task from starting if it is already cancelled.
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        // The machine's accounts are searched first, and the domain only when the
                        // machine yields no display name.
                        foreach (var context in new[] {ContextType.Machine, ContextType.Domain})
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            string? displayName = GetDisplayName(securityIdentifier, context);

                            cancellationToken.ThrowIfCancellationRequested();

                            if (displayName != null)
                            {
                                return displayName;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The OperationCanceledException from ThrowIfCancellationRequested is also
                        // caught here, so a cancelled lookup is logged and completes with null
                        // instead of faulting.
                        ApplicationLog.WriteError(exception);
                    }
                    return null;
                },
                cancellationToken);
        }

        private static string? GetDisplayName(string securityIdentifier, ContextType contextType)
        {
            try
            {
                using (var context = new PrincipalContext(contextType))
                {
                    using UserPrincipal? userPrincipal = UserPrincipal.FindByIdentity(context, securityIdentifier);
                    if (userPrincipal != null)
                    {
                        return userPrincipal.DisplayName;
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors for one context are logged and treated as not found, so the loop in
                // GetDisplayNameAsync moves on to the next context.
                ApplicationLog.WriteError(exception);
            }

            return null;
        }

        private WindowsUser? FindByIdentityReference(IdentityReference windowsSid)
        {
            try
            {
                IdentityReference windowsName = windowsSid.Translate(typeof(NTAccount));

                return new WindowsUser(
                    windowsSid.ToString(),
                    windowsName.Value,
                    GetDisplayNameAsync);
            }
            catch (IdentityNotMappedException)
            {
                // A SID with no account mapping yields null. Other translation errors propagate to
                // the caller.
                return null;
            }
        }
    }
}
