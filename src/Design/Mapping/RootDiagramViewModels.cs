using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using Model = NationalInstruments.VeriStand.SourceModel.Mapping.TargetDefinition;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View model definition for <see cref="Model"/> root diagram.
    /// </summary>
    internal class TargetDefinitionRootDiagramViewModel : RootDiagramViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetDefinitionRootDiagramViewModel"/> class.
        /// </summary>
        /// <param name="diagram">The diagram.</param>
        public TargetDefinitionRootDiagramViewModel(RootDiagram diagram)
            : base(diagram)
        {
        }
    }
}
