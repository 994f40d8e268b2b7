using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Concrete implementation of <see cref="SystemDefinitionPaletteElementViewModel"/> for the Alias Folder node in the System Definition API.
    /// </summary>
    public class AliasFolderPaletteViewModel : SystemDefinitionPaletteElementViewModel
    {
        /// <inheritdoc/>
        protected internal override string DefaultNewElementName => "Alias Folder";

        /// <summary>
        /// Initializes a new instance of the <see cref="AliasFolderPaletteViewModel"/> class
        /// using the given System Definition base node.
        /// </summary>
        /// <param name="folderBaseNode">The System Definition API base node of the AliasFolder.</param>
        /// <param name="parentBaseNode">The base node for the Alias Folder's parent.</param>
        /// <param name="host">The composition host.</param>
        public AliasFolderPaletteViewModel(BaseNode folderBaseNode, BaseNode parentBaseNode, ICompositionHost host)
            : base(folderBaseNode, parentBaseNode, host)
        {
        }

        /// <inheritdoc />
        protected override BaseNode CreateModel() => new AliasFolder(GetUniqueNameFromConfiguration(false), ConfiguredDescription);
    }
}
