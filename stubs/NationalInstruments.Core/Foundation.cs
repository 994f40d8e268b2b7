// Stand-in for Xamarin's linker attribute Foundation.PreserveAttribute (namespace Foundation), a third-party
// type no package here provides. Written from the plug-in's callers; not Xamarin code. It only marks code that a
// linker must keep; nothing reads it at run time.
using System;

namespace Foundation
{
    /// <summary>Tells a linker to keep the marked member (or, with <see cref="AllMembers"/>, all members of the type).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed partial class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
