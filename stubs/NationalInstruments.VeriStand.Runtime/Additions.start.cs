// Stand-in for VeriStand's common assembly (namespace NationalInstruments.VeriStand): the constants holder whose
// assembly's file version is the VeriStand build number; written from the plug-in's callers (area start); not NI code.

namespace NationalInstruments.VeriStand
{
    /// Constants of VeriStand.Common; its assembly carries the product's file version.
    public static partial class Constants
    {
    }
}
