// Stand-in for NI's editor framework (namespaces NationalInstruments.Shell and NationalInstruments.SourceModel.Envoys:
// the document manager adding a file to the active project, the file type of a file by its extension): written from the
// plug-in's callers (VeriStandCommands.CreateRealTimeSequence / CreateStimulusProfile, ProjectCommands); namespace
// NationalInstruments.Core: the answer a user gives to a message box. Not NI code.
using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public partial class DocumentManager
    {
        /// Adds a file that is not open to the active project (once), with the file type exported for its extension.
        private Envoy AddToActiveProject(string filePath)
        {
            var project = ActiveProject;
            if (project == null || string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            var existing = project.EnvoysInSourceFile.FirstOrDefault(e => e.MatchesStoragePath(filePath));
            if (existing != null)
            {
                return existing;
            }

            var (modelDefinitionType, fileType) = ((FileTypeManager)Host.GetSharedExportedValue<IFileTypeManager>()).GetFileTypeForFile(filePath);
            return fileType.AddEnvoyForFile(project.ActiveTargetEnvoy, EnvoyCreateInfo.CreateForFile(modelDefinitionType, filePath));
        }
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    public sealed partial class FileTypeManager
    {
        /// The model definition type (the export's second name, as NI's exports give it, and its namespace) and the file type
        /// exported for the file's extension; for other files the extension and the generic file type.
        public (BindingKeyword ModelDefinitionType, IFileType FileType) GetFileTypeForFile(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            var export = _host?.NotPreferredGetCompositionContainer()?.GetExports<IFileType, System.Collections.Generic.IDictionary<string, object>>()
                .FirstOrDefault(e => e.Metadata.TryGetValue("FileExtension", out var x) && string.Equals(x as string, extension, StringComparison.OrdinalIgnoreCase));
            if (export == null)
            {
                var keyword = new BindingKeyword(extension);
                return (keyword, new SourceFileType(keyword));
            }

            return (new BindingKeyword((string)export.Metadata["FriendlyPrefix"], (string)export.Metadata["XmlNamespaceUri"]), export.Value);
        }
    }
}

namespace NationalInstruments.Core
{
    public partial class NIMessageBox
    {
        /// The answer the user gives to the message boxes of the current flow (null: the cautious answer); flows with the
        /// async context, so one caller's answer does not answer anyone else's box.
        public static readonly System.Threading.AsyncLocal<NIMessageBoxResult?> UserAnswer = new System.Threading.AsyncLocal<NIMessageBoxResult?>();
    }
}
