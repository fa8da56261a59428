/*
 * Thrown by LicenseResponse when reply text cannot be loaded as XML, carrying the XmlException as
 * its inner exception, with the usual four exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SELVEREN.Common.Licensing
{
    public class LicenseResponseException : Exception
    {
        public LicenseResponseException()
        {
        }

        public LicenseResponseException(string message)
            : base(message)
        {
        }

        public LicenseResponseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected LicenseResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
