// Stand-in for NI's controls (namespace NationalInstruments.Controls.Primitives.Tables): written from the plug-in's callers; not NI code.
using System.Windows.Controls;

namespace NationalInstruments.Controls.Primitives.Tables
{
    /// The panel that lays out the rows of a table.
    public partial class TabularView : Control
    {
    }
}
