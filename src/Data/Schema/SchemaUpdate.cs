using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SELVEREN.Common.Data.Schema
{
    /// <summary>
    /// This class represents a complete set of SQl statements that will take the target database/schema from its current version to a new version.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "SchemaUpdate", Namespace = "http://www.vendor.example/schemaupdate", IsNullable = false)]
    public class SchemaUpdate
    {
        private const string SchemaFileExtension = ".txt";
        private const string StatementSeparator = @"^[ \t]*GO[ \t]*\r?$";

        private readonly string _schemaPrefix;
        private readonly string _schemaUpdaterPrefix;
        private IList<string> _schema;
        private IPostSchemaUpdateFinalizer _finalizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaUpdate"/> class, for the XmlSerializer.
        /// </summary>
        public SchemaUpdate()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaUpdate"/> class.
        /// </summary>
        /// <param name="preUpdateVersion">The pre update version.</param>
        /// <param name="postUpdateVersion">The post update version.</param>
        /// <param name="schemaPrefix">The schema prefix.</param>
        /// <param name="schemaUpdaterPrefix">The schema updater prefix.</param>
        public SchemaUpdate(SchemaVersion preUpdateVersion, SchemaVersion postUpdateVersion, string schemaPrefix, string schemaUpdaterPrefix)
        {
            _schemaPrefix = schemaPrefix;
            _schemaUpdaterPrefix = schemaUpdaterPrefix;
            PreUpdateVersion = preUpdateVersion;
            PostUpdateVersion = postUpdateVersion;
        }

        public SchemaUpdate(SchemaVersion preUpdateVersion, SchemaVersion postUpdateVersion, string schema, IPostSchemaUpdateFinalizer finalizer)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            PreUpdateVersion = preUpdateVersion;
            PostUpdateVersion = postUpdateVersion;
            // The schema text is split on each line that holds "GO" alone. Case matters, and each
            // piece keeps the text around it, including any newlines.
            _schema = Regex.Split(schema, StatementSeparator, RegexOptions.Multiline | RegexOptions.Compiled);
            _finalizer = finalizer;
        }

        public SchemaUpdate(SchemaVersion preUpdateVersion, SchemaVersion postUpdateVersion, string schema) : this(preUpdateVersion, postUpdateVersion, schema, (IPostSchemaUpdateFinalizer)null)
        {
            
        }

        /// <summary>
        /// Gets or sets the post update version.
        /// </summary>
        /// <value>
        /// The post update version.
        /// </value>
        public SchemaVersion PostUpdateVersion { get; set; }
        /// <summary>
        /// Gets or sets the pre update version.
        /// </summary>
        /// <value>
        /// The pre update version.
        /// </value>
        public SchemaVersion PreUpdateVersion { get; set; }

        /// <summary>
        /// Gets all of the individual statements for this schema update. An SQL "GO" line separates each individual statement.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">
        /// The schema cannot be found.
        /// or
        /// The schema was not found at the specified resource path.
        /// </exception>
        public IList<string> GetSchema()
        {
            // There is no embedded schema and no resource prefix, so there is nowhere to load the
            // schema from.
            if (_schema == null && string.IsNullOrEmpty(_schemaPrefix))
                throw(new InvalidOperationException("The schema cannot be found."));

            if (_schema != null)
                return _schema;

            // The resource name is built from the post-update version. For example, prefix
            // "App.Schema" and version 2.1 give "App.Schema.M2.V2_1.txt".
            var resourcePath = _schemaPrefix + ".M" + PostUpdateVersion.ToString(1) + ".V" + PostUpdateVersion.ToString(2) + SchemaFileExtension;

            using (var schemaFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
            {
                if (schemaFileStream == null)
                    throw (new InvalidOperationException("The schema was not found at the specified resource path."));

                using (var reader = new StreamReader(schemaFileStream))
                    return Regex.Split(reader.ReadToEnd(), StatementSeparator, RegexOptions.Multiline | RegexOptions.Compiled).ToList();
            }
        }

        /// <summary>
        /// Returns the <see cref="IPostSchemaUpdateFinalizer"/> that represents this <see cref="SchemaUpdate"/>.  It will be located based on the PostUpdateVersion.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Could not find the post schema update finalizer.</exception>
        public IPostSchemaUpdateFinalizer GetPostSchemaUpdateFinalizer()
        {
            // If there is no finalizer and no prefix to find one by, the method returns null
            // rather than throwing. Callers must treat null as meaning no post-update step.
            if (_finalizer == null && string.IsNullOrEmpty(_schemaUpdaterPrefix))
                return null;

            if (_finalizer != null)
                return _finalizer;

            // The type name is built from the post-update version. For example, prefix
            // "App.Updaters" and version 2.1 give "App.Updaters.Update2_1".
            var postSchemaUpdateFinalizerName = _schemaUpdaterPrefix + ".Update" + PostUpdateVersion.Major + "_" + PostUpdateVersion.Minor;
            var finalizerType = Type.GetType(postSchemaUpdateFinalizerName);

            if (finalizerType != null)
                return Activator.CreateInstance(finalizerType) as IPostSchemaUpdateFinalizer;

            throw (new InvalidOperationException("Could not find the post schema update finalizer."));
        }

        #region Equatable

        /// <summary>
        /// Operator for the equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(SchemaUpdate left, SchemaUpdate right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Operator for the inversed equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator !=(SchemaUpdate left, SchemaUpdate right)
        {
            return !Equals(left, right);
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
            // The exact type must match, so a subclass never equals a SchemaUpdate even if its
            // versions are the same.
            if (obj.GetType() != typeof (SchemaUpdate))
                return false;

            return Equals((SchemaUpdate) obj);
        }
        
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((PreUpdateVersion != null ? PreUpdateVersion.GetHashCode() : 0)*397) ^
                       (PostUpdateVersion != null ? PostUpdateVersion.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="SchemaUpdate" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SchemaUpdate" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="SchemaUpdate" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(SchemaUpdate other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Two updates are equal when their version pair is equal. The schema text and the
            // finalizer are not compared.
            return Equals(other.PreUpdateVersion, PreUpdateVersion) && Equals(other.PostUpdateVersion, PostUpdateVersion);
        }

        #endregion
    }
}
