/*
 * Holds schema updates, each mapping a version before the update to a version after it. It chains
 * them into an upgrade path starting from a given version. It is also the XML root type, written
 * and read with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using SELVEREN.Common.Data.Schema;

namespace SELVEREN.Common.SqlCe.Schema
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SchemaUpdateList", Namespace = "http://schemas.example/sahara/schemaupdatelist", IsNullable = false)]
    public class SchemaUpdateList
    {
        #region Properties

        /// <summary>
        /// Each item is written as a SchemaUpdate element directly under the root, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement("SchemaUpdate")]
        public List<SchemaUpdate> SchemaUpdates { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns an enumerable that represents the path to get to the latest update.
        /// </summary>
        public IList<SchemaUpdate> GetUpdatePath(SchemaVersion schemaVersion)
        {
            var enumerable = new List<SchemaUpdate>();

            SchemaVersion currentVersion = schemaVersion;

            SchemaUpdate nextUpdate;
            // Each step looks up the update whose pre-update version equals the version reached so
            // far. Starting at A with updates A→B and B→C gives [A→B, B→C], and the loop stops
            // because nothing starts at C. An unknown starting version gives an empty list.
            while ((nextUpdate = FindNextUpdate(currentVersion)) != null)
            {
                enumerable.Add(nextUpdate);
                currentVersion = nextUpdate.PostUpdateVersion;
            }

            return enumerable;
        }

        private SchemaUpdate FindNextUpdate(SchemaVersion schemaVersion)
        {
            if ((SchemaUpdates != null) && (SchemaUpdates.Count > 0))
            {
                // When several updates share a pre-update version, the first one in list order is
                // chosen.
                return SchemaUpdates.FirstOrDefault(
                    s => 
                        s.PreUpdateVersion == schemaVersion);
            }

            return null;
        }

        #endregion Methods

        #region Document Member Functions
 
        public static void Serialize(Stream stream, SchemaUpdateList schemaUpdateList)
        {
            XmlSerializer serial = new XmlSerializer(typeof(SchemaUpdateList));

            // Prefix mappings apply only to the written XML; Deserialize does not use them.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "http://schemas.example/sahara/schemaupdate");
            ns.Add("scu", "http://schemas.example/sahara/schemaupdatelist");
            ns.Add("scv", "http://schemas.example/sahara/schemaversion");

            serial.Serialize(stream, schemaUpdateList, ns);
        }

        public static SchemaUpdateList Deserialize(Stream stream)
        {
            XmlSerializer serial = new XmlSerializer(typeof(SchemaUpdateList));

            return (SchemaUpdateList)serial.Deserialize(stream);
        }

        #endregion Document Member Functions
    }
}
