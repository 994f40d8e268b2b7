// Stand-in for NI's editor framework (namespace NationalInstruments.CBSCommon.Controls, in assembly
// NationalInstruments.PlatformFramework as the plug-in's XAML names it): written from the plug-in's callers; not NI code.
using System.Windows.Controls.Primitives;

namespace NationalInstruments.CBSCommon.Controls
{
    /// A popup shown over its placement target (the plug-in's popups derive from it and open/close it with IsOpen).
    public partial class PopupAdorner : Popup
    {
        public PopupAdorner()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
        }
    }
}
