using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Provides an external file type for VeriStand sequence files.
    /// </summary>
    [ExportFileType("Real-Time Sequence", "RealTimeSequence", "Real-Time Sequence", "http://www.ni.com/VeriStand", FileExtension = ".nivsseq", IntentString = "{1}", Weight = 0.1)]
    internal sealed class SequenceFileType : VeriStandExternalFileType
    {
    }
}
