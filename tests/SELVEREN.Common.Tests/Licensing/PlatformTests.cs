/*
 * Tests Platform, a named and ordered type with a Default entry that subclasses extend with static
 * fields. The tests also check the message that LicenseServiceException builds from its status and
 * its check of the status range.
 */
using System;
using System.ComponentModel;
using SELVEREN.Common.Licensing;
using Xunit;

namespace SELVEREN.Common.Tests.Licensing
{
    public class PlatformTests
    {
        public class DevicePlatform : Platform
        {
            /// <summary>
            /// The test expects this static field, on a subclass whose constructor passes its own
            /// type to the base, to make "Handheld" a name that new Platform(...) accepts.
            /// </summary>
            public static readonly DevicePlatform Handheld = new DevicePlatform();

            private DevicePlatform() : base(typeof(DevicePlatform))
            {
            }
        }

        [Fact]
        public void PlatformsAreFoundByNameAndCompareByOrder()
        {
            var handheld = DevicePlatform.Handheld;

            Assert.Equal("Default", Platform.Default.ToString());
            Assert.Equal(Platform.Default, new Platform("Default"));
            Assert.Equal("Handheld", new Platform("Handheld").ToString());
            // Handheld is expected to sort after Default, and Default converts from index 0.
            Assert.True(handheld > Platform.Default && Platform.Default < handheld && handheld != Platform.Default);
            // Any platform compares greater than null.
            Assert.True(Platform.Default > null && Platform.Default.CompareTo(new Platform("Default")) == 0);
            Assert.Equal(Platform.Default, (Platform)0);
            // An unknown name throws InvalidEnumArgumentException, while casting an index that is
            // out of range throws IndexOutOfRangeException.
            Assert.Throws<InvalidEnumArgumentException>(() => new Platform("Toaster"));
            Assert.Throws<IndexOutOfRangeException>(() => (Platform)42);
        }

        [Fact]
        public void LicenseServiceExceptionMessagesFollowTheStatus()
        {
            Assert.Equal("The license service was unreachable", new LicenseServiceException(LicenseServiceException.StatusCodes.NetworkError).Message);
            // The constructor rejects a status outside the defined StatusCodes.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LicenseServiceException((LicenseServiceException.StatusCodes)99));
        }
    }
}
