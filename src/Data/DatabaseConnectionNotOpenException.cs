/*
 * Exception type derived from DatabaseException, built from a message and optionally an inner
 * exception, both passed unchanged to the base class.
 */
namespace SELVEREN.Common.Data
{
    using System;

    public class DatabaseConnectionNotOpenException : DatabaseException
    {
        public DatabaseConnectionNotOpenException(string message) : base(message)
        {
        }

        public DatabaseConnectionNotOpenException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
