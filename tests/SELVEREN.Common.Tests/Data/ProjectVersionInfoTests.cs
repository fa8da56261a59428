/*
 * Checks that a ProjectVersionInfo written through the generic XmlSerializer puts one fixed
 * namespace on its root element and reads back equal. It also checks that Sanitize rewrites a root
 * namespace that carries a version segment to that fixed namespace. Equality is tested through ==,
 * != and Assert.Equal, including two default instances. Each test works inside a TempDirectory
 * that is disposed when the test ends.
 */
using System;
using System.IO;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SqlCe;
using SELVEREN.Common.IO;
using SELVEREN.Common.Serialization;
using Xunit;

namespace SELVEREN.Common.Tests.Data
{
    public class ProjectVersionInfoTests
    {
        /// <summary>
        /// The exact attribute text expected on the root element; both tests build their expected
        /// file contents from it.
        /// </summary>
        private const string FixedNamespace = "xmlns=\"http://www.vendor.example/schema/projectversioninfo\"";

        [Fact]
        public void SerializeWritesTheFixedNamespaceAndReadsBackEqual()
        {
            using var temp = TempDirectory.Create();
            string file = temp.GetFile("xml");
            var info = new ProjectVersionInfo { ProjectVersion = new SchemaVersion(2, 1), ProvisionedVersion = new SchemaVersion(1, 0) };
            var serializer = new XmlSerializer<ProjectVersionInfo>();

            info.Serialize(serializer, file);

            Assert.Contains("<ProjectVersionInfo " + FixedNamespace + ">", File.ReadAllText(file));
            var read = serializer.Deserialize(file);
            // == and != are asserted separately, so both operators are covered and not only
            // Equals.
            Assert.True(read == info);
            Assert.False(read != info);
            // This differs from info only in the unset ProvisionedVersion, which shows that
            // property takes part in equality.
            Assert.NotEqual(info, new ProjectVersionInfo { ProjectVersion = new SchemaVersion(2, 1) });
            Assert.Equal(new ProjectVersionInfo(), new ProjectVersionInfo());
        }

        [Fact]
        public void SanitizeRewritesAVersionedRootNamespaceAndLeavesACleanFileUntouched()
        {
            using var temp = TempDirectory.Create();
            string versioned = temp.GetFile("xml"), clean = temp.GetFile("xml");
            File.WriteAllText(versioned, "<ProjectVersionInfo xmlns=\"http://www.vendor.example/v4.2/projectversioninfo\" />");
            File.WriteAllText(clean, "<ProjectVersionInfo " + FixedNamespace + " />");
            var past = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The clean file gets a known past write time, so the last assertion can tell whether
            // Sanitize rewrote it.
            File.SetLastWriteTimeUtc(clean, past);

            ProjectVersionInfo.Sanitize(versioned);
            ProjectVersionInfo.Sanitize(clean);

            // Only the namespace changes; the element name and the self-closing form stay as
            // written.
            Assert.Equal("<ProjectVersionInfo " + FixedNamespace + " />", File.ReadAllText(versioned));
            Assert.Equal(past, File.GetLastWriteTimeUtc(clean));
        }
    }
}
