/*
 * Turns license-server replies and locally stored licenses into activation results, license
 * provisions and eligible software updates. Derived classes supply storage through
 * GetStoredLicense and SaveLicense, ILicenseCloud makes the server calls, and
 * IRegistrationProvider supplies this machine's registration number and checks unlock codes
 * against it. Activation either goes through the server or accepts an unlock code directly, and a
 * successful activation updates the license and saves it before returning. Update lookup loads the
 * stored provision, asks the server for the update list, then picks one update allowed by the
 * license state and upgrade level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common.Serialization;
using SELVEREN.Common.Updates;
using SELVEREN.Common.Web;

namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// Non-generic base so callers can get a stored provision without knowing the license type.
    /// </summary>
    public abstract class LicenseProvider
    {
        public abstract LicenseProvision GetStoredProvision();
    }

    /// <summary>
    /// T needs a parameterless constructor because the provider creates blank licenses with new T
    /// when none is stored or when the server answers for a serial with no existing license.
    /// </summary>
    public abstract class LicenseProvider<T> : LicenseProvider where T : License, new()
    {
        private readonly ILicenseCloud _licenseCloud;
        private readonly Platform _platform;

        protected readonly IRegistrationProvider _registrationProvider;

        protected LicenseProvider(ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider)
            : this(licenseCloud, registrationProvider, Platform.Default)
        {
        }

        /// <summary>
        /// licenseCloud is required; one XmlSerializer for T is created here and kept for derived
        /// classes.
        /// </summary>
        protected LicenseProvider(ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider, Platform platform)
        {
            if (licenseCloud == null)
            {
                throw new ArgumentNullException("licenseCloud");
            }
            _licenseCloud = licenseCloud;
            _registrationProvider = registrationProvider;
            _platform = platform;
            Serializer = new XmlSerializer<T>();
        }

        protected XmlSerializer<T> Serializer { get; private set; }

        /// <summary>
        /// Online activation: sends the license with this machine's registration number and the
        /// application version. The four serial-number statuses become InvalidSerialNumber, and any
        /// other status except NoError becomes Error and leaves the license unchanged and unsaved.
        /// </summary>
        public ActivationResult ActivateLicense(T license, System.Version version)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license");
            }

            LicenseResponse response = _licenseCloud.ActivateLicense(license, _registrationProvider.GetRegistrationNumber(), version);

            if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberInvalid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotValid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberToBig ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberIsBlank)
            {
                return ActivationResult.InvalidSerialNumber;
            }

            if (response.RequestResult.Status != LicenseCloudRequestStatus.NoError)
            {
                return ActivationResult.Error;
            }

            // Only a NoError reply reaches here: the license takes the server's expiration, unlock
            // code, part number and registration number and is saved before the result is chosen.
            license.UpdateFromLicenseResponse(response);
            SaveLicense(license);

            // ActivationCount comes from the reply's unitCount and is 0 when absent, so only a
            // count of 2 or more reports MultipleActivations.
            return response.ActivationCount > 1 ? ActivationResult.MultipleActivations : ActivationResult.Success;
        }

        /// <summary>
        /// Same status mapping and saving as the version overload, but the server call gets the
        /// tuple's Item1 and Item2 in place of this machine's registration number and the version.
        /// </summary>
        public ActivationResult ActivateLicense(T license, Tuple<string, string> parentProductRegistrationSerial)
        {
            if (license == null) {
                throw new ArgumentNullException("license");
            }

            LicenseResponse response = _licenseCloud.ActivateLicense(license, parentProductRegistrationSerial.Item1, parentProductRegistrationSerial.Item2);

            if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberInvalid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotValid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberToBig ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberIsBlank) {
                return ActivationResult.InvalidSerialNumber;
            }

            if (response.RequestResult.Status != LicenseCloudRequestStatus.NoError) {
                return ActivationResult.Error;
            }

            license.UpdateFromLicenseResponse(response);
            SaveLicense(license);

            return response.ActivationCount > 1 ? ActivationResult.MultipleActivations : ActivationResult.Success;
        }

        /// <summary>
        /// Offline activation: the registration provider checks the unlock code against this
        /// machine's registration number, with no server call.
        /// </summary>
        public ActivationResult ActivateLicense(T license, string unlockCode, DateTime? expirationDate)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license");
            }
            if (string.IsNullOrEmpty(unlockCode))
            {
                throw new ArgumentNullException("unlockCode");
            }
            if (!_registrationProvider.IsUnlockCodeValid(_registrationProvider.GetRegistrationNumber(), unlockCode))
            {
                return ActivationResult.InvalidUnlockCode;
            }

            // The code and expiration are saved even when the expiration has already passed, so a
            // later GetStoredLicenseProvision reports Expired rather than NotLicensed; a null
            // expiration gives Success.
            license.UnlockCode = unlockCode;
            license.Expiration = expirationDate;
            SaveLicense(license);

            return PastExpiry(expirationDate) ? ActivationResult.Expired : ActivationResult.Success;
        }

        /// <summary>
        /// Returns null without contacting the server when no serial number is stored. A null
        /// reply, a null request result or a ServerUnavailable status throws
        /// WebServerUnavailableException.
        /// </summary>
        public DownloadableSoftwareUpdate GetAvailableSoftwareUpdate(System.Version currentVersion, AllowedUpgradeLevel allowedUpgradeLevel, LicenseSource licenseSource)
        {
            // Uses the stored state without a server refresh, so eligibility rests on the locally
            // saved unlock code and expiration; when nothing is stored this call also saves a new
            // blank license.
            LicenseProvision<T> provision = GetStoredLicenseProvision();
            if (provision == null || provision.License == null || string.IsNullOrEmpty(provision.License.SerialNumber))
            {
                return null;
            }

            string registrationNumber = _registrationProvider.GetRegistrationNumber();
            SoftwareVersionResponse response = _licenseCloud.GetSoftwareVersionInfoFromServer(provision.License.SerialNumber, registrationNumber, licenseSource);
            
            if (response == null || response.RequestResult == null || response.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable)
            {
                throw new WebServerUnavailableException("The license server is unavailable.");
            }

            return FindEligibleUpdate(response.Updates, currentVersion, allowedUpgradeLevel, provision);
        }

        /// <summary>
        /// Uses the Production license source.
        /// </summary>
        public DownloadableSoftwareUpdate GetAvailableSoftwareUpdate(System.Version currentVersion, AllowedUpgradeLevel allowedUpgradeLevel)
        {
            return GetAvailableSoftwareUpdate(currentVersion, allowedUpgradeLevel, LicenseSource.Production);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber)
        {
            return GetCloudLicenseProvision(serialNumber, null, true);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, bool saveState)
        {
            return GetCloudLicenseProvision(serialNumber, null, saveState);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, T existingLicense)
        {
            return GetCloudLicenseProvision(serialNumber, existingLicense, true);
        }

        /// <summary>
        /// Builds a provision from the server reply alone; unlike the stored path, the unlock code
        /// is not checked against this machine here. ServerUnavailable throws, while unregistered
        /// or deactivated serials give NotLicensed with no license and no response attached.
        /// </summary>
        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, T existingLicense, bool saveState)
        {
            string registrationNumber = _registrationProvider.GetRegistrationNumber();
            LicenseResponse response = _licenseCloud.GetLicenseInfoFromServer(serialNumber, registrationNumber);

            if (response.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable)
            {
                throw new WebServerUnavailableException("The license server is unavailable.");
            }

            if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotRegistered ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice)
            {
                return new LicenseProvision<T>(null, LicenseState.NotLicensed, registrationNumber, _platform);
            }
            if (response.RequestResult.Status == LicenseCloudRequestStatus.NoError)
            {
                // An existing license is updated in place; otherwise a new T is created with the
                // serial. With saveState false the updated license is returned but not saved.
                T license = existingLicense ?? new T { SerialNumber = serialNumber };
                license.UpdateFromLicenseResponse(response);
                if (saveState)
                {
                    SaveLicense(license);
                }
                // The state comes from the reply's expiration date: Expired if it has passed,
                // otherwise Active, including when there is no expiration.
                return GetProvision(license, registrationNumber, response);
            }

            if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberInvalid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.NoSerialNumber ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberIsBlank ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberToBig) 
            {
                return new LicenseProvision<T>(null, LicenseState.InvalidSerialNumber, registrationNumber, response, _platform);
            }

            // Any other status, such as Error or TimedOut, gives NotLicensed but keeps the
            // response for the caller to inspect.
            return new LicenseProvision<T>(null, LicenseState.NotLicensed, registrationNumber, response, _platform);
        }

        public abstract T GetStoredLicense();

        public LicenseProvision<T> GetStoredLicenseProvision()
        {
            return GetStoredLicenseProvision(false);
        }

        public override LicenseProvision GetStoredProvision()
        {
            return GetStoredLicenseProvision();
        }

        /// <summary>
        /// Loads the stored license and derives its state, first syncing with the server when
        /// refreshLicense is true. The checks run in order: server deactivation, then the unlock
        /// code against this machine, then expiration, so an invalid code reports NotLicensed even
        /// when the date has also passed.
        /// </summary>
        public virtual LicenseProvision<T> GetStoredLicenseProvision(bool refreshLicense)
        {
            T license = GetStoredLicense();
            string registrationNumber = _registrationProvider.GetRegistrationNumber();

            // With no stored license or a blank serial, a fresh license carrying only the
            // registration number is saved over whatever was stored, and NotLicensed is returned.
            if (license == null || string.IsNullOrEmpty(license.SerialNumber))
            {
                T newLicense = new T {RegistrationNumber = registrationNumber};
                SaveLicense(newLicense);
                return new LicenseProvision<T>(newLicense, LicenseState.NotLicensed, registrationNumber, _platform);
            }

            LicenseResponse response = null;
            if (refreshLicense)
            {
                response = _licenseCloud.GetLicenseInfoFromServer(license.SerialNumber, registrationNumber);

                // A deactivated serial clears the stored unlock code, saving only when there was a
                // code to clear; the serial number is kept.
                if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotRegistered ||
                    response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice)
                {
                    // user has been de-activated
                    if (!string.IsNullOrEmpty(license.UnlockCode))
                    {
                        license.UnlockCode = string.Empty;
                        SaveLicense(license);
                    }
                    return new LicenseProvision<T>(license, LicenseState.NotLicensed, registrationNumber, response, _platform);
                }
                if (response.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable)
                {
                    throw new WebServerUnavailableException("The license server is unavailable.");
                }
                // Statuses other than these three, such as TimedOut or Error, leave the stored
                // license unchanged and fall through to the local checks, with the reply still
                // attached to the returned provision.
                if (response.RequestResult.Status == LicenseCloudRequestStatus.NoError)
                {
                    license.UpdateFromLicenseResponse(response);
                    SaveLicense(license);
                }
            }
            // An unlock code that does not match this machine's registration number is wiped and
            // saved, so the license reads as NotLicensed until it is activated again.
            if (string.IsNullOrEmpty(license.UnlockCode) || !_registrationProvider.IsUnlockCodeValid(registrationNumber, license.UnlockCode))
            {
                license.UnlockCode = string.Empty;
                SaveLicense(license);
                return new LicenseProvision<T>(license, LicenseState.NotLicensed, registrationNumber, response, _platform);
            }
            if (PastExpiry(license.Expiration))
            {
                return new LicenseProvision<T>(license, LicenseState.Expired, registrationNumber, response, _platform);
            }

            return new LicenseProvision<T>(license, LicenseState.Active, registrationNumber, response, _platform);
        }

        public abstract void SaveLicense(T license);

        private DownloadableSoftwareUpdate FindEligibleUpdate(IList<DownloadableSoftwareUpdate> updates, System.Version currentVersion, AllowedUpgradeLevel allowedUpgradeLevel, LicenseProvision<T> provision)
        {
            if (provision.LicenseState == LicenseState.NotLicensed ||
                provision.LicenseState == LicenseState.InvalidSerialNumber)
            {
                return null;
            }

            if (provision.LicenseState == LicenseState.Expired)
            {
                // if the license is expired then we can only download a hotfix
                return FindHotfixUpdate(updates, currentVersion);
            }

            DownloadableSoftwareUpdate eligibleUpdate = null;

            if (provision.LicenseState == LicenseState.Active)
            {
                switch (allowedUpgradeLevel)
                {
                    case AllowedUpgradeLevel.Major:
                        eligibleUpdate = FindMajorUpdate(updates, currentVersion) ??
                                            FindMinorUpdate(updates, currentVersion) ??
                                            FindHotfixUpdate(updates, currentVersion) ??
                                            FindBuildUpdate(updates, currentVersion);
                        break;
                    case AllowedUpgradeLevel.Minor:
                        eligibleUpdate = FindMinorUpdate(updates, currentVersion) ??
                                            FindHotfixUpdate(updates, currentVersion) ??
                                            FindBuildUpdate(updates, currentVersion);
                        break;
                    case AllowedUpgradeLevel.Hotfix:
                        eligibleUpdate = FindHotfixUpdate(updates, currentVersion) ??
                                            FindBuildUpdate(updates, currentVersion);
                        break;
                }

            }
            return eligibleUpdate;
        }

        /// <summary>
        /// Same major, minor and build with a higher Revision; the highest revision comes first, or
        /// null if there is none.
        /// </summary>
        private static DownloadableSoftwareUpdate FindBuildUpdate(IEnumerable<DownloadableSoftwareUpdate> updates, System.Version currentVersion)
        {
            return (from u in updates
                    where (u.Version.Major == currentVersion.Major ) &&
                            (u.Version.Minor == currentVersion.Minor) &&
                            (u.Version.Build == currentVersion.Build) &&
                            (u.Version.Revision > currentVersion.Revision)
                    orderby u.Version.Revision descending
                    select u).FirstOrDefault();
        }

        /// <summary>
        /// Same major and minor with a higher Build, newest first. A Version with fewer parts has
        /// -1 in the missing ones, so for a current version of 2.3 any 2.3.0 or later build counts
        /// as newer.
        /// </summary>
        private static DownloadableSoftwareUpdate FindHotfixUpdate(IEnumerable<DownloadableSoftwareUpdate> updates, System.Version currentVersion)
        {
            return (from u in updates
                    where (u.Version.Major == currentVersion.Major) &&
                            (u.Version.Minor == currentVersion.Minor) &&
                            (u.Version.Build > currentVersion.Build)
                    orderby u.Version.Build descending, u.Version.Revision descending
                    select u).FirstOrDefault();
        }

        /// <summary>
        /// Same major with a higher Minor, ordered so the newest minor, then build, then revision
        /// comes first.
        /// </summary>
        private static DownloadableSoftwareUpdate FindMinorUpdate(IEnumerable<DownloadableSoftwareUpdate> updates, System.Version currentVersion)
        {
            return (from u in updates
                    where	(u.Version.Major == currentVersion.Major) &&
                            (u.Version.Minor > currentVersion.Minor)
                    orderby u.Version.Minor descending, u.Version.Build descending, u.Version.Revision descending
                    select u).FirstOrDefault();
        }

        /// <summary>
        /// Any higher Major; the newest version across all four parts wins.
        /// </summary>
        private static DownloadableSoftwareUpdate FindMajorUpdate(IEnumerable<DownloadableSoftwareUpdate> updates, System.Version currentVersion)
        {
            return (from u in updates
                    where (u.Version.Major > currentVersion.Major)
                    orderby u.Version.Major descending, u.Version.Minor descending, u.Version.Build descending, u.Version.Revision descending
                    select u).FirstOrDefault();
        }

        private LicenseProvision<T> GetProvision(T license, string registrationNumber, LicenseResponse response)
        {
            return PastExpiry(response.ExpirationDate) ? new LicenseProvision<T>(license, LicenseState.Expired, registrationNumber, response, _platform) :
                                                         new LicenseProvision<T>(license, LicenseState.Active, registrationNumber, response, _platform);
        }

        /// <summary>
        /// A null expiry never expires. The current local time is compared with the stored value; a
        /// server date carries a midnight time, so the license counts as past expiry for the whole
        /// of its expiration day.
        /// </summary>
        private static bool PastExpiry(DateTime? expiry)
        {
            return expiry.HasValue && DateTime.Now > expiry.Value;
        }

        /// <summary>
        /// Builds two identifiers by putting each token in front of this machine's registration
        /// number with its first four characters removed, then returns the server's reply for the
        /// plugin without saving anything. The registration number must have at least four
        /// characters, or Substring throws.
        /// </summary>
        public LicenseResponse GetPluginUnlockCodeFromCloud(string pluginSerial, string pluginToken, string serial, string token)
        {
            string registrationNumber = _registrationProvider.GetRegistrationNumber().Substring(4);
            string pluginregNum = pluginToken + registrationNumber;
            string regNum = token + registrationNumber;

            LicenseResponse result = _licenseCloud.GetPluginLicenseInfoFromServer(serial, regNum, pluginSerial, pluginregNum);
            return result;
        }
    }
}
