// Stand-in for NI's editor framework (namespace NationalInstruments.Core): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;

namespace NationalInstruments.Core
{
    public enum CodeReadiness
    {
        Development,
        PreAlphaFunctioning,
        AlphaFunctioning,
        BetaFunctioning,
        Production,
        ReadyForRelease,
        Release
    }

    /// A view model: something shown for a model object.
    public partial interface IViewModel : INotifyPropertyChanged
    {
        object Model { get; }
    }

    /// Base for simple view models: the model shown and property change notification.
    public partial class ViewModelBase : IViewModel
    {
        public object Model { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // The services serve the WPF views (context help, adorners), which do not run here.
        public void SetService<T>(T service) where T : class
        {
        }
    }

    /// An identifier of a keyword (e.g. a model definition type: element name plus namespace).
    public sealed partial class BindingKeyword : IEquatable<BindingKeyword>
    {
        public BindingKeyword(string name) : this(name, null) { }

        public BindingKeyword(string name, string nameSpace)
        {
            Name = name ?? string.Empty;
            Namespace = nameSpace ?? string.Empty;
        }

        public string Name { get; }
        public string Namespace { get; }

        public bool Equals(BindingKeyword other) => other is not null && Name == other.Name && Namespace == other.Namespace;
        public override bool Equals(object obj) => Equals(obj as BindingKeyword);
        public override int GetHashCode() => HashCode.Combine(Name, Namespace);
        public static bool operator ==(BindingKeyword a, BindingKeyword b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(BindingKeyword a, BindingKeyword b) => !(a == b);
        public override string ToString() => string.IsNullOrEmpty(Namespace) ? Name : Namespace + ":" + Name;

        public static explicit operator BindingKeyword(string keyword) => keyword == null ? null : new BindingKeyword(keyword);
    }

    /// Binds a MEF part to a keyword (a file extension, a model type, a shell location...).
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public sealed partial class BindsToKeywordAttribute : Attribute
    {
        public BindsToKeywordAttribute(string keyword) { Keyword = keyword; }
        public string Keyword { get; }
    }

    /// Exports a type converter (string serializer) for a type under a name.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportTypeConverterAttribute : ExportAttribute
    {
        public ExportTypeConverterAttribute(Type convertedType, string name) : base(typeof(TypeConverter))
        {
            ConvertedType = convertedType;
            Name = name;
        }
        public Type ConvertedType { get; }
        public string Name { get; }
    }

    /// Orders exported parts: higher weights come first.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed partial class WeightAttribute : Attribute
    {
        public WeightAttribute(double weight) { Weight = weight; }
        public double Weight { get; }
    }

    /// Marks a service with the identifier of its data model.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class DataModelTypeAttribute : Attribute
    {
        public DataModelTypeAttribute(string dataModelType) { DataModelType = dataModelType; }
        public string DataModelType { get; }
    }

