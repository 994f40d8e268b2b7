// Stand-in for VeriStand's properties namespace (namespace NationalInstruments.VeriStand.Properties): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Properties
{
    public static partial class PropertiesMarker
    {
    }
}
