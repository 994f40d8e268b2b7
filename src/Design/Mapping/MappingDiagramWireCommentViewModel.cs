using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// MappingDiagramWireCommentViewModel is a subclass of WireCommentViewModel.
    /// </summary>
    /// <seealso cref="NationalInstruments.Design.WireCommentViewModel" />
    public class MappingDiagramWireCommentViewModel: WireCommentViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDiagramWireCommentViewModel"/> class.
        /// </summary>
        /// <param name="wireComment">The mapping wire comment model.</param>
        public MappingDiagramWireCommentViewModel(WireComment wireComment)
            : base(wireComment)
        {
        }

        /// <summary>
        /// Creates the command content based on the specified context.
        /// </summary>
        /// <param name="context">The context used to get required information to create the command content (for instance: DesignInstance, Diagram, etc.).</param>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The header is built in its own scope and closed before the pane content opens, so
            // the header and the comment editor end up in separate sections of the configuration
            // pane.
            using (context.AddConfigurationPaneHeaderContent())
            {
                AddConfigurationPanelHeaderContent(context);
            }

            using (context.AddConfigurationPaneContent())
            {
                // This is the same mapping wire comment editor that MappingDiagramWireViewModel
                // adds when a wire is selected.
                context.AddMappingWireCommentEditor();
            }
        }
    }
}
