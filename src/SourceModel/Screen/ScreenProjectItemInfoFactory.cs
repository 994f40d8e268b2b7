using NationalInstruments.Composition;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// An envoy factory of <see cref="ScreenProjectItemInfoService" />
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [BindsToModelDefinitionType(ScreenModel.ElementName, VeriStandConstants.NamespaceUri)]
    public class ScreenProjectItemInfoServiceFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates an instance of envoy service
        /// </summary>
        /// <returns>An envoy service</returns>
        protected override EnvoyService CreateService()
        {
            // Created through the host rather than with new.
            return this.Host.CreateInstance<ScreenProjectItemInfoService>();
        }
    }
}
