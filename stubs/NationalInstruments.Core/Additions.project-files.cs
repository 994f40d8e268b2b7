// Stand-in for NI's editor framework (namespace NationalInstruments.CBSCommon.Mutations: file upgrade mutations of the
// configuration-based software controls): written from the plug-in's callers (area project-files); not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.SourceModel.Mutation;

namespace NationalInstruments.CBSCommon.Mutations
{
    /// Hides the scale legend of the HMI charts of older files: each scale legend element of an HmiChart (namespace
    /// http://www.ni.com/ConfigurationBasedSoftware.Core) that does not say whether it is visible becomes Visible="False".
    public partial class HideHmiChartScaleLegendMutation : ForwardMutation
    {
        private const string CoreNamespaceName = "http://www.ni.com/ConfigurationBasedSoftware.Core";

        public HideHmiChartScaleLegendMutation(string version, DateTime dateAdded)
            : base(version, dateAdded)
        {
        }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var changed = false;
            var charts = rootElement.DescendantsAndSelf(XName.Get("HmiChart", CoreNamespaceName)).ToList();
            foreach (var legend in charts.SelectMany(c => c.Elements()).Where(e => e.Name.LocalName.EndsWith("ScaleLegend", StringComparison.Ordinal)))
            {
                if (legend.Attribute("Visible") == null)
                {
                    legend.SetAttributeValue("Visible", "False");
                    changed = true;
                }
            }

            return changed;
        }
    }
}

namespace NationalInstruments.Core
{
    /// An error whose message is meant for the user as it is.
    public partial class UserVisibleException : Exception
    {
        public UserVisibleException(string message)
            : base(message)
        {
        }
    }

    /// Helpers on sequences (area project-files).
    public static partial class ProjectFilesAreaStubExtensions
    {
        /// Disposes every item (null items are skipped).
        public static void DisposeAll<T>(this IEnumerable<T> items) where T : IDisposable
        {
            foreach (var item in items.ToList())
            {
                item?.Dispose();
            }
        }
    }
}

namespace NationalInstruments.Shell
{
    /// What changed, when the command content of an edit site is refreshed.
    public enum RefreshCommandOption
    {
        ResetCommandList,
        CommandsSelection,
        ParameterModified
    }

    public partial class DocumentEditSite
    {
        /// Refreshes the command content (every option rebuilds the command list here).
        public void RefreshCommandContent(RefreshCommandOption option) => RefreshCommandContent();
    }
}

namespace NationalInstruments.ProjectExplorer.Design
{
    /// Helpers of project explorer items.
    public static partial class ProjectExplorerUtilities
    {
        /// Opens a file that the editor does not edit itself with the program the desktop associates with it.
        /// False if the file does not exist or no program could be started.
        public static bool OpenExternalFileForEdit(ProjectItemViewModel projectItemViewModel, string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                return false;
            }

            try
            {
                using (System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true }))
                {
                }

                return true;
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                return false;
            }
        }
    }
}

namespace NationalInstruments.Core
{
    /// Thrown when work is asked of a composition host that is shutting down.
    public partial class ShutdownException : Exception
    {
        public ShutdownException()
            : base("The application is shutting down.")
        {
        }
    }

