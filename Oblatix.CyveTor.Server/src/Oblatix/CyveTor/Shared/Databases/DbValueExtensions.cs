using System;

namespace Oblatix.CyveTor.Shared.Databases
{
    public static class DbValueExtensions
    {
        /// <summary>
        /// Converts a value read from the database, whatever integer type it came as.
        /// </summary>
        public static int AsInt32(this object value)
        {
            return Convert.ToInt32(value);
        }
    }
}
