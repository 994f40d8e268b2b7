using System.ComponentModel.Composition;
using NationalInstruments.Design;
using NationalInstruments.Search;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// The index id must match ControlPaletteCategoryId and the HitActions metadata of
    /// ControlPaletteActionPlugin, otherwise search hits get no palette actions.
    /// </summary>
    [Export(typeof(IndexGeneratorNonPersistent))]
    [IndexMetadataAttribute("Palette::Screen",
        typeof(NationalInstruments.VeriStand.Resources.LocalizedStrings),
        "ScreenPalette_DisplayName",
        "{C4421260-2122-48A1-B7A8-3910667D2D0A}",
        0.9)]
    public class ControlPaletteIndexPlugin : PaletteIndexPlugin
    {
        /// <summary>
        /// Name of the Control Palette Category Id
        /// </summary>
        public const string ControlPaletteCategoryId = "Palette::Screen";

        /// <summary>
        /// Gets the palette name declared in the palette's plugin manifest.
        /// </summary>
        protected override string LimitToPaletteBase
        {
            get
            {
                // Must equal PaletteIdentifier in ControlPaletteActionPlugin.
                return "NewWidgets";
            }
        }
    }
}
