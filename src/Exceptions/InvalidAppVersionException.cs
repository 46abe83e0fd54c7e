/*
 * Declares an exception type that adds nothing of its own and only passes an optional message and
 * cause to Exception.
 */
using System;

namespace DravaRo.Client.Exceptions
{
    public class InvalidAppVersionException : Exception
    {
        public InvalidAppVersionException()
        {
        }

        public InvalidAppVersionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the triggering failure as InnerException.
        /// </summary>
        public InvalidAppVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
