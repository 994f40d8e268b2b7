using System.Threading.Tasks;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Implements the service that provides UI information about the specification project item.
    /// </summary>
    public class LoggingSpecificationProjectItemInfoService : ProjectItemInfoSourceFileReferenceDefaultService
    {
        /// <summary>
        /// Handle rename requests. (Rename a logging specification file programmatically.)
        /// </summary>
        public override System.Threading.Tasks.Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name)
        {
            ((Element)AssociatedEnvoy).TransactionManager.DefaultDirtyState = true;
            // The default dirty state is set before delegating, so it is already in effect when
            // the base rename runs. The cast above requires AssociatedEnvoy to be an Element.
            return base.RenameAsync(projectItemViewModel, name);
        }

        /// <summary>
        /// Returns false because rename refactoring is not supported on a logging specification file.
        /// </summary>
        public override bool SupportsRenameRefactoring { get { return false; } }
    }
}
