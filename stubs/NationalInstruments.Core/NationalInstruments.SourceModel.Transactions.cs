// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, transactions): written from the plug-in's callers; not NI code.
// A transaction collects the items recorded while it is open (property changes, owner changes, tags). Committing it runs the
// batch rules of the definitions involved, tells the touched elements (OnPropertyTransacted) and raises the manager's events;
// Undo/Redo replays the items backwards/forwards. Changes themselves are applied by the callers' setters as they are made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.SCTCommon.Logging;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    public enum TransactionPurpose
    {
        None,
        Normal,
        User,
        // The plug-in names user transactions both ways (IsUserTransaction checks UserChange, its commands use User).
        UserChange = User,
        UserAction,
        UserInitiated,
        UserInitiatedModelChange,
        UserInterfaceStateUpdate,
        NonUser,
        SystemChange,
        Silent,
        Hidden,
        FileMustChange,
        Annotation,
        AtomicUpdate,
        Other,
    }

    public enum TransactionItemCallbackReason
    {
        Commit,
        Undo,
        Redo,
        UndoCommit,
        RedoCommit,
    }

    public enum TransactionChangeReason
    {
        None,
        Begin,
        Commit,
        Rollback,
        Undo,
        Redo,
    }

    public enum TransactionState
    {
        Active,
        Committed,
        RolledBack,
        Undo,
        Redo,
    }

    public enum TransactionScope
    {
        Normal,
        Nested,
    }

    public enum DictionaryChangeType
    {
        Add,
        Remove,
        Write,
    }

    [Flags]
    public enum ModelBatchRuleExecuteLevels
    {
        None = 0,
        Dependencies = 1,
        Intermediate = 2,
        Final = 4,
        FinalRules = Final,
    }

    public enum InteractiveOperationKind
    {
        None,
        Load,
        TransactionDuplicate,
        Paste,
        Drop,
        Wiring,
        Move,
    }

    /// <summary>A tag attached to a transaction to tell listeners and rules about it.</summary>
    public partial interface ITag
    {
        string TagName { get; }

        bool ParticipatesInUndoRedo { get; }
    }

    /// <summary>A plain tag with a name.</summary>
    public partial class BasicTag : ITag
    {
        public BasicTag(string tagName)
        {
            TagName = tagName;
        }

        public string TagName { get; }

        public bool ParticipatesInUndoRedo => false;
    }

    /// <summary>Tags a transaction made by automatic layout.</summary>
    public partial class AutoLayoutTag : BasicTag
    {
        public AutoLayoutTag() : base("AutoLayout")
        {
        }
    }

    /// <summary>Tags a transaction that replaces content.</summary>
    public partial class ReplaceTag : BasicTag
    {
        public ReplaceTag() : base("Replace")
        {
        }

        public Content OldContent { get; set; }

        public Content NewContent { get; set; }
    }

    /// <summary>Tags a transaction made by an interactive operation (load, duplicate, paste...).</summary>
    public partial class InteractiveOperationTag : BasicTag
    {
        public InteractiveOperationTag(InteractiveOperationKind kind) : base("InteractiveOperation:" + kind)
        {
            Kind = kind;
        }

        public InteractiveOperationKind Kind { get; }
    }

    /// <summary>Information about a (composite) transaction: its name, purpose, tags and items.</summary>
    public partial interface ITransactionInfo
    {
        string Name { get; }

        TransactionPurpose Purpose { get; }

        IEnumerable<ITag> Tags { get; }

        IEnumerable<TransactionItem> Items { get; }

        void AddTag(ITag tag);

        bool HasTag(Type tagType);

        IEnumerable<T> GetTag<T>() where T : class;

        T GetFirstTag<T>() where T : class;

        bool IsInteractiveOperation(InteractiveOperationKind kind);
    }

    /// <summary>An open transaction; dispose without Commit rolls it back.</summary>
    public partial interface IActiveTransaction : ITransactionInfo, IDisposable
    {
        void Commit();

        Task CommitAsync();

        void RollBack();

        void Cancel();

        ITransactionManager TransactionManager { get; }
    }


    public partial interface ITransactionManager
    {
        event EventHandler<TransactionEventArgs> TransactionStateChanged;

        event EventHandler<TransactionEventArgs> TransactionEnded;

        bool IsTransacting { get; }

        ITransactionInfo ActiveCompositeTransaction { get; }

        bool DefaultDirtyState { get; set; }

        IActiveTransaction BeginTransaction(string name, TransactionPurpose purpose = TransactionPurpose.User);

        IActiveTransaction BeginTransactionIfNecessary(string name, TransactionPurpose purpose = TransactionPurpose.User);

        Task<IAsyncActiveTransaction> BeginTopLevelTransactionAsync(string name, TransactionPurpose purpose = TransactionPurpose.User);

        void Transact(string name, TransactionPurpose purpose, Action action);

        void TransactUser(string name, Action action);

        void TransactTopLevel(string name, TransactionPurpose purpose, Action action);

        void TransactWhenPossibleAndRecommitIfNecessary(string name, TransactionPurpose purpose, Action action);

        bool CanUndo { get; }

        bool CanRedo { get; }

        void Undo();

        void Redo();

        void DiscardAllTransactions();

        void ClearRedoStack();

        /// <summary>Undoes the last committed user transaction and forgets it (it cannot be redone).</summary>
        void RollbackLastCommittedUserTransaction();
    }

    /// <summary>Records changes into the open transaction of a tree.</summary>
    public partial interface ITransactionRecruiter
    {
        bool IsRecording { get; }

        void RecordTransaction(TransactionItem item);

        void EnlistPropertyItem<T>(Element targetElement, string propertyName, T oldValue, T newValue, Action<T, TransactionItemCallbackReason> setter, TransactionHints hints = TransactionHints.Semantic);

        void EnlistPropertyChanged(Element targetElement, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null);

        void EnlistDictionaryItem<TKey, TValue>(Element targetElement, Func<Element, IDictionary<TKey, TValue>> dictionary, DictionaryChangeType changeType, TValue oldValue, TValue newValue, TKey key, TransactionHints hints);

        IDisposable DisableTransactionRecording();

        bool CheckReadAccess();

        IDictionary<ContentId, Content> IdentifierDictionary { get; }
    }

    public partial class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(ITransactionInfo info, TransactionChangeReason reason, IEnumerable<TransactionItem> transactions)
        {
            TransactionInfo = info;
            Reason = reason;
            Transactions = transactions?.ToList() ?? new List<TransactionItem>();
        }

        public ITransactionInfo TransactionInfo { get; }

        public TransactionChangeReason Reason { get; }

        public TransactionScope Scope { get; set; }

        public IList<TransactionItem> Transactions { get; }
    }

    /// <summary>One recorded change; Undo/Redo put the old/new state back.</summary>
    public partial class TransactionItem
    {
        public TransactionItem()
        {
        }

        public TransactionItem(Element targetElement, string propertyName)
        {
            TargetElement = targetElement;
            PropertyName = propertyName;
        }

        public Element TargetElement { get; protected set; }

        public string PropertyName { get; protected set; }

        public TransactionHints Hints { get; set; }

        public ITransactionInfo ParentTransaction { get; internal set; }

        public TransactionState State { get; internal set; }

        public virtual object OldValue => null;

        public virtual object NewValue => null;

        public virtual void Undo()
        {
        }

        public virtual void Redo()
        {
        }

        public override string ToString() => $"{GetType().Name} {TargetElement} {PropertyName}";
    }

    /// <summary>A property change with a setter that restores either value.</summary>
    public partial class PropertyTransactionItem<T> : PropertyTransactionItem
    {
        private readonly Action<T, TransactionItemCallbackReason> _setter;

        public PropertyTransactionItem(Element targetElement, string propertyName, T oldValue, T newValue, Action<T, TransactionItemCallbackReason> setter)
            : base(targetElement, propertyName)
        {
            OldValueAsType = oldValue;
            NewValueAsType = newValue;
            _setter = setter;
        }

        public T OldValueAsType { get; }

        public T NewValueAsType { get; }

        public override object OldValue => OldValueAsType;

        public override object NewValue => NewValueAsType;

        public override void Undo() => _setter?.Invoke(OldValueAsType, TransactionItemCallbackReason.Undo);

        public override void Redo() => _setter?.Invoke(NewValueAsType, TransactionItemCallbackReason.Redo);
    }

    /// <summary>Tells that a property changed without carrying values (used to trigger rules and notifications).</summary>
    public partial class TagTransactionItem : TransactionItem
    {
        public TagTransactionItem(Element targetElement, string propertyName) : base(targetElement, propertyName)
        {
        }
    }

    /// <summary>A change in one entry of a dictionary kept by an element.</summary>
    public partial class DictionaryTransactionItem<TKey, TValue> : TransactionItem
    {
        private readonly Func<Element, IDictionary<TKey, TValue>> _dictionary;

        public DictionaryTransactionItem(Element target, Func<Element, IDictionary<TKey, TValue>> dictionary, DictionaryChangeType changeType, TValue oldValue, TValue newValue, TKey key)
            : base(target, "Dictionary")
        {
            _dictionary = dictionary;
            ChangeType = changeType;
            OldValueAsType = oldValue;
            NewValueAsType = newValue;
            Key = key;
        }

        public DictionaryChangeType ChangeType { get; }

        public TKey Key { get; }

        public TValue OldValueAsType { get; }

        public TValue NewValueAsType { get; }

        public override void Undo()
        {
            var d = _dictionary(TargetElement);
            if (ChangeType == DictionaryChangeType.Add) d.Remove(Key);
            else d[Key] = OldValueAsType;
        }

        public override void Redo()
        {
            var d = _dictionary(TargetElement);
            if (ChangeType == DictionaryChangeType.Remove) d.Remove(Key);
            else d[Key] = NewValueAsType;
        }
    }

    /// <summary>An element changed owner (added, removed or moved).</summary>
    public partial class OwnerComponentTransactionItem : TransactionItem
    {
        public OwnerComponentTransactionItem(Element targetElement, Element oldOwner, Element newOwner, int index)
            : base(targetElement, "Owner")
        {
            OldOwner = oldOwner;
            NewOwner = newOwner;
            Index = index;
        }

        public Element OldOwner { get; }

        public Element NewOwner { get; }

        public Element AnyOwner => NewOwner ?? OldOwner;

        public int Index { get; }

        public override void Undo()
        {
            NewOwner?.RestoreRemoveComponent(TargetElement);
            OldOwner?.RestoreComponent(TargetElement, Index);
        }

        public override void Redo()
        {
            OldOwner?.RestoreRemoveComponent(TargetElement);
            NewOwner?.RestoreComponent(TargetElement, Index);
        }
    }

    /// <summary>The items of a transaction given to batch rules.</summary>
    public partial class TransactionItemCollection : IEnumerable<TransactionItem>
    {
        private readonly List<TransactionItem> _items;

        public TransactionItemCollection(IEnumerable<TransactionItem> items)
        {
            _items = items.ToList();
        }

        public IEnumerator<TransactionItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed partial class Transaction : IAsyncActiveTransaction
    {
        private readonly TransactionManager _manager;
        private readonly List<ITag> _tags = new List<ITag>();
        internal readonly List<TransactionItem> ItemList = new List<TransactionItem>();
        private bool _done;

        public Transaction(TransactionManager manager, string name, TransactionPurpose purpose, Transaction parent)
        {
            _manager = manager;
            Name = name;
            Purpose = purpose;
            Parent = parent;
        }

        public string Name { get; }

        public TransactionPurpose Purpose { get; }

        public Transaction Parent { get; }

        public ITransactionManager TransactionManager => _manager;

        public IEnumerable<ITag> Tags => Composite._tags.ToList();

        public IEnumerable<TransactionItem> Items => ItemList.ToList();

        internal Transaction Composite => Parent?.Composite ?? this;

        public void AddTag(ITag tag)
        {
            if (tag != null) Composite._tags.Add(tag);
        }

        public bool HasTag(Type tagType) => Composite._tags.Any(tagType.IsInstanceOfType);

        public IEnumerable<T> GetTag<T>() where T : class => Composite._tags.OfType<T>().ToList();

        public T GetFirstTag<T>() where T : class => Composite._tags.OfType<T>().FirstOrDefault();

        public bool IsInteractiveOperation(InteractiveOperationKind kind) => Composite._tags.OfType<InteractiveOperationTag>().Any(t => t.Kind == kind);

        public void Commit()
        {
            if (_done) return;
            _done = true;
            _manager.CommitTransaction(this);
        }

        public Task CommitAsync()
        {
            Commit();
            return Task.CompletedTask;
        }

        public void RollBack()
        {
            if (_done) return;
            _done = true;
            _manager.RollBackTransaction(this);
        }

        public void Cancel() => RollBack();

        public void Dispose()
        {
            if (!_done) RollBack();
        }
    }

    /// <summary>The transactions of one element tree, with undo/redo stacks.</summary>
    public partial class TransactionManager : ITransactionManager
    {
        private readonly Element _root;
        private readonly Stack<Transaction> _open = new Stack<Transaction>();
        private readonly List<Transaction> _undo = new List<Transaction>();
        private readonly List<Transaction> _redo = new List<Transaction>();
        private int _disableRecording;
        private bool _applyingUndoRedo;

        public TransactionManager(Element root)
        {
            _root = root;
            Recruiter = new TransactionRecruiter(this);
        }

        public event EventHandler<TransactionEventArgs> TransactionStateChanged;

        public event EventHandler<TransactionEventArgs> TransactionEnded;

        internal TransactionRecruiter Recruiter { get; }

        public Element RootElement => _root;

        public bool IsTransacting => _open.Count > 0;

        public ITransactionInfo ActiveCompositeTransaction => _open.Count > 0 ? _open.Peek().Composite : null;

        public bool DefaultDirtyState { get; set; }

        public bool IsDirty { get; private set; }

        public bool CanUndo => _undo.Count > 0;

        public bool CanRedo => _redo.Count > 0;

        internal bool RecordingDisabled => _disableRecording > 0 || _applyingUndoRedo;

        public IActiveTransaction BeginTransaction(string name, TransactionPurpose purpose = TransactionPurpose.User)
        {
            var t = new Transaction(this, name, purpose, _open.Count > 0 ? _open.Peek() : null);
            _open.Push(t);
            if (t.Parent == null)
            {
                TransactionStateChanged?.Invoke(this, new TransactionEventArgs(t, TransactionChangeReason.Begin, null));
            }
            return t;
        }

        public IActiveTransaction BeginTransactionIfNecessary(string name, TransactionPurpose purpose = TransactionPurpose.User) => BeginTransaction(name, purpose);

        public Task<IAsyncActiveTransaction> BeginTopLevelTransactionAsync(string name, TransactionPurpose purpose = TransactionPurpose.User)
        {
            return Task.FromResult((IAsyncActiveTransaction)BeginTransaction(name, purpose));
        }

        public void Transact(string name, TransactionPurpose purpose, Action action)
        {
            using (var t = BeginTransaction(name, purpose))
            {
                action();
                t.Commit();
            }
        }

        public void TransactUser(string name, Action action) => Transact(name, TransactionPurpose.User, action);

        public void TransactTopLevel(string name, TransactionPurpose purpose, Action action) => Transact(name, purpose, action);

        public void TransactWhenPossibleAndRecommitIfNecessary(string name, TransactionPurpose purpose, Action action) => Transact(name, purpose, action);

        internal void Record(TransactionItem item)
        {
            if (item == null || RecordingDisabled) return;
            if (_open.Count == 0)
            {
                // A change outside of any transaction is applied at once and is not undoable.
                item.State = TransactionState.Committed;
                IsDirty = true;
                return;
            }
            var t = _open.Peek();
            item.ParentTransaction = t.Composite;
            item.State = TransactionState.Active;
            t.ItemList.Add(item);
        }

        internal void CommitTransaction(Transaction t)
        {
            PopTo(t);
            if (t.Parent != null)
            {
                // A nested transaction hands its items to its parent.
                t.Parent.ItemList.AddRange(t.ItemList);
                return;
            }

            RunBatchRules(t);
            foreach (var item in t.ItemList)
            {
                item.State = TransactionState.Committed;
                if (item is OwnerComponentTransactionItem owned && owned.TargetElement.State == ElementState.Placed) owned.TargetElement.State = ElementState.Alive;
            }
            bool userVisible = t.ItemList.Any(i => !(i is TagTransactionItem)) && t.Purpose != TransactionPurpose.Silent && t.Purpose != TransactionPurpose.Hidden;
            if (t.ItemList.Count > 0)
            {
                if (userVisible)
                {
                    _undo.Add(t);
                    _redo.Clear();
                }
                IsDirty = true;
            }
            NotifyTransacted(t.ItemList, TransactionItemCallbackReason.Commit);
            var args = new TransactionEventArgs(t, TransactionChangeReason.Commit, t.ItemList);
            TransactionStateChanged?.Invoke(this, args);
            TransactionEnded?.Invoke(this, args);
        }

        internal void RollBackTransaction(Transaction t)
        {
            PopTo(t);
            _applyingUndoRedo = true;
            try
            {
                for (int i = t.ItemList.Count - 1; i >= 0; i--)
                {
                    t.ItemList[i].Undo();
                    t.ItemList[i].State = TransactionState.RolledBack;
                }
            }
            finally
            {
                _applyingUndoRedo = false;
            }
            if (t.Parent == null)
            {
                var args = new TransactionEventArgs(t, TransactionChangeReason.Rollback, t.ItemList);
                TransactionStateChanged?.Invoke(this, args);
                TransactionEnded?.Invoke(this, args);
            }
        }

        private void PopTo(Transaction t)
        {
            // Children left open are committed into t first.
            while (_open.Count > 0 && _open.Peek() != t)
            {
                var inner = _open.Pop();
                t.ItemList.AddRange(inner.ItemList);
            }
            if (_open.Count > 0) _open.Pop();
        }

        public void Undo()
        {
            if (_undo.Count == 0) return;
            var t = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _applyingUndoRedo = true;
            try
            {
                for (int i = t.ItemList.Count - 1; i >= 0; i--)
                {
                    t.ItemList[i].Undo();
                    t.ItemList[i].State = TransactionState.Undo;
                }
                t.ItemList.AsEnumerable().Reverse().ToList().ForEach(i => i.CommitUndoRedo(TransactionItemCallbackReason.UndoCommit));
            }
            finally
            {
                _applyingUndoRedo = false;
            }
            _redo.Add(t);
            NotifyTransacted(t.ItemList, TransactionItemCallbackReason.Undo);
            var args = new TransactionEventArgs(t, TransactionChangeReason.Undo, t.ItemList);
            TransactionStateChanged?.Invoke(this, args);
            TransactionEnded?.Invoke(this, args);
        }

        public void Redo()
        {
            if (_redo.Count == 0) return;
            var t = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _applyingUndoRedo = true;
            try
            {
                foreach (var item in t.ItemList)
                {
                    item.Redo();
                    item.State = TransactionState.Redo;
                }
                t.ItemList.ForEach(i => i.CommitUndoRedo(TransactionItemCallbackReason.RedoCommit));
            }
            finally
            {
                _applyingUndoRedo = false;
            }
            _undo.Add(t);
            NotifyTransacted(t.ItemList, TransactionItemCallbackReason.Redo);
            var args = new TransactionEventArgs(t, TransactionChangeReason.Redo, t.ItemList);
            TransactionStateChanged?.Invoke(this, args);
            TransactionEnded?.Invoke(this, args);
        }

        public void DiscardAllTransactions()
        {
            _undo.Clear();
            _redo.Clear();
        }

        public void ClearRedoStack() => _redo.Clear();

        public void RollbackLastCommittedUserTransaction()
        {
            if (_undo.Count == 0) return;
            Undo();
            _redo.RemoveAt(_redo.Count - 1);
        }

        public void MarkClean() => IsDirty = false;

        internal IDisposable DisableRecording()
        {
            _disableRecording++;
            return new DisposableAction(() => _disableRecording--);
        }

        private static void NotifyTransacted(IEnumerable<TransactionItem> items, TransactionItemCallbackReason reason)
        {
            foreach (var item in items.ToList())
            {
                item.TargetElement?.RaisePropertyTransacted(item);
            }
        }

        private void RunBatchRules(Transaction t)
        {
            if (t.ItemList.Count == 0) return;
            var definitions = t.ItemList.Select(i => i.TargetElement?.Definition).Where(d => d != null).Distinct().ToList();
            foreach (var definition in definitions)
            {
                var rules = new List<ModelBatchRule>();
                definition.CreateBatchRulesInternal(rules);
                foreach (var rule in rules)
                {
                    var context = new RuleExecuteContext(t, definition);
                    var levels = rule.InitializeForTransaction(context);
                    if (levels == ModelBatchRuleExecuteLevels.None) continue;
                    foreach (var level in new[] { ModelBatchRuleExecuteLevels.Dependencies, ModelBatchRuleExecuteLevels.Intermediate, ModelBatchRuleExecuteLevels.Final })
                    {
                        if ((levels & level) == 0) continue;
                        context.Level = level;
                        rule.Execute(new TransactionItemCollection(t.ItemList), context);
                    }
                }
            }
        }
    }

    internal sealed partial class TransactionRecruiter : ITransactionRecruiter
    {
        private readonly TransactionManager _manager;

        public TransactionRecruiter(TransactionManager manager)
        {
            _manager = manager;
        }

        public bool IsRecording => !_manager.RecordingDisabled;

        public IDictionary<ContentId, Content> IdentifierDictionary
        {
            get
            {
                var dict = new Dictionary<ContentId, Content>();
                foreach (var c in _manager.RootElement.GetSelfAndDescendants().OfType<Content>())
                {
                    if (c.HasIdentifier && !dict.ContainsKey(c.Identifier)) dict[c.Identifier] = c;
                }
                return dict;
            }
        }

        public void RecordTransaction(TransactionItem item) => _manager.Record(item);

        public void EnlistPropertyItem<T>(Element targetElement, string propertyName, T oldValue, T newValue, Action<T, TransactionItemCallbackReason> setter, TransactionHints hints = TransactionHints.Semantic)
        {
            _manager.Record(new PropertyTransactionItem<T>(targetElement, propertyName, oldValue, newValue, setter) { Hints = hints });
        }

        public void EnlistPropertyChanged(Element targetElement, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            _manager.Record(new TagTransactionItem(targetElement, propertyName));
        }

        public void EnlistDictionaryItem<TKey, TValue>(Element targetElement, Func<Element, IDictionary<TKey, TValue>> dictionary, DictionaryChangeType changeType, TValue oldValue, TValue newValue, TKey key, TransactionHints hints)
        {
            _manager.Record(new DictionaryTransactionItem<TKey, TValue>(targetElement, dictionary, changeType, oldValue, newValue, key) { Hints = hints });
        }

        public IDisposable DisableTransactionRecording() => _manager.DisableRecording();

        public bool CheckReadAccess() => true;
    }

    /// <summary>Extensions that enlist changes of an element into its transaction.</summary>
    public static partial class ElementTransactionExtensions
    {
        public static void EnlistPropertyItem<T>(this Element element, string propertyName, T oldValue, T newValue, Action<T, TransactionItemCallbackReason> setter, TransactionHints hints = TransactionHints.Semantic)
        {
            element.TransactionRecruiter.EnlistPropertyItem(element, propertyName, oldValue, newValue, setter, hints);
        }
    }

    #region Batch rules

    public partial interface IRuleInitializeContext
    {
        Element RootElement { get; }

        ITransactionInfo Transaction { get; }

        IEnumerable<ITag> Tags { get; }

        bool HasTag(Type tagType);
    }

    public partial interface IRuleExecuteContext : IRuleInitializeContext
    {
        ModelBatchRuleExecuteLevels CommitLevel { get; }

        bool ShouldRunIntermediateRules { get; }

        bool ShouldRunFinalRules { get; }

        IEnumerable<T> GetTag<T>() where T : class;

        void AddTag(ITag tag);

        IEnumerable<TMerger> MergeItems<TMerger>() where TMerger : class, ITransactionItemMerger, new();
    }

    /// <summary>Merges the items of a transaction into one result per target (e.g. one bounds change per node).</summary>
    public partial interface ITransactionItemMerger
    {
        /// <summary>Takes the items of one target element; false when the merger is not interested in that element.</summary>
        bool Merge(Element targetElement, IEnumerable<TransactionItem> items);
    }

    internal sealed partial class RuleExecuteContext : IRuleExecuteContext
    {
        private readonly Transaction _transaction;

        public RuleExecuteContext(Transaction transaction, Element root)
        {
            _transaction = transaction;
            RootElement = root;
        }

        public Element RootElement { get; }

        public ITransactionInfo Transaction => _transaction.Composite;

        public ModelBatchRuleExecuteLevels Level { get; set; }

        public ModelBatchRuleExecuteLevels CommitLevel => Level;

        public bool ShouldRunIntermediateRules => Level == ModelBatchRuleExecuteLevels.Intermediate;

        public bool ShouldRunFinalRules => Level == ModelBatchRuleExecuteLevels.Final;

        public IEnumerable<ITag> Tags => _transaction.Tags;

        public bool HasTag(Type tagType) => _transaction.HasTag(tagType);

        public IEnumerable<T> GetTag<T>() where T : class => _transaction.GetTag<T>();

        public void AddTag(ITag tag) => _transaction.AddTag(tag);

        public IEnumerable<TMerger> MergeItems<TMerger>() where TMerger : class, ITransactionItemMerger, new()
        {
            var result = new List<TMerger>();
            foreach (var group in _transaction.ItemList.Where(i => i.TargetElement != null).GroupBy(i => i.TargetElement))
            {
                var merger = new TMerger();
                if (merger.Merge(group.Key, group.ToList())) result.Add(merger);
            }
            return result;
        }
    }

    /// <summary>A rule run when a transaction of a definition commits.</summary>
    public abstract partial class ModelBatchRule
    {
        public virtual ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.Final;

        public void Execute(TransactionItemCollection transactions, IRuleExecuteContext context) => ExecuteCore(transactions, context);

        protected virtual void ExecuteCore(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
        }
    }

    public abstract partial class BatchRule : ModelBatchRule
    {
    }

    /// <summary>The framework's own rules of a definition (kept for callers that add it; it does nothing more).</summary>
    public partial class CoreBatchRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.None;
    }

    /// <summary>Keeps a vertical grow node tall enough for its terminals after a transaction.</summary>
    public partial class VerticalGrowNodeBoundsRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.Final;

        protected override void ExecuteCore(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            foreach (var node in transactions.Select(t => t.TargetElement as VerticalGrowNode ?? t.TargetElement?.Owner as VerticalGrowNode).Where(n => n != null).Distinct().ToList())
            {
                float needed = node.NodeHeightForVerticalChunkCount(node.VerticalChunkCount);
                if (node.Height < needed) node.Height = needed;
            }
        }
    }

    /// <summary>A node whose bounds changed in a transaction (old and new bounds).</summary>
    public partial class BoundsChange<T> where T : Content
    {
        public T TargetElement { get; protected set; }

        public SMRect OldBounds { get; protected set; }

        public SMRect NewBounds => TargetElement.Bounds;

        public bool IsResize => OldBounds.Width != NewBounds.Width || OldBounds.Height != NewBounds.Height;
    }

    /// <summary>Merges the Left/Top/Width/Height items of one element into one bounds change.</summary>
    public partial class BoundsChangeMerger<T> : BoundsChange<T>, ITransactionItemMerger where T : Content
    {
        public bool Merge(Element targetElement, IEnumerable<TransactionItem> items)
        {
            if (!(targetElement is T target)) return false;
            var boundsItems = items.Where(i => i.PropertyName == "Left" || i.PropertyName == "Top" || i.PropertyName == "Width" || i.PropertyName == "Height").ToList();
            if (boundsItems.Count == 0) return false;
            float Old(string name, float current)
            {
                var first = boundsItems.FirstOrDefault(i => i.PropertyName == name);
                return first?.OldValue is float f ? f : current;
            }
            TargetElement = target;
            OldBounds = new SMRect(Old("Left", target.Left), Old("Top", target.Top), Old("Width", target.Width), Old("Height", target.Height));
            return true;
        }
    }

    /// <summary>Moves nodes out of the way of a node that grew.</summary>
    public partial class MakeSpaceHelperTag : BasicTag
    {
        private readonly List<Content> _sizing = new List<Content>();

        public MakeSpaceHelperTag() : base("MakeSpaceHelper")
        {
        }

        public static MakeSpaceHelperTag GetTag(IRuleExecuteContext context)
        {
            var tag = context.GetTag<MakeSpaceHelperTag>().FirstOrDefault();
            if (tag == null)
            {
                tag = new MakeSpaceHelperTag();
                context.AddTag(tag);
            }
            return tag;
        }

        public void InitializeForSizingElement(Content element)
        {
            if (element != null && !_sizing.Contains(element)) _sizing.Add(element);
        }

        public void MakeSpaceOnResize(Content element, SMRect oldBounds, SMRect newBounds, IRuleExecuteContext context, ModelBatchRuleExecuteLevels level)
        {
            if (element?.Owner == null) return;
            float grewBy = (float)(newBounds.Height - oldBounds.Height);
            if (grewBy <= 0) return;
            foreach (var sibling in element.Owner.Components.OfType<Content>().Where(c => c != element && !_sizing.Contains(c)))
            {
                bool overlapsHorizontally = sibling.Left < newBounds.Left + newBounds.Width && sibling.Left + sibling.Width > newBounds.Left;
                bool below = sibling.Top >= oldBounds.Top + oldBounds.Height;
                if (overlapsHorizontally && below && sibling.Top < newBounds.Top + newBounds.Height)
                {
                    sibling.Top += grewBy;
                }
            }
        }
    }

    /// <summary>Helpers about the root element being edited in a transaction.</summary>
    public static partial class RootEditElementTagHelpers
    {
        public static bool IsRootElementUnsetOrMatches<T>(this IRuleInitializeContext context) where T : class
        {
            var root = context?.RootElement;
            if (root == null) return true;
            return root is T || root.GetDescendantsBreadthFirst().OfType<T>().Any() || root is Definition;
        }
    }

    #endregion
}
