// Stand-in for VeriStand's runtime (namespace NationalInstruments.VeriStand.DataTypes): the members the plug-in's
// screen controls (alarm, sequence and action controls) call; written from the plug-in's callers; not NI code.

namespace NationalInstruments.VeriStand.DataTypes
{
    public partial class VeriStandException
    {
        public VeriStandException(ErrorCode code, string message) : this((uint)code, message)
        {
        }
    }
}
