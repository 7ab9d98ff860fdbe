/*
 * Raised when a tag name breaks the tag naming rules.
 */
using System;

namespace Oblatix.CyveTor.Shared.Tags
{
    public class InvalidTagNameException : Exception
    {
        public InvalidTagNameException(string message) : base(message)
        {
        }
    }
}
