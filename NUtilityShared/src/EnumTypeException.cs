/*
 * Declares an exception type whose three constructors pass any message and inner exception
 * straight to the base Exception.
 */
using System;

namespace NUtility.Shared
{
    public class EnumTypeException : Exception
    {
        public EnumTypeException()
        {
        }

        public EnumTypeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, preserving its details.
        /// </summary>
        public EnumTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
