// Stand-in for VeriStand's services namespace (namespace NationalInstruments.VeriStand.Services): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Services
{
    public static partial class ServicesMarker
    {
    }
}
