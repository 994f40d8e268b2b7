/*
 * Registers, through its attributes, the factory that gives the project data manager's root item
 * an IProjectItemInfo service with context menu support, and each CreateService call returns a new
 * VeriStandRootProjectItemInfoService.
 */
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Factory to provide envoys of VeriStandRootItemInfoService type for root item. 
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    [BindsToModelDefinitionType("NationalInstruments.ProjectExplorer.Modeling.ProjectDataManager")]
    [Weight(1)]
    public class ProjectRootItemInfoServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new VeriStandRootProjectItemInfoService();
        }
    }
}
