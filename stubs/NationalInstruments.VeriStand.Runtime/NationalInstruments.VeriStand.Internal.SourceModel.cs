// Stand-in for VeriStand's internal source model (namespace NationalInstruments.VeriStand.Internal.SourceModel): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Internal.SourceModel
{
    public static partial class SourceModelMarker
    {
    }
}
