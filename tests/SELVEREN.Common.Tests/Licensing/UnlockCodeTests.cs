/*
 * Checks unlock-code handling in the licensing classes: both validators must refuse a wrong code,
 * a short code and null for the same identifier, Decrypt must reject input of the wrong length,
 * and a level embedded into a code must be extracted again unchanged.
 */
using System;
using SELVEREN.Common.Licensing;
using Xunit;

namespace SELVEREN.Common.Tests.Licensing
{
    public class UnlockCodeTests
    {
        [Theory]
        [InlineData("00000000")]
        [InlineData("0000")]
        [InlineData(null)]
        public void ValidatorsRefuseWrongShortAndNullCodes(string code)
        {
            Assert.False(ActivationValidator.IsUnlockCodeValid("ABCD1234EFGH5678", code));
            Assert.False(new UniqueIdRegistrationProvider("ABCD", "salt").IsUnlockCodeValid("ABCD1234EFGH5678", code));
        }

        [Fact]
        public void DecryptRefusesWrongLength()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new CryptoSharp().Decrypt("0123456789ABCDEF"));
        }

        [Fact]
        public void LevelEmbeddedInTextIsExtractedAgainAndBadTextIsRefused()
        {
            var key = CryptoSharp.EmbedLevelIntoUnlockCode("ABCDEFGH", 300);

            Assert.True(CryptoSharp.TryExtractUnlockCodeAndLevel(key, out var text, out var level));
            Assert.Equal(("ABCDEFGH", 300), (text, level));
            Assert.False(CryptoSharp.TryExtractUnlockCodeAndLevel("XYZ", out text, out level));
            // A failed extraction resets the out values to null and -1 rather than keeping the
            // results of the earlier call.
            Assert.Equal((null, -1), (text, level));
        }
    }
}
