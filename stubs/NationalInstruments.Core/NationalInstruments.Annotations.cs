// Stand-in for NI's editor framework (namespace NationalInstruments.Annotations: code annotations): written from the plug-in's callers; not NI code.
using System;

namespace NationalInstruments.Annotations
{
    /// Marks a member as used by reflection or binding although no code calls it.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed partial class UsedImplicitlyAttribute : Attribute
    {
    }
}
