using System;
using System.Runtime.Serialization;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    // HRESULT ERRORS
    // Table already exists. = 3647
    public class DatabaseTableAlreadyExistsException : DatabaseException
    {
        public DatabaseTableAlreadyExistsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced by SqlCeErrorHandler for HResult result 3647.
        /// </summary>
        public DatabaseTableAlreadyExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // Object does not exist.
    public class DatabaseTableDoesNotExistException : DatabaseException
    {
        public DatabaseTableDoesNotExistException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for HResult result 3639.
        /// </summary>
        public DatabaseTableDoesNotExistException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // NATIVE_ERRORS
    // Can not insert value NULL into column {0}, table '{1}'; column does not permit nulls.
    public class NullColumnInvalidException : DatabaseException
    {
        public NullColumnInvalidException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25005.
        /// </summary>
        public NullColumnInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // Database-level parameter specified is invalid.
    public class InvalidDatabaseParameterException : DatabaseException
    {
        public InvalidDatabaseParameterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25008.
        /// </summary>
        public InvalidDatabaseParameterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // Specified path is invalid.
    public class InvalidDatabasePathException : DatabaseException
    {
        public InvalidDatabasePathException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25009.
        /// </summary>
        public InvalidDatabasePathException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // File name is invalid.
    public class InvalidDatabaseFileNameException : DatabaseException
    {
        public InvalidDatabaseFileNameException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25010.
        /// </summary>
        public InvalidDatabaseFileNameException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // 0x80040efc(25016) 'Violation of PRIMARY KEY constraint. Cannot insert duplicate key.'
    public class DuplicateRecordException : DatabaseException
    {
        public DuplicateRecordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25016, with the engine exception as inner.
        /// </summary>
        public DuplicateRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // INSERT/UPDATE record causes FOREIGN KEY constraint [constraint name] to be violated.
    public class ForeignKeyConstraintException : DatabaseException
    {
        public ForeignKeyConstraintException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25025.
        /// </summary>
        public ForeignKeyConstraintException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // The PRIMARY KEY values of all records must be unique. Check your PRIMARY KEY and make sure that there is no repetition in any of its values.
    public class PrimaryKeyConstraintException : DatabaseException
    {
        public PrimaryKeyConstraintException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25026, a separate type from DuplicateRecordException.
        /// </summary>
        public PrimaryKeyConstraintException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // Unknown database file type specified.
    public class UnknownDatabaseFileFormatException : DatabaseException
    {
        public UnknownDatabaseFileFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25011.
        /// </summary>
        public UnknownDatabaseFileFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // The disk is full.
    public class DiskFullForDatabaseException : DatabaseException
    {
        public DiskFullForDatabaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25037.
        /// </summary>
        public DiskFullForDatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // A server has sessions opend and data shared on the database file.
    public class DatabaseFileSharingException : DatabaseException
    {
        public DatabaseFileSharingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Produced for native error 25035.
        /// </summary>
        public DatabaseFileSharingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown by LoadSchema when a single schema query fails. The message holds the trimmed query,
    /// and the inner exception is the mapped DatabaseException.
    /// </summary>
    public class SqlCeSchemaUpdateException : DatabaseException
    {
        public SqlCeSchemaUpdateException()
        {
        }

        public SqlCeSchemaUpdateException(string message)
            : base(message)
        {
        }

        public SqlCeSchemaUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Standard serialization constructor, needed so the exception can be deserialized.
        /// </summary>
        protected SqlCeSchemaUpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
