using System.ComponentModel.Composition;
using NationalInstruments.Design;
using NationalInstruments.Search;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Palette Unified Search action plug-in.
    /// </summary>
    [Export(typeof(HitActions))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HitActionsMetadataAttribute("Palette::Screen")]
    public class ControlPaletteActionPlugin : PaletteActionPluginForUnifiedSearchPane
    {
        /// <summary>
        /// Gets the palette short name declared in the palette's plugin manifest.
        /// </summary>
        public override string PaletteIdentifier => "NewWidgets";

        /// <summary>
        /// Gets the clipboard format for cutting and pasting control elements.
        /// </summary>
        public override string ClipboardDataFormat => ScreenEditControl.ClipboardDataFormat;
    }
}
