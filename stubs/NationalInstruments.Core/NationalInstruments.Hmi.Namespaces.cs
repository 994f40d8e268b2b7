// Stand-in for NI's HMI framework: namespaces the plug-in imports but takes no type from
// (NationalInstruments.Hmi.Core.Controls.ScreenSupport, .Controls.ViewModel, .Controls.Models.Runtime, .Input,
// .Services.SharedHostImplementation and NationalInstruments.Hmi.Controls.Utilities). Written from the plug-in's
// using directives; not NI code. An internal type is enough for a namespace to exist for the importing assembly.
namespace NationalInstruments.Hmi.Core.Controls.ScreenSupport
{
    internal static partial class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Hmi.Core.Controls.ViewModel
{
    internal static partial class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models.Runtime
{
    internal static partial class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Hmi.Core.Input
{
    internal static partial class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Hmi.Core.Services.SharedHostImplementation
{
    internal static partial class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Hmi.Controls.Utilities
{
    internal static partial class NamespaceMarker
    {
    }
}
