// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel): after an undo or a redo has restored
// the values, each property item's setter is called once more with UndoCommit / RedoCommit, where callers apply side
// effects outside the model (the simulation-model node edits its system-definition model there); not NI code.

namespace NationalInstruments.SourceModel
{
    public partial class TransactionItem
    {
        internal virtual void CommitUndoRedo(TransactionItemCallbackReason reason)
        {
        }
    }

    public partial class PropertyTransactionItem<T>
    {
        internal override void CommitUndoRedo(TransactionItemCallbackReason reason) =>
            _setter?.Invoke(reason == TransactionItemCallbackReason.UndoCommit ? OldValueAsType : NewValueAsType, reason);
    }
}
