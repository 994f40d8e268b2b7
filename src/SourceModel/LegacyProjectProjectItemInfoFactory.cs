using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// A service that provides information about a source file content in the context of the Project Explorer.
    /// </summary>
    [BindsToKeyword(".nivsproj")]
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    public sealed class LegacyProjectProjectItemInfoFactory : EnvoyServiceFactory
    {
        /// <inheritdoc />
        protected override EnvoyService CreateService()
        {
            return new LegacyProjectProjectItemInfo();
        }

        /// <summary>
        /// Hides .nivsproj items in the Project Explorer; every other item behavior comes unchanged
        /// from the default service.
        /// </summary>
        private class LegacyProjectProjectItemInfo : ProjectItemInfoDefaultService
        {
            /// <inheritdoc />
            public override bool Hidden => true;
        }
    }
}
