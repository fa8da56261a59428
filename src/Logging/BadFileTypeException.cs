/*
 * Logger exception whose constructors set ExceptionName to "BadFileTypeException", replacing the
 * value the base constructor wrote just before.
 */
using System;

namespace SELVEREN.Common.Logging
{
    public sealed class BadFileTypeException : LoggerException
    {
        public BadFileTypeException(string message) : base(message)
        {
            ExceptionName = "BadFileTypeException";
        }

        public BadFileTypeException(string message, Exception innerException) : base(message, innerException)
        {
            ExceptionName = "BadFileTypeException";
        }
    }
}
