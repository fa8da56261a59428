using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SELVEREN.Common.Data.Schema
{
    /// <summary>
    /// This class represents a collection of schema updates that will will put the target database into the latest schema state.
    /// </summary>
    [System.Serializable]
    [XmlRoot(ElementName = "SchemaUpdateList", Namespace = "http://www.vendor.example/sahara/schemaupdatelist", IsNullable = false)]
    public class SchemaUpdateList
    {
        /// <summary>
        /// Gets or sets the schema updates.
        /// </summary>
        /// <value>
        /// The schema updates.
        /// </value>
        [XmlElement("SchemaUpdate")]
        public List<SchemaUpdate> SchemaUpdates { get; set; }

        /// <summary>
        /// Gets the collection of <see cref="SchemaUpdate"/> instances that will take the target database from its current <see cref="SchemaVersion"/> to the latest version.
        /// </summary>
        /// <param name="schemaVersion">The schema version.</param>
        /// <returns></returns>
        public IList<SchemaUpdate> GetUpdatePath(SchemaVersion schemaVersion)
        {
            var results = new List<SchemaUpdate>();

            var result = FindNextUpdate(schemaVersion);
            var initialVersion = schemaVersion;

            // Follows the chain of updates, each one's post-update version becoming the next one's
            // pre-update version, until no update starts at the current version. A cycle among the
            // updates would never end.
            while (result != null)
            {
                results.Add(result);
                initialVersion = result.PostUpdateVersion;
                result = FindNextUpdate(initialVersion);
            }

            return results;
        }

        private SchemaUpdate FindNextUpdate(SchemaVersion schemaVersion)
        {
            if (SchemaUpdates != null && SchemaUpdates.Count > 0)
                return SchemaUpdates.FirstOrDefault(s => s.PreUpdateVersion == schemaVersion);

            // A null or empty list gives an empty path, the same as a database that is already up
            // to date.
            return null;
        }

        #region Xml

        /// <summary>
        /// Serializes the specified file to and XML file.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="schemaUpdateList">The schema update list.</param>
        public static void Serialize(Stream stream, SchemaUpdateList schemaUpdateList)
        {
            var serializer = new XmlSerializer(typeof(SchemaUpdateList));
            var namespaces = new XmlSerializerNamespaces();
            // The default namespace is mapped for output only. These mappings do not change which
            // elements the serializer expects when reading.
            namespaces.Add("", "http://www.vendor.example/sahara/schemaupdate");
            namespaces.Add("scu", "http://www.vendor.example/sahara/schemaupdatelist");
            namespaces.Add("scv", "http://www.vendor.example/sahara/schemaversion");
            serializer.Serialize(stream, schemaUpdateList, namespaces);
        }

        /// <summary>
        /// Deserializes the specified input XML file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public static SchemaUpdateList Deserialize(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(SchemaUpdateList));
            return (SchemaUpdateList)serializer.Deserialize(stream);
        }

        #endregion
    }
}
