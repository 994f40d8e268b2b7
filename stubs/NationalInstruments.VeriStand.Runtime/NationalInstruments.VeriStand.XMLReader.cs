// Stand-in for VeriStand's XML reader (namespace NationalInstruments.VeriStand.XMLReader): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.XMLReader
{
    public static partial class XMLReaderMarker
    {
    }
}
