// Stand-in for NI's editor framework (namespace NationalInstruments.Core.IO: paths, files, folders, file dialogs, component
// locations): written from the plug-in's callers; not NI code. Long paths need no special handling on .NET here, so these
// forward to System.IO.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Core.IO
{
    public static partial class LongPath
    {
        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static string Combine(params string[] paths) => Path.Combine(paths);
        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);
        public static string GetFileName(string path) => Path.GetFileName(path);
        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
        public static string GetExtension(string path) => Path.GetExtension(path);
        public static string ChangeExtension(string path, string extension) => Path.ChangeExtension(path, extension);
        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);
        public static string GetTempPath() => Path.GetTempPath();
        public static string GetTempFileName() => Path.GetTempFileName();
        public static char[] GetInvalidPathChars() => Path.GetInvalidPathChars();

        /// Whether two paths name the same file (case-insensitive, separators and trailing separators normalised).
        public static bool PathNameEquals(string first, string second)
        {
            if (first == null || second == null) return first == second;
            return string.Equals(Normalize(first), Normalize(second), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            var p = path.Replace('\\', '/').TrimEnd('/');
            try { p = Path.GetFullPath(p).Replace('\\', '/').TrimEnd('/'); }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException) { }
            return p;
        }

        public static string CreateRelativePathFromBasePath(string basePath, string path) =>
            Path.GetRelativePath(basePath, path);
    }

    public static partial class LongPathFile
    {
        public static bool Exists(string path) => File.Exists(path);
        public static void Move(string source, string destination) => File.Move(source, destination);
        public static void Delete(string path) => File.Delete(path);
        public static FileStream Open(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => File.Open(path, mode, access, share);
        public static FileStream OpenRead(string path) => File.OpenRead(path);
        public static FileStream Create(string path) => File.Create(path);
        public static bool IsReadOnly(string path) => File.Exists(path) && new FileInfo(path).IsReadOnly;

        public static void SetReadOnly(string path, bool readOnly)
        {
            var info = new FileInfo(path);
            info.IsReadOnly = readOnly;
        }
    }

    public static partial class LongPathDirectory
    {
        public static bool Exists(string path) => Directory.Exists(path);
        public static DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(path);
        public static string[] GetFiles(string path, string searchPattern, SearchOption option) => Directory.GetFiles(path, searchPattern, option);
        public static IEnumerable<string> EnumerateFiles(string path) => Directory.EnumerateFiles(path);
        public static void Delete(string path, bool recursive) => Directory.Delete(path, recursive);
    }

    /// A folder that components (add-ons) are loaded from.
    public partial class ComponentLocation
    {
        public ComponentLocation(string path, bool recursive, bool optional)
        {
            Path = path;
            Recursive = recursive;
            Optional = optional;
        }

        public string Path { get; }
        public bool Recursive { get; }
        public bool Optional { get; }

        /// A location relative to the folder of the given assembly.
        public static ComponentLocation BuildLocation(Assembly assembly, string relativePath, bool recursive, bool optional) =>
            new ComponentLocation(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location) ?? AppContext.BaseDirectory, relativePath), recursive, optional);

        public override string ToString() => Path;
    }

    /// Base for file dialogs that accept long paths. No one can pick a file here without a UI: ShowDialog uses the WPF dialog.
    public abstract partial class LongPathFileDialog
    {
        public string Title { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultExt { get; set; }
        public bool CheckFileExists { get; set; }

        protected abstract Microsoft.Win32.FileDialog CreateDialog();

        public virtual bool? ShowDialog()
        {
            var dialog = CreateDialog();
            dialog.Title = Title ?? string.Empty;
            dialog.Filter = Filter ?? string.Empty;
            dialog.FileName = FileName ?? string.Empty;
            dialog.InitialDirectory = InitialDirectory ?? string.Empty;
            dialog.DefaultExt = DefaultExt ?? string.Empty;
            dialog.CheckFileExists = CheckFileExists;
            var result = dialog.ShowDialog();
            if (result == true) FileName = dialog.FileName;
            return result;
        }
    }

    public partial class LongPathOpenFileDialog : LongPathFileDialog
    {
        public LongPathOpenFileDialog() { CheckFileExists = true; }
        protected override Microsoft.Win32.FileDialog CreateDialog() => new Microsoft.Win32.OpenFileDialog();
    }

    public partial class LongPathSaveFileDialog : LongPathFileDialog
    {
        protected override Microsoft.Win32.FileDialog CreateDialog() => new Microsoft.Win32.SaveFileDialog();
    }

    public partial class LongPathOpenFolderDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog { Title = Title ?? string.Empty, InitialDirectory = InitialDirectory ?? string.Empty };
            var result = dialog.ShowDialog();
            if (result == true) FileName = dialog.FolderName;
            return result;
        }
    }

    /// Base of the storage helpers of referenced files: tied to the envoy of the file.
    public abstract partial class DefaultReferencedFileStorageHelper
    {
        protected DefaultReferencedFileStorageHelper(Envoy associatedEnvoy)
        {
            AssociatedEnvoy = associatedEnvoy;
        }

        public Envoy AssociatedEnvoy { get; }
    }
}
