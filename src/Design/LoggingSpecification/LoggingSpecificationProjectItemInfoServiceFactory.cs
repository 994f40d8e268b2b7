using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Factory for the <see cref="LoggingSpecificationProjectItemInfoService"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [BindsToModelDefinitionType("LoggingSpecification", "http://www.ni.com/VeriStand")]
    public class LoggingSpecificationProjectItemInfoServiceFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates a new instance of the <see cref="LoggingSpecificationProjectItemInfoService"/>.
        /// </summary>
        /// <returns>The new service instance.</returns>
        protected override EnvoyService CreateService()
        {
            // Each call creates a new service instance through the host rather than with new.
            return Host.CreateInstance<LoggingSpecificationProjectItemInfoService>();
        }
    }
}
