// Stand-in for the third-party library Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs and
// Microsoft.WindowsAPICodePack.Shell), which no package registry serves in a form for this build. Written from the
// plug-in's callers (CreateVeriStandLobbyLeafOpenControl); not the Code Pack's code. The dialog is shown with WPF's
// Microsoft.Win32 file and folder dialogs.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>Result of a common file dialog.</summary>
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>A filter of a file dialog: a display name and a list of extensions (";" or "," separated).</summary>
    public partial class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName ?? string.Empty;
            Extensions = new Collection<string>((extensionList ?? string.Empty)
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(extension => extension.Trim().TrimStart('*').TrimStart('.'))
                .ToList());
        }

        public string DisplayName { get; }

        public Collection<string> Extensions { get; }

        /// <summary>The filter in the "name|*.ext1;*.ext2" form of the Win32 dialogs.</summary>
        public string ToFilterString() => DisplayName + "|" + string.Join(";", Extensions.Select(extension => "*." + extension));
    }

    /// <summary>The open file (or folder) dialog.</summary>
    public sealed partial class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public bool NavigateToShortcut { get; set; }

        public bool EnsureValidNames { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureFileExists { get; set; }

        public string DefaultExtension { get; set; }

        public string InitialDirectory { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The chosen file or folder, once the dialog returned <see cref="CommonFileDialogResult.Ok"/>.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            bool? result;
            if (IsFolderPicker)
            {
                var dialog = new Microsoft.Win32.OpenFolderDialog { Title = Title, Multiselect = Multiselect, InitialDirectory = InitialDirectory };
                result = dialog.ShowDialog();
                FileName = dialog.FolderName;
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    DereferenceLinks = NavigateToShortcut,
                    CheckPathExists = EnsurePathExists,
                    CheckFileExists = EnsureFileExists,
                    DefaultExt = DefaultExtension?.TrimStart('*'),
                    InitialDirectory = InitialDirectory,
                    Filter = string.Join("|", Filters.Select(filter => filter.ToFilterString()))
                };
                result = dialog.ShowDialog();
                FileName = dialog.FileName;
            }

            return result == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    // The plug-in imports this namespace but uses none of its types; an internal type is enough for the namespace to exist.
    internal static partial class NamespaceMarker
    {
    }
}
