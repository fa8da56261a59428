/*
 * Tests LocalLicenseProvider with a licence file in a fresh temp folder, LicenseServer over
 * RefusingHttpServer, and TestRegistrationProvider. The tests check that stored licences without a
 * valid unlock code stay unlicensed and that a wrong unlock code is refused on activation. They
 * also check how server error codes become licence states and activation results without a file
 * being written, and that no update request goes out without a serial number.
 */
using System;
using System.IO;
using SELVEREN.Common.Licensing;
using Xunit;

namespace SELVEREN.Common.Tests.Licensing
{
    public sealed class LocalLicenseProviderTests : IDisposable
    {
        private readonly string _directory = Directory.CreateTempSubdirectory("licence").FullName;
        private readonly RefusingHttpServer _http = new RefusingHttpServer();
        private readonly LocalLicenseProvider<TestLicense> _provider;

        public LocalLicenseProviderTests()
        {
            // The licence file is not created here, and the first test reads from it before
            // anything is saved.
            _provider = new LocalLicenseProvider<TestLicense>(Path.Combine(_directory, "licence.xml"), new LicenseServer(_http), new TestRegistrationProvider());
        }

        public void Dispose() => Directory.Delete(_directory, true);

        [Fact]
        public void StoredLicencesWithoutAValidUnlockCodeAreNotLicensed()
        {
            var manager = new LicenseManager { DemoEnabled = true };
            manager.AddLicenseProvider(_provider);

            // With no file saved, the stored licence still carries the registration number from
            // the provider.
            Assert.Equal(LicenseState.NotLicensed, _provider.GetStoredLicenseProvision().LicenseState);
            Assert.Equal("ABCD1234EFGH5678", _provider.GetStoredLicense().RegistrationNumber);

            // After saving with unlock code "00000000", the licence read back has an empty unlock
            // code and the state stays NotLicensed.
            _provider.SaveLicense(new TestLicense { SerialNumber = "SER-1", UnlockCode = "00000000" });
            Assert.Equal(LicenseState.NotLicensed, _provider.GetStoredLicenseProvision().LicenseState);
            Assert.Equal(string.Empty, _provider.GetStoredLicense().UnlockCode);

            // The manager finds no active provision from this provider, and DemoEnabled stays
            // true.
            Assert.Null(manager.GetActiveLicenseProvision());
            Assert.True(manager.DemoEnabled);
        }

        [Fact]
        public void ActivatingWithAWrongUnlockCodeIsRefused()
        {
            Assert.Equal(ActivationResult.InvalidUnlockCode, _provider.ActivateLicense(new TestLicense(), "00000000", DateTime.Now.AddYears(1)));
        }

        [Theory]
        [InlineData(4, LicenseState.NotLicensed, ActivationResult.Error)]
        [InlineData(3, LicenseState.InvalidSerialNumber, ActivationResult.InvalidSerialNumber)]
        [InlineData(99, LicenseState.NotLicensed, ActivationResult.Error)]
        public void CloudRequestsFollowTheServersRefusal(int errorCode, LicenseState state, ActivationResult activation)
        {
            _http.ErrorCode = errorCode;

            Assert.Equal(state, _provider.GetCloudLicenseProvision("SER-1").LicenseState);
            Assert.Equal(activation, _provider.ActivateLicense(new TestLicense { SerialNumber = "SER-1" }, new Version(1, 0)));
            // None of these refusals writes a licence file.
            Assert.False(File.Exists(Path.Combine(_directory, "licence.xml")));
        }

        [Fact]
        public void NoSoftwareUpdateWithoutASerialNumber()
        {
            Assert.Null(_provider.GetAvailableSoftwareUpdate(new Version(1, 0), AllowedUpgradeLevel.Major));
            // No post is made at all when the licence has no serial number.
            Assert.Equal(0, _http.Posts);
        }
    }
}
