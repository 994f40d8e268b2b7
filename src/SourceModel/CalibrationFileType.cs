/*
 * Registers calibration files with the ".nivscf" extension as a VeriStand external file type.
 */
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// All settings live in this export attribute; the class body adds nothing.
    /// </summary>
    [ExportFileType("Calibration", "Calibration", "Calibration", VeriStandSchemaVersion.NamespaceString, null, false, ".nivscf", "{1}", 0.1, false, "", false, true, "openDocument {0}", true, false, default(UserAddableState))]
    internal sealed class CalibrationFileType : VeriStandExternalFileType 
    { }
}
