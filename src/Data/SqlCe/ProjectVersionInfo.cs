using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Serialization;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// This class represents the provisioned version information for the relevant features
    /// of a project at a specified root directory.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "ProjectVersionInfo", Namespace = "http://www.vendor.example/schema/projectversioninfo", IsNullable = false)]
    public class ProjectVersionInfo
    {
        #region Private static fields

        /// <summary>
        /// The .* match is greedy, so it runs from the first xmlns=" to the last quote before a
        /// name ending in projectversioninfo on the same line.
        /// </summary>
        private static string _rootNsRegex = "xmlns=\".*projectversioninfo\"";

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the provisioned version.
        /// </summary>
        /// <value>
        /// The provisioned version.
        /// </value>
        public SchemaVersion ProvisionedVersion { get; set; }
        /// <summary>
        /// Gets or sets the project version.
        /// </summary>
        /// <value>
        /// The project version.
        /// </value>
        public SchemaVersion ProjectVersion { get; set; }

        #endregion

        #region Equatable

        /// <summary>
        /// Operator for the equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(ProjectVersionInfo left, ProjectVersionInfo right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Operator for the inversed equality test.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator !=(ProjectVersionInfo left, ProjectVersionInfo right)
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
            if (obj.GetType() != typeof(ProjectVersionInfo))
                return false;

            return Equals((ProjectVersionInfo)obj);
        }
        
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((ProjectVersion != null ? ProjectVersion.GetHashCode() : 0)*397) ^ (ProvisionedVersion != null ? ProvisionedVersion.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="ProjectVersionInfo" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ProjectVersionInfo" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ProjectVersionInfo" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ProjectVersionInfo other)
        {
            if (ReferenceEquals(null, other)) 
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Versions are compared through object.Equals, so two null versions count as equal.
            return Equals(other.ProjectVersion, ProjectVersion) && Equals(other.ProvisionedVersion, ProvisionedVersion);
        }

        #endregion

        /// <summary>
        /// Serializes this project's provisioned version to the specified file path.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="filePath">The file path.</param>
        /// <exception cref="System.ArgumentNullException">
        /// serializer
        /// or
        /// filePath
        /// </exception>
        public void Serialize(ISerializer<ProjectVersionInfo> serializer, string filePath)
        {
            if (serializer == null)
                throw new ArgumentNullException("serializer");

            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            // Only the XML serializer path sets the fixed default namespace. Other serializers
            // write whatever they produce by default.
            var xmlSerializer = serializer as IXmlSerializer<ProjectVersionInfo>;

            if (xmlSerializer != null)
            {
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, "http://www.vendor.example/schema/projectversioninfo");
                xmlSerializer.Serialize(filePath, this, namespaces);
            }
            else
            {
                serializer.Serialize(filePath, this);
            }
        }

        /// <summary>
        /// Sanitizes the ProjectVersionInfo XML document.  Since this XML document is a candidate for being included in source control,
        /// this method rations changes in the version numbers of some elements by using uniform namespaces instead of the very volatile
        /// project namespaces, which would contain specific version info.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void Sanitize(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            string document;

            using (var reader = new StreamReader(filePath))
                document = reader.ReadToEnd();

            // An empty file is left as it is and not rewritten.
            if (string.IsNullOrEmpty(document))
                return;

            var sanitizedDocument = Regex.Replace(document, _rootNsRegex, "xmlns=\"http://www.vendor.example/schema/projectversioninfo\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // The file is written back only if the text changed, so an already sanitized file is
            // never touched.
            if (sanitizedDocument != document)
            {
                using (var writer = new StreamWriter(filePath, false))
                    writer.Write(sanitizedDocument);
            }
        }
    }
}
