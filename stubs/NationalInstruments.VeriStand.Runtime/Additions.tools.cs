// Stand-in for VeriStand's runtime (namespace NationalInstruments.VeriStand): the members the plug-in's tool windows
// (Channel Data Viewer, Channel Fault Manager, Alarm Monitor) call; written from the plug-in's callers; not NI code.

namespace NationalInstruments.VeriStand
{
    public partial class Error
    {
        /// The error a VeriStand exception carries.
        public Error(DataTypes.VeriStandException exception)
            : this(exception?.Error?.Code ?? exception?.Code ?? 0u, exception?.Error?.Message ?? exception?.Message)
        {
        }
    }
}
