/*
 * Translates a SqlCeException into the DatabaseException hierarchy, always keeping the original
 * message and passing the SqlCeException as the inner exception. NativeError picks the type first.
 * A NativeError of 0 falls back to matching on HResult, and any code that matches nothing gives a
 * plain DatabaseException. ThrowDatabaseException is the throwing form used inside catch blocks,
 * while GetDatabaseException only builds the exception and returns it.
 */
using System.Data.SqlServerCe;
using SELVEREN.Common.SqlCe.Exceptions;

namespace SELVEREN.Common.SqlCe
{
    public class SqlCeErrorHandler
    {
        public void ThrowDatabaseException(SqlCeException sqlCeException)
        {
            // Never returns normally, so callers may treat a call as the end of their catch block.
            throw GetDatabaseException(sqlCeException);
        }

        public DatabaseException GetDatabaseException(SqlCeException sqlCeException)
        {
            switch (sqlCeException.NativeError)
            {
                // With no native code the choice is made from HResult instead.
                case 0:
                    return ProcessSqlHResultError(sqlCeException);
                case 25016:
                    return new DuplicateRecordException(sqlCeException.Message, sqlCeException);
                case 25005:
                    return new NullColumnInvalidException(sqlCeException.Message, sqlCeException);
                case 25008:
                    return new InvalidDatabaseParameterException(sqlCeException.Message, sqlCeException);
                case 25009:
                    return new InvalidDatabasePathException(sqlCeException.Message, sqlCeException);
                case 25010:
                    return new InvalidDatabaseFileNameException(sqlCeException.Message, sqlCeException);
                case 25025:
                    return new ForeignKeyConstraintException(sqlCeException.Message, sqlCeException);
                case 25026:
                    return new PrimaryKeyConstraintException(sqlCeException.Message, sqlCeException);
                case 25011:
                    return new UnknownDatabaseFileFormatException(sqlCeException.Message, sqlCeException);
                case 25046:
                    return new DatabaseFileNotFoundException(sqlCeException.Message, sqlCeException);
                case 25035:
                    return new DatabaseFileSharingException(sqlCeException.Message, sqlCeException);
                case 25114:
                    return new DatabaseFileAlreadyExistsException(sqlCeException.Message, sqlCeException);
                case 25037:
                    return new DiskFullForDatabaseException(sqlCeException.Message, sqlCeException);
            }

            // Any nonzero NativeError not listed above ends up here as the base type.
            return new DatabaseException(sqlCeException.Message, sqlCeException);
        }

        private DatabaseException ProcessSqlHResultError(SqlCeException sqlCeException)
        {
            int hResult;
            // The unsigned cast makes negative HResults compare as large values. For example,
            // HResult 0x80040E37 is above the base, and subtracting the base leaves 0xE37 = 3639,
            // which selects DatabaseTableDoesNotExistException.
            if (unchecked((uint) sqlCeException.HResult) > 0x80040000u)
            {
                // The subtraction is done in long. For example, -2147217865 - 2147745792 =
                // -4294963657, which wraps to 3639 when cast back to int.
                hResult = unchecked((int) (sqlCeException.HResult - 0x80040000L));
            }
            else
            {
                // Values at or below the base, including exactly 0x80040000, lose only 0x40000.
                // For example, 0x40E3F gives 0xE3F = 3647, which selects
                // DatabaseTableAlreadyExistsException.
                hResult = unchecked(sqlCeException.HResult - 0x40000);
            }

            switch (hResult)
            {
                case 3639:
                    return new DatabaseTableDoesNotExistException(sqlCeException.Message, sqlCeException);
                case 3647:
                    return new DatabaseTableAlreadyExistsException(sqlCeException.Message, sqlCeException);
                default:
                    return new DatabaseException(sqlCeException.Message, sqlCeException);
            }
        }
    }
}
