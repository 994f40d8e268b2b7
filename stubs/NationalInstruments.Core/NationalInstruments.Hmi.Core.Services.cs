// Stand-in for NI's HMI framework run-time services (namespace NationalInstruments.Hmi.Core.Services):
// written from the plug-in's callers; not NI code. The run-time service provider keeps its services and status
// listeners in memory; the tag, stream and collator types hold and forward values without any UI.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataValues;
using NationalInstruments.ConfigurationUI.RuntimeSerialization;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Hmi.Core.Services
{
    /// <summary>State of a run-time service provider. Several names denote the same state.</summary>
    public enum RunTimeProviderStatus
    {
        Normal = 0,
        Disconnected = Normal,
        Activating = 1,
        Connecting = Activating,
        Active = 2,
        Connected = Active,
        Running = Active,
        Closing = 3
    }

    /// <summary>A service offered by a run-time service provider while it is connected.</summary>
    public partial interface IRunTimeService
    {
        Guid UniqueId { get; }
    }

    /// <summary>Observes the connection life cycle of the data engine.</summary>
    public partial interface IDataEngineStateChangeObserver
    {
        Task OnConnectingAsync();
        Task OnConnectedAsync();
        Task OnDisconnectingAsync();
        Task OnDisconnectedAsync();
        Task OnStartAsync();
        Task OnShutdownAsync();
    }

    /// <summary>Connects the editor to a run-time system and offers its services.</summary>
    public partial interface IRunTimeServiceProvider
    {
        Guid UniqueId { get; }
        string Name { get; }
        RunTimeProviderStatus Status { get; }
        CoreEventLog VerboseLog { get; }
        IEnumerable<IRunTimeService> Services { get; }
        T GetService<T>() where T : class;
        void RegisterStatusListener(IDataEngineStateChangeObserver listener);
        void UnregisterStatusListener(IDataEngineStateChangeObserver listener);
        Task ConnectAsync();
        Task DisconnectAsync();
        Task StartAsync();
        Task ShutdownAsync();
    }

    /// <summary>Knows the run-time service providers of the application and which one is active.</summary>
    public partial interface IRunTimeServiceProviderAggregator
    {
        IRunTimeServiceProvider ActiveProvider { get; }
        IEnumerable<IRunTimeServiceProvider> Providers { get; }
    }

    /// <summary>MEF part that collects the exported providers; the first one is the active provider.</summary>
    [Export(typeof(IRunTimeServiceProviderAggregator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RunTimeServiceProviderAggregator : IRunTimeServiceProviderAggregator
    {
        [ImportMany(typeof(IRunTimeServiceProvider))]
        public IEnumerable<IRunTimeServiceProvider> Providers { get; set; } = Enumerable.Empty<IRunTimeServiceProvider>();

        public IRunTimeServiceProvider ActiveProvider => Providers.FirstOrDefault();
    }

    /// <summary>Base class of run-time service providers: keeps the services and the status listeners.</summary>
    public abstract partial class BaseRunTimeServiceProvider : IRunTimeServiceProvider, IPartImportsSatisfiedNotification
    {
        private readonly List<IDataEngineStateChangeObserver> _listeners = new List<IDataEngineStateChangeObserver>();

        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public abstract Guid UniqueId { get; }

        public abstract string Name { get; }

        public RunTimeProviderStatus Status { get; protected set; }

        public CoreEventLog VerboseLog { get; protected set; }

        /// <summary>The services of this provider; derived providers add and remove their services here.</summary>
        protected List<IRunTimeService> ServicesToModify { get; } = new List<IRunTimeService>();

        public IEnumerable<IRunTimeService> Services => ServicesToModify.ToList();

        /// <summary>The listeners registered through <see cref="RegisterStatusListener"/>.</summary>
        protected IEnumerable<IDataEngineStateChangeObserver> RegisteredDataEngineStateChangeObservers
        {
            get { lock (_listeners) { return _listeners.ToList(); } }
        }

        public T GetService<T>() where T : class => ServicesToModify.OfType<T>().FirstOrDefault();

        public void RegisterStatusListener(IDataEngineStateChangeObserver listener)
        {
            lock (_listeners)
            {
                if (listener != null && !_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
        }

        public void UnregisterStatusListener(IDataEngineStateChangeObserver listener)
        {
            lock (_listeners) { _listeners.Remove(listener); }
        }

        public virtual void OnImportsSatisfied()
        {
        }

        public virtual Task ConnectAsync() => Task.CompletedTask;

        public virtual Task DisconnectAsync() => Task.CompletedTask;

        public virtual async Task StartAsync()
        {
            foreach (var listener in RegisteredDataEngineStateChangeObservers)
            {
                await listener.OnStartAsync();
            }
        }

        public virtual async Task ShutdownAsync()
        {
            await DisconnectAsync();
            foreach (var listener in RegisteredDataEngineStateChangeObservers)
            {
                await listener.OnShutdownAsync();
            }
        }
    }

    /// <summary>Finds the active provider and its services through the composition host.</summary>
    public static partial class RunTimeServiceProviderExtensions
    {
        public static IRunTimeServiceProvider ActiveRunTimeServiceProvider(this ICompositionHost host)
        {
            return host?.GetSharedExportedValue<IRunTimeServiceProviderAggregator>()?.ActiveProvider;
        }

        public static T GetRunTimeService<T>(this ICompositionHost host) where T : class
        {
            return host.ActiveRunTimeServiceProvider()?.GetService<T>();
        }
    }

    /// <summary>A value read from or written to a tag (channel or parameter): a scalar, vector or matrix of doubles.</summary>
    public partial interface ITagValue
    {
        /// <summary>A double, a double[] (vector) or a double[,] (matrix).</summary>
        object Value { get; }

        ITagValue Clone();

        /// <summary>The scalar value (the first element of a vector or matrix).</summary>
        double TagToDouble();

        /// <summary>True if both values are scalars, or arrays of the same rank and lengths.</summary>
        bool HasSameDimensions(ITagValue other);
    }

    /// <summary>Creates tag values.</summary>
    public static partial class TagFactory
    {
        public static ITagValue CreateTag(double value) => new TagValue(value);

        public static ITagValue CreateTag(double[] value) => new TagValue(value);

        public static ITagValue CreateTag(double[,] value) => new TagValue(value);

        private sealed partial class TagValue : ITagValue
        {
            public TagValue(object value)
            {
                Value = value;
            }

            public object Value { get; }

            public ITagValue Clone() => new TagValue(Value is Array array ? array.Clone() : Value);

            public double TagToDouble()
            {
                switch (Value)
                {
                    case double scalar:
                        return scalar;
                    case Array array when array.Length > 0:
                        return Convert.ToDouble(array.Cast<object>().First(), System.Globalization.CultureInfo.InvariantCulture);
                    default:
                        return double.NaN;
                }
            }

            public bool HasSameDimensions(ITagValue other)
            {
                var mine = Value as Array;
                var theirs = other?.Value as Array;
                if (mine == null || theirs == null)
                {
                    return mine == null && theirs == null && other != null;
                }

                return mine.Rank == theirs.Rank &&
                    Enumerable.Range(0, mine.Rank).All(dimension => mine.GetLength(dimension) == theirs.GetLength(dimension));
            }

            public override string ToString() => Value?.ToString() ?? string.Empty;
        }
    }

    /// <summary>Reads, writes and monitors tags of the run-time system.</summary>
    public partial interface ITagService : IRunTimeService
    {
        Task RegisterTagAsync(string tag, Action<ITagValue> callback);
        Task UnregisterTagAsync(string tag, Action<ITagValue> callback);
        Task<ITagValue> GetTagValueAsync(string tag);
        Task SetTagValueAsync(string tag, ITagValue value);
    }

    /// <summary>Describes one item to stream (a channel or a waveform).</summary>
    public partial interface IStreamItemSpecification : IEquatable<IStreamItemSpecification>
    {
        string StreamItem { get; }
    }

    /// <summary>Base class of stream item specifications: equality is defined by the derived class.</summary>
    public abstract partial class BaseStreamSpecification : IStreamItemSpecification
    {
        protected BaseStreamSpecification(string streamItem)
        {
            StreamItem = streamItem;
        }

        public string StreamItem { get; }

        public abstract bool Equals(IStreamItemSpecification other);

        public override bool Equals(object obj) => Equals(obj as IStreamItemSpecification);

        public override int GetHashCode() => StreamItem?.GetHashCode() ?? 0;
    }

    /// <summary>A packet of streamed data for one or more stream items.</summary>
    public partial interface IStreamPacket
    {
        IList<string> StreamItemNames { get; }
        IList<IStreamItemData> StreamData { get; }
    }

    /// <summary>Streams data of channels and waveforms from the run-time system.</summary>
    public partial interface IStreamService : IRunTimeService
    {
        Task RegisterStreamItemsAsync(IList<IStreamItemSpecification> streamItems, Action<IStreamPacket> callback);
        Task UnregisterStreamItemsAsync(IList<IStreamItemSpecification> streamItems, Action<IStreamPacket> callback);
    }

    /// <summary>Envoy service with hooks for saving and closing the project.</summary>
    public abstract partial class BaseEnvoyService : EnvoyService
    {
        protected virtual Task OnProjectSaveAsync(Envoy associatedEnvoy) => Task.CompletedTask;
    }

    /// <summary>
    /// Collates actions per key: only the latest action of a key runs, at most once per throttle time.
    /// </summary>
    public partial class ActionCollator : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<object> _order = new List<object>();
        private readonly Dictionary<object, Action> _pending = new Dictionary<object, Action>();
        private readonly bool _throttleFirst;
        private readonly TimeSpan _throttleTime;
        private Timer _timer;
        private bool _started;
        private bool _disposed;

        public ActionCollator(ICompositionHost host, bool throttleFirst, bool throttleLast, TimeSpan throttleTime, AsyncTaskPriority priority)
        {
            Host = host;
            _throttleFirst = throttleFirst;
            _throttleTime = throttleTime;
            Priority = priority;
        }

        public ICompositionHost Host { get; }

        public AsyncTaskPriority Priority { get; }

        public void Start()
        {
            lock (_lock)
            {
                if (_started || _disposed)
                {
                    return;
                }

                _started = true;
                _timer = new Timer(_ => Flush(), null, _throttleTime, _throttleTime);
            }
        }

        public void AddAction(object key, Action action)
        {
            bool runNow;
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                if (!_pending.ContainsKey(key))
                {
                    _order.Add(key);
                }

                _pending[key] = action;
                runNow = !_started || !_throttleFirst;
            }

            if (runNow)
            {
                Flush();
            }
        }

        /// <summary>Runs the pending actions now.</summary>
        public void Flush()
        {
            List<Action> actions;
            lock (_lock)
            {
                actions = _order.Select(key => _pending[key]).ToList();
                _order.Clear();
                _pending.Clear();
            }

            foreach (var action in actions)
            {
                action?.Invoke();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _timer?.Dispose();
                _timer = null;
                _order.Clear();
                _pending.Clear();
            }
        }
    }

    /// <summary>
    /// Shared queue of tag registration actions; actions run in the order they were added.
    /// </summary>
    [Export(typeof(CondensingActionCollator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class CondensingActionCollator
    {
        private readonly object _lock = new object();
        private readonly List<TagRegistrationAction> _pending = new List<TagRegistrationAction>();
        private bool _backgroundRunning;

        /// <summary>Queues an action; a background task runs the queue.</summary>
        public void AddAction(object key, TagRegistrationAction action)
        {
            if (action == null)
            {
                return;
            }

            bool start;
            lock (_lock)
            {
                _pending.Add(action);
                start = !_backgroundRunning;
                _backgroundRunning = true;
            }

            if (start)
            {
                Task.Run(RunInBackgroundAsync);
            }
        }

        /// <summary>Runs every pending action now.</summary>
        public async Task ProcessPeriodicPendingDataChangesAsync()
        {
            TagRegistrationAction[] actions;
            while ((actions = TakePending(false)).Length > 0)
            {
                foreach (var action in actions)
                {
                    await action.ExecuteAsync();
                }
            }
        }

        private async Task RunInBackgroundAsync()
        {
            TagRegistrationAction[] actions;
            while ((actions = TakePending(true)).Length > 0)
            {
                foreach (var action in actions)
                {
                    await action.ExecuteAsync();
                }
            }
        }

        private TagRegistrationAction[] TakePending(bool background)
        {
            lock (_lock)
            {
                var actions = _pending.ToArray();
                _pending.Clear();
                if (background && actions.Length == 0)
                {
                    _backgroundRunning = false;
                }

                return actions;
            }
        }
    }
}
