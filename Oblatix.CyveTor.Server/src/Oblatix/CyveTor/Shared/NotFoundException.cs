using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Answered with 404 and the message.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
