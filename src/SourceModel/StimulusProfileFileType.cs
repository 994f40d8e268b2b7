using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Provides an external file type for VeriStand stimulus profile files.
    /// </summary>
    [ExportFileType("Stimulus Profile", "StimulusProfile", "Stimulus Profile", "http://www.ni.com/VeriStand", FileExtension = ".nivsstimprof", IntentString = "{1}", Weight = 0.1)]
    internal sealed class StimulusProfileFileType : VeriStandExternalFileType
    {
    }
}
