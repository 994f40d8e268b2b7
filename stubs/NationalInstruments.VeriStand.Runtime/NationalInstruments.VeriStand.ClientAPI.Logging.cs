// Stand-in for VeriStand's data logging API (namespace NationalInstruments.VeriStand.ClientAPI.Logging): written from the plug-in's callers; not NI code.
// A logging session samples the gateway's channel values at the requested rate and writes them when it stops: text logs
// as delimited text, TDMS logs as one TDMS 2.0 segment (appended for AppendToExisting). A stop trigger that is always
// true with a post-trigger duration stops the session after that many seconds; formula triggers and file segmentation
// are kept in the specification but not evaluated: the stand-in logs from start to stop into one file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BaseError = NationalInstruments.VeriStand.Error;
using Code = NationalInstruments.VeriStand.ErrorCode;

namespace NationalInstruments.VeriStand.ClientAPI.Logging
{
    /// <summary>
    /// Logging sessions are kept by case-insensitive name, and each one runs a thread-pool timer in
    /// this process that copies gateway channel values into rows, which are written once at stop as
    /// text or as one TDMS segment; VeriStand runs logging sessions on the target, so this stub
    /// imitates the target rate, the downloads and the on-target files on the local machine.
    /// </summary>
    public enum FileConflictOperation
    {
        Rename,
        CreateUnique,
        OverwriteExisting,
        AppendToExisting,
    }

    public enum TimeChannelOptions
    {
        Timestamp,
        AbsoluteTime,
        AbsoluteTimeAsDouble,
        SystemTime,
        SystemTimeMicroseconds,
        RelativeTimeToFirstStartTrigger,
        RelativeTimeToSessionStart,
        None,
    }

    public enum TdmsPropertyDataType
    {
        String,
        Boolean,
        Double,
        Single,
        Int8,
        Int16,
        Int32,
        Int64,
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Time,
    }

    public enum DataLoggingSessionState
    {
        Unknown,
        Waiting,
        Running,
        Stopped,
        Error,
    }

    public enum Delimiter
    {
        Comma,
        Tab,
    }

    public partial class DataLoggingSessionStateChangeEventArgs : EventArgs
    {
        public DataLoggingSessionStateChangeEventArgs(string sessionName, DataLoggingSessionState state)
        {
            SessionName = sessionName;
            State = state;
        }

        public string SessionName { get; }

        public DataLoggingSessionState State { get; }
    }

