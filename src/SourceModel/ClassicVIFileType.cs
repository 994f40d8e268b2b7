/*
 * Registers classic LabVIEW VI files with the envoy file-type system as an external file type.
 * They carry the .vi extension, open through an openDocument command and can be added by users as
 * dependent files.
 */
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel
{
    [ExportFileType(
        fileTypeKey: "LabVIEW.Classic.VI",
        friendlyPrefix: "VI",
        newFileNameSpec: "Untitled.vi",
        xmlNamespaceUri: VeriStandModelingConstants.XmlNamespaceUri,
        newFileContent: null,
        fileExtension: ".vi",
        mimeTypeSpec: "{1}",
        modelPriority: 0.1,
        isSwappable: false,
        viewReceivingCommand: "",
        replaceExistingFileWhenSaving: false,
        createSidecarFiles: true,
        openFileCommand: "openDocument {0}",
        isFindable: true,
        fileTypeSupportsNestedDocuments: false,
        userAddableState: UserAddableState.DependentFile)]
    internal class ClassicVIFileType : VeriStandExternalFileType
    {
        /// <summary>
        /// Keep this constant equal to the fileExtension argument of the ExportFileType attribute
        /// above, because nothing ties the two together.
        /// </summary>
        public const string ClassicVIFileExtension = ".vi";
    }
}
