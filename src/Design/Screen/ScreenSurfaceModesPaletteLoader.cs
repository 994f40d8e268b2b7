using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.SourceModel;
using NationalInstruments.Restricted;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class to interact with the screen surface components that will appear in the palette and determine which view type is appropriate
    /// for a given pairing of model and view model
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [NationalInstruments.SourceModel.ExportPaletteLoader(NationalInstruments.SourceModel.KnownPalettes.NewWidgets)]
    [BindsToKeyword(KnownKeywords.Replacements)]
    [PartMetadataExportIdentifier(ExportIdentifier.Elemental), PartMetadataRootContainer("")]
    public class ScreenSurfaceModesPaletteLoader : ResourcePaletteLoader
    {
        /// <summary>
        /// Define the resource path that is used as a resource for <see cref="ResourcePaletteLoader.Stream"/>
        /// </summary>
        protected override string ResourcePath => @"NationalInstruments.VeriStand.Resources.ModesPalette.xml";
    }
}
