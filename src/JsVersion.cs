/*
 * Represents a product version as major, minor and patch plus a build type and build number, all
 * decoded from the fourth part of an assembly or file version. That fourth part is read in bands
 * of 10000. 20000–29999 is alpha, 30000–39999 is beta, and 40000–49999 or any negative value is
 * release. Everything else is development. The band offset is subtracted to get the build number.
 * SemanticVersion renders the result as text such as 1.2.3-beta.12, and Equals and GetHashCode
 * compare all five parts.
 */
using System;

namespace SELVEREN.Common
{
    public class JsVersion
    {
        public JsVersion(int major, int minor, int patch, BuildType buildType, int buildNumber)
        {
            Major       = major;
            Minor       = minor;
            Patch       = patch;
            BuildType   = buildType;
            BuildNumber = buildNumber;

            // Negative parts are clamped to zero, so a System.Version whose unset Build reads -1
            // yields Patch 0.
            if (Major < 0)
            {
                Major = 0;
            }

            if (Minor < 0)
            {
                Minor = 0;
            }

            if (Patch < 0)
            {
                Patch = 0;
            }

            if (BuildNumber < 0)
            {
                BuildNumber = 0;
            }
        }

        public int BuildNumber { get; }

        public BuildType BuildType { get; }

        public int Major { get; }

        public int Minor { get; }

        public int Patch { get; }

        public string SemanticVersion
        {
            get
            {
                var rootVersion = $"{Major}.{Minor}.{Patch}";

                switch (BuildType)
                {
                    case BuildType.Development:
                        return rootVersion + $"-dev.{BuildNumber}";
                    case BuildType.Alpha:
                        return rootVersion + $"-alpha.{BuildNumber}";
                    case BuildType.Beta:
                        return rootVersion + $"-beta.{BuildNumber}";
                    case BuildType.Release:
                        return rootVersion;
                    default:
                        // Only reached for a BuildType value outside the four named cases, for
                        // example one cast from an integer.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public System.Version Version => new System.Version(Major, Minor, Patch, BuildNumber);

        public static JsVersion FromAssemblyVersion(System.Version version)
        {
            // An assembly version without a fourth part has Revision -1, which decodes as a
            // release build whose number the constructor clamps to 0.
            var buildType   = GetBuildType(version.Revision);
            var buildNumber = GetBuildNumber(version.Revision);

            return new JsVersion(version.Major, version.Minor, version.Build, buildType, buildNumber);
        }

        public static JsVersion FromFileVersion(System.Reflection.Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // Reads the Win32 file version resource of the file the assembly was loaded from, not
            // the assembly version.
            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);  
            return FromFileVersionInfo(fileVersionInfo);
        }

        public static JsVersion FromFileVersionInfo(System.Diagnostics.FileVersionInfo fileVersionInfo)
        {
            var buildType   = GetBuildType(fileVersionInfo.FilePrivatePart);
            var buildNumber = GetBuildNumber(fileVersionInfo.FilePrivatePart);

            return new JsVersion(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, buildType, buildNumber);
        }

        private static int GetBuildNumber(int assemblyBuildNumber)
        {
            // Example: 30012 falls in the beta band and returns 12; 10005 and 55000 fall through
            // to the last check and return 5 and 45000; values below 10000 are returned unchanged.
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return assemblyBuildNumber - 20000;
            }
            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return assemblyBuildNumber - 30000;
            }
            if (assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000)
            {
                return assemblyBuildNumber - 40000;
            }

            if (assemblyBuildNumber >= 10000)
            {
                return assemblyBuildNumber - 10000;
            }

            return assemblyBuildNumber;
        }

        private static BuildType GetBuildType(int assemblyBuildNumber)
        {
            // Uses the same bands as GetBuildNumber; 10000–19999 and anything from 50000 up are
            // not listed here and end as development.
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return BuildType.Alpha;
            }

            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return BuildType.Beta;
            }

            if ((assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000) ||
                assemblyBuildNumber < 0)
            {
                return BuildType.Release;
            }

            return BuildType.Development;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived instance never equals a base
            // JsVersion even with equal parts.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((JsVersion)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 397 wrap on overflow instead of throwing in
            // a checked build context.
            unchecked
            {
                var hashCode = BuildNumber;
                hashCode = (hashCode * 397) ^ (int)BuildType;
                hashCode = (hashCode * 397) ^ Major;
                hashCode = (hashCode * 397) ^ Minor;
                hashCode = (hashCode * 397) ^ Patch;
                return hashCode;
            }
        }

        /// <summary>
        /// Expects a non-null argument; the public Equals screens out null before calling it.
        /// </summary>
        protected bool Equals(JsVersion other)
        {
            return BuildNumber == other.BuildNumber && BuildType == other.BuildType && Major == other.Major && Minor == other.Minor && Patch == other.Patch;
        }
    }
}
