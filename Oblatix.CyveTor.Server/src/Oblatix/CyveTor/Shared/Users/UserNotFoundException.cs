/*
 * Signals that a requested user does not exist; its message is always fixed.
 */
using System;

namespace Oblatix.CyveTor.Shared.Users
{
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException() : base("User not found.")
        {
        }
    }
}
