using NationalInstruments.Composition;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using CD = NationalInstruments.VeriStand.Resources.LocalizedDescriptions;
using CS = NationalInstruments.VeriStand.Resources.LocalizedStrings;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// NI-internal use only. This class is subject to change without notice.
    /// Helps bind view model to view and also constructs a UserChannel Folder model when the UserChannelsFolderPaletteElementViewModel instance added to the workspace.
    /// </summary>
    public class UserChannelsFolderPaletteViewModel : SystemDefinitionPaletteElementViewModel
    {
        /// <summary>
        /// the default name for the UserChannelsFolderPaletteElementViewModel
        /// </summary>
        protected internal override string DefaultNewElementName => "User Channels Folder";

        /// <summary>
        /// constructs a new instance using the specified underlying model
        /// </summary>
        /// <param name="folderBaseNode">the model object which will be wired and bound to it</param>
        /// <param name="parentBaseNode">the parent entity where the entity will be added in the System Definition</param>
        /// <param name="host">the composition host</param>
        public UserChannelsFolderPaletteViewModel(BaseNode folderBaseNode, BaseNode parentBaseNode, ICompositionHost host)
            : base(folderBaseNode, parentBaseNode, host)
        {
        }

        /// <inheritdoc cref="SystemDefinitionPaletteElementViewModel.CreateModel" />
        protected override BaseNode CreateModel()
        {
            // Called by the base class to build the model for a newly added element. Each call
            // makes a fresh folder whose name comes from the base class helper rather than
            // directly from DefaultNewElementName; the second constructor argument is left empty.
            return new UserChannelsFolder(GetUniqueNameFromConfiguration(false), string.Empty);
        }
    }
}
