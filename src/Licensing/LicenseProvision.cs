/*
 * Holds the outcome of a license check: its state, the registration number, the optional server
 * reply and the platform, with the generic subclass adding the license object itself.
 * LicenseProvider builds these, and the non-generic base lets code read the state without knowing
 * the license type.
 */
namespace SELVEREN.Common.Licensing
{
    public class LicenseProvision
    {
        public LicenseProvision(LicenseState licenseState, string registrationNumber, LicenseResponse serverResponse, Platform platform)
        {
            LicensePlatform = platform;
            LicenseState = licenseState;
            ServerResponse = serverResponse;
            RegistrationNumber = registrationNumber;
        }

        public LicenseState LicenseState { get; protected set; }
        public LicenseResponse ServerResponse { get; protected set; }
        public string  RegistrationNumber { get; protected set; }
        public Platform LicensePlatform { get; protected set; }
    }

    public class LicenseProvision<T> : LicenseProvision where T : License, new()
    {
        /// <summary>
        /// The shorter constructors pass a null server response; this one also uses
        /// Platform.Default.
        /// </summary>
        public LicenseProvision(T license, LicenseState licenseState, string registrationNumber)
            : this (license, licenseState, registrationNumber, null, Platform.Default)
        {
        }

		public LicenseProvision(T license, LicenseState licenseState, string registrationNumber, Platform licensePlatform)
            : this(license, licenseState, registrationNumber, null, licensePlatform)
        {
        }

        public LicenseProvision (T license, LicenseState licenseState, string registrationNumber, LicenseResponse serverResponse, Platform licensePlatform) : base(licenseState, registrationNumber, serverResponse, licensePlatform)
        {
            License = license;
        }

        public T License { get; private set; }
    }
}
