// Stand-in for VeriStand's task definition API (namespace NationalInstruments.VeriStand.TaskDefinitionAPI): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.TaskDefinitionAPI
{
    public static partial class TaskDefinitionAPIMarker
    {
    }
}