    public static partial class ProjectFilesAreaStubExtensions
    {
        /// The name if no name in the list equals it (ignoring case), else the name followed by the first free number
        /// ("Name 1", "Name 2", ...).
        public static string CreateUniqueName(this IEnumerable<string> existingNames, string name)
        {
            var names = new HashSet<string>(existingNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            if (!names.Contains(name))
            {
                return name;
            }

            for (var i = 1; ; i++)
            {
                var candidate = name + " " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (!names.Contains(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}

namespace NationalInstruments.Shell
{
    /// Reports errors of loading documents.
    public static partial class DocumentExtensions
    {
        /// The message for the user about a file that failed to load.
        public static string GetLoadErrorMessageForException(Exception exception, string filePath)
        {
            var reason = exception?.GetBaseException().Message ?? string.Empty;
            return string.IsNullOrEmpty(filePath)
                ? reason
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to load {0}.{1}{2}", filePath, Environment.NewLine, reason);
        }

        /// Shows a load error to the user (as a message box; with the exception's details if asked to).
        public static void ShowLoadErrorHelper(NationalInstruments.Composition.ICompositionHost host, Exception exception, bool showExceptionDetails,
            string messageFormat, params object[] args)
        {
            var message = string.Format(System.Globalization.CultureInfo.CurrentCulture, messageFormat ?? "{0}", args ?? new object[0]);
            if (showExceptionDetails && exception != null)
            {
                message += Environment.NewLine + Environment.NewLine + exception;
            }

            NationalInstruments.Core.NIMessageBox.Show(message, "Load Error");
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// A source file storage helper is the referenced file storage helper of its envoy (see its constructor).
    public abstract partial class SourceFileStorageHelper : NationalInstruments.Core.IO.DefaultReferencedFileStorageHelper
    {
        /// Writes the loaded file to the storage path (through <see cref="WriteToStreamAsync(System.IO.Stream, Envoys.EnvoySaveOptions)"/>).
        protected internal virtual async System.Threading.Tasks.Task WriteToStorageCoreAsync(Envoys.EnvoySaveOptions options)
        {
            using (var stream = System.IO.File.Create(StoragePath))
            {
                await WriteToStreamAsync(stream, options);
            }
        }

        /// Writes the loaded file (as XML) to the stream.
        public virtual System.Threading.Tasks.Task WriteToStreamAsync(System.IO.Stream stream, Envoys.EnvoySaveOptions options) => WriteToStreamAsync(stream);

        /// Reads the file again, through the referenced file service of the envoy.
        public System.Threading.Tasks.Task RefreshReferencedFileAsync(Envoys.RefreshMode mode) =>
            Envoy?.GetReferencedFileService()?.RefreshReferencedFileAsync(mode) ?? System.Threading.Tasks.Task.CompletedTask;
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class Node
    {
        /// Makes sure the node is in view (no hints).
        public void EnsureView() => EnsureView(Persistence.EnsureViewHints.None);
    }

    /// What an auto layout arranges: the diagram and the contents to place.
    public partial class SourceModelDiagramAutoLayoutContext
    {
        public SourceModelDiagramAutoLayoutContext(Diagram diagram, IEnumerable<Content> contents)
        {
            Diagram = diagram;
            Contents = (contents ?? Enumerable.Empty<Content>()).Where(c => c != null).Distinct().ToList();
        }

        public Diagram Diagram { get; }

        public IReadOnlyList<Content> Contents { get; }
    }

    /// Arranges diagram contents: the contents to lay out are placed in columns to the right of the contents that stay
    /// where they are, top to bottom in their order, so that no two of them overlap.
    [System.ComponentModel.Composition.Export(typeof(AutoLayoutManager))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public partial class AutoLayoutManager
    {
        public const float Spacing = 20f;
        public const float MaximumColumnHeight = 1200f;

        public SourceModelDiagramAutoLayoutContext CreateDefaultAutoLayoutContext(Diagram diagram, IEnumerable<Content> contents) =>
            new SourceModelDiagramAutoLayoutContext(diagram, contents);

        /// Lays out the context's contents (the caller owns the transaction).
        public void DoLayoutNonTransacted(Diagram diagram, SourceModelDiagramAutoLayoutContext context)
        {
            var placed = new HashSet<Content>(context?.Contents ?? Enumerable.Empty<Content>());
            if (placed.Count == 0)
            {
                return;
            }

            var fixedContents = (diagram?.Nodes ?? Enumerable.Empty<Node>()).Cast<Content>().Where(c => !placed.Contains(c)).ToList();
            float x = fixedContents.Count == 0 ? Spacing : fixedContents.Max(c => c.Left + c.Width) + Spacing;
            float y = Spacing;
            float columnWidth = 0f;
            foreach (var content in context.Contents)
            {
                if (y > Spacing && y + content.Height > MaximumColumnHeight)
                {
                    x += columnWidth + Spacing;
                    y = Spacing;
                    columnWidth = 0f;
                }

                content.Left = x;
                content.Top = y;
                y += content.Height + Spacing;
                columnWidth = Math.Max(columnWidth, content.Width);
            }
        }
    }
}
