/*
 * Registers legacy project files with the ".nivsproj" extension as a VeriStand external file type.
 */
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.SourceModel
{    
    /// <summary>
    /// All behaviour comes from this export attribute and the base type; the class body is empty.
    /// </summary>
    [ExportFileType("LegacyProject", "LegacyProject", "LegacyProject", VeriStandSchemaVersion.NamespaceString, null, false, ".nivsproj", "Legacy project for {1}", 0.1, false, "", true, true, "openDocument {0}", true, false, default(UserAddableState))]
    internal sealed class LegacyProjectFileType : VeriStandExternalFileType 
    { }
}
