// Stand-in for NI's editor framework (namespaces NationalInstruments.Design.DocumentEditor and
// NationalInstruments.PlatformFramework.Modeling): written from the plug-in's callers; not NI code.
// The plug-in imports these namespaces but uses no type of them; each holds only a marker so that the namespace exists.
namespace NationalInstruments.Design.DocumentEditor
{
    internal static partial class DocumentEditorNamespace
    {
    }
}

namespace NationalInstruments.PlatformFramework.Modeling
{
    internal static partial class ModelingNamespace
    {
    }
}
