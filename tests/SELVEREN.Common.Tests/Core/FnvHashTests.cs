/*
 * Checks FnvHash's FNV-1a results against known 32- and 64-bit values, with bytes returned most
 * significant first so their hex matches the usual written form, and checks that null input yields
 * null.
 */
using System;
using System.Text;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class FnvHashTests
    {
        [Theory]
        [InlineData("a", "e40c292c", "af4109c24dcff56a")]
        [InlineData("foobar", "bf9cf968", "85cb633a1db29fb2")]
        public void ComputesPublishedFnv1aValuesMostSignificantByteFirst(string text, string hash32, string hash64)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            Assert.Equal(hash32, Convert.ToHexString(FnvHash.Compute32(bytes)).ToLowerInvariant());
            Assert.Equal(hash64, Convert.ToHexString(FnvHash.Compute64(bytes)).ToLowerInvariant());
        }

        [Fact]
        public void NullGivesNullAndWiderSizesGiveTheirWidth()
        {
            Assert.Null(FnvHash.Compute32(null));
            // Widths are in bits, so 128 gives 16 bytes and 1024 gives 128.
            Assert.Equal(16, FnvHash.Compute128(new byte[] { 1 }).Length);
            Assert.Equal(128, FnvHash.Compute1024(new byte[] { 1 }).Length);
        }
    }
}
