namespace NationalInstruments.VeriStand.Resources
{
    using System.Resources;

    /// <summary>
    /// The texts of the legacy VeriStand engine's error messages, which the editor replaces with its own.
    /// </summary>
    internal static class LegacyStrings
    {
        private static ResourceManager _resourceManager;

        private static ResourceManager ResourceManager => _resourceManager ??
            (_resourceManager = new ResourceManager("NationalInstruments.VeriStand.Resources.LegacyStrings", typeof(LegacyStrings).Assembly));

        /// <summary>
        /// The legacy engine's message for a deployment with an alias that is not mapped.
        /// </summary>
        internal static string UnmappedAliasMessage => ResourceManager.GetString(nameof(UnmappedAliasMessage));

        /// <summary>
        /// The legacy engine's message for a target that runs another gateway's system definition.
        /// </summary>
        internal static string TargetRunningConnectedToADifferentGatewayMessage => ResourceManager.GetString(nameof(TargetRunningConnectedToADifferentGatewayMessage));
    }

    /// <summary>
    /// Descriptions of the VeriStand palette items.
    /// </summary>
    internal static class LocalizedDescriptions
    {
    }
}
