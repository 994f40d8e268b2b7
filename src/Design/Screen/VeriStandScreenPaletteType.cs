using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class to handle the exporting of the new widgets VeriStand Screen Pallette
    /// </summary>
    [NationalInstruments.SourceModel.ExportPaletteType(NationalInstruments.SourceModel.KnownPalettes.NewWidgets, NationalInstruments.SourceModel.KnownPalettes.NewWidgetsPaletteType, typeof(LocalizedStrings), nameof(LocalizedStrings.ScreenPalette_DisplayName))]
    [PartCreationPolicy(CreationPolicy.Shared), PartMetadataExportIdentifier(ExportIdentifier.Elemental)]
    public class VeriStandScreenPaletteType : PaletteType
    {
        
    }
}
