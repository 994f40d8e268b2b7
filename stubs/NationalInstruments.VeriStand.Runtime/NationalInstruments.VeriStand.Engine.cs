// Stand-in for the VeriStand engine (namespace NationalInstruments.VeriStand.Engine): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Engine
{
    public static partial class EngineMarker
    {
    }
}
