// Stand-in for NI's configuration framework (namespace NationalInstruments.ConfigurationFramework): written from the plug-in's callers; not NI code.
using System;

namespace NationalInstruments.ConfigurationFramework
{
    /// Where a composed control places its parts.
    [Flags]
    public enum PlacementPosition
    {
        None = 0,
        TopLeftSnapToLeft = 1,
        BottomRightSnapToRight = 2,
    }
}
