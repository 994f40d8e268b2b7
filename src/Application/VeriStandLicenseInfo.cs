/*
 * Supplies the licensing identity that VeriStand hands to the licensing provider. It gives the
 * application name, prefix and version, plus the core component and package licenses. It also
 * exposes two optional feature descriptors. Each descriptor pairs a package identifier with a
 * feature name, and all of them use ProductVersion.LicenseVersion so checks follow the product
 * version.
 */
using System.Collections.Generic;
using NationalInstruments.Licensing;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// License info for VeriStand Design
    /// </summary>
    public class VeriStandLicenseInfo : ILicenseInfo
    {
        /// <summary>
        /// The CorePackageIdentifier
        /// </summary>
        public const string CorePackageIdentifier = "{9DA30851-B031-490F-864D-114FE79F5BC8}";

        /// <summary>
        /// Feature name paired with CorePackageIdentifier in CoreComponentLicense.
        /// </summary>
        private const string CoreFeature = "VStand_Core";

        /// <summary>
        /// The EditSystemDefinitionPackageIdentifier
        /// </summary>
        public const string EditSystemDefinitionPackageIdentifier = "{788DE06F-C3E3-4527-94F8-4AF0ED8558EF}";

        /// <summary>
        /// Feature name paired with EditSystemDefinitionPackageIdentifier in
        /// EditSystemDefinitionFeatureInfo.
        /// </summary>
        private const string EditSystemDefinitionFeature = "VStand_Xplr";

        /// <summary>
        /// The DeployToRealTimeTargetFeatureIdentifier
        /// </summary>
        public const string DeployToRealTimeTargetFeatureIdentifier = "{98AD39CF-BFA0-4698-8345-F0F520A9CBE1}";

        /// <summary>
        /// Feature name paired with DeployToRealTimeTargetFeatureIdentifier in
        /// DeployToRealTimeTargetFeatureInfo.
        /// </summary>
        private const string DeployToRealTimeTargetFeature = "VStand_Dply";

        /// <inheritdoc />
        public string ApplicationName => "VeriStand";

        /// <inheritdoc />
        public string ApplicationPrefix => "VStand";

        /// <inheritdoc />
        public string ApplicationVersion => ProductVersion.LicenseVersion;

        /// <summary>
        /// Created once per process as a static instance, unlike the core license properties below,
        /// which build a new object on every access.
        /// </summary>
        public static FeatureInfo EditSystemDefinitionFeatureInfo { get; } = new FeatureInfo(
                EditSystemDefinitionPackageIdentifier,
                EditSystemDefinitionFeature,
                ProductVersion.LicenseVersion);

        /// <summary>
        /// Same shape as EditSystemDefinitionFeatureInfo, using the deploy-to-target identifier and
        /// feature name.
        /// </summary>
        public static FeatureInfo DeployToRealTimeTargetFeatureInfo { get; } = new FeatureInfo(
            DeployToRealTimeTargetFeatureIdentifier,
            DeployToRealTimeTargetFeature,
            ProductVersion.LicenseVersion);

        /// <inheritdoc />
        public IEnumerable<ComponentLicenseInformation> AuxiliaryComponentLicenses => System.Linq.Enumerable.Empty<ComponentLicenseInformation>();

        /// <inheritdoc />
        public IEnumerable<PackageLicenseInformation> AuxiliaryPackageLicenses => System.Linq.Enumerable.Empty<PackageLicenseInformation>();

        /// <inheritdoc />
        public ComponentLicenseInformation CoreComponentLicense => new ComponentLicenseInformation(CoreFeature, CorePackageIdentifier, ProductVersion.LicenseVersion);

        /// <inheritdoc />
        public PackageLicenseInformation CorePackageLicense => new PackageLicenseInformation(ProductVersion.FamilyId, ProductVersion.LicenseVersion, LicenseRequestType.AlwaysCheckout);
    }
}
