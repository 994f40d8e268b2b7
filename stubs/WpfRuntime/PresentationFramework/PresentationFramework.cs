// Stand-in for WPF's PresentationFramework at run time, on a machine where WPF does not run. The plug-in compiles
// against the real WPF reference assemblies; at run time .NET resolves the WPF type names that appear in the
// signatures of the host's virtual members that the plug-in overrides (StartupInfo, ApplicationFeatureSet). These
// empty types let those classes load, so that the start path, which uses no WPF, can run here. Nothing is rendered.
// The file dialogs keep what their callers set, and ShowDialog answers false: no dialog can be shown, so the user cancelled.
namespace System.Windows
{
    /// <summary>Named by StartupInfo.CreateDynamicSplashScreenOnBackgroundThread.</summary>
    public class Window
    {
    }

    /// <summary>Named by ApplicationFeatureSet.GetApplicationResources.</summary>
    public class ResourceDictionary
    {
    }

    /// <summary>The plug-in assembly's attribute; read when its attributes are (as by its ResourceManager).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }

    /// <summary>Named by ThemeInfoAttribute.</summary>
    public enum ResourceDictionaryLocation
    {
        None = 0,
        SourceAssembly = 1
    }
}

namespace System.Windows
{
    /// <summary>Named by NIMessageBox.Show; the values are compiled into the callers.</summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>Named by NIMessageBox.Show; the values are compiled into the callers.</summary>
    public enum MessageBoxImage
    {
        None = 0
    }

    /// <summary>Named by NIMessageBox.Show; the values are compiled into the callers.</summary>
    public enum MessageBoxButton
    {
        OK = 0
    }
}

namespace Microsoft.Win32
{
    /// <summary>The base of the file dialogs.</summary>
    public abstract class CommonDialog
    {
        /// <summary>No dialog can be shown here: the user cancelled.</summary>
        public bool? ShowDialog() => false;
    }

    /// <summary>The base of the file dialogs.</summary>
    public abstract class CommonItemDialog : CommonDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public bool DereferenceLinks { get; set; }
    }

    /// <summary>Named by the host's file dialogs; no dialog is shown here.</summary>
    public abstract class FileDialog : CommonItemDialog
    {
        public string FileName { get; set; }

        public string Filter { get; set; }

        public string DefaultExt { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }
    }

    /// <summary>Named by the host's open-file dialog.</summary>
    public class OpenFileDialog : FileDialog
    {
        public bool Multiselect { get; set; }
    }

    /// <summary>Named by the host's save-file dialog.</summary>
    public class SaveFileDialog : FileDialog
    {
    }

    /// <summary>Named by the host's folder dialog.</summary>
    public class OpenFolderDialog : CommonItemDialog
    {
        public string FolderName { get; set; }

        public bool Multiselect { get; set; }
    }
}
