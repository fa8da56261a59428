/*
 * Round-trips a public Sample through the generic XmlSerializer to a file and to a stream. Output
 * carries namespace declarations by default and none when given an empty prefix-to-namespace
 * mapping.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using SELVEREN.Common.Serialization;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class SerializationTests
    {
        [Fact]
        public void FileAndStreamRoundTripsWithAndWithoutNamespaces()
        {
            var serializer = new XmlSerializer<Sample>();
            var empty = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace suppresses XmlSerializer's default
            // xsi and xsd declarations.
            empty.Add(string.Empty, string.Empty);
            var directory = Directory.CreateTempSubdirectory();
            try
            {
                var file = Path.Combine(directory.FullName, "sample.xml");
                serializer.Serialize(file, new Sample { Name = "North", Size = 3 });
                Assert.Contains("xmlns:xsi", File.ReadAllText(file));
                Assert.Equal(("North", 3), Read(serializer.Deserialize(file)));

                serializer.Serialize(file, new Sample { Name = "South", Size = 4 }, empty);
                Assert.DoesNotContain("xmlns", File.ReadAllText(file));
                Assert.Equal(("South", 4), Read(serializer.Deserialize(file)));
            }
            finally
            {
                // The recursive delete in finally removes the temporary directory even if an
                // assertion fails.
                directory.Delete(true);
            }

            var stream = new MemoryStream();
            serializer.Serialize(stream, new Sample { Name = "West", Size = 2 }, empty);
            Assert.DoesNotContain("xmlns", Encoding.UTF8.GetString(stream.ToArray()));
            // The stream stays open after Serialize, and writing leaves its position at the end,
            // so it must be rewound.
            stream.Position = 0;
            Assert.Equal(("West", 2), Read(serializer.Deserialize(stream)));
        }

        private static (string, int) Read(Sample sample) => (sample.Name, sample.Size);

        /// <summary>
        /// XmlSerializer needs a public type with a parameterless constructor and public read-write
        /// properties.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }
    }
}
