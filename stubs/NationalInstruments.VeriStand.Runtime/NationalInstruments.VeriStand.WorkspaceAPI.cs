// Stand-in for VeriStand's workspace API (namespace NationalInstruments.VeriStand.WorkspaceAPI): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.WorkspaceAPI
{
    public static partial class WorkspaceAPIMarker
    {
    }
}
