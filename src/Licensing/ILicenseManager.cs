/*
 * Contract for registering license providers, choosing the active license provision and reporting
 * the current platform, with a switchable demo mode tied to one platform.
 */
using System.Collections;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SELVEREN.Common.Licensing
{
    public interface ILicenseManager
    {
        bool DemoEnabled { get; set; }
        Platform DemoPlatform { get; set; }
        void AddLicenseProvider(LicenseProvider licenseInfo);
        LicenseProvision GetActiveLicenseProvision();
        IList GetLicenseProviders();
        Platform GetCurrentPlatform();
    }
}
