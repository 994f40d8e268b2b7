// Stand-in for VeriStand's solution file reader (namespace NationalInstruments.VeriStand.XMLReader.VeriStandSolutionFiles): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.XMLReader.VeriStandSolutionFiles
{
    public static partial class VeriStandSolutionFilesMarker
    {
    }
}
