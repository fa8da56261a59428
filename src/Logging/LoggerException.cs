/*
 * Base exception for the logging code with a settable ExceptionName. Both constructors set it to
 * "LoggerException", and subclasses overwrite it in their own constructors.
 */
using System;

namespace SELVEREN.Common.Logging
{
    public class LoggerException : Exception
    {
        public LoggerException(string message) : base(message)
        {
            ExceptionName = "LoggerException";
        }

        public LoggerException(string message, Exception innerException) : base(message, innerException)
        {
            ExceptionName = "LoggerException";
        }

        /// <summary>
        /// Public setter: any holder of the exception can change the name after it is thrown.
        /// </summary>
        public string ExceptionName { get; set; }
    }
}
