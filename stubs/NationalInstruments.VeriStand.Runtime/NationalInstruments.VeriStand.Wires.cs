// Stand-in for VeriStand's wires namespace (namespace NationalInstruments.VeriStand.Wires): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Wires
{
    public static partial class WiresMarker
    {
    }
}
