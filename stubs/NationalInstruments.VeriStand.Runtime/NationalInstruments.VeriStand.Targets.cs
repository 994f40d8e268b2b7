// Stand-in for VeriStand's targets namespace (namespace NationalInstruments.VeriStand.Targets): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Targets
{
    public static partial class TargetsMarker
    {
    }
}
