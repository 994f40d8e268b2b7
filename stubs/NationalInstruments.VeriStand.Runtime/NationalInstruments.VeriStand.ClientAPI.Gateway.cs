// Stand-in for the VeriStand gateway/engine (namespace NationalInstruments.VeriStand.ClientAPI): written from the plug-in's callers; not NI code.
// A plain in-memory server, one per gateway address: it keeps the deployed system definition, channel values, faults,
// alarms, model parameters, sequences and legacy projects, and answers the client API from that state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NationalInstruments.VeriStand.APIInterface;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.ScriptingAPI;
using BaseError = NationalInstruments.VeriStand.Error;
using Code = NationalInstruments.VeriStand.ErrorCode;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.ClientAPI
{
    /// <summary>The state of the gateway at one address.</summary>
    internal sealed partial class GatewayServer
    {
        private static readonly ConcurrentDictionary<string, GatewayServer> Servers =
            new ConcurrentDictionary<string, GatewayServer>(StringComparer.OrdinalIgnoreCase);

        private static readonly DateTime Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal const string AliasTypeGuid = "2c11e122-dad9-44da-989c-a66ff203fa31";
        internal const string ModelParameterTypeGuid = "03D3B9A5-1485-13A6-56C6D6209A7E7998";

        private readonly Dictionary<string, DataArray> _channels = new Dictionary<string, DataArray>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> _faults = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, DataArray>> _parameters = new Dictionary<string, Dictionary<string, DataArray>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> _signals = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly List<AlarmRecord> _alarms = new List<AlarmRecord>();
        private readonly Dictionary<string, StimulusProfileSession> _sessions = new Dictionary<string, StimulusProfileSession>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, LegacyProject> _projects = new Dictionary<string, LegacyProject>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _deployedTargets = new List<string>();
        private readonly List<UdpChannelStreamSession> _streams = new List<UdpChannelStreamSession>();

        private GatewayServer(string address)
        {
            Address = address;
            Workspace = new Workspace(this);
            ModelManager = new ModelManager(this);
            AlarmManager = new AlarmManager(this);
            Calibration = new CalibrationManager(this);
            ChannelFault = new ChannelFaultManager(this);
            ChannelMonitor = new ChannelMonitor(this);
            DataLogging = new DataLoggingManager(this);
            WaveformStreaming = new WaveformStreamingManager(this);
        }

        public static GatewayServer Get(string address)
        {
            address = string.IsNullOrWhiteSpace(address) ? "localhost" : address.Trim();
            return Servers.GetOrAdd(address, a => new GatewayServer(a));
        }

        public object Sync { get; } = new object();

        public string Address { get; }

        public bool Started { get; private set; }

        public Workspace Workspace { get; }

        public ModelManager ModelManager { get; }

        public AlarmManager AlarmManager { get; }

        public CalibrationManager Calibration { get; }

        public ChannelFaultManager ChannelFault { get; }

        public ChannelMonitor ChannelMonitor { get; }

        public DataLoggingManager DataLogging { get; }

        public WaveformStreamingManager WaveformStreaming { get; }

        public string SystemDefinitionFile { get; private set; }

        public string SystemDefinitionMd5 { get; private set; }

        public DeployedSystemDefinition Definition { get; private set; }

        public DateTime DeployTime { get; private set; }

        public bool IsDeployed => SystemDefinitionFile != null;

        public string[] DeployedTargets
        {
            get { lock (Sync) { return _deployedTargets.ToArray(); } }
        }

        public static double NowSince1904 => (DateTime.UtcNow - Epoch1904).TotalSeconds;

        public static Error Fail(Code code, string message = null) => new Error(code, message);

        public void Start() => Started = true;

        /// <summary>Runs callbacks collected under the lock once the lock is released.</summary>
        public static void Raise(List<Action> actions)
        {
            foreach (var action in actions)
            {
                action();
            }
        }

        #region Deployment

        public Error Deploy(string path, DeployOptions options, List<Action> events)
        {
            if (string.IsNullOrEmpty(path))
            {
                return Fail(Code.NoSystemDefinitionLoaded);
            }
            if (!File.Exists(path))
            {
                return Fail(Code.FileNotFound, "System definition file not found: " + path);
            }
            var definition = DeployedSystemDefinition.TryLoad(path);
            var filtered = new HashSet<string>(options?.FilteredTargets ?? new string[0], StringComparer.OrdinalIgnoreCase);
            lock (Sync)
            {
                if (IsDeployed)
                {
                    UndeployCore(events);
                }
                SystemDefinitionFile = path;
                SystemDefinitionMd5 = Internal.MD5Utilities.getMD5ForFile(path);
                Definition = definition;
                DeployTime = DateTime.UtcNow;
                Calibration.Load(options?.CalibrationFilePath);
                if (definition != null)
                {
                    foreach (var target in definition.Targets.Where(t => !t.Disabled && !filtered.Contains(t.Name)))
                    {
                        DeployTargetCore(target.Name, events);
                    }
                }
                events.Add(() => Workspace.RaiseSystemState(SystemState.Active));
                events.Add(() => Workspace.RaiseStatus("Deployed " + Path.GetFileName(path) + " to " + Address + "."));
            }
            return new Error();
        }

        public Error DeployTarget(string targetName, List<Action> events)
        {
            lock (Sync)
            {
                if (!IsDeployed)
                {
                    return Fail(Code.SystemNotDeployed);
                }
                if (Definition != null && Definition.Targets.All(t => !string.Equals(t.Name, targetName, StringComparison.OrdinalIgnoreCase)))
                {
                    return Fail(Code.TargetNotFound, "Target not found: " + targetName);
                }
                if (!_deployedTargets.Contains(targetName, StringComparer.OrdinalIgnoreCase))
                {
                    DeployTargetCore(targetName, events);
                }
            }
            return new Error();
        }

        private void DeployTargetCore(string targetName, List<Action> events)
        {
            _deployedTargets.Add(targetName);
            _parameters[targetName] = Definition?.ModelParametersOf(targetName) ?? new Dictionary<string, DataArray>(StringComparer.OrdinalIgnoreCase);
            var target = Definition?.Targets.FirstOrDefault(t => string.Equals(t.Name, targetName, StringComparison.OrdinalIgnoreCase));
            foreach (var alarm in target?.Alarms ?? Enumerable.Empty<AlarmInfo>())
            {
                _alarms.Add(new AlarmRecord(this, targetName, alarm.Clone()));
            }
            events.Add(() => Workspace.RaiseTargetState(targetName, TargetState.Deployed));
        }

        public Error UndeployTarget(string targetName, List<Action> events)
        {
            lock (Sync)
            {
                var name = _deployedTargets.FirstOrDefault(t => string.Equals(t, targetName, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    return Fail(Code.TargetNotFound, "Target not deployed: " + targetName);
                }
                _deployedTargets.Remove(name);
                _alarms.RemoveAll(a => string.Equals(a.Target, name, StringComparison.OrdinalIgnoreCase));
                _parameters.Remove(name);
                events.Add(() => Workspace.RaiseTargetState(name, TargetState.Undeployed));
                if (_deployedTargets.Count == 0)
                {
                    UndeployCore(events);
                }
            }
            return new Error();
        }

        public void Undeploy(List<Action> events)
        {
            lock (Sync)
            {
                if (IsDeployed)
                {
                    UndeployCore(events);
                }
            }
        }

        private void UndeployCore(List<Action> events)
        {
            foreach (var target in _deployedTargets)
            {
                var name = target;
                events.Add(() => Workspace.RaiseTargetState(name, TargetState.Undeployed));
            }
            foreach (var stream in _streams)
            {
                stream.Lose();
            }
            foreach (var session in _sessions.Values.Distinct())
            {
                session.Abandon(events);
            }
            _streams.Clear();
            _sessions.Clear();
            _deployedTargets.Clear();
            _alarms.Clear();
            _channels.Clear();
            _faults.Clear();
            _parameters.Clear();
            _signals.Clear();
            // Logging and waveform streams take the server lock while sampling: stop them once it is released.
            events.Add(() => DataLogging.StopAll());
            events.Add(() => WaveformStreaming.StopAll());
            Calibration.Load(null);
            SystemDefinitionFile = null;
            SystemDefinitionMd5 = null;
            Definition = null;
            events.Add(() => Workspace.RaiseSystemState(SystemState.Idle));
            events.Add(() => Workspace.RaiseStatus("Undeployed the system on " + Address + "."));
        }

        public bool IsTargetDeployed(string target)
        {
            lock (Sync)
            {
                return _deployedTargets.Contains(target, StringComparer.OrdinalIgnoreCase);
            }
        }

        #endregion

        #region Channels

        /// <summary>
        /// Resolves an alias path to its channel and checks that a "Targets/x/..." path lies on a deployed target. When the
        /// system definition file could not be read the targets are unknown and any path is accepted.
        /// </summary>
        public Error ResolveChannel(string path, out string channel)
        {
            channel = path;
            if (!IsDeployed)
            {
                return Fail(Code.SystemNotDeployed);
            }
            if (string.IsNullOrEmpty(path))
            {
                return Fail(Code.ChannelNotDeployed, "Empty channel path.");
            }
            var linked = Definition?.ResolveAlias(path);
            if (linked != null)
            {
                channel = linked;
            }
            var segments = channel.Split('/');
            if (Definition != null && segments.Length >= 2 && string.Equals(segments[0], "Targets", StringComparison.OrdinalIgnoreCase) &&
                !_deployedTargets.Contains(segments[1], StringComparer.OrdinalIgnoreCase))
            {
                return Fail(Code.ChannelNotDeployed, "Channel is not on a deployed target: " + path);
            }
            return new Error();
        }

        /// <summary>The value a read returns: the fault value if faulted, the clock for absolute time, else the last write.</summary>
        public DataArray ReadValue(string channel)
        {
            if (_faults.TryGetValue(channel, out var fault))
            {
                return DataArray.Scalar(fault);
            }
            if (IsAbsoluteTimeChannel(channel))
            {
                return DataArray.Scalar(NowSince1904);
            }
            return _channels.TryGetValue(channel, out var value) ? value.Clone() : DataArray.Scalar(0d);
        }

        public static bool IsAbsoluteTimeChannel(string channel) =>
            channel != null && channel.EndsWith("/System Channels/Absolute Time", StringComparison.OrdinalIgnoreCase);

        public Error ReadChannels(string[] paths, out DataArray[] values)
        {
            values = new DataArray[paths?.Length ?? 0];
            lock (Sync)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    var error = ResolveChannel(paths[i], out var channel);
                    if (error.IsError)
                    {
                        values = new DataArray[0];
                        return (Error)error;
                    }
                    values[i] = ReadValue(channel);
                }
            }
            return new Error();
        }

        /// <summary>Reads a value for streaming and logging (0 for channels that cannot be read).</summary>
        public double SampleChannel(string path)
        {
            lock (Sync)
            {
                return ResolveChannel(path, out var channel).IsError ? 0d : ReadValue(channel).FirstOrZero;
            }
        }

        public Error WriteChannels(string[] paths, DataArray[] values)
        {
            if (paths == null || values == null || paths.Length != values.Length)
            {
                return Fail(Code.InvalidArgument, "Channel and value counts differ.");
            }
            var events = new List<Action>();
            lock (Sync)
            {
                var resolved = new string[paths.Length];
                for (var i = 0; i < paths.Length; i++)
                {
                    var error = ResolveChannel(paths[i], out resolved[i]);
                    if (error.IsError)
                    {
                        return (Error)error;
                    }
                }
                for (var i = 0; i < paths.Length; i++)
                {
                    _channels[resolved[i]] = (values[i] ?? DataArray.Scalar(0d)).Clone();
                    ChannelChangedCore(resolved[i], events);
                }
                EvaluateAlarms(events);
            }
            Raise(events);
            return new Error();
        }

        /// <summary>Queues notifications for a channel (and the aliases that link to it) whose read value changed.</summary>
        public void ChannelChangedCore(string channel, List<Action> events)
        {
            var value = ReadValue(channel);
            ChannelMonitor.Notify(channel, value, events);
            foreach (var alias in Definition?.AliasesOf(channel) ?? Enumerable.Empty<string>())
            {
                ChannelMonitor.Notify(alias, value, events);
            }
        }

        public Error SetFault(string[] paths, double[] values, List<Action> events)
        {
            lock (Sync)
            {
                var resolved = new string[paths.Length];
                for (var i = 0; i < paths.Length; i++)
                {
                    var error = ResolveChannel(paths[i], out resolved[i]);
                    if (error.IsError)
                    {
                        return (Error)error;
                    }
                }
                for (var i = 0; i < paths.Length; i++)
                {
                    _faults[resolved[i]] = values[i];
                    ChannelChangedCore(resolved[i], events);
                }
                EvaluateAlarms(events);
            }
            return new Error();
        }

        public Error ClearFaults(string[] paths, List<Action> events)
        {
            lock (Sync)
            {
                foreach (var path in paths ?? _faults.Keys.ToArray())
                {
                    var error = ResolveChannel(path, out var channel);
                    if (error.IsError)
                    {
                        return (Error)error;
                    }
                    if (_faults.Remove(channel))
                    {
                        ChannelChangedCore(channel, events);
                    }
                }
                EvaluateAlarms(events);
            }
            return new Error();
        }

        public bool TryGetFault(string channel, out double value) => _faults.TryGetValue(channel, out value);

        public KeyValuePair<string, double>[] Faults() => _faults.ToArray();

        #endregion

        #region Parameters and signals

        public Dictionary<string, DataArray> ParametersOf(string target, bool create)
        {
            if (!_parameters.TryGetValue(target, out var parameters) && create)
            {
                parameters = new Dictionary<string, DataArray>(StringComparer.OrdinalIgnoreCase);
                _parameters.Add(target, parameters);
            }
            return parameters;
        }

        public Error CheckTarget(string target)
        {
            if (!IsDeployed)
            {
                return Fail(Code.SystemNotDeployed);
            }
            return Definition == null || _deployedTargets.Contains(target ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                ? new Error()
                : Fail(Code.TargetNotFound, "Target not deployed: " + target);
        }

        public double SignalValue(string target, string model, int index) =>
            _signals.TryGetValue(target + "/" + model + "/" + index, out var value) ? value : 0d;

        #endregion

        #region Alarms

        public IEnumerable<AlarmRecord> Alarms => _alarms;

        public AlarmRecord FindAlarm(string target, string name) =>
            _alarms.FirstOrDefault(a => string.Equals(a.Target, target, StringComparison.OrdinalIgnoreCase) &&
                                        (string.Equals(a.Info.Name, name, StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(a.Info.FullName, name, StringComparison.OrdinalIgnoreCase)));

        public void EvaluateAlarms(List<Action> events)
        {
            foreach (var alarm in _alarms)
            {
                alarm.Evaluate(events);
            }
        }

        #endregion

        #region Sequences and projects

        public StimulusProfileSession CreateStimulusProfileSession(string name, SequenceCallInfo[] sequences, string description) =>
            new StimulusProfileSession(this, name, sequences, description);

        public void RegisterSession(StimulusProfileSession session, List<Action> events)
        {
            lock (Sync)
            {
                foreach (var old in _sessions.Values.Where(s => s != session && s.Name == session.Name).Distinct().ToList())
                {
                    old.Abandon(events);
                    foreach (var key in _sessions.Where(p => p.Value == old).Select(p => p.Key).ToList())
                    {
                        _sessions.Remove(key);
                    }
                }
                _sessions[session.Guid] = session;
                if (!string.IsNullOrEmpty(session.Name))
                {
                    _sessions[session.Name] = session;
                }
            }
        }

        public StimulusProfileSession FindStimulusProfileSession(string key)
        {
            lock (Sync)
            {
                return key != null && _sessions.TryGetValue(key, out var session) ? session : null;
            }
        }

        public LegacyProject OpenProject(string path, string user)
        {
            lock (Sync)
            {
                path = path ?? string.Empty;
                if (!_projects.TryGetValue(path, out var project))
                {
                    project = new LegacyProject(this, path, user);
                    _projects.Add(path, project);
                }
                return project;
            }
        }

        public void CloseProject(LegacyProject project)
        {
            lock (Sync)
            {
                _projects.Remove(project.Path);
            }
        }

        public string[] ActiveProjects()
        {
            lock (Sync)
            {
                return _projects.Keys.ToArray();
            }
        }

        public void AddStream(UdpChannelStreamSession stream)
        {
            lock (Sync)
            {
                _streams.Add(stream);
            }
        }

        public void RemoveStream(UdpChannelStreamSession stream)
        {
            lock (Sync)
            {
                _streams.Remove(stream);
            }
        }

        #endregion
    }

    /// <summary>
    /// What the gateway reads from the deployed system definition file, through the SystemDefinitionAPI stand-in:
    /// targets, their alarms, aliases and node lookups.
    /// </summary>
    internal sealed partial class DeployedSystemDefinition
    {
        private readonly SysDef.SystemDefinition _definition;
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private DeployedSystemDefinition(SysDef.SystemDefinition definition)
        {
            _definition = definition;
            foreach (SysDef.Target target in definition.Root.GetTargets().GetTargetList())
            {
                var alarms = new List<AlarmInfo>();
                foreach (var alarm in target.GetAlarms().GetAlarmList(true))
                {
                    // The alarm node holds its watched channel, its delay and its limits, a limit either a value or a channel.
                    var node = alarm.BaseNodeType;
                    var high = ChannelOf(node, "High Limit");
                    var low = ChannelOf(node, "Low Limit");
                    alarms.Add(new AlarmInfo(alarm.Name, alarm.NodePath)
                    {
                        WatchChannel = ChannelOf(node, "Alarm Channel") ?? string.Empty,
                        DelayDuration = ValueOf(node, "Delay Duration"),
                        HighLimit = ValueOf(node, "High Limit"),
                        HighLimitChannelName = high ?? string.Empty,
                        HighLimitIsConstant = high == null,
                        LowLimit = ValueOf(node, "Low Limit"),
                        LowLimitChannelName = low ?? string.Empty,
                        LowLimitIsConstant = low == null,
                    });
                }
                Targets.Add(new TargetNode { Name = target.Name, Disabled = target.DisableTarget, Alarms = alarms });
            }
            foreach (var alias in definition.Root.GetAliases().GetAliasesList(true))
            {
                _aliases[alias.NodePath] = alias.LinkedChannel?.NodePath ?? string.Empty;
            }
        }

        public List<TargetNode> Targets { get; } = new List<TargetNode>();

        private static string ChannelOf(SystemStorage.BaseNodeType node, string property) =>
            node.GetDependentNodeValue(property, out var channel) ? channel?.NodePath : null;

        private static double ValueOf(SystemStorage.BaseNodeType node, string property) =>
            node.GetDoubleProperty(property, out var value) ? value : 0d;

        /// <summary>Loads the file; null if the system definition cannot be read.</summary>
        public static DeployedSystemDefinition TryLoad(string path)
        {
            try
            {
                return new DeployedSystemDefinition(new SysDef.SystemDefinition(path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ResolveAlias(string path) =>
            _aliases.TryGetValue(path, out var channel) && !string.IsNullOrEmpty(channel) ? channel : null;

        public IEnumerable<string> AliasesOf(string channel) =>
            _aliases.Where(a => string.Equals(a.Value, channel, StringComparison.OrdinalIgnoreCase)).Select(a => a.Key);

        /// <summary>Alias paths relative to "Aliases/" and the channels they link to.</summary>
        public void GetAliases(out string[] aliases, out string[] channels)
        {
            var pairs = _aliases.ToArray();
            aliases = pairs.Select(p => p.Key.StartsWith("Aliases/", StringComparison.OrdinalIgnoreCase) ? p.Key.Substring("Aliases/".Length) : p.Key).ToArray();
            channels = pairs.Select(p => p.Value).ToArray();
        }

        /// <summary>Describes a node; Name stays null when the path is not in the system definition.</summary>
        public NodeInfo Describe(string path)
        {
            var info = new NodeInfo { FullPath = path };
            if (!_definition.Root.FindNodeByPath(path, out SysDef.BaseNode node) || node == null)
            {
                return info;
            }
            info.Name = node.Name;
            info.IsReadable = true;
            info.IsWritable = true;
            if (node is SysDef.Alias)
            {
                info.Type = GatewayServer.AliasTypeGuid;
            }
            else if (node is SysDef.ModelParameter)
            {
                info.Type = GatewayServer.ModelParameterTypeGuid;
            }
            else
            {
                info.Type = node.BaseNodeType?.TypeGUID ?? string.Empty;
                info.IsFaultable = true;
                if (node.BaseNodeType is SystemStorage.ChannelType channel)
                {
                    info.ChannelRowDimension = Convert.ToUInt32((object)channel.RowDim);
                    info.ChannelColumnDimension = Convert.ToUInt32((object)channel.ColDim);
                }
            }
            return info;
        }

        internal sealed partial class TargetNode
        {
            public string Name { get; set; }

            public bool Disabled { get; set; }

            public List<AlarmInfo> Alarms { get; set; }
        }
    }

    internal sealed partial class Workspace : IWorkspace2
    {
        private readonly GatewayServer _server;

        public Workspace(GatewayServer server)
        {
            _server = server;
        }

        public event EventHandler<TargetStateChangeEventArgs> TargetStateChangeEvent;

        public event DOnSystemStateChange OnSystemStateChange;

        public event DOnGatewayStatusNotification OnGatewayStatusNotification;

        public event DOnGatewayErrorNotification OnGatewayErrorNotification;

        internal void RaiseTargetState(string target, TargetState state) => TargetStateChangeEvent?.Invoke(this, new TargetStateChangeEventArgs(target, state));

        internal void RaiseSystemState(SystemState state) => OnSystemStateChange?.Invoke((byte)state);

        internal void RaiseStatus(string status) => OnGatewayStatusNotification?.Invoke(status);

        private Error Report(Error error)
        {
            if (error.IsError)
            {
                OnGatewayErrorNotification?.Invoke(error);
            }
            return error;
        }

        public Error ConnectToSystem(string systemDefinitionFile, DeployOptions options)
        {
            if (options != null && !options.DeploySystemDefinition)
            {
                // Connecting only: whatever is deployed (possibly nothing) stays.
                return new Error();
            }
            var events = new List<Action>();
            var error = _server.Deploy(systemDefinitionFile, options, events);
            GatewayServer.Raise(events);
            return Report(error);
        }

        public Error ReconnectToSystem(string targetName, DeployOptions options)
        {
            var events = new List<Action>();
            var error = _server.DeployTarget(targetName, events);
            GatewayServer.Raise(events);
            return Report(error);
        }

        /// <summary>
        /// The password argument is ignored in this stub and undeploying always succeeds, while
        /// VeriStand checks it against the password of the deployed system definition before it
        /// undeploys.
        /// </summary>
        public Error DisconnectFromSystem(string password, bool undeploy)
        {
            if (undeploy)
            {
                var events = new List<Action>();
                _server.Undeploy(events);
                GatewayServer.Raise(events);
            }
            return new Error();
        }

        public Error DisconnectTarget(string targetName, bool undeploy)
        {
            if (!_server.IsTargetDeployed(targetName))
            {
                return Report(GatewayServer.Fail(Code.TargetNotFound, "Target not deployed: " + targetName));
            }
            if (!undeploy)
            {
                RaiseTargetState(targetName, TargetState.Disconnected);
                return new Error();
            }
            var events = new List<Action>();
            var error = _server.UndeployTarget(targetName, events);
            GatewayServer.Raise(events);
            return Report(error);
        }

        public Error GetSystemState(out SystemState state, out string systemDefinitionFile, out string[] targets)
        {
            lock (_server.Sync)
            {
                state = _server.IsDeployed ? SystemState.Active : SystemState.Idle;
                systemDefinitionFile = _server.SystemDefinitionFile ?? string.Empty;
                targets = _server.DeployedTargets;
            }
            return new Error();
        }

        public Error GetSystemDefinitionMD5Checksum(out string md5Checksum)
        {
            md5Checksum = _server.SystemDefinitionMd5 ?? string.Empty;
            return _server.IsDeployed ? new Error() : GatewayServer.Fail(Code.SystemNotDeployed);
        }

        /// <summary>Deployed targets are "NotExecuting" (deployed, values readable); others are Idle.</summary>
        public Error GetTargetState(string targetName, out TargetState state)
        {
            state = _server.IsTargetDeployed(targetName) ? TargetState.NotExecuting : TargetState.Idle;
            var definition = _server.Definition;
            if (definition != null && definition.Targets.All(t => !string.Equals(t.Name, targetName, StringComparison.OrdinalIgnoreCase)))
            {
                return GatewayServer.Fail(Code.TargetNotFound, "Target not found: " + targetName);
            }
            return new Error();
        }

        public Error GetChannelValues(string[] channels, out DataArray[] values) => _server.ReadChannels(channels, out values);

        public Error GetMultipleChannelValues(string[] channels, out double[] values)
        {
            var error = _server.ReadChannels(channels, out var arrays);
            values = arrays.Select(a => a.FirstOrZero).ToArray();
            return error;
        }

        public Error SetChannelValues(string[] channels, DataArray[] values) => _server.WriteChannels(channels, values);

        /// <summary>
        /// This stub only raises a status notification and returns a message under code 0; nothing
        /// is restarted, whereas VeriStand actually restarts the engine on the target at that
        /// address.
        /// </summary>
        public Error RestartEngine(string ipAddress, string operatingSystem)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return GatewayServer.Fail(Code.InvalidArgument, "No target IP address given.");
            }
            if (!string.Equals(operatingSystem, "NiLinuxRt", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(operatingSystem, "VxWorks", StringComparison.OrdinalIgnoreCase))
            {
                return GatewayServer.Fail(Code.InvalidArgument, "Cannot restart the engine on operating system '" + operatingSystem + "'.");
            }
            var message = "Restart of the VeriStand Engine on " + ipAddress + " (" + operatingSystem + ") requested.";
            RaiseStatus(message);
            return new Error(0u, message);
        }

        public IUDPChannelStreamSession GetIUDPChannelStreamSession(string[] channels) => new UdpChannelStreamSession(_server, channels);

        public Error GetAliasList(out string[] aliases, out string[] channels)
        {
            aliases = new string[0];
            channels = new string[0];
            if (!_server.IsDeployed)
            {
                return GatewayServer.Fail(Code.SystemNotDeployed);
            }
            _server.Definition?.GetAliases(out aliases, out channels);
            return new Error();
        }

        /// <summary>
        /// Node data from the deployed system definition. When the file could not be read, every path is taken for a
        /// readable and writable scalar channel.
        /// </summary>
        public Error GetMultipleSystemNodesData(string[] paths, out NodeInfo[] nodeInfo)
        {
            nodeInfo = new NodeInfo[0];
            if (!_server.IsDeployed)
            {
                return GatewayServer.Fail(Code.SystemNotDeployed);
            }
            var definition = _server.Definition;
            nodeInfo = (paths ?? new string[0]).Select(path => definition != null
                ? definition.Describe(path)
                : new NodeInfo
                {
                    Name = path.Split('/').Last(),
                    FullPath = path,
                    Type = string.Empty,
                    IsReadable = true,
                    IsWritable = true,
                    IsFaultable = true
                }).ToArray();
            return new Error();
        }
    }

    internal sealed partial class ChannelMonitor : IChannelMonitor
    {
        private readonly GatewayServer _server;
        private readonly Dictionary<string, List<EventHandler<ChannelValueChangeEventArgs>>> _handlers =
            new Dictionary<string, List<EventHandler<ChannelValueChangeEventArgs>>>(StringComparer.OrdinalIgnoreCase);

        public ChannelMonitor(GatewayServer server)
        {
            _server = server;
        }

        /// <summary>Registers the callback and sends it the current value at once.</summary>
        public Error RegisterChannelValueMontior(string channel, EventHandler<ChannelValueChangeEventArgs> callback)
        {
            DataArray value;
            lock (_server.Sync)
            {
                var error = _server.ResolveChannel(channel, out var resolved);
                if (error.IsError)
                {
                    return (Error)error;
                }
                if (!_handlers.TryGetValue(channel, out var list))
                {
                    _handlers.Add(channel, list = new List<EventHandler<ChannelValueChangeEventArgs>>());
                }
                list.Add(callback);
                value = _server.ReadValue(resolved);
            }
            callback?.Invoke(this, new ChannelValueChangeEventArgs(channel, value));
            return new Error();
        }

        public Error UnregisterChannelValueMontior(string channel, EventHandler<ChannelValueChangeEventArgs> callback)
        {
            lock (_server.Sync)
            {
                if (!_server.IsDeployed)
                {
                    return GatewayServer.Fail(Code.ChannelNotDeployed, "Channel is not deployed: " + channel);
                }
                if (_handlers.TryGetValue(channel ?? string.Empty, out var list))
                {
                    list.Remove(callback);
                }
            }
            return new Error();
        }

        /// <summary>Queues the callbacks of a changed channel (called with the server lock held).</summary>
        internal void Notify(string channel, DataArray value, List<Action> events)
        {
            if (_handlers.TryGetValue(channel, out var list))
            {
                foreach (var handler in list.ToArray())
                {
                    var copy = value.Clone();
                    events.Add(() => handler(this, new ChannelValueChangeEventArgs(channel, copy)));
                }
            }
        }
    }

    internal sealed partial class ChannelFaultManager : IChannelFault
    {
        private readonly GatewayServer _server;

        public ChannelFaultManager(GatewayServer server)
        {
            _server = server;
        }

        public Error SetFaultValue(string channel, double value) => SetMultipleFaults(new[] { channel }, new[] { value });

        public Error SetMultipleFaults(string[] channels, double[] values)
        {
            if (channels == null || values == null || channels.Length != values.Length)
            {
                return GatewayServer.Fail(Code.InvalidArgument, "Channel and fault value counts differ.");
            }
            var events = new List<Action>();
            var error = _server.SetFault(channels, values, events);
            GatewayServer.Raise(events);
            return error;
        }

        public Error GetFaultValue(string channel, out bool isFaulted, out double value)
        {
            lock (_server.Sync)
            {
                var error = _server.ResolveChannel(channel, out var resolved);
                value = 0d;
                isFaulted = !error.IsError && _server.TryGetFault(resolved, out value);
                return error;
            }
        }

        public Error GetFaultList(out string[] channels, out double[] values)
        {
            lock (_server.Sync)
            {
                var faults = _server.Faults();
                channels = faults.Select(f => f.Key).ToArray();
                values = faults.Select(f => f.Value).ToArray();
            }
            return new Error();
        }

        public Error ClearFault(string channel) => ClearMultipleFaults(new[] { channel });

        public Error ClearMultipleFaults(string[] channels)
        {
            var events = new List<Action>();
            var error = _server.ClearFaults(channels ?? new string[0], events);
            GatewayServer.Raise(events);
            return error;
        }

        public Error ClearAllFaults()
        {
            var events = new List<Action>();
            var error = _server.ClearFaults(null, events);
            GatewayServer.Raise(events);
            return error;
        }
    }

    internal sealed partial class ModelManager : IModelManager2
    {
        private readonly GatewayServer _server;
        private readonly List<Tuple<string, string, EventHandler<ParameterValueChangeEventArgs>>> _registrations =
            new List<Tuple<string, string, EventHandler<ParameterValueChangeEventArgs>>>();

        public ModelManager(GatewayServer server)
        {
            _server = server;
        }

        public event EventHandler<ParameterValueChangeEventArgs> ParameterValueChanged;

        public Error GetParametersList(string target, out string[] parameters) =>
            GetParametersList(target, out parameters, out _, out _);

        public Error GetParametersList(string target, out string[] parameters, out uint[] rowDimensions, out uint[] columnDimensions)
        {
            lock (_server.Sync)
            {
                var error = _server.CheckTarget(target);
                var table = error.IsError ? null : _server.ParametersOf(target, false);
                var entries = table?.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase).ToArray() ?? new KeyValuePair<string, DataArray>[0];
                parameters = entries.Select(p => p.Key).ToArray();
                rowDimensions = entries.Select(p => p.Value.Dim?.Length > 0 ? p.Value.Dim[0] : 1u).ToArray();
                columnDimensions = entries.Select(p => p.Value.Dim?.Length > 1 ? p.Value.Dim[1] : 1u).ToArray();
                return (Error)error;
            }
        }

        /// <summary>Parameter values; a name the deployed models do not have is refused.</summary>
        public Error GetMultipleParameterDataArrayValues(string target, string[] parameters, out DataArray[] values)
        {
            lock (_server.Sync)
            {
                values = new DataArray[0];
                parameters = parameters ?? new string[0];
                var error = _server.CheckTarget(target);
                error = error.IsError ? error : CheckParameters(target, parameters);
                if (error.IsError)
                {
                    return (Error)error;
                }
                var table = _server.ParametersOf(target, false);
                values = parameters.Select(p => table[p].Clone()).ToArray();
                return new Error();
            }
        }

        private Error CheckParameters(string target, string[] parameters)
        {
            var table = _server.ParametersOf(target, false);
            var unknown = Array.FindIndex(parameters, p => p == null || table == null || !table.ContainsKey(p));
            return unknown < 0 ? new Error() : GatewayServer.Fail(Code.NotFound, "Parameter not found: " + parameters[unknown]);
        }

        public Error SetParameterValues(string target, string[] parameters, DataArray[] values)
        {
            if (parameters == null || values == null || parameters.Length != values.Length)
            {
                return GatewayServer.Fail(Code.InvalidArgument, "Parameter and value counts differ.");
            }
            var events = new List<Action>();
            lock (_server.Sync)
            {
                var error = _server.CheckTarget(target);
                error = error.IsError ? error : CheckParameters(target, parameters);
                if (error.IsError)
                {
                    return (Error)error;
                }
                var table = _server.ParametersOf(target, true);
                for (var i = 0; i < parameters.Length; i++)
                {
                    var value = (values[i] ?? DataArray.Scalar(0d)).Clone();
                    table[parameters[i]] = value;
                    var args = new ParameterValueChangeEventArgs(target, parameters[i], value.Clone());
                    events.Add(() => ParameterValueChanged?.Invoke(this, args));
                    foreach (var registration in _registrations.Where(r => string.Equals(r.Item1, target, StringComparison.OrdinalIgnoreCase) &&
                                                                           string.Equals(r.Item2, args.ParameterName, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        events.Add(() => registration.Item3(this, args));
                    }
                }
            }
            GatewayServer.Raise(events);
            return new Error();
        }

        public Error RegisterForParameterValueChange(string target, string parameter, EventHandler<ParameterValueChangeEventArgs> callback)
        {
            lock (_server.Sync)
            {
                var error = _server.CheckTarget(target);
                if (!error.IsError)
                {
                    _registrations.Add(Tuple.Create(target, parameter, callback));
                }
                return (Error)error;
            }
        }

        public Error UnregisterForParameterValueChange(string target, string parameter, EventHandler<ParameterValueChangeEventArgs> callback)
        {
            lock (_server.Sync)
            {
                _registrations.RemoveAll(r => string.Equals(r.Item1, target, StringComparison.OrdinalIgnoreCase) &&
                                              string.Equals(r.Item2, parameter, StringComparison.OrdinalIgnoreCase) && r.Item3 == callback);
                return _server.IsDeployed ? new Error() : GatewayServer.Fail(Code.ChannelNotDeployed, "Parameter is not deployed: " + parameter);
            }
        }

        /// <summary>Model signal values; the stand-in engine runs no model, so signals keep their initial value 0.</summary>
        public Error GetSignalValues(string target, string model, int[] signalIndices, out double[] values)
        {
            lock (_server.Sync)
            {
                values = new double[0];
                var error = _server.CheckTarget(target);
                if (error.IsError)
                {
                    return (Error)error;
                }
                values = (signalIndices ?? new int[0]).Select(i => _server.SignalValue(target, model, i)).ToArray();
                return new Error();
            }
        }
    }

    internal sealed partial class CalibrationManager : ICalibration2
    {
        private readonly GatewayServer _server;
        private readonly Dictionary<string, double[]> _coefficients = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);

        public CalibrationManager(GatewayServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Reads "channel,a0,a1,..." lines of the deployed calibration file (the plain form this stand-in knows);
        /// channels without a line are uncalibrated.
        /// </summary>
        internal void Load(string calibrationFilePath)
        {
            _coefficients.Clear();
            if (string.IsNullOrEmpty(calibrationFilePath) || !File.Exists(calibrationFilePath))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(calibrationFilePath))
            {
                var cells = line.Split(',');
                var numbers = cells.Skip(1).Select(c => double.TryParse(c, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (double?)d : null).ToArray();
                if (cells.Length > 1 && numbers.All(n => n.HasValue))
                {
                    _coefficients[cells[0].Trim()] = numbers.Select(n => n.Value).ToArray();
                }
            }
        }

        public Error GetCalibration(string channel, out double[] coefficients)
        {
            lock (_server.Sync)
            {
                coefficients = channel != null && _coefficients.TryGetValue(channel, out var c) ? (double[])c.Clone() : new double[0];
                return _server.IsDeployed ? new Error() : GatewayServer.Fail(Code.SystemNotDeployed);
            }
        }

        /// <summary>
        /// This stub always reports false, whatever calibration file was deployed, while VeriStand
        /// reports whether the deployed system uses legacy calibration.
        /// </summary>
        public Error IsUsingLegacyCalibration(out bool usingLegacyCalibration)
        {
            usingLegacyCalibration = false;
            return new Error();
        }
    }

    /// <summary>One deployed alarm and its state machine (normal, active, unacknowledged, disabled).</summary>
    internal sealed partial class AlarmRecord
    {
        private readonly GatewayServer _server;
        private readonly List<EventHandler<AlarmChangeEventArgs>> _handlers = new List<EventHandler<AlarmChangeEventArgs>>();
        private DateTime? _outOfRangeSince;

        public AlarmRecord(GatewayServer server, string target, AlarmInfo info)
        {
            _server = server;
            Target = target;
            Info = info;
        }

        public string Target { get; }

        public AlarmInfo Info { get; }

        public void AddHandler(EventHandler<AlarmChangeEventArgs> handler) => _handlers.Add(handler);

        public void RemoveHandler(EventHandler<AlarmChangeEventArgs> handler) => _handlers.Remove(handler);

        private void Changed(AlarmFlag flag, List<Action> events)
        {
            var args = new AlarmChangeEventArgs(Target, Info.Clone(), flag);
            foreach (var handler in _handlers.ToArray())
            {
                events.Add(() => handler(this, args));
            }
        }

        private double Read(string channel) =>
            _server.ResolveChannel(channel, out var resolved).IsError ? double.NaN : _server.ReadValue(resolved).FirstOrZero;

        private static AlarmFlagData Flag(bool active) => new AlarmFlagData(active, active ? GatewayServer.NowSince1904 : 0d);

        /// <summary>Compares the watched channel with the limits and moves the state machine.</summary>
        public void Evaluate(List<Action> events)
        {
            if (Info.State == AlarmState.Disabled || string.IsNullOrEmpty(Info.WatchChannel))
            {
                return;
            }
            var value = Read(Info.WatchChannel);
            var high = Info.HighLimitIsConstant ? Info.HighLimit : Read(Info.HighLimitChannelName);
            var low = Info.LowLimitIsConstant ? Info.LowLimit : Read(Info.LowLimitChannelName);
            var outOfRange = value > high || value < low;
            if (outOfRange)
            {
                _outOfRangeSince = _outOfRangeSince ?? DateTime.UtcNow;
                if (Info.State != AlarmState.Active && (DateTime.UtcNow - _outOfRangeSince.Value).TotalSeconds >= Info.DelayDuration)
                {
                    Info.State = AlarmState.Active;
                    Info.SetFlag = Flag(true);
                    Info.ClearedFlag = Flag(false);
                    Info.AcknowledgeFlag = Flag(false);
                    var name = Info.Name;
                    var target = Target;
                    events.Add(() => _server.AlarmManager.RaiseTrigger(target, new AlarmTriggerEventArgs(name)));
                    Changed(AlarmFlag.Set, events);
                }
            }
            else
            {
                _outOfRangeSince = null;
                if (Info.State == AlarmState.Active)
                {
                    Info.ClearedFlag = Flag(true);
                    if (Info.AcknowledgeFlag.IsActive)
                    {
                        Reset(events);
                    }
                    else
                    {
                        Info.State = AlarmState.Unacknowledged;
                        Changed(AlarmFlag.Cleared, events);
                    }
                }
            }
        }

        /// <summary>An acknowledged, cleared alarm resets: its flags clear and it watches again.</summary>
        private void Reset(List<Action> events)
        {
            var snapshot = new AlarmChangeEventArgs(Target, Info.Clone(), AlarmFlag.Reset);
            Info.State = AlarmState.Normal;
            Info.SetFlag = Flag(false);
            Info.ClearedFlag = Flag(false);
            Info.AcknowledgeFlag = Flag(false);
            events.Add(() => _server.AlarmManager.RaiseReset(snapshot));
            Changed(AlarmFlag.Reset, events);
        }

        public void SetAcknowledged(bool acknowledged, List<Action> events)
        {
            if (acknowledged)
            {
                if (Info.State != AlarmState.Active && Info.State != AlarmState.Unacknowledged)
                {
                    return;
                }
                Info.AcknowledgeFlag = Flag(true);
                Changed(AlarmFlag.Acknowledged, events);
                if (Info.State == AlarmState.Unacknowledged)
                {
                    Reset(events);
                }
            }
            else if (Info.AcknowledgeFlag.IsActive)
            {
                Info.AcknowledgeFlag = Flag(false);
                Changed(AlarmFlag.Unacknowledged, events);
            }
        }

        public void SetEnabled(bool enabled, List<Action> events)
        {
            if (!enabled && Info.State != AlarmState.Disabled)
            {
                Info.State = AlarmState.Disabled;
                Info.SetFlag = Flag(false);
                Info.ClearedFlag = Flag(false);
                Info.AcknowledgeFlag = Flag(false);
                _outOfRangeSince = null;
                Changed(AlarmFlag.EnabledStateChange, events);
            }
            else if (enabled && Info.State == AlarmState.Disabled)
            {
                Info.State = AlarmState.Normal;
                Changed(AlarmFlag.EnabledStateChange, events);
                Evaluate(events);
            }
        }

        public void Configure(AlarmInfo data, List<Action> events)
        {
            Info.WatchChannel = data.WatchChannel ?? Info.WatchChannel;
            Info.HighLimit = data.HighLimit;
            Info.HighLimitChannelName = data.HighLimitChannelName ?? string.Empty;
            Info.HighLimitIsConstant = data.HighLimitIsConstant;
            Info.LowLimit = data.LowLimit;
            Info.LowLimitChannelName = data.LowLimitChannelName ?? string.Empty;
            Info.LowLimitIsConstant = data.LowLimitIsConstant;
            Info.DelayDuration = data.DelayDuration;
            Info.Mode = data.Mode;
            Info.PriorityNumber = data.PriorityNumber;
            Info.ProcedureName = data.ProcedureName ?? string.Empty;
            Changed(AlarmFlag.ConfigUpdate, events);
            Evaluate(events);
        }
    }

    internal sealed partial class AlarmManager : IAlarmManager2
    {
        private readonly GatewayServer _server;

        public AlarmManager(GatewayServer server)
        {
            _server = server;
        }

        public event DOnAlarmTrigger2 OnAlarmTrigger2;

        public event EventHandler<AlarmChangeEventArgs> AlarmResetEvent;

        internal void RaiseTrigger(string target, AlarmTriggerEventArgs args) => OnAlarmTrigger2?.Invoke(target, args);

        internal void RaiseReset(AlarmChangeEventArgs args) => AlarmResetEvent?.Invoke(this, args);

        public Error GetAlarmList(string target, out string[] alarms)
        {
            lock (_server.Sync)
            {
                var error = _server.CheckTarget(target);
                alarms = _server.Alarms.Where(a => string.Equals(a.Target, target, StringComparison.OrdinalIgnoreCase)).Select(a => a.Info.Name).ToArray();
                return (Error)error;
            }
        }

        public Error GetMultipleAlarmsData(string target, string[] alarms, int timeout, out AlarmInfo[] data)
        {
            var events = new List<Action>();
            lock (_server.Sync)
            {
                data = new AlarmInfo[0];
                var error = _server.CheckTarget(target);
                if (error.IsError)
                {
                    return (Error)error;
                }
                var result = new List<AlarmInfo>();
                foreach (var name in alarms ?? new string[0])
                {
                    var record = _server.FindAlarm(target, name);
                    if (record == null)
                    {
                        return GatewayServer.Fail(Code.AlarmNotFound, "Alarm not found: " + target + "/" + name);
                    }
                    record.Evaluate(events);
                    result.Add(record.Info.Clone());
                }
                data = result.ToArray();
            }
            GatewayServer.Raise(events);
            return new Error();
        }

        public Error RegisterForAlarmChange(string target, string alarm, EventHandler<AlarmChangeEventArgs> callback)
        {
            lock (_server.Sync)
            {
                var record = _server.FindAlarm(target, alarm);
                if (record == null)
                {
                    return GatewayServer.Fail(Code.AlarmNotFound, "Alarm not found: " + target + "/" + alarm);
                }
                record.AddHandler(callback);
                return new Error();
            }
        }

        public Error UnregisterForAlarmChange(string target, string alarm, EventHandler<AlarmChangeEventArgs> callback)
        {
            lock (_server.Sync)
            {
                _server.FindAlarm(target, alarm)?.RemoveHandler(callback);
                return new Error();
            }
        }
    }

    /// <summary>An <see cref="IAlarm"/> bound to a target and alarm name of one gateway.</summary>
    internal sealed partial class AlarmHandle : IAlarm
    {
        private readonly GatewayServer _server;
        private readonly string _target;
        private readonly string _name;

        public AlarmHandle(GatewayServer server, string target, string name)
        {
            _server = server;
            _target = target;
            _name = name;
        }

        private Error Apply(Action<AlarmRecord, List<Action>> change)
        {
            var events = new List<Action>();
            lock (_server.Sync)
            {
                var record = _server.FindAlarm(_target, _name);
                if (record == null)
                {
                    return GatewayServer.Fail(Code.AlarmNotFound, "Alarm not found: " + _target + "/" + _name);
                }
                change(record, events);
            }
            GatewayServer.Raise(events);
            return new Error();
        }

        /// <summary>
        /// The timeout is ignored in this stub because the answer comes from memory at once, while
        /// VeriStand waits up to that long for the engine to reply.
        /// </summary>
        public Error GetAlarmData(out AlarmInfo data, int timeout)
        {
            AlarmInfo result = null;
            var error = Apply((record, events) =>
            {
                record.Evaluate(events);
                result = record.Info.Clone();
            });
            data = result;
            return error;
        }

        public Error SetAlarmData(AlarmInfo data) =>
            data == null ? GatewayServer.Fail(Code.InvalidArgument, "No alarm data.") : Apply((record, events) => record.Configure(data, events));

        public Error SetEnabledState(bool enabled) => Apply((record, events) => record.SetEnabled(enabled, events));

        public Error SetAcknowledgementStatus(AcknowledgementStatus status) =>
            Apply((record, events) => record.SetAcknowledged(status == AcknowledgementStatus.Acknowledged, events));
    }

    /// <summary>A stimulus profile session: its sequences are deployed together and then run as state machines.</summary>
    internal sealed partial class StimulusProfileSession : IStimulusProfileSession
    {
        private readonly GatewayServer _server;
        private readonly Dictionary<string, SequenceControl> _sequences = new Dictionary<string, SequenceControl>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _names = new List<string>();

        public StimulusProfileSession(GatewayServer server, string name, SequenceCallInfo[] sequences, string description)
        {
            _server = server;
            Name = name;
            Description = description;
            foreach (var call in sequences ?? new SequenceCallInfo[0])
            {
                var baseName = Path.GetFileNameWithoutExtension(call.SequencePath ?? string.Empty);
                var sequenceName = baseName;
                for (var i = 2; _sequences.ContainsKey(sequenceName); i++)
                {
                    sequenceName = baseName + " " + i;
                }
                _names.Add(sequenceName);
                _sequences.Add(sequenceName, new SequenceControl(call));
            }
        }

        public string Name { get; }

        public string Description { get; }

        public string Guid { get; private set; } = string.Empty;

        public string[] SequenceNames => _names.ToArray();

        public ISequenceControl get_Sequence(string sequenceName) =>
            sequenceName != null && _sequences.TryGetValue(sequenceName, out var sequence) ? sequence : null;

        public void Deploy(bool waitForDeployment, out string sessionGuid, out Error error)
        {
            sessionGuid = string.Empty;
            lock (_server.Sync)
            {
                if (!_server.IsDeployed)
                {
                    error = GatewayServer.Fail(Code.SystemNotDeployed);
                    return;
                }
                var missing = _sequences.Values.FirstOrDefault(s => !string.IsNullOrEmpty(s.Call.Target) && !_server.IsTargetDeployed(s.Call.Target));
                if (missing != null)
                {
                    error = GatewayServer.Fail(Code.TargetNotFound, "Target not deployed: " + missing.Call.Target);
                    return;
                }
            }
            Guid = System.Guid.NewGuid().ToString();
            sessionGuid = Guid;
            var events = new List<Action>();
            _server.RegisterSession(this, events);
            foreach (var sequence in _sequences.Values)
            {
                sequence.MakeReady(events);
            }
            GatewayServer.Raise(events);
            foreach (var sequence in _sequences.Values.Where(s => s.Call.AutoStart))
            {
                sequence.Run(out _);
            }
            error = new Error();
        }

        /// <summary>The session is gone (system undeployed or replaced): running sequences are aborted.</summary>
        internal void Abandon(List<Action> events)
        {
            foreach (var sequence in _sequences.Values)
            {
                sequence.Finish(true, events);
            }
        }
    }

    /// <summary>
    /// A deployed real-time sequence as the gateway reports it. The stand-in engine executes no steps: the sequence
    /// runs until it is stopped or aborted, and its time counts while it runs.
    /// </summary>
    internal sealed partial class SequenceControl : ISequenceControl
    {
        private readonly object _sync = new object();
        private readonly Stopwatch _runTime = new Stopwatch();

        public SequenceControl(SequenceCallInfo call)
        {
            Call = call;
        }

        public event DOnSequenceComplete SequenceComplete;

        public event DOnSequenceStateChange StateChange;

        public SequenceCallInfo Call { get; }

        public SequenceState State { get; private set; } = SequenceState.Idle;

        private void SetState(SequenceState state, List<Action> events)
        {
            State = state;
            var args = new SequenceStateChangeEventArgs(state, state == SequenceState.SingleStep);
            events.Add(() => StateChange?.Invoke(this, args));
        }

        internal void MakeReady(List<Action> events)
        {
            lock (_sync)
            {
                _runTime.Reset();
                SetState(SequenceState.Waiting, events);
            }
        }

        internal void Finish(bool aborted, List<Action> events)
        {
            lock (_sync)
            {
                if (State != SequenceState.Running && State != SequenceState.Paused && State != SequenceState.Waiting)
                {
                    return;
                }
                _runTime.Stop();
                SetState(SequenceState.Stopped, events);
                // The completion always reports a return value of 0 in this stub, while VeriStand
                // reports the value the sequence returned.
                var args = new SequenceCompleteEventArgs(0d, aborted);
                events.Add(() => SequenceComplete?.Invoke(this, args));
            }
        }

        private void Change(out Error error, Func<List<Action>, Error> change)
        {
            var events = new List<Action>();
            lock (_sync)
            {
                error = change(events);
            }
            GatewayServer.Raise(events);
        }

        public void Run(out Error error) => Change(out error, events =>
        {
            if (State == SequenceState.Running)
            {
                return new Error();
            }
            if (State == SequenceState.Idle)
            {
                return GatewayServer.Fail(Code.InvalidSequenceState, "The sequence is not deployed.");
            }
            if (State == SequenceState.Stopped)
            {
                _runTime.Reset();
            }
            _runTime.Start();
            SetState(SequenceState.Running, events);
            return new Error();
        });

        /// <summary>Pauses a running sequence; pausing a paused sequence resumes it.</summary>
        public void Pause(out Error error) => Change(out error, events =>
        {
            if (State == SequenceState.Running)
            {
                _runTime.Stop();
                SetState(SequenceState.Paused, events);
                return new Error();
            }
            if (State == SequenceState.Paused)
            {
                _runTime.Start();
                SetState(SequenceState.Running, events);
                return new Error();
            }
            return GatewayServer.Fail(Code.InvalidSequenceState, "Only a running sequence can pause.");
        });

        public void Stop(out Error error) => End(false, out error);

        public void Abort(out Error error) => End(true, out error);

        private void End(bool aborted, out Error error)
        {
            var events = new List<Action>();
            lock (_sync)
            {
                if (State == SequenceState.Idle || State == SequenceState.Stopped)
                {
                    error = GatewayServer.Fail(Code.InvalidSequenceState, "The sequence is not running.");
                    return;
                }
            }
            Finish(aborted, events);
            GatewayServer.Raise(events);
            error = new Error();
        }

        public double GetSequenceTime(out Error error)
        {
            error = new Error();
            lock (_sync)
            {
                return _runTime.Elapsed.TotalSeconds;
            }
        }
    }

    /// <summary>A legacy project held by the gateway's project server: its .nivsproj file, read into memory when it is opened.</summary>
    internal sealed partial class LegacyProject : IProject
    {
        /// <summary>The tool through which the editor drives the legacy project; the project answers its messages itself.</summary>
        private const string InteropToolPath = @"VeriStandInterop\VeriStand Interop Tool.vi";

        /// <summary>The type GUID of the system definition item of a legacy project.</summary>
        private const string SystemDefinitionItemTypeGuid = "3a41ca74-36ec-4aff-9219-9d05c8f91208";

        private readonly GatewayServer _server;
        private readonly HashSet<string> _openTools = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly SystemStorage.DocumentType _file = new SystemStorage.DocumentType();
        private readonly DeployOptions _deployOptions = new DeployOptions();
        private GatewayServer _gateway;

        public LegacyProject(GatewayServer server, string path, string user)
        {
            _server = _gateway = server;
            Path = path;
            User = user;
            if (File.Exists(path))
            {
                _file.LoadSystemStorageFile(path, string.Empty, out _);
            }
        }

        public string Path { get; }

        public string User { get; }

        public bool Visible { get; set; }

        public bool IsDeployed { get; private set; }

        public bool IsConnected { get; private set; } = true;

        /// <summary>Deploys the system definition that the project names, with its calibration, to the project's gateway.</summary>
        public Error Deploy(bool deploySystemDefinition)
        {
            _deployOptions.CalibrationFilePath = FileOf(Item(".nivscf"));
            var error = _gateway.Workspace.ConnectToSystem(FileOf(_file.Item?.FindNodeMatchGUID(SystemDefinitionItemTypeGuid)), _deployOptions);
            IsDeployed = !error.IsError;
            IsConnected = true;
            return error;
        }

        public Error Undeploy()
        {
            IsDeployed = false;
            return _gateway.Workspace.DisconnectFromSystem(string.Empty, true);
        }

        public Error OpenTool(string toolPath)
        {
            if (toolPath == InteropToolPath)
            {
                return new Error();
            }
            if (string.IsNullOrEmpty(toolPath) || !File.Exists(toolPath))
            {
                return GatewayServer.Fail(Code.FileNotFound, "Tool not found: " + toolPath);
            }
            lock (_openTools)
            {
                _openTools.Add(toolPath);
            }
            return new Error();
        }

        /// <summary>Hands a message to an open tool. The interop tool's messages act on the project and answer from it; the other
        /// tools are LabVIEW programs that are not here, so their reply is empty.</summary>
        public Error SendToolMessage(string toolPath, string command, string data, uint timeout, out string output)
        {
            output = string.Empty;
            if (toolPath == InteropToolPath)
            {
                return SendInteropMessage(command, data, out output);
            }
            lock (_openTools)
            {
                if (toolPath == null || !_openTools.Contains(toolPath))
                {
                    return GatewayServer.Fail(Code.ToolNotRunning, "Tool is not running: " + toolPath);
                }
            }
            return new Error();
        }

        /// <summary>Answers a message of the interop tool. Replacing the calibration or the workspace asks the user for a file in
        /// LabVIEW, which is not here: the answer is the project's file. Messages that only drive LabVIEW windows (options,
        /// dialogs, System Explorer, the parent window) change nothing here.</summary>
        private Error SendInteropMessage(string command, string data, out string output)
        {
            output = string.Empty;
            switch (command)
            {
                case "ReplaceSystemDefinition":
                    var item = _file.Item?.FindNodeMatchGUID(SystemDefinitionItemTypeGuid);
                    if (item == null)
                    {
                        return GatewayServer.Fail(Code.NotFound, "The legacy project names no system definition: " + Path);
                    }
                    item.SetDependentFileValue("Path", System.Text.Json.JsonSerializer.Deserialize<string>(data), SystemStorage.DependentFilePropertyType.Absolute);
                    break;
                case "ReplaceCalibration":
                case "ReplaceWorkspace":
                    output = FileOf(Item(command == "ReplaceCalibration" ? ".nivscf" : ".nivsscreen")) ?? string.Empty;
                    break;
                case "SetProjectProperties":
                    var properties = System.Text.Json.JsonDocument.Parse(data).RootElement;
                    _gateway = GatewayServer.Get(properties.GetProperty("Gateway").GetString());
                    _deployOptions.Timeout = (uint)properties.GetProperty("DeployTimeout").GetInt32();
                    break;
                case "GetActiveTools":
                    lock (_openTools)
                    {
                        output = System.Text.Json.JsonSerializer.Serialize(_openTools.Select(System.IO.Path.GetFileName));
                    }
                    break;
                case "AbortTool":
                    var name = System.Text.Json.JsonSerializer.Deserialize<string>(data);
                    lock (_openTools)
                    {
                        _openTools.RemoveWhere(t => System.IO.Path.GetFileName(t) == name);
                    }
                    break;
                case "SaveProject" when _file.Item != null && !_file.SaveSystemStorageFile(Path, out var detail):
                    return GatewayServer.Fail(Code.FileNotFound, detail);
            }
            return new Error();
        }

        /// <summary>The first item of the project whose file has the extension, or null.</summary>
        private SystemStorage.BaseNodeType Item(string extension) =>
            _file.Item?.Descendants().FirstOrDefault(n => FileOf(n)?.EndsWith(extension, StringComparison.OrdinalIgnoreCase) == true);

        /// <summary>The full path of the file that an item of the project names, or null.</summary>
        private string FileOf(SystemStorage.BaseNodeType item) =>
            item != null && item.GetDependentFileValue("Path", out var path, out var type, out _, out _, out _, out _, out _)
                ? SysDef.Utilities.PathTypePairToAbsolutePath(path, type, System.IO.Path.GetDirectoryName(Path))
                : null;

        /// <summary>
        /// Empty in this stub, so no window opens, while VeriStand opens the project's workspace.
        /// </summary>
        public void OpenWorkspace()
        {
        }

        /// <summary>
        /// Empty in this stub, so nothing closes, while VeriStand closes the project's workspace.
        /// </summary>
        public void CloseWorkspace()
        {
        }

        public void Disconnect() => IsConnected = false;

        public Error Close()
        {
            _server.CloseProject(this);
            return new Error();
        }

        public Error Quit()
        {
            IsDeployed = false;
            _server.CloseProject(this);
            return new Error();
        }
    }
}
