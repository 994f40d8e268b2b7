using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Converter class to handle file conflict type enums.
    /// </summary>
    [ExportTypeConverter(typeof(FileConflictOperation), "FileConflictOperation")]
    public class FileConflictOperationConverter : EnumSerializer<FileConflictOperation>
    {
    }
}
