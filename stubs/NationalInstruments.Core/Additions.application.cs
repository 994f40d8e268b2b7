// Stand-in for NI's editor framework (namespaces NationalInstruments.Core.IO, .Core and .Shell: directory copy, the
// message box window with a custom button, project usage data): written from the plug-in's callers (area application);
// not NI code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Core.IO
{
    /// What a directory copy does with files that exist at the destination already.
    public enum CopyDirectoryErrorPolicy
    {
        /// Stop with an IOException at the first file that exists.
        Fail,

        /// Overwrite existing files and merge into existing directories.
        SupercedeAndCoalesce
    }

    /// Options of <see cref="FileUtilities.CopyDirectory"/>.
    public partial class CopyDirectoryOptions
    {
        public CopyDirectoryErrorPolicy ErrorPolicy { get; set; }
    }

    /// File system helpers.
    public static partial class FileUtilities
    {
        /// Copies a directory with its files and sub directories. The files are listed before copying starts, so a
        /// destination inside the source is not copied into itself.
        public static void CopyDirectory(string sourceDirectory, string destinationDirectory, CopyDirectoryOptions options)
        {
            var policy = options?.ErrorPolicy ?? CopyDirectoryErrorPolicy.Fail;
            var source = Path.GetFullPath(sourceDirectory);
            var destination = Path.GetFullPath(destinationDirectory);
            var directories = Directory.GetDirectories(source, "*", SearchOption.AllDirectories).ToList();
            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories).ToList();
            Directory.CreateDirectory(destination);
            foreach (var directory in directories)
            {
                Directory.CreateDirectory(Path.Combine(destination, Path.GetRelativePath(source, directory)));
            }

            foreach (var file in files)
            {
                var target = Path.Combine(destination, Path.GetRelativePath(source, file));
                if (string.Equals(Path.GetFullPath(target), file, StringComparison.Ordinal))
                {
                    continue;
                }

                if (File.Exists(target) && policy == CopyDirectoryErrorPolicy.Fail)
                {
                    throw new IOException("The file " + target + " exists already.");
                }

                File.Copy(file, target, true);
            }
        }
    }
}

namespace NationalInstruments.Core
{
    /// A message box with a custom OK button ("show more") and a close button. No one can answer it here: the message
    /// is recorded like every NIMessageBox message and the box is closed with its close button (Result Cancel), so
    /// nothing is chosen on the user's behalf.
    public partial class NIMessageBoxWindow
    {
        public NIMessageBoxWindow(object owner, string message, string caption, NIMessageBoxButton button,
            string closeButtonText = null, string okCustomButtonText = null, NIMessageBoxImage image = NIMessageBoxImage.None)
        {
            Owner = owner;
            Message = message;
            Caption = caption;
            Button = button;
            Image = image;
        }

        public object Owner { get; }
        public string Message { get; }
        public string Caption { get; }
        public NIMessageBoxButton Button { get; }
        public NIMessageBoxImage Image { get; }
        public NIMessageBoxResult Result { get; private set; } = NIMessageBoxResult.None;

        public void ShowModal()
        {
            NIMessageBox.Show(Message, Caption, NIMessageBoxButton.OK, Image);
            Result = Button == NIMessageBoxButton.OK ? NIMessageBoxResult.OK : NIMessageBoxResult.Cancel;
        }
    }
}

namespace NationalInstruments.Shell
{
    /// Usage data (customer experience) about projects: not collected here.
    public static partial class ProjectUsageDataLoggingHelper
    {
        public static void LogCreateProject()
        {
        }
    }
}

namespace NationalInstruments.Core
{
    public partial class ScheduledActivityManager
    {
        /// Runs the action as a UI activity (here the UI is the caller's context, so it runs now unless shutting down).
        public Task RunUIActivityIfNecessaryAsync(string description, Action action) =>
            IsShuttingDown ? Task.CompletedTask : RunUIActivityAsync(AsyncTaskPriorityToken.WorkerNormal, description, action);
    }
}

namespace NationalInstruments.Core
{
    /// Localized strings of an assembly: looked up in the .resources the assembly embeds.
    public static partial class LocalizationHelpers
    {
        /// The string of the key in the first of the type's assembly's resources that has it, or null.
        public static string GetLocalizedString(Type type, string key)
        {
            var assembly = type?.Assembly;
            if (assembly == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources", StringComparison.Ordinal)))
            {
                try
                {
                    var manager = new System.Resources.ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                    var value = manager.GetString(key, System.Globalization.CultureInfo.CurrentUICulture);
                    if (value != null)
                    {
                        return value;
                    }
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                }
            }

            return null;
        }
    }
}

namespace NationalInstruments.Shell
{
    /// Registers document types with the desktop. The associations made are kept by the register (there is no
    /// Windows registry to write to here): registering the same association again changes nothing.
    public sealed partial class FileAssociationRegister : IDisposable
    {
        private static readonly Dictionary<string, string> _associations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// The registered associations: program id to "description|extension|command|icon".
        public static IReadOnlyDictionary<string, string> Associations
        {
            get { lock (_associations) return new Dictionary<string, string>(_associations, StringComparer.OrdinalIgnoreCase); }
        }

        /// The program id of the application's documents of the extension, e.g. "VeriStand.Project".
        public string GetDocumentProgramId(string applicationName, string extension) =>
            applicationName + "." + (extension ?? string.Empty).TrimStart('.');

        /// Registers (or updates) the association; true if anything changed.
        public bool RegisterFileAssociationTree(string programId, string applicationShortName, string extension, string commandLineArguments,
            string iconPath, string descriptionFormat)
        {
            var description = string.Format(System.Globalization.CultureInfo.InvariantCulture, descriptionFormat ?? "{0}", extension, applicationShortName);
            var value = string.Join("|", description, extension, commandLineArguments, iconPath);
            lock (_associations)
            {
                if (_associations.TryGetValue(programId, out var existing) && existing == value)
                {
                    return false;
                }

                _associations[programId] = value;
                return true;
            }
        }

        public void Dispose()
        {
        }
    }

    /// Calls into the desktop shell.
    public static partial class NativeMethods
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);

        /// Tells the desktop that file associations changed (Windows only; elsewhere there is no one to tell).
        public static void NotifyFileAssociationsChanged()
        {
            if (OperatingSystem.IsWindows())
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}

namespace NationalInstruments
{
    /// Where user messages of the application go (the message/debug output window).
    public partial interface IDebugHost
    {
        void LogMessage(NationalInstruments.Core.IDebugMessage message);
    }

    /// The debug host of the application: its messages go to the editor's debug window, which is not here.
    [System.ComponentModel.Composition.Export(typeof(IDebugHost))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public partial class DebugHost : IDebugHost
    {
        public void LogMessage(NationalInstruments.Core.IDebugMessage message)
        {
        }
    }
}
