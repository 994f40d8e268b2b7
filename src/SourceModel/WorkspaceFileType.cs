using Foundation;
using System.ComponentModel.Composition;
using NationalInstruments.DynamicProperties;
using NationalInstruments.PlatformFramework;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Implements a <see cref="Envoy{T}"/> to open and save VeriStand Workspace documents (.nivsscreen).
    /// </summary>
    [ExportFileType("Workspace",
        "Workspace",
        "Workspace",
        "http://www.ni.com/VeriStand",
        ExtensionPattern = ".nivsscreen",
        ZipPartPattern = "{1}",
        DefaultScore = 0.1,
        ReopenCommand = "openDocument {0}")]
    internal sealed class WorkspaceFileType : VeriStandExternalFileType
    {

    }
}
