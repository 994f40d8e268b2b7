// Stand-in for NI's controls (namespace NationalInstruments.Controls.Design): written from the plug-in's callers; not NI code.
namespace NationalInstruments.Controls.Design
{
    /// A control view model that customizes its context menu.
    public partial interface IControlContextMenuHelper
    {
    }
}