    public partial class TdmsProperty
    {
        public TdmsProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A TDMS property needs a name.", nameof(name));
            }
            Name = name;
            DataType = dataType;
            Value = value;
        }

        public string Name { get; }

        public TdmsPropertyDataType DataType { get; }

        public object Value { get; }
    }

    /// <summary>A log file of a logging specification.</summary>
    public abstract partial class LogFile
    {
        protected LogFile(string baseFilePath, FileConflictOperation fileConflictOperation)
        {
            BaseFilePath = baseFilePath;
            FileConflictOperation = fileConflictOperation;
        }

        public string BaseFilePath { get; }

        public FileConflictOperation FileConflictOperation { get; }

        /// <summary>(name, channel path) of every logged channel, in file order.</summary>
        internal abstract IEnumerable<KeyValuePair<string, string>> LoggedChannels { get; }
    }

    public partial class TdmsChannel
    {
        public TdmsChannel(string name, string channelPath)
        {
            Name = name;
            ChannelPath = channelPath;
        }

        public string Name { get; }

        public string ChannelPath { get; }

        public IList<TdmsProperty> Properties { get; } = new List<TdmsProperty>();

        public void AddProperty(string name, TdmsPropertyDataType dataType, object value) => Properties.Add(new TdmsProperty(name, dataType, value));
    }

    public partial class TdmsChannelGroup
    {
        private readonly List<TdmsChannel> _channels = new List<TdmsChannel>();

        public TdmsChannelGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string TimeChannelName { get; set; } = "Time";

        public TimeChannelOptions TimeChannelOptions { get; set; } = TimeChannelOptions.Timestamp;

        public IList<TdmsChannel> Channels => _channels.AsReadOnly();

        public void AddChannel(TdmsChannel channel)
        {
            if (_channels.Any(c => c.Name == channel.Name))
            {
                throw new ArgumentException("The group already has a channel named " + channel.Name + ".");
            }
            _channels.Add(channel);
        }

        public string[] GetChannelNames() => _channels.Select(c => c.Name).ToArray();
    }

    public partial class TdmsLogFile : LogFile
    {
        private readonly List<TdmsProperty> _properties = new List<TdmsProperty>();
        private readonly List<TdmsChannelGroup> _groups = new List<TdmsChannelGroup>();

        public TdmsLogFile(string baseFilePath, FileConflictOperation fileConflictOperation) : base(baseFilePath, fileConflictOperation)
        {
        }

        public string Description { get; set; } = string.Empty;

        public bool ApplyRootPropertiesToGroups { get; set; }

        public IList<TdmsProperty> Properties => _properties.AsReadOnly();

        public IList<TdmsChannelGroup> ChannelGroups => _groups.AsReadOnly();

        public void AddProperty(TdmsProperty property)
        {
            if (_properties.Any(p => p.Name == property.Name))
            {
                throw new ArgumentException("The log file already has a property named " + property.Name + ".");
            }
            _properties.Add(property);
        }

        public void AddChannelGroup(TdmsChannelGroup group) => _groups.Add(group);

        internal override IEnumerable<KeyValuePair<string, string>> LoggedChannels =>
            _groups.SelectMany(g => g.Channels).Select(c => new KeyValuePair<string, string>(c.Name, c.ChannelPath));
    }

    public partial class TextLogFile : LogFile
    {
        private readonly List<KeyValuePair<string, string>> _channels = new List<KeyValuePair<string, string>>();

        /// <param name="precision">Digits written after the decimal point.</param>
        public TextLogFile(string baseFilePath, FileConflictOperation fileConflictOperation, Delimiter delimiter, int precision)
            : base(baseFilePath, fileConflictOperation)
        {
            Delimiter = delimiter;
            Precision = precision;
        }

        public Delimiter Delimiter { get; }

        public int Precision { get; }

        public string HeaderText { get; set; } = string.Empty;

        public void AddChannel(string name, string channelPath, bool isWaveform) => _channels.Add(new KeyValuePair<string, string>(name, channelPath));

        internal override IEnumerable<KeyValuePair<string, string>> LoggedChannels => _channels;
    }

    public partial class SegmentingSpecification
    {
        public SegmentingSpecification(int maximumNumberOfFiles)
        {
        }
    }

    /// <summary>Segments log files by size.</summary>
    public partial class FootprintSegmentingSpecification : SegmentingSpecification
    {
        public FootprintSegmentingSpecification(int maximumNumberOfFiles, ulong fileSizeInBytes, int checkIntervalInMilliseconds)
            : base(maximumNumberOfFiles)
        {
        }
    }

    /// <summary>Start or stop condition of a logging session.</summary>
    public abstract partial class LoggingTrigger
    {
    }

    /// <summary>The unconditional trigger: fires (true) or never fires (false).</summary>
    public partial class DefaultTrigger : LoggingTrigger
    {
        public DefaultTrigger(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    /// <summary>A trigger given by a formula whose variables map to channels.</summary>
    public partial class FormulaTrigger : LoggingTrigger
    {
        private readonly Dictionary<string, string> _mappings = new Dictionary<string, string>();

        public string Formula { get; set; } = string.Empty;

        public void AddVariableMapping(string variableName, string channelPath) => _mappings[variableName] = channelPath;

        public string[] GetMappedVariableNames() => _mappings.Keys.ToArray();
    }

    public partial class DataLoggingSpecification
    {
        public DataLoggingSpecification(LogFile logFile)
        {
            LogFile = logFile;
        }

        public LogFile LogFile { get; }

        public bool StopLogOnDataLoss { get; set; }

        public bool LogDataAtTargetRate { get; set; } = true;

        /// <summary>Samples per second when not logging at the target rate.</summary>
        public double CustomRate { get; set; } = 10d;

        public int MinimumBufferSize { get; set; } = 2;

        public bool SegmentFileOnTrigger { get; set; }

        public SegmentingSpecification SegmentingSpecification { get; set; }

        public LoggingTrigger StartTrigger { get; set; }

        public LoggingTrigger StopTrigger { get; set; }

        /// <summary>Seconds logged before the start trigger fires.</summary>
        public double PreTriggerDuration { get; set; }

        /// <summary>Seconds logged after the stop trigger fires.</summary>
        public double PostTriggerDuration { get; set; }

        /// <summary>Whether the start trigger may start logging again after a stop.</summary>
        public bool Retriggerable { get; set; }

        /// <summary>Log into temporary files that are later fetched with <see cref="IDataLogging.DownloadLogFiles"/>.</summary>
        public bool CreateTemporaryLogFiles { get; set; }
    }

    public partial interface IDataLogging
    {
        event EventHandler<DataLoggingSessionStateChangeEventArgs> DataLoggingSessionStateChange;

        Error StartDataLoggingSession(string sessionName, DataLoggingSpecification specification);

        /// <summary>Stops the session; returns the full paths of the written files.</summary>
        Error StopDataLoggingSession(string sessionName, out string[] logFilePaths);

        /// <summary>Stops the session; returns the file names to pass to <see cref="DownloadLogFiles"/>.</summary>
        Error StopDataLoggingSession(string sessionName, bool deleteLogFilesOnTarget, out string[] logFileNames);

        Error GetDataLoggingSessionSpecification(string sessionName, out DataLoggingSpecification specification);

        Error DownloadLogFiles(string sessionName, string[] logFileNames, string outputDirectory, out Error[] errors);

        Error ClearDataLoggingSession(string sessionName);

        Error GetLastError(string sessionName, out BaseError lastError);
    }

    internal sealed partial class DataLoggingManager : IDataLogging
    {
        /// <summary>Rate used when logging "at the target rate".</summary>
        private const double TargetRate = 100d;

        private readonly GatewayServer _server;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);

        public DataLoggingManager(GatewayServer server)
        {
            _server = server;
        }

        public event EventHandler<DataLoggingSessionStateChangeEventArgs> DataLoggingSessionStateChange;

        private void Raise(string session, DataLoggingSessionState state) =>
            DataLoggingSessionStateChange?.Invoke(this, new DataLoggingSessionStateChangeEventArgs(session, state));

        public Error StartDataLoggingSession(string sessionName, DataLoggingSpecification specification)
        {
            if (specification?.LogFile == null || string.IsNullOrEmpty(specification.LogFile.BaseFilePath))
            {
                return GatewayServer.Fail(Code.LogFilePath, "The logging specification has no log file path.");
            }
            if (!_server.IsDeployed)
            {
                return GatewayServer.Fail(Code.SystemNotDeployed);
            }
            lock (_sessions)
            {
                if (_sessions.TryGetValue(sessionName ?? string.Empty, out var existing) && existing.State == DataLoggingSessionState.Running)
                {
                    return GatewayServer.Fail(Code.LoggingSessionAlreadyExists, "Logging session already running: " + sessionName);
                }
                var rate = specification.LogDataAtTargetRate ? TargetRate : Math.Min(1000d, Math.Max(0.1, specification.CustomRate));
                _sessions[sessionName ?? string.Empty] = new Session(this, sessionName, specification, rate);
            }
            Raise(sessionName, DataLoggingSessionState.Running);
            return new Error();
        }

        public Error StopDataLoggingSession(string sessionName, out string[] logFilePaths)
        {
            var error = Stop(sessionName, out var session);
            logFilePaths = session?.WrittenFiles.ToArray() ?? new string[0];
            return error;
        }

        public Error StopDataLoggingSession(string sessionName, bool deleteLogFilesOnTarget, out string[] logFileNames)
        {
            var error = Stop(sessionName, out var session);
            logFileNames = session?.WrittenFiles.Select(Path.GetFileName).ToArray() ?? new string[0];
            if (deleteLogFilesOnTarget)
            {
                session?.DeleteFiles();
            }
            return error;
        }

        private Error Stop(string sessionName, out Session session)
        {
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(sessionName ?? string.Empty, out session))
                {
                    return GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName);
                }
            }
            var error = session.Finish();
            Raise(sessionName, session.State);
            return error;
        }

        public Error GetDataLoggingSessionSpecification(string sessionName, out DataLoggingSpecification specification)
        {
            lock (_sessions)
            {
                specification = _sessions.TryGetValue(sessionName ?? string.Empty, out var session) ? session.Specification : null;
            }
            return specification == null ? GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName) : new Error();
        }

        public Error DownloadLogFiles(string sessionName, string[] logFileNames, string outputDirectory, out Error[] errors)
        {
            Session session;
            lock (_sessions)
            {
                _sessions.TryGetValue(sessionName ?? string.Empty, out session);
            }
            var names = logFileNames ?? new string[0];
            errors = new Error[names.Length];
            if (session == null)
            {
                for (var i = 0; i < names.Length; i++)
                {
                    errors[i] = GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName);
                }
                return GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName);
            }
            Directory.CreateDirectory(outputDirectory);
            for (var i = 0; i < names.Length; i++)
            {
                var source = session.WrittenFiles.FirstOrDefault(f => string.Equals(Path.GetFileName(f), names[i], StringComparison.OrdinalIgnoreCase));
                if (source == null || !File.Exists(source))
                {
                    errors[i] = GatewayServer.Fail(Code.FileNotFound, "Log file not found: " + names[i]);
                    continue;
                }
                File.Copy(source, Path.Combine(outputDirectory, names[i]), true);
                errors[i] = new Error();
            }
            return new Error();
        }

        public Error ClearDataLoggingSession(string sessionName)
        {
            Session session;
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(sessionName ?? string.Empty, out session))
                {
                    return GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName);
                }
                _sessions.Remove(sessionName ?? string.Empty);
            }
            session.Finish();
            if (session.Specification.CreateTemporaryLogFiles)
            {
                session.DeleteFiles();
            }
            return new Error();
        }

        public Error GetLastError(string sessionName, out BaseError lastError)
        {
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(sessionName ?? string.Empty, out var session))
                {
                    lastError = new Error();
                    return GatewayServer.Fail(Code.LoggingSessionNotFound, "No logging session " + sessionName);
                }
                lastError = session.LastError;
            }
            return new Error();
        }

        /// <summary>The system was undeployed: running sessions stop and write their files.</summary>
        internal void StopAll()
        {
            List<Session> running;
            lock (_sessions)
            {
                running = _sessions.Values.Where(s => s.State == DataLoggingSessionState.Running).ToList();
            }
            foreach (var session in running)
            {
                session.Finish();
                Raise(session.Name, session.State);
            }
        }

        private sealed partial class Session
        {
            private readonly DataLoggingManager _owner;
            private readonly object _sync = new object();
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private readonly DateTime _startUtc = DateTime.UtcNow;
            private readonly KeyValuePair<string, string>[] _channels;
            private readonly List<double> _times = new List<double>();
            private readonly List<double[]> _rows = new List<double[]>();
            private readonly string _filePath;
            private readonly double? _stopAfterSeconds;
            private Timer _timer;
            private long _produced;

            public Session(DataLoggingManager owner, string name, DataLoggingSpecification specification, double rate)
            {
                _owner = owner;
                Name = name;
                Specification = specification;
                Rate = rate;
                _channels = specification.LogFile.LoggedChannels.ToArray();
                // Temporary log files go under this machine's temp folder, in a fresh GUID
                // subfolder per session, so DownloadLogFiles only copies a local file; in
                // VeriStand the temporary files are on the target and are fetched from it.
                _filePath = specification.CreateTemporaryLogFiles
                    ? Path.Combine(Path.GetTempPath(), "VeriStand Logs", Guid.NewGuid().ToString(), Path.GetFileName(specification.LogFile.BaseFilePath))
                    : specification.LogFile.BaseFilePath;
                if (specification.StopTrigger is DefaultTrigger stop && stop.Value)
                {
                    _stopAfterSeconds = Math.Max(0d, specification.PostTriggerDuration);
                }
                // The timer period is 1000/rate milliseconds clamped to 10–200, so it cannot
                // follow rates above 100 per second. At a rate of 1000 the period is 10 ms, so
                // each tick adds about ten rows at once.
                _timer = new Timer(_ => Sample(), null, 0, (int)Math.Max(10, Math.Min(200, 1000d / rate)));
            }

            public string Name { get; }

            public DataLoggingSpecification Specification { get; }

            public double Rate { get; }

            public DataLoggingSessionState State { get; private set; } = DataLoggingSessionState.Running;

            public BaseError LastError { get; private set; } = new Error();

            public List<string> WrittenFiles { get; } = new List<string>();

            private void Sample()
            {
                bool expired;
                lock (_sync)
                {
                    if (State != DataLoggingSessionState.Running)
                    {
                        return;
                    }
                    var elapsed = _clock.Elapsed.TotalSeconds;
                    expired = _stopAfterSeconds.HasValue && elapsed >= _stopAfterSeconds.Value;
                    // Rows are filled up to the sample count the elapsed time calls for, and the
                    // rows added in one tick all share a single read of the channels. At rate
                    // 1000, one tick after 0.0234 s gives due 24, so rows 14–23 repeat the same
                    // values. VeriStand records each iteration's own values instead.
                    var due = expired ? (long)Math.Floor(_stopAfterSeconds.Value * Rate) + 1 : (long)(elapsed * Rate) + 1;
                    if (due > _produced)
                    {
                        var values = _channels.Select(c => _owner._server.SampleChannel(c.Value)).ToArray();
                        for (; _produced < due; _produced++)
                        {
                            _times.Add(_produced / Rate);
                            _rows.Add(values);
                        }
                    }
                }
                if (expired)
                {
                    Finish();
                    _owner.Raise(Name, State);
                }
            }

            /// <summary>Stops sampling and writes the log file once; returns the write error, if any.</summary>
            public Error Finish()
            {
                lock (_sync)
                {
                    if (State != DataLoggingSessionState.Running)
                    {
                        return LastError.IsError ? new Error(LastError.Code, LastError.Message) : new Error();
                    }
                    _timer?.Dispose();
                    _timer = null;
                    try
                    {
                        var path = ResolveFilePath();
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                        if (Specification.LogFile is TdmsLogFile tdms)
                        {
                            TdmsWriter.Write(path, tdms, _times, _rows, _startUtc, _owner._server.DeployTime, Specification.LogFile.FileConflictOperation == FileConflictOperation.AppendToExisting);
                        }
                        else
                        {
                            WriteText(path, (TextLogFile)Specification.LogFile);
                        }
                        WrittenFiles.Add(Path.GetFullPath(path));
                        State = DataLoggingSessionState.Stopped;
                        return new Error();
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                    {
                        var error = GatewayServer.Fail(Code.LogFilePath, ex.Message);
                        LastError = error;
                        State = DataLoggingSessionState.Error;
                        return error;
                    }
                }
            }

            public void DeleteFiles()
            {
                foreach (var file in WrittenFiles.Where(File.Exists))
                {
                    File.Delete(file);
                }
            }

            private string ResolveFilePath()
            {
                var operation = Specification.LogFile.FileConflictOperation;
                if (!File.Exists(_filePath) || operation == FileConflictOperation.AppendToExisting)
                {
                    return _filePath;
                }
                if (operation == FileConflictOperation.OverwriteExisting)
                {
                    File.Delete(_filePath);
                    return _filePath;
                }
                var directory = Path.GetDirectoryName(_filePath) ?? string.Empty;
                var name = Path.GetFileNameWithoutExtension(_filePath);
                var extension = Path.GetExtension(_filePath);
                for (var i = 1; ; i++)
                {
                    var candidate = Path.Combine(directory, name + "_" + i + extension);
                    if (!File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }

            private void WriteText(string path, TextLogFile file)
            {
                var separator = file.Delimiter == Delimiter.Tab ? "\t" : ",";
                var format = "F" + Math.Max(0, file.Precision);
                var text = new StringBuilder();
                if (!string.IsNullOrEmpty(file.HeaderText))
                {
                    text.AppendLine(file.HeaderText.TrimEnd('\r', '\n'));
                }
                text.AppendLine(string.Join(separator, new[] { "Time" }.Concat(_channels.Select(c => c.Key))));
                for (var i = 0; i < _rows.Count; i++)
                {
                    text.AppendLine(string.Join(separator, new[] { _times[i] }.Concat(_rows[i]).Select(v => v.ToString(format, CultureInfo.InvariantCulture))));
                }
                if (file.FileConflictOperation == FileConflictOperation.AppendToExisting)
                {
                    File.AppendAllText(path, text.ToString());
                }
                else
                {
                    File.WriteAllText(path, text.ToString());
                }
            }
        }
    }

    /// <summary>Writes a TDMS 2.0 segment (metadata and non-interleaved raw data, little-endian).</summary>
    internal static partial class TdmsWriter
    {
        private const uint TocMetaData = 1 << 1;
        private const uint TocNewObjectList = 1 << 2;
        private const uint TocRawData = 1 << 3;
        private const uint NoRawData = 0xFFFFFFFF;
        private static readonly DateTime Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private sealed partial class TdmsObject
        {
            public string Path;
            public List<TdmsProperty> Properties = new List<TdmsProperty>();
            public double[] Doubles;
            public DateTime[] Times;
        }

        public static void Write(string path, TdmsLogFile file, IList<double> times, IList<double[]> rows, DateTime startUtc, DateTime deployUtc, bool append)
        {
            var rootProperties = file.Properties.ToList();
            if (!string.IsNullOrEmpty(file.Description))
            {
                rootProperties.Add(new TdmsProperty("description", TdmsPropertyDataType.String, file.Description));
            }
            var objects = new List<TdmsObject> { new TdmsObject { Path = "/", Properties = rootProperties } };
            var column = 0;
            foreach (var group in file.ChannelGroups)
            {
                var groupPath = "/" + Quote(group.Name);
                objects.Add(new TdmsObject { Path = groupPath, Properties = file.ApplyRootPropertiesToGroups ? rootProperties.ToList() : new List<TdmsProperty>() });
                if (group.TimeChannelOptions != TimeChannelOptions.None)
                {
                    objects.Add(TimeChannel(groupPath + "/" + Quote(string.IsNullOrEmpty(group.TimeChannelName) ? "Time" : group.TimeChannelName), group.TimeChannelOptions, times, startUtc, deployUtc));
                }
                foreach (var channel in group.Channels)
                {
                    var index = column++;
                    var properties = channel.Properties.ToList();
                    properties.Add(new TdmsProperty("NI_ChannelPath", TdmsPropertyDataType.String, channel.ChannelPath ?? string.Empty));
                    objects.Add(new TdmsObject { Path = groupPath + "/" + Quote(channel.Name), Properties = properties, Doubles = rows.Select(r => r[index]).ToArray() });
                }
            }

            var metadata = new MemoryStream();
            var meta = new BinaryWriter(metadata, Encoding.UTF8);
            meta.Write((uint)objects.Count);
            foreach (var obj in objects)
            {
                WriteString(meta, obj.Path);
                if (obj.Doubles != null || obj.Times != null)
                {
                    meta.Write(20u);
                    meta.Write(obj.Doubles != null ? 10u : 0x44u);
                    meta.Write(1u);
                    meta.Write((ulong)(obj.Doubles?.Length ?? obj.Times.Length));
                }
                else
                {
                    meta.Write(NoRawData);
                }
                meta.Write((uint)obj.Properties.Count);
                foreach (var property in obj.Properties)
                {
                    WriteString(meta, property.Name);
                    WriteValue(meta, property.DataType, property.Value);
                }
            }
            meta.Flush();

            var raw = new MemoryStream();
            var data = new BinaryWriter(raw);
            foreach (var obj in objects)
            {
                foreach (var value in obj.Doubles ?? new double[0])
                {
                    data.Write(value);
                }
                foreach (var time in obj.Times ?? new DateTime[0])
                {
                    WriteTime(data, time);
                }
            }
            data.Flush();

            using (var stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("TDSm"));
                writer.Write(TocMetaData | TocNewObjectList | (raw.Length > 0 ? TocRawData : 0u));
                writer.Write(4713u);
                writer.Write((ulong)(metadata.Length + raw.Length));
                writer.Write((ulong)metadata.Length);
                writer.Write(metadata.ToArray());
                writer.Write(raw.ToArray());
            }
        }

        private static TdmsObject TimeChannel(string path, TimeChannelOptions options, IList<double> times, DateTime startUtc, DateTime deployUtc)
        {
            var sinceDeploy = (startUtc - deployUtc).TotalSeconds;
            switch (options)
            {
                case TimeChannelOptions.Timestamp:
                case TimeChannelOptions.AbsoluteTime:
                    return new TdmsObject { Path = path, Times = times.Select(t => startUtc.AddSeconds(t)).ToArray() };
                case TimeChannelOptions.AbsoluteTimeAsDouble:
                    return new TdmsObject { Path = path, Doubles = times.Select(t => (startUtc - Epoch1904).TotalSeconds + t).ToArray() };
                case TimeChannelOptions.SystemTime:
                    return new TdmsObject { Path = path, Doubles = times.Select(t => sinceDeploy + t).ToArray() };
                case TimeChannelOptions.SystemTimeMicroseconds:
                    return new TdmsObject { Path = path, Doubles = times.Select(t => (sinceDeploy + t) * 1e6).ToArray() };
                default:
                    return new TdmsObject { Path = path, Doubles = times.ToArray() };
            }
        }

        private static string Quote(string name) => "'" + (name ?? string.Empty).Replace("'", "''") + "'";

        private static void WriteString(BinaryWriter writer, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            writer.Write((uint)bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteTime(BinaryWriter writer, DateTime time)
        {
            var ticks = time.ToUniversalTime().Ticks - Epoch1904.Ticks;
            var seconds = ticks / TimeSpan.TicksPerSecond;
            var fraction = (ulong)((double)(ticks % TimeSpan.TicksPerSecond) / TimeSpan.TicksPerSecond * Math.Pow(2, 64));
            writer.Write(fraction);
            writer.Write(seconds);
        }

        private static void WriteValue(BinaryWriter writer, TdmsPropertyDataType type, object value)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case TdmsPropertyDataType.Int8: writer.Write(1u); writer.Write(Convert.ToSByte(value, culture)); break;
                case TdmsPropertyDataType.Int16: writer.Write(2u); writer.Write(Convert.ToInt16(value, culture)); break;
                case TdmsPropertyDataType.Int32: writer.Write(3u); writer.Write(Convert.ToInt32(value, culture)); break;
                case TdmsPropertyDataType.Int64: writer.Write(4u); writer.Write(Convert.ToInt64(value, culture)); break;
                case TdmsPropertyDataType.UInt8: writer.Write(5u); writer.Write(Convert.ToByte(value, culture)); break;
                case TdmsPropertyDataType.UInt16: writer.Write(6u); writer.Write(Convert.ToUInt16(value, culture)); break;
                case TdmsPropertyDataType.UInt32: writer.Write(7u); writer.Write(Convert.ToUInt32(value, culture)); break;
                case TdmsPropertyDataType.UInt64: writer.Write(8u); writer.Write(Convert.ToUInt64(value, culture)); break;
                case TdmsPropertyDataType.Single: writer.Write(9u); writer.Write(Convert.ToSingle(value, culture)); break;
                case TdmsPropertyDataType.Double: writer.Write(10u); writer.Write(Convert.ToDouble(value, culture)); break;
                case TdmsPropertyDataType.Boolean: writer.Write(0x21u); writer.Write(Convert.ToBoolean(value, culture) ? (byte)1 : (byte)0); break;
                case TdmsPropertyDataType.Time: writer.Write(0x44u); WriteTime(writer, Convert.ToDateTime(value, culture)); break;
                default: writer.Write(0x20u); WriteString(writer, Convert.ToString(value, culture)); break;
            }
        }
    }
}
