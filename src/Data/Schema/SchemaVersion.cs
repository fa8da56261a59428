using System;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common.Data.Schema
{
    /// <summary>
    /// This class represents a version of a schema or database by specifying its major and minor versions.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "SchemaVersion", Namespace = "http://www.vendor.example/sahara/schemaversion", IsNullable = false)]
    public class SchemaVersion : IComparable
    {
        #region Public static properties

        /// <summary>
        /// A default constant for an empty schema version with a version of (0.0).
        /// </summary>
        public static SchemaVersion Empty = new SchemaVersion(0, 0);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaVersion" /> class.
        /// </summary>
        public SchemaVersion()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaVersion"/> class.
        /// </summary>
        /// <param name="major">The major version.</param>
        /// <param name="minor">The minor version.</param>
        public SchemaVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        [XmlAttribute]
        public int Major { get; set; }
        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        [XmlAttribute]
        public int Minor { get; set; }

        /// <summary>
        /// Gets the fully qualified version of this schema version, including the version separator, i.e <code>1_0</code>.
        /// </summary>
        /// <param name="count">Specify 1 to get the major version exclusively; otherwise, any other value will yield the major and minor versions.</param>
        /// <returns></returns>
        public string ToString(int count)
        {
            // Values below 0 are treated as 1 and values above 2 as 2. A count of 0 falls through
            // to the major and minor form. For example, version 3.4 gives "3" for 1 and "3_4" for
            // 0, 2 or 5.
            if (count < 0)
                count = 1;
            else if (count > 2)
                count = 2;

            if (count == 1)
                return Major.ToString();

            return Major.ToString() + "_" + Minor;
        }

        #region Equatable

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(SchemaVersion other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return other.Major == Major && other.Minor == Minor;
        }
        
        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) 
                return false;
            if (ReferenceEquals(this, obj)) 
                return true;
            if (obj.GetType() != typeof(SchemaVersion)) 
                return false;

            return Equals((SchemaVersion)obj);
        }
        
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Major times 397, then XOR with Minor. For example, 2.1 gives 794 ^ 1 = 795.
            unchecked { return (Major*397) ^ Minor; }
        }

        #endregion

        #region Value comparison

        #region Static comparison operators

        /// <summary>
        /// Operator for the equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(SchemaVersion left, SchemaVersion right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Operator for the inversed equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator !=(SchemaVersion left, SchemaVersion right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Operator for the less than test
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator <(SchemaVersion left, SchemaVersion right)
        {
            // A null left operand throws a NullReferenceException here, while a null right operand
            // compares as smaller.
            return left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Operator for the greater than test
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator >(SchemaVersion left, SchemaVersion right)
        {
            return left.CompareTo(right) > 0;
        }
        
        /// <summary>
        /// Operator for the less than or equal to test
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator <=(SchemaVersion left, SchemaVersion right)
        {
            // Equality is tested separately through Equals, so two null operands count as equal
            // only if the < test is not reached first.
            return (left < right) || (left == right);
        }

        /// <summary>
        /// Operator for the greater than or equal to test
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator >=(SchemaVersion left, SchemaVersion right)
        {
            return (left > right) || (left == right);
        }

        #endregion

        /// <summary>
        /// Compares to another SchemaVersion instance.
        /// </summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            var other = obj as SchemaVersion;

            if (other == null)
                throw new ArgumentException("The specified object is not a SchemaVersion");

            // Major is compared first and Minor only breaks ties. So 1.10 is greater than 1.9,
            // because the parts are compared as numbers.
            var majorCompare = Major.CompareTo(other.Major);

            if (majorCompare != 0)
                return majorCompare;

            return Minor.CompareTo(other.Minor);
        }

        #endregion
    }
}
