using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// This object provides methods to allow us to check whether the application has a particular license feature for various requested functionality.
    /// </summary>
    public static class VeriStandLicenseHelpers
    {
        /// <summary>
        /// Returns true when the VeriStand feature to edit system definitions is available for use within the application based on license.
        /// </summary>
        /// <param name="host">The active composition host.</param>
        /// <returns></returns>
        public static bool LicensedToEditSystemDefinition(this ICompositionHost host)
        {
            return IsLicensed(host, VeriStandLicenseInfo.EditSystemDefinitionFeatureInfo);
        }

        /// <summary>
        /// Returns true when the VeriStand feature to deploy to a RT target is available for use within the application based on license.
        /// </summary>
        /// <param name="host">The active composition host.</param>
        /// <returns></returns>
        public static bool LicensedToDeployToRealTimeTarget(this ICompositionHost host)
        {
            return IsLicensed(host, VeriStandLicenseInfo.DeployToRealTimeTargetFeatureInfo);
        }

        /// <summary>
        /// A feature counts as licensed when its status equals the application's overall license
        /// status, not when it reaches some fixed value.
        /// </summary>
        private static bool IsLicensed(this ICompositionHost host, Licensing.FeatureInfo featureInfo)
        {
            // The feature set is fetched from the host on every check, so nothing about the
            // license is cached between calls.
            var applicationFeatureSet = host.GetSharedExportedValue<IApplicationFeatureSet>();
            var veristandEssentialsLicense = applicationFeatureSet.CheckApplicationLicenseStatus();

            return applicationFeatureSet.CheckFeatureLicenseStatus(featureInfo) == veristandEssentialsLicense;
        }
    }
}