    /// The answer of a service query: the service found, or none.
    public readonly struct QueryResult<T> : IEnumerable<T>
    {
        private readonly T _value;

        public QueryResult(T value) { _value = value; }

        public IEnumerator<T> GetEnumerator()
        {
            if (_value != null) yield return _value;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial interface IQueryService
    {
        QueryResult<T> QueryService<T>() where T : class;
    }

    public partial interface IServiceScope
    {
        QueryResult<T> QueryInheritedService<T>() where T : class;
    }

    /// A content identifier (a GUID, possibly with a suffix path).
    public readonly partial struct ContentId : IEquatable<ContentId>
    {
        private readonly string _value;

        public ContentId(string value) { _value = value ?? string.Empty; }

        public static ContentId EmptyId => new ContentId(string.Empty);

        public static bool TryParse(string text, out ContentId id)
        {
            id = EmptyId;
            if (string.IsNullOrWhiteSpace(text)) return false;
            id = new ContentId(text.Trim());
            return true;
        }

        public bool Equals(ContentId other) => string.Equals(_value ?? string.Empty, other._value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is ContentId c && Equals(c);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(_value ?? string.Empty);
        public static bool operator ==(ContentId a, ContentId b) => a.Equals(b);
        public static bool operator !=(ContentId a, ContentId b) => !a.Equals(b);
        public override string ToString() => _value ?? string.Empty;
    }

    /// The command line the application was started with: named arguments (-name value or /name:value) and loose values.
    public partial class CommandLineArguments
    {
        private readonly Dictionary<string, string> _named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _loose = new List<string>();

        public CommandLineArguments(IEnumerable<string> arguments)
        {
            var args = (arguments ?? Enumerable.Empty<string>()).ToList();
            for (int i = 0; i < args.Count; i++)
            {
                var a = args[i];
                if (IsOption(a))
                {
                    var name = a.TrimStart('-', '/');
                    var colon = name.IndexOfAny(new[] { ':', '=' });
                    if (colon > 0)
                        _named[name.Substring(0, colon)] = name.Substring(colon + 1);
                    else if (i + 1 < args.Count && !IsOption(args[i + 1]))
                        _named[name] = args[++i];
                    else
                        _named[name] = string.Empty;
                }
                else
                {
                    _loose.Add(a);
                }
            }
        }

        // "-name" or "/name"; an absolute path such as "/tmp/a.nivsprj" is a value, not an option.
        private static bool IsOption(string argument) =>
            argument.Length > 1 && (argument[0] == '-' || (argument[0] == '/' && argument.IndexOf('/', 1) < 0));
        public bool ContainsArgument(string name) => _named.ContainsKey(name);
        public bool TryGetArgument(string name, out string value) => _named.TryGetValue(name, out value);
    }

    /// A point in time with sub-tick precision: whole seconds since 1904-01-01 UTC plus a fraction.
    public readonly partial struct PrecisionDateTime : IComparable<PrecisionDateTime>, IEquatable<PrecisionDateTime>
    {
        private static readonly DateTime Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly double _seconds;

        public PrecisionDateTime(double secondsSinceEpoch) { _seconds = secondsSinceEpoch; }
        public PrecisionDateTime(DateTime time) { _seconds = (time.ToUniversalTime() - Epoch).TotalSeconds; }

        public static PrecisionDateTime MaxValue => new PrecisionDateTime(double.MaxValue);

        /// A LabVIEW timestamp: whole seconds since 1904-01-01 UTC and a binary fraction of a second (2^-64 units).
        public static PrecisionDateTime FromLabViewTime(long seconds, ulong fractions, DateTimeKind kind) =>
            new PrecisionDateTime(seconds + fractions / 18446744073709551616.0);

        /// The same instant (times here are kept in UTC).
        public PrecisionDateTime ToUniversalTime() => this;
        public DateTime ToDateTime() => _seconds >= (DateTime.MaxValue - Epoch).TotalSeconds ? DateTime.MaxValue : Epoch.AddSeconds(_seconds);

        public int CompareTo(PrecisionDateTime other) => _seconds.CompareTo(other._seconds);
        public bool Equals(PrecisionDateTime other) => _seconds.Equals(other._seconds);
        public override bool Equals(object obj) => obj is PrecisionDateTime p && Equals(p);
        public override int GetHashCode() => _seconds.GetHashCode();
        public static bool operator ==(PrecisionDateTime a, PrecisionDateTime b) => a.Equals(b);
        public static bool operator !=(PrecisionDateTime a, PrecisionDateTime b) => !a.Equals(b);
        public override string ToString() => ToDateTime().ToLocalTime().ToString(CultureInfo.CurrentCulture);
    }

    // ---- Activities: units of work run by the activity manager -------------------------------------------

    [Flags]
    public enum ActivityResourceAffinities
    {
        None = 0,
        Cpu = 1,
        FileInput = 2,
        FileOutput = 4,
        Ui = 8,
        UIThread = Ui
    }

    public enum AsyncTaskPriority
    {
        Background,
        WorkerNormal,
        Normal,
        Render,
        UI,
        UserInteractiveLower1,
        Interactive,
        High
    }

    /// A priority as passed along with asynchronous continuations.
    public readonly struct AsyncTaskPriorityToken
    {
        public AsyncTaskPriorityToken(AsyncTaskPriority priority) { Priority = priority; }
        public AsyncTaskPriority Priority { get; }
        public static AsyncTaskPriorityToken WorkerNormal => new AsyncTaskPriorityToken(AsyncTaskPriority.WorkerNormal);
        public static implicit operator AsyncTaskPriorityToken(AsyncTaskPriority priority) => new AsyncTaskPriorityToken(priority);
    }

    public static partial class AsyncTaskPriorityHelpers
    {
        public static AsyncTaskPriorityToken WorkerNormalOrInheritedPriority => AsyncTaskPriorityToken.WorkerNormal;
    }

    /// A unit of work: a description, a guard that says whether it is still worth running, and the work.
    public abstract partial class ScheduledActivity
    {
        private readonly Func<bool> _isValid;

        protected ScheduledActivity(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<bool> isValid)
        {
            Priority = priority;
            Description = description;
            _isValid = isValid ?? (() => true);
        }
        public AsyncTaskPriorityToken Priority { get; }
        public string Description { get; }

        /// Whether the work is still worth running.
        public virtual bool IsValid() => _isValid();

        /// Runs the work (after checking the guard) and completes when it is done.
        public abstract Task RunAsync();

        public override string ToString() => Description;
    }

    public partial class BasicActivity : ScheduledActivity
    {
        private readonly Action _action;

        public BasicActivity(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<bool> isValid, Action action)
            : base(affinities, priority, description, isValid)
        {
            _action = action;
        }

        public override Task RunAsync()
        {
            if (IsValid()) _action?.Invoke();
            return Task.CompletedTask;
        }
    }

    public partial class BasicAsyncActivity<T> : ScheduledActivity
    {
        private readonly Func<Task<T>> _action;

        public BasicAsyncActivity(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<Task<T>> action)
            : this(affinities, priority, description, () => true, action) { }

        public BasicAsyncActivity(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<bool> isValid, Func<Task<T>> action)
            : base(affinities, priority, description, isValid)
        {
            _action = action;
        }

        public T Result { get; private set; }

        public override async Task RunAsync()
        {
            if (IsValid() && _action != null) Result = await _action().ConfigureAwait(false);
        }
    }

    public partial class BasicAsyncFuncActivity : ScheduledActivity
    {
        private readonly Func<Task> _action;

        public BasicAsyncFuncActivity(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<bool> isValid, Func<Task> action)
            : base(affinities, priority, description, isValid)
        {
            _action = action;
        }

        public override Task RunAsync() => IsValid() && _action != null ? _action() : Task.CompletedTask;
    }

    /// Runs activities. Without a UI thread here, "UI" activities run on the caller's context.
    [Export(typeof(ScheduledActivityManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ScheduledActivityManager
    {
        public bool IsShuttingDown { get; private set; }

        /// Starts an activity without waiting for it; a failure is logged.
        public void Enqueue(ScheduledActivity activity) => RunActivityAsync(activity).IgnoreAwait(activity?.Description);

        public Task RunActivityAsync(ScheduledActivity activity) => activity == null ? Task.CompletedTask : activity.RunAsync();

        public Task RunUIActivityAsync(AsyncTaskPriorityToken priority, string description, Func<bool> isValid, Action action) =>
            RunActivityAsync(new BasicActivity(ActivityResourceAffinities.Ui, priority, description, isValid, action));

        public Task RunUIActivityAsync(AsyncTaskPriorityToken priority, string description, Action action) =>
            RunUIActivityAsync(priority, description, () => true, action);

        public Task RunUIActivityAsync(AsyncTaskPriorityToken priority, string description, Func<Task> action) =>
            RunActivityAsync(new BasicAsyncFuncActivity(ActivityResourceAffinities.Ui, priority, description, () => true, action));

        public Task RunActivityAsync(ActivityResourceAffinities affinities, AsyncTaskPriorityToken priority, string description, Func<Task> action) =>
            RunActivityAsync(new BasicAsyncFuncActivity(affinities, priority, description, () => true, action));
    }

    /// Continuations on the "UI" or a background thread. Here the UI is the caller's context.
    public static partial class ActivityHelpers
    {
        public static Task ContinueOnUI(this ICompositionHost host) => Task.CompletedTask;
        public static Task ContinueOnUI(this ICompositionHost host, string description) => Task.CompletedTask;
        public static Task ContinueOnUI(this ICompositionHost host, AsyncTaskPriorityToken priority, string description) => Task.CompletedTask;

        public static Task ContinueOnBackground(this ICompositionHost host) => ContinueOnBackground(host, AsyncTaskPriorityToken.WorkerNormal, null);
        public static Task ContinueOnBackground(this ICompositionHost host, AsyncTaskPriorityToken priority) => ContinueOnBackground(host, priority, null);
        /// <summary>
        /// In this stub, awaiting the returned task does not itself move the caller to a worker
        /// thread: the task comes from an empty Task.Run, so the await resumes on the caller's
        /// captured synchronization context when there is one, and on a pool thread only when there
        /// is none. The framework's version, by contrast, continues the caller on a background
        /// thread.
        /// </summary>
        public static Task ContinueOnBackground(this ICompositionHost host, AsyncTaskPriorityToken priority, string description) =>
            Task.Run(() => { });
    }

    /// Listens for the periodic update tick.
    public partial interface IPeriodicUpdateListener
    {
        void Update(PeriodicUpdateCondition condition);
    }

    public enum PeriodicUpdateCondition
    {
        Normal,
        Forced
    }

    /// Calls its registered listeners periodically (every 500 ms) on a timer thread.
    public static partial class DispatcherPeriodicUpdateManager
    {
        private static readonly List<IPeriodicUpdateListener> _listeners = new List<IPeriodicUpdateListener>();
        private static Timer _timer;

        public static TimeSpan Period { get; } = TimeSpan.FromMilliseconds(500);

        public static void Register(IPeriodicUpdateListener listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener)) _listeners.Add(listener);
                _timer ??= new Timer(_ => Tick(PeriodicUpdateCondition.Normal), null, Period, Period);
            }
        }

        public static void Unregister(IPeriodicUpdateListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
                if (_listeners.Count == 0 && _timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public static void Tick(PeriodicUpdateCondition condition)
        {
            IPeriodicUpdateListener[] listeners;
            lock (_listeners) listeners = _listeners.ToArray();
            foreach (var l in listeners) l.Update(condition);
        }
    }

    /// An async-friendly mutual exclusion section.
    public sealed partial class PriorityCriticalSection
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public bool IsHeld => _semaphore.CurrentCount == 0;

        /// Waits until no one else is inside, then enters; disposing the result leaves.
        public Task<IDisposable> WaitForTurnAsync() => EnterAsync();

        public async Task<IDisposable> EnterAsync()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            return new DisposeAction(() => _semaphore.Release());
        }
    }

    /// Runs an action when disposed (once).
    public sealed partial class DisposeAction : IDisposable
    {
        private Action _action;

        public DisposeAction(Action action) { _action = action; }

        public static DisposeAction DisabledInstance { get; } = new DisposeAction(null);

        public void Dispose() => Interlocked.Exchange(ref _action, null)?.Invoke();
    }

    /// A task completion source with a name (for diagnostics).
    public partial class NITaskCompletionSource<T> : TaskCompletionSource<T>
    {
        public NITaskCompletionSource() : base(TaskCreationOptions.RunContinuationsAsynchronously) { }
        public NITaskCompletionSource(string name) : this() { Name = name; }
        public string Name { get; }
    }

    // ---- Logging and events ------------------------------------------------------------------------------

    /// The framework's diagnostic log: errors, assertions and usage data, written to the trace listeners.
    public static partial class Log
    {
        /// The framework-wide verbose event log.
        public static CoreEventLog Global { get; } = new CoreEventLog("Global");

        private static void Write(string kind, uint code, string message, Exception ex = null)
        {
            var text = string.Format(CultureInfo.InvariantCulture, "{0} 0x{1:X8}: {2}{3}", kind, code, message, ex == null ? string.Empty : " (" + ex.GetType().Name + ": " + ex.Message + ")");
            Trace.WriteLine(text);
        }

        public static void LogError(uint code, Exception exception, string message) => Write("Error", code, message, exception);
        public static void ReportError(Exception exception) => Write("Error", 0, exception?.Message, exception);
        public static void ReportError(string message) => Write("Error", 0, message);
        public static void ReportErrorInternal(uint code, string message) => Write("Internal error", code, message);
        public static void ReportErrorInternal(uint code, Exception exception) => Write("Internal error", code, exception?.Message, exception);
        public static void ReportErrorInternal(uint code, Exception exception, string message) => Write("Internal error", code, message, exception);
        public static void ReportErrorInternal(string message) => Write("Internal error", 0, message);
        public static void ReportErrorInternal(Exception exception, string message) => Write("Internal error", 0, message, exception);
        public static void ReportErrorInternal(string detail, string message) => Write("Internal error", 0, message + ": " + detail);

        public static void Assert(uint code, bool condition, string message)
        {
            if (!condition) Write("Assertion failed", code, message);
        }

        public static void AssertIsNotNull(uint code, object value, string message) => Assert(code, value != null, message);

        public static void AssertAreEqual<T>(uint code, T expected, T actual, string message) =>
            Assert(code, EqualityComparer<T>.Default.Equals(expected, actual), message + " (expected " + expected + ", actual " + actual + ")");

        public static void LogUsage(string key, object data, string identifier) => Write("Usage", 0, key + "=" + data + " [" + identifier + "]");
        public static void RecordUsageCount(string key) => Write("Usage", 0, key + "++");
    }

    /// Usage-data events of the framework.
    public sealed partial class CoreEventSource
    {
        public static CoreEventSource Log { get; } = new CoreEventSource();
        public void LogUsage(string key, object data, string identifier) => Core.Log.LogUsage(key, data, identifier);
        public void RecordUsageCount(string key) => Core.Log.RecordUsageCount(key);
    }

    /// A verbose event log that a component writes to.
    public partial class CoreEventLog
    {
        public CoreEventLog(string name) { Name = name; }
        public string Name { get; }
    }

    /// Names an event source of a component.
    public partial interface IEventSourceProvider
    {
        string EventSourceName { get; }
    }

    /// Base for the components' event sources (ETW/EventPipe).
    public abstract partial class EventSourceBase : EventSource
    {
        protected EventSourceBase() { }
    }

    // ---- Errors ------------------------------------------------------------------------------------------

    /// An exception carrying an error code.
    public partial class CodedException : Exception
    {
        public CodedException() { }
        public CodedException(string message) : base(message) { }
        public CodedException(int code, string message) : base(message) { Code = code; }
        public int Code { get; }

        /// The message with the code resolved into text (here: the message, with the code when there is one).
        public string ResolvedErrorMessage => Code == 0 ? Message : string.Format(CultureInfo.InvariantCulture, "{0} (error {1})", Message, Code);
    }

    public partial class InvalidStateException : InvalidOperationException
    {
        public InvalidStateException(string message) : base(message) { }
    }

    // ---- Misc helpers ------------------------------------------------------------------------------------

    public static partial class StringUtilities
    {
        public static string RemoveAllWhiteSpace(string text) =>
            text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());

        public static string GetFileNameExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return string.Empty;
            var name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot);
        }

        /// A file dialog filter entry: "Name (*.ext)|*.ext".
        public static string MakeFileNameFilter(string name, string extension)
        {
            var ext = string.IsNullOrEmpty(extension) ? "*" : (extension.StartsWith(".", StringComparison.Ordinal) ? extension : "." + extension);
            return string.Format(CultureInfo.InvariantCulture, "{0} (*{1})|*{1}", name, ext);
        }
    }

