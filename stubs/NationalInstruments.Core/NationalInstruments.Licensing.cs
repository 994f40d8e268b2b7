// Stand-in for the NI License Manager (namespace NationalInstruments.Licensing): written from the plug-in's callers; not NI code.
// There is no licence manager here, so this stand-in ALWAYS REFUSES: the application licence and every feature are reported
// as not licensed. Nothing (no key, setting, environment variable, file or date) changes that.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.Licensing
{
    public enum LicenseRequestType
    {
        AlwaysCheckout,
        CheckoutIfAvailable
    }

    /// A licensed feature of a package: package identifier, feature name and licence version.
    public sealed partial class FeatureInfo
    {
        public FeatureInfo(string packageIdentifier, string featureName, string version)
        {
            PackageIdentifier = packageIdentifier;
            FeatureName = featureName;
            Version = version;
        }

        public string PackageIdentifier { get; }
        public string FeatureName { get; }
        public string Version { get; }
        public override string ToString() => FeatureName;
    }

    public sealed partial class ComponentLicenseInformation
    {
        public ComponentLicenseInformation(string featureName, string packageIdentifier, string version)
        {
            FeatureName = featureName;
            PackageIdentifier = packageIdentifier;
            Version = version;
        }

        public string FeatureName { get; }
        public string PackageIdentifier { get; }
        public string Version { get; }
        public override string ToString() => FeatureName;
    }

    public sealed partial class PackageLicenseInformation
    {
        public PackageLicenseInformation(string familyId, string version, LicenseRequestType requestType)
        {
            FamilyId = familyId;
            Version = version;
        }

        public string FamilyId { get; }
        public string Version { get; }
    }

    /// What an application tells the licence manager about its licences.
    public partial interface ILicenseInfo
    {
        string ApplicationName { get; }
        string ApplicationPrefix { get; }
        string ApplicationVersion { get; }
        IEnumerable<ComponentLicenseInformation> AuxiliaryComponentLicenses { get; }
        IEnumerable<PackageLicenseInformation> AuxiliaryPackageLicenses { get; }
        ComponentLicenseInformation CoreComponentLicense { get; }
        PackageLicenseInformation CorePackageLicense { get; }
    }

    /// The outcome of one licence check. Each check gives a new object, and statuses compare by reference (== is not
    /// overloaded), so two refusals never compare equal: "feature status == application status" cannot pass by refusing both.
    public sealed partial class LicenseStatus
    {
        private LicenseStatus(bool isLicensed, string featureName, string message)
        {
            IsLicensed = isLicensed;
            FeatureName = featureName;
            Message = message;
        }

        internal static LicenseStatus Refused(string featureName) =>
            new LicenseStatus(false, featureName, string.Format(CultureInfo.InvariantCulture,
                "The license for \"{0}\" was refused: no NI License Manager is available, so this feature is not licensed.", featureName));

        public bool IsLicensed { get; }

        /// The feature (licence name) that was checked.
        public string FeatureName { get; }

        /// A readable explanation naming the feature.
        public string Message { get; }

        public override string ToString() => Message;
    }

    /// Checks licences.
    public partial interface ILicensingProvider
    {
        ILicenseInfo LicenseInfo { get; }

        /// Checks the application's core licence (e.g. "VStand_Core").
        LicenseStatus CheckApplicationLicense();

        /// Checks a feature licence (e.g. "VStand_Dply").
        LicenseStatus CheckFeatureLicense(FeatureInfo feature);

        /// The feature name of the last licence that was refused, or null if none was checked yet.
        string LastRefusedFeature { get; }
    }

    /// The provider backed by the NI License Manager. Here the manager is absent: every check is refused.
    public sealed partial class NILicenseManagerLicensingProvider : ILicensingProvider
    {
        private readonly object _lock = new object();
        private string _lastRefusedFeature;

        internal NILicenseManagerLicensingProvider(ILicenseInfo licenseInfo)
        {
            LicenseInfo = licenseInfo ?? throw new ArgumentNullException(nameof(licenseInfo));
        }

        public ILicenseInfo LicenseInfo { get; }

        public string LastRefusedFeature
        {
            get { lock (_lock) return _lastRefusedFeature; }
        }

        public LicenseStatus CheckApplicationLicense() =>
            Refuse(LicenseInfo.CoreComponentLicense?.FeatureName ?? LicenseInfo.ApplicationPrefix + "_Core");

        public LicenseStatus CheckFeatureLicense(FeatureInfo feature) =>
            Refuse(feature?.FeatureName ?? throw new ArgumentNullException(nameof(feature)));

        private LicenseStatus Refuse(string featureName)
        {
            lock (_lock) _lastRefusedFeature = featureName;
            return LicenseStatus.Refused(featureName);
        }
    }

    public static partial class NILicenseManagerLicensingProviderHelper
    {
        public static ILicensingProvider CreateLicensingProvider(ILicenseInfo licenseInfo) => new NILicenseManagerLicensingProvider(licenseInfo);
    }

    /// Lets the user configure licensing interactively (activate, choose a licence server). Nothing can be configured here;
    /// it only reports what the provider refused.
    public sealed partial class InteractiveLicenseConfigurationManager
    {
        public InteractiveLicenseConfigurationManager(NILicenseManagerLicensingProvider licensingProvider)
        {
            LicensingProvider = licensingProvider ?? throw new ArgumentNullException(nameof(licensingProvider));
        }

        public NILicenseManagerLicensingProvider LicensingProvider { get; }
    }
}
