// Stand-in for NI DIAdem's automation interface (namespace NationalInstruments.Interop.Diadem): written from the plug-in's
// callers; not NI code. DIAdem is not installed here: creating the connection fails as COM does when DIAdem is missing.
using System.Runtime.InteropServices;

namespace NationalInstruments.Interop.Diadem
{
    public partial interface ITOCommand
    {
        bool bInterfaceLocked { get; }
        bool CmdExecuteSync(string command);
        bool IntegerVarGet(string name, ref object value);
    }

    public partial class TOCommandClass : ITOCommand
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public TOCommandClass()
        {
            throw new COMException("DIAdem is not installed: its automation interface (TOCommand) is not registered.", REGDB_E_CLASSNOTREG);
        }

        public bool bInterfaceLocked => true;
        public bool CmdExecuteSync(string command) => false;
        public bool IntegerVarGet(string name, ref object value) => false;
    }
}
