/*
 * Registers a factory that gives system definition envoys a referenced file service, bound through
 * the export and model definition attributes at weight 1.
 */
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// The referenced file service factory for the <see cref="SystemDefinitionEnvoy"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IReferencedFileService))]
    [BindsToModelDefinitionType(SystemDefinitionDefinition.ElementName, "http://www.ni.com/VeriStand")]
    [Weight(1)]
    public class SystemDefinitionReferencedFileServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            // Each call creates a separate service instance.
            return new SystemDefinitionReferencedFileService();
        }
    }
}
