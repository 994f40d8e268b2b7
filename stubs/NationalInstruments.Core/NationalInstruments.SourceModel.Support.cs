// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, smaller services: wiring behaviours, batch
// rules the definitions add, weak transaction listeners, names): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>Which part of a wire is drawn as broken.</summary>
    public enum BrokenAreaHint
    {
        None,
        PartiallyBroken,
        AllBroken,
    }

    /// <summary>What a delete operation works in (the elements being deleted together).</summary>
    public partial interface IDeleteContext
    {
    }

    /// <summary>Something with a user-visible name.</summary>
    public partial interface INameable
    {
        string GetName();

        void SetName(string name);
    }

    /// <summary>Names of tags used by the editor.</summary>
    public static partial class TransactionTagNames
    {
        public const string SelectProjectItemTag = "SelectProjectItem";
    }

    /// <summary>Helpers on transaction managers (also usable as static calls).</summary>
    public static partial class ITransactionManagerExtensions
    {
        public static IActiveTransaction BeginTransactionIfNecessary(ITransactionManager manager, string name, TransactionPurpose purpose)
        {
            return manager.BeginTransactionIfNecessary(name, purpose);
        }
    }

    /// <summary>A change of a dynamic property of a visual model (see VisualModel.SetOrReplaceImmediateValue).</summary>
    public partial class PropertyExpressionTransactionItem : TransactionItem
    {
        private readonly object _oldValue;
        private readonly object _newValue;
        private readonly Action<object> _setter;

        public PropertyExpressionTransactionItem(Element target, PropertySymbol symbol, string propertyName, object oldValue, object newValue, Action<object> setter)
            : base(target, propertyName)
        {
            Symbol = symbol;
            _oldValue = oldValue;
            _newValue = newValue;
            _setter = setter;
        }

        public PropertySymbol Symbol { get; }

        public override object OldValue => _oldValue;

        public override object NewValue => _newValue;

        public override void Undo() => _setter?.Invoke(_oldValue);

        public override void Redo() => _setter?.Invoke(_newValue);
    }

    /// <summary>Lets listeners follow the TransactionStateChanged event of a transaction manager (WPF weak event pattern).</summary>
    public static partial class TransactionStateChangedEventManager
    {
        private static readonly List<Tuple<WeakReference<ITransactionManager>, WeakReference<System.Windows.IWeakEventListener>, EventHandler<TransactionEventArgs>>> _subscriptions =
            new List<Tuple<WeakReference<ITransactionManager>, WeakReference<System.Windows.IWeakEventListener>, EventHandler<TransactionEventArgs>>>();

        public static void AddListener(ITransactionManager source, System.Windows.IWeakEventListener listener)
        {
            if (source == null || listener == null) return;
            var weakListener = new WeakReference<System.Windows.IWeakEventListener>(listener);
            EventHandler<TransactionEventArgs> handler = null;
            handler = (sender, args) =>
            {
                if (weakListener.TryGetTarget(out var l)) l.ReceiveWeakEvent(typeof(TransactionStateChangedEventManager), sender, args);
                else source.TransactionStateChanged -= handler;
            };
            source.TransactionStateChanged += handler;
            lock (_subscriptions) _subscriptions.Add(Tuple.Create(new WeakReference<ITransactionManager>(source), weakListener, handler));
        }

        public static void RemoveListener(ITransactionManager source, System.Windows.IWeakEventListener listener)
        {
            if (source == null || listener == null) return;
            lock (_subscriptions)
            {
                foreach (var s in _subscriptions.ToList())
                {
                    if (s.Item1.TryGetTarget(out var m) && m == source && s.Item2.TryGetTarget(out var l) && l == listener)
                    {
                        source.TransactionStateChanged -= s.Item3;
                        _subscriptions.Remove(s);
                    }
                }
            }
        }
    }

    /// <summary>The recruiter used when no element tree is at hand (e.g. scratch models).</summary>
    public sealed partial class NullRecruiter
    {
        public static NullRecruiter Current { get; } = new NullRecruiter();

        private NullRecruiter()
        {
        }

        /// <summary>Identifiers made while the returned scope is open belong to a scratch dictionary; nothing to switch here.</summary>
        public IDisposable SwitchToScratchIdentifierDictionary() => new DisposableAction(null);
    }

    /// <summary>Keeps the names of panel models unique within their context; nothing to fix here.</summary>
    public partial class UIModelContextBatchRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.None;
    }

    /// <summary>Removes wires left without terminals after a transaction.</summary>
    public partial class WiringBatchRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.Final;

        protected override void ExecuteCore(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            foreach (var wire in transactions.Select(t => t.TargetElement as Wire ?? (t as OwnerComponentTransactionItem)?.AnyOwner as Wire)
                .Where(w => w != null && w.Owner != null).Distinct().ToList())
            {
                if (wire.ConnectedWireableTerminals.Count() < 2) wire.DeleteWire();
            }
        }
    }

    /// <summary>Keeps wire comments with their wires; nothing to do without comments.</summary>
    public partial class WireCommentBatchRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.None;
    }

    /// <summary>Options of the wire router.</summary>
    public partial class WireRouterOptions
    {
        public bool RouteEvenIfDestinationsOverlap { get; set; }
    }

    /// <summary>Routes wires around nodes (here: straight connections, only the options are kept).</summary>
    public partial class HightowerRouter
    {
        public WireRouterOptions Options { get; } = new WireRouterOptions();
    }

    /// <summary>Wiring with right-angle routes; cleaning up keeps the wire connected and drops it when it lost its ends.</summary>
    public partial class ManhattanWiringBehavior : IWiringBehavior
    {
        public object Router { get; set; } = new HightowerRouter();

        public void CleanUpWire(Wire wire)
        {
            if (wire != null && wire.Owner != null && !wire.WireTerminals.Any()) wire.DeleteWire();
        }
    }
}
