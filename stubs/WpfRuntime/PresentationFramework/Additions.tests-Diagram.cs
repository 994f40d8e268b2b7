// Stand-in for WPF's PresentationFramework at run time (see PresentationFramework.cs): the name of the base of the edit
// controls, so that code naming DocumentEditControl (the system definition document opening its target, editor infos
// of the mapping table) can load, and the click modes that the action button's view model names. Nothing is rendered,
// and no control is made.
namespace System.Windows.Controls
{
    /// <summary>Named as the base of DocumentEditControl.</summary>
    public class Control
    {
    }

    /// <summary>Named by the action button's view model (VeriStandBooleanActionControlViewModelImplementation.ClickMode).</summary>
    public enum ClickMode
    {
        Release = 0,
        Press = 1,
        Hover = 2
    }
}
