// Stand-in for the client API's implementation namespace (namespace NationalInstruments.VeriStand.ClientAPI.Implementation): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.ClientAPI.Implementation
{
    public static partial class ImplementationMarker
    {
    }
}
