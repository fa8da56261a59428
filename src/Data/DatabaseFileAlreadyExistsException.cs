/*
 * Exception type derived from DatabaseException; its two constructors pass a message, and
 * optionally an inner exception, unchanged to the base class.
 */
namespace SELVEREN.Common.Data
{
    using System;

    public class DatabaseFileAlreadyExistsException : DatabaseException
    {
        public DatabaseFileAlreadyExistsException(string message) : base(message)
        {
        }

        public DatabaseFileAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
