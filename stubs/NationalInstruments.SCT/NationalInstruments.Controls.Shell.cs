// Stand-in for NI's editor framework (namespace NationalInstruments.Controls.Shell, the part built on the Scalable
// Configuration Table): written from the plug-in's callers; not NI code. It derives from the table's data viewer behavior,
// so it lives with the table controls in NationalInstruments.SCT.
using NationalInstruments.Controls.Tables.View;

namespace NationalInstruments.Controls.Shell
{
    /// The shell's behavior of data viewer tables (the table's defaults; derived behaviors override them).
    public partial class ShellSctDataViewerBehavior : SctDataViewerBehavior
    {
    }
}
