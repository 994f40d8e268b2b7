// Stand-in for VeriStand.Common (namespaces NationalInstruments.VeriStand.Common and .Common.Diagnostics): the plug-in
// imports these namespaces but uses no type from them; not NI code.
namespace NationalInstruments.VeriStand.Common
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.Common.Diagnostics
{
    internal static partial class NamespaceAnchor
    {
    }
}
