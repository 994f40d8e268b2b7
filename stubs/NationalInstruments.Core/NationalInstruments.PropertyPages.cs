// Stand-in for NI's editor framework (namespace NationalInstruments.PropertyPages): written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;

namespace NationalInstruments.PropertyPages
{
    /// A definition (model root of a file) whose content can be merged into other definitions; it behaves as any Definition.
    public abstract partial class MergeableDefinition : Definition
    {
    }
}
