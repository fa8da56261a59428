/*
 * Exception type derived from DatabaseException; each constructor forwards its message and any
 * inner exception unchanged to the base class.
 */
namespace SELVEREN.Common.Data
{
    using System;

    public class DatabaseFileNotFoundException : DatabaseException
    {
        public DatabaseFileNotFoundException(string message) : base(message)
        {
        }

        public DatabaseFileNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
