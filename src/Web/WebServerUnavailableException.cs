/*
 * Exception type with the usual constructor set: empty, message, message with inner exception, and
 * the protected serialization constructor used when the exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace SELVEREN.Common.Web
{
    public class WebServerUnavailableException : Exception
    {
        public WebServerUnavailableException()
        {
        }

        public WebServerUnavailableException(string message)
            : base(message)
        {
        }

        public WebServerUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected WebServerUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
