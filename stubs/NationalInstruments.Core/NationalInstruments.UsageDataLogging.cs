// Stand-in for NI's editor framework (namespace NationalInstruments.UsageDataLogging): written from the plug-in's callers; not NI code.
using NationalInstruments.Shell.Launcher.Data;

namespace NationalInstruments.UsageDataLogging
{
    /// An application that logs usage data, and by which mechanism.
    public partial interface IUsageDataLoggingClient
    {
        UsageDataLoggingMechanism UsageDataLoggingMechanism { get; }
    }
}
