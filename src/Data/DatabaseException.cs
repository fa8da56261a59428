namespace SELVEREN.Common.Data
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The base exception that is thrown when a read request for a database fails (Sqlite or SqlServer).
    /// </summary>
    public class DatabaseException : Exception
    {
        /// <summary>
        /// Base for all database errors here, so callers can catch DatabaseException once.
        /// </summary>
        public DatabaseException()
        {
        }

        public DatabaseException(string message) : base(message)
        {
        }

        public DatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor; subclasses without it cannot be deserialized across domains.
        /// </summary>
        protected DatabaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
