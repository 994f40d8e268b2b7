// Stand-in for WPF's WindowsBase at run time, on a machine where WPF does not run: only the type names the start
// path needs to load (see stubs/WpfRuntime/PresentationFramework).
namespace System.Windows.Input
{
    /// <summary>Modifier keys of the editor's keyboard shortcuts; the values are compiled into the callers.</summary>
    public enum ModifierKeys
    {
        /// <summary>
        /// Only None, unlike WPF's full enum.
        /// </summary>
        None
    }

    /// <summary>Keys of the editor's keyboard shortcuts; the values are compiled into the callers.</summary>
    public enum Key
    {
        None
    }
}

namespace System.ComponentModel
{
    /// <summary>A sort order of a view: a property name and a direction.</summary>
    public struct SortDescription
    {
    }
}
