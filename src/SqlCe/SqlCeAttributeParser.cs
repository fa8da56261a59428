/*
 * Turns column values read as object into typed values, mapping DBNull to a fixed fallback for
 * each type: an empty string, zero, false, DateTime.MinValue, an empty byte array or a null Guid.
 */
using System;

namespace SELVEREN.Common.SqlCe
{
    public class SqlCeAttributeParser
    {
        /// <summary>
        /// A value that is neither DBNull nor a string gives null through the as cast instead of
        /// throwing, so callers can receive null as well as the empty string.
        /// </summary>
        public string GetStringFromAttribute(object stringAttribute)
        {
            if (stringAttribute == DBNull.Value)
            {
                return string.Empty;
            }

            return stringAttribute as string;
        }

        /// <summary>
        /// This cast unboxes, so the value must be a boxed int exactly; a boxed short or long
        /// throws InvalidCastException rather than being converted. The same holds for the short,
        /// double, DateTime, Guid and bool methods.
        /// </summary>
        public int GetIntFromAttribute(object intAttribute)
        {
            if (intAttribute == DBNull.Value)
            {
                return 0;
            }

            return (int)intAttribute;
        }

        public short GetShortFromAttribute(object shortAttribute)
        {
            if (shortAttribute == DBNull.Value)
            {
                return 0;
            }

            return (short)shortAttribute;
        }

        public double GetDoubleFromAttribute(object doubleAttribute)
        {
            if (doubleAttribute == DBNull.Value)
            {
                return 0.0;
            }

            return (double)doubleAttribute;
        }

        public DateTime GetDateTimeFromAttribute(object dateTimeAttribute)
        {
            if (dateTimeAttribute == DBNull.Value)
            {
                // MinValue stands for a missing date, so a stored value equal to it can't be told
                // apart from DBNull.
                return DateTime.MinValue;
            }

            return (DateTime)dateTimeAttribute;
        }

        public byte[] GetByteArrayFromAttribute(object byteArrayAttribute)
        {
            if (byteArrayAttribute == DBNull.Value)
            {
                return new byte[0];
            }

            return byteArrayAttribute as byte[];
        }

        /// <summary>
        /// The nullable return keeps a missing Guid distinct from Guid.Empty.
        /// </summary>
        public Guid? GetGuidFromAttribute(object guidAttribute)
        {
            if (guidAttribute == DBNull.Value)
            {
                return null;
            }

            return (Guid)guidAttribute;
        }

        public bool GetBooleanFromAttribute(object booleanAttribute)
        {
            if (booleanAttribute == DBNull.Value)
            {
                return false;
            }

            return (bool)booleanAttribute;
        }
    }
}
