/*
 * Adapts an AliasMappingNode for display in a mapping diagram by wrapping it in the shared node
 * view model. It supplies the menu labels and list background that the base class asks for.
 */
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments;
using Resources = NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Defines the behavior of an alias node in a mapping diagram.
    /// </summary>
    public class AliasMappingNodeViewModel : MappingDiagramNodeViewModel
    {
        public AliasMappingNodeViewModel(AliasMappingNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Hides the base Model with a typed view; the cast relies on the constructor having handed
        /// an AliasMappingNode to the base.
        /// </summary>
        public new AliasMappingNode Model
        {
            get
            {
                return (AliasMappingNode)base.Model;
            }
        }

        internal override string NodeTerminalsMenuItemDescriptor => Resources.LocalizedStrings.Aliases;

        internal override string GetTerminalMenuItemDescriptor(MappingDiagramNodeTerminalViewModel terminal)
        {
            // Bundle terminals are labelled as a bundle and all others as a single alias; the
            // rename dialog also uses this text in its title and prompt.
            return terminal.Terminal.IsBundle ?
                Resources.LocalizedStrings.Bundle :
                Resources.LocalizedStrings.Alias;
        }

        /// <summary>
        /// Alias nodes always use the alternate background in list views.
        /// </summary>
        public override PlatformBrush ListViewBackgroundBrush => AlternateBackgroundBrush;
    }
}
