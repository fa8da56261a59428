/*
 * Declares the remote license service and two status enums for its results.
 */
namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// Provides access to the remote license cloud service.
    /// </summary>
    public interface ILicenseCloud
    {
        /// <summary>
        /// Activates the license for the given application version.
        /// </summary>
        LicenseResponse ActivateLicense(License license, string registrationNumber, System.Version version);

        /// <summary>
        /// Activates the license with the given serial number.
        /// </summary>
        LicenseResponse ActivateLicense(License license, string registrationNumber, string serialNumber);

        /// <summary>
        /// The plugin variant below takes the host serial and registration as well as the plugin's
        /// own.
        /// </summary>
        LicenseResponse GetLicenseInfoFromServer(string serialNumber, string registrationNumber);

        /// <summary>
        /// licenseSource picks between the production and development servers, as named in
        /// LicenseSource.
        /// </summary>
        SoftwareVersionResponse GetSoftwareVersionInfoFromServer(string serialNumber, string registrationNumber,
            LicenseSource licenseSource);

        LicenseResponse GetPluginLicenseInfoFromServer(string serialNumber,
            string registrationNumber, string pluginSerial, string pluginRegistrationNumber);
    }

    /// <summary>
    /// The values jump in groups (1 to 7, 16 to 17, and 32 upward), so new members must not reuse a
    /// gap value already taken. The members from Error to ServerUnavailable share names and numbers
    /// with LicenseServerPostResult, so an int cast maps one to the other. MissingRegistrationInfo
    /// exists only here.
    /// </summary>
    public enum LicenseCloudRequestStatus
    {
        Error = -1,
        NoError = 0,
        NoSerialNumber = 1,
        SerialNumberToBig = 2,
        SerialNumberInvalid = 3,
        SerialNumberNotRegistered = 4,
        LicenseExpired = 5,
        SerialNumberNotActivatedForThisDevice = 6,
        WarningInstalledSerialNumOnMoreThanOneDevice = 7,
        SerialNumberIsBlank = 16,
        RegistrationNumberIsBlank = 17,
        SerialNumberNotValid = 32,
        TimedOut = 33,
        ServerUnavailable = 34,
        MissingRegistrationInfo = 35,
    }

    /// <summary>
    /// It has no MissingRegistrationInfo, so casting 35 into this enum gives an unnamed value.
    /// </summary>
    public enum LicenseServerPostResult
    {
        Error = -1,
        NoError = 0,
        NoSerialNumber = 1,
        SerialNumberToBig = 2,
        SerialNumberInvalid = 3,
        SerialNumberNotRegistered = 4,
        LicenseExpired = 5,
        SerialNumberNotActivatedForThisDevice = 6,
        WarningInstalledSerialNumOnMoreThanOneDevice = 7,
        SerialNumberIsBlank = 16,
        RegistrationNumberIsBlank = 17,
        SerialNumberNotValid = 32,
        TimedOut = 33,
        ServerUnavailable = 34,
    }
}
