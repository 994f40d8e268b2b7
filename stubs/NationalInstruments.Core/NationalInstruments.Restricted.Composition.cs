// Stand-in for NI's editor framework (namespace NationalInstruments.Restricted.Composition): written from the plug-in's callers;
// not NI code. The plug-in imports this namespace but uses no type of it; the marker makes the namespace exist.
namespace NationalInstruments.Restricted.Composition
{
    internal static partial class RestrictedCompositionNamespace
    {
    }
}
