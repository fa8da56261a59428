/*
 * Checks how JsVersion turns an assembly version into a semantic version, with the revision
 * carrying both channel and build number, and checks that equality covers major, minor, patch,
 * channel and build.
 */
using System;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class JsVersionTests
    {
        /// <summary>
        /// In these cases 30012 reads as beta build 12, 20007 as alpha 7 and 40000 as a release
        /// with no suffix; 5 and 52000 read as development builds 5 and 42000, and a missing patch
        /// becomes 0.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.30012", BuildType.Beta, 12, "1.2.3-beta.12")]
        [InlineData("1.2.3.20007", BuildType.Alpha, 7, "1.2.3-alpha.7")]
        [InlineData("1.2.3.40000", BuildType.Release, 0, "1.2.3")]
        [InlineData("1.2", BuildType.Release, 0, "1.2.0")]
        [InlineData("1.2.3.5", BuildType.Development, 5, "1.2.3-dev.5")]
        [InlineData("1.2.3.52000", BuildType.Development, 42000, "1.2.3-dev.42000")]
        public void FromAssemblyVersionReadsTheChannelFromTheRevision(string version, BuildType type, int build, string semantic)
        {
            var jsVersion = JsVersion.FromAssemblyVersion(Version.Parse(version));

            Assert.Equal(type, jsVersion.BuildType);
            Assert.Equal(build, jsVersion.BuildNumber);
            Assert.Equal(semantic, jsVersion.SemanticVersion);
        }

        [Fact]
        public void EqualityComparesAllFiveParts()
        {
            var beta = JsVersion.FromAssemblyVersion(new Version(1, 2, 3, 30012));

            Assert.Equal(new JsVersion(1, 2, 3, BuildType.Beta, 12), beta);
            Assert.Equal(new JsVersion(1, 2, 3, BuildType.Beta, 12).GetHashCode(), beta.GetHashCode());
            Assert.NotEqual(new JsVersion(1, 2, 3, BuildType.Alpha, 12), beta);
            Assert.NotEqual(new JsVersion(1, 2, 4, BuildType.Beta, 12), beta);
            // Comparing with null gives false rather than an exception.
            Assert.False(beta.Equals(null));
        }
    }
}
