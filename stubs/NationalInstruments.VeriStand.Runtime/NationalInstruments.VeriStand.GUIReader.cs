// Stand-in for VeriStand's GUI reader (namespace NationalInstruments.VeriStand.GUIReader): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.GUIReader
{
    public static partial class GUIReaderMarker
    {
    }
}
