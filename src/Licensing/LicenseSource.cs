/*
 * Enums for the license server choice, the activation outcome, the allowed upgrade level and the
 * license state. Each member takes an implicit value from 0 in declared order, so reordering
 * changes any stored or compared numbers.
 */
namespace SELVEREN.Common.Licensing
{
    public enum LicenseSource
    {
        Production,
        Development
    }

    public enum ActivationResult
    {
        Success,
        InvalidSerialNumber,
        MultipleActivations,
        Error,
        InvalidUnlockCode,
        Expired
    }

    public enum AllowedUpgradeLevel
    {
        Major,
        Minor,
        Hotfix
    }

    public enum LicenseState
    {
        Active,
        NotLicensed,
        Expired,
        InvalidSerialNumber
    }
}
