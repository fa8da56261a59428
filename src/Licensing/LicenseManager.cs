/*
 * Keeps an ordered list of license providers and treats the first one whose stored provision is
 * active as the current license. Demo mode is reported only while no provider holds an active
 * provision. The provider list is created on the first AddLicenseProvider call. Until then,
 * GetActiveLicenseProvision returns null and GetLicenseProviders returns null, unless a subclass
 * sets LicenseProviders itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        private readonly Platform _currentPlatform;
        private bool _demoEnabled;

        public LicenseManager()
        {
            // The platform is fixed when the object is built; subclasses change it by overriding
            // GetCurrentPlatform.
            _currentPlatform = Platform.Default;
        }

        protected List<LicenseProvider> LicenseProviders { get; set; }

        public bool DemoEnabled
        {
            get
            {
                // Setting true is not enough: every read asks all providers again, and the result
                // turns false as soon as any of them has an active provision.
                return _demoEnabled && GetActiveLicenseProvision() == null;
            }
            set
            {
                _demoEnabled = value;
            }
        }

        public Platform DemoPlatform { get; set; }

        #region ILicenseManager Members

        public void AddLicenseProvider(LicenseProvider licenseProvider)
        {
            if (LicenseProviders == null)
            {
                LicenseProviders = new List<LicenseProvider>();
            }
            LicenseProviders.Add(licenseProvider);
        }

        public LicenseProvision GetActiveLicenseProvision()
        {
            if (LicenseProviders == null)
            {
                return null;
            }
            // Providers are asked in the order they were added, and the first active provision
            // wins. Select is lazy, so providers after the match are never asked for their
            // provision.
            return
                LicenseProviders.Select(provider => provider.GetStoredProvision()).FirstOrDefault(
                    provision => provision != null && provision.LicenseState == LicenseState.Active);
        }

        public IList GetLicenseProviders()
        {
            // This hands out the live list, so callers that add to or clear it change what
            // GetActiveLicenseProvision sees.
            return LicenseProviders;
        }

        public virtual Platform GetCurrentPlatform()
        {
            return _currentPlatform;
        }

        #endregion
    }
}