    /// Test switches of the framework.
    public static partial class GlobalTestingState
    {
        public static bool IsInTestCode { get; set; }
        public static bool DisableAutomationPeers { get; set; }
    }

    /// User preferences kept per (type, name) in memory.
    public partial class PreferencesHelper
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static PreferencesHelper Instance { get; } = new PreferencesHelper();

        private static string Key(Type owner, string name) => (owner?.FullName ?? string.Empty) + "/" + name;

        public T GetPreference<T>(string name, T defaultValue) => GetPreference(null, name, defaultValue);

        public static T GetPreference<T>(Type owner, string name, T defaultValue)
        {
            lock (Instance._values)
                return Instance._values.TryGetValue(Key(owner, name), out var v) && v is T t ? t : defaultValue;
        }

        public static void SetPreference<T>(Type owner, string name, T value)
        {
            lock (Instance._values) Instance._values[Key(owner, name)] = value;
        }
    }

    /// A dictionary that can be written to and read from XML by XmlSerializer (as a list of key/value items).
    [Serializable]
    public partial class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
    {
        public System.Xml.Schema.XmlSchema GetSchema() => null;

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty) return;
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType != System.Xml.XmlNodeType.Element) { reader.Read(); continue; }
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                this[key] = value;
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }

    /// A palette type (the kind of palette a document shows).
    public abstract partial class PaletteType
    {
    }
}

namespace NationalInstruments.Core
{
    /// Whether screens are in edit or operate mode, and whether editing is allowed at all.
    [Export(typeof(EditOperateHelper))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class EditOperateHelper : INotifyPropertyChanged
    {
        private bool _editMode = true;
        private bool _allowEditMode = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool EditMode
        {
            get => _editMode && _allowEditMode;
            set
            {
                if (_editMode == value) return;
                _editMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditMode)));
            }
        }

        public bool AllowEditMode
        {
            get => _allowEditMode;
            set
            {
                if (_allowEditMode == value) return;
                _allowEditMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AllowEditMode)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditMode)));
            }
        }
    }
}
