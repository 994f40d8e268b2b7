/*
 * Supplies one shared VeriStandEnvoyService: Clone returns this factory itself, and CreateService
 * creates the service on its first call and returns that same instance afterward.
 */
using System.ComponentModel.Composition;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.ServiceModel
{
    [ExportEnvoyServiceFactory(typeof (NationalInstruments.SourceModel.Envoys.EnvoyService))]
    [BindsToModelDefinitionType("EnvoyManagerRootEnvoy")]
    [ImmediateBind]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VeriStandEnvoyServiceInitialization : ProjectEnvoyServiceFactory
    {
        public VeriStandEnvoyService VeriStandEnvoyService { get; private set; }
        
        public override IEnvoyServiceFactory Clone() => this;

        protected override EnvoyService CreateService()
        {
            return VeriStandEnvoyService ?? (VeriStandEnvoyService = new VeriStandEnvoyService());
        }
    }
}
