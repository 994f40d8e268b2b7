// Stand-in for VeriStand's restricted system definition API (namespace NationalInstruments.Restricted.VeriStand.SystemDefinitionAPI):
// the plug-in imports this namespace (VeriStandHelper) but the one type it uses there, TravNdAliasDependentFilter, is
// declared in NationalInstruments.VeriStand.Internal (also imported by that file); not NI code.
namespace NationalInstruments.Restricted.VeriStand.SystemDefinitionAPI
{
    internal static partial class NamespaceAnchor
    {
    }
}
