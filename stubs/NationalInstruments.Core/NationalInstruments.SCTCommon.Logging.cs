// Stand-in for NI's editor framework (namespace NationalInstruments.SCTCommon.Logging): written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;

namespace NationalInstruments.SCTCommon.Logging
{
    /// An open top-level transaction that is committed asynchronously (ITransactionManager.BeginTopLevelTransactionAsync).
    public partial interface IAsyncActiveTransaction : IActiveTransaction
    {
    }
}
