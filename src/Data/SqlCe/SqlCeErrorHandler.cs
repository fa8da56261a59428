/*
 * Turns a SqlCeException into a matching DatabaseException subtype, always passing on the original
 * message and keeping the engine exception as the inner exception. The subtype is chosen from a
 * fixed set of NativeError codes. A native error of zero falls through to HResult-based matching,
 * which knows two codes. Anything else becomes a plain DatabaseException. GetDatabaseException
 * returns the result so callers can wrap it, and ThrowDatabaseException throws it.
 */
using System.Data.SqlServerCe;
using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeErrorHandler
    {
        public void ThrowDatabaseException(SqlCeException sqlCeException)
        {
            throw GetDatabaseException(sqlCeException);
        }

        public DatabaseException GetDatabaseException(SqlCeException sqlCeException)
        {
            switch (sqlCeException.NativeError)
            {
                case 0:
                    return ProcessSqlHResultError(sqlCeException);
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
                case 25016:
                    return new DuplicateRecordException(sqlCeException.Message, sqlCeException);
                case 25035:
                    return new DatabaseFileSharingException(sqlCeException.Message, sqlCeException);
                case 25037:
                    return new DiskFullForDatabaseException(sqlCeException.Message, sqlCeException);
                case 25046:
                    return new DatabaseFileNotFoundException(sqlCeException.Message, sqlCeException);
                case 25114:
                    return new DatabaseFileAlreadyExistsException(sqlCeException.Message, sqlCeException);
                default:
                    return new DatabaseException(sqlCeException.Message, sqlCeException);
            }
        }

        private DatabaseException ProcessSqlHResultError(SqlCeException sqlCeException)
        {
		    int result;
            // Casting to uint makes failure HRESULTs, which are negative as int, compare as large
            // unsigned values. The subtraction is done in long so it cannot overflow, and the
            // result is narrowed unchecked. Example: 0x80040E3F minus 0x80040000 leaves 0xE3F,
            // which is 3647 and maps to the table-already-exists case.
            if ((uint) sqlCeException.HResult > 0x80040000u)
            {
                result = unchecked ((int) (sqlCeException.HResult - 0x80040000L));
            }
            else
            {
                // A non-failure HRESULT loses only 0x40000, so 0x00040E37 yields 3639, the
                // does-not-exist case.
                result = sqlCeException.HResult - 0x40000;
            }

            switch (result)
            {
                case 3639:
                    return new DatabaseTableDoesNotExistException(sqlCeException.Message, sqlCeException);
                case 3647:
                    return new DatabaseTableAlreadyExistsException(sqlCeException.Message,
                                                                   sqlCeException);
                default:
                    return new DatabaseException(sqlCeException.Message, sqlCeException);
            }
        }
    }
}
