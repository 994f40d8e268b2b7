// Stand-in for the client API's NI MAX conversion (namespace NationalInstruments.VeriStand.ClientAPI.NIMaxConversion): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.ClientAPI.NIMaxConversion
{
    public static partial class NIMaxConversionMarker
    {
    }
}
