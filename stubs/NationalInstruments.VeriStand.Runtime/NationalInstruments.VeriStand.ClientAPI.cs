// Stand-in for VeriStand's gateway client API (namespace NationalInstruments.VeriStand.ClientAPI): written from the plug-in's callers; not NI code.
// Public surface only; the in-memory gateway that answers these calls is in NationalInstruments.VeriStand.ClientAPI.Gateway.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.VeriStand.APIInterface;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.ScriptingAPI;
using BaseError = NationalInstruments.VeriStand.Error;

namespace NationalInstruments.VeriStand.ClientAPI
{
    /// <summary>The gateway error as the client API names it; same data as <see cref="NationalInstruments.VeriStand.Error"/>.</summary>
    public partial class Error : BaseError
    {
        public Error()
        {
        }

        public Error(VeriStand.ErrorCode code, string message) : base(code, message)
        {
        }

        public Error(uint code, string message) : base(code, message)
        {
        }
    }

    /// <summary>
    /// State of the deployed system. The callers come from several VeriStand versions and name the same two states
    /// differently, so the names are aliases: nothing deployed, or a system deployed (and running).
    /// </summary>
    public enum SystemState : byte
    {
        Idle = 0,
        NoDefinitionOrDeployment = 0,
        Offline = 0,
        Inactive = 0,
        Active = 1,
        DefinitionDeployedInDesignMode = 1,
    }

    public enum TargetState
    {
        Idle,
        Connecting,
        Connected,
        Disconnected,
        Deployed,
        Undeployed,
        NotExecuting,
        Running,
        Error,
        Unverified,
    }

    public enum SequenceState
    {
        Idle,
        Waiting,
        Running,
        Paused,
        SingleStep,
        Stopped,
    }

    public enum AlarmState
    {
        Normal,
        Active,
        Unacknowledged,
        Disabled,
    }

    /// <summary>What changed in an alarm change notification.</summary>
    public enum AlarmFlag
    {
        Set,
        Cleared,
        Acknowledged,
        Unacknowledged,
        Reset,
        EnabledStateChange,
        ConfigUpdate,
    }

    public enum AcknowledgementStatus
    {
        Unacknowledged,
        Acknowledged,
    }

    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }

    public delegate void DOnSequenceComplete(object sender, SequenceCompleteEventArgs e);

    public delegate void DOnSequenceStateChange(object sender, SequenceStateChangeEventArgs e);

    /// <summary>Alarm trigger callback; the sender is the name of the target that owns the alarm.</summary>
    public delegate void DOnAlarmTrigger2(object sender, AlarmTriggerEventArgs e);

    /// <summary>System state callback; the byte is a <see cref="SystemState"/> value.</summary>
    public delegate void DOnSystemStateChange(byte state);

    public delegate void DOnGatewayStatusNotification(string status);

    public delegate void DOnGatewayErrorNotification(BaseError error);

    /// <summary>XML namespaces used by VeriStand documents.</summary>
    public static partial class VeriStandNamespaces
    {
        public const string VeriStand = "http://www.ni.com/VeriStand";
    }

    /// <summary>A channel or parameter value: a row-major matrix of doubles with its dimensions (rows, columns).</summary>
    public partial class DataArray
    {
        public DataArray()
        {
            Value = new double[] { 0d };
            Dim = new uint[] { 1, 1 };
        }

        public double[] Value { get; set; }

        public uint[] Dim { get; set; }

        private uint Rows => Dim != null && Dim.Length > 0 ? Dim[0] : 1u;

        private uint Columns => Dim != null && Dim.Length > 1 ? Dim[1] : (Dim != null && Dim.Length == 1 ? 1u : 1u);

        public bool IsScalar() => (Value?.Length ?? 0) == 1 && Rows <= 1 && Columns <= 1;

        public bool IsVector() => !IsScalar() && (Rows == 1 || Columns == 1);

        public bool IsMatrix() => Rows > 1 && Columns > 1;

        public void FromDouble(double value)
        {
            Value = new[] { value };
            Dim = new uint[] { 1, 1 };
        }

        /// <summary>Stores a vector as one row.</summary>
        public void FromVector(double[] values)
        {
            Value = (double[])(values ?? new double[0]).Clone();
            Dim = new uint[] { 1, (uint)Value.Length };
        }

        public void FromMatrix(double[,] values)
        {
            values = values ?? new double[0, 0];
            int rows = values.GetLength(0), columns = values.GetLength(1);
            Value = new double[rows * columns];
            Buffer.BlockCopy(values, 0, Value, 0, sizeof(double) * Value.Length);
            Dim = new uint[] { (uint)rows, (uint)columns };
        }

        public double[] ToVector() => (double[])(Value ?? new double[0]).Clone();

        public double[,] ToMatrix()
        {
            var result = new double[Rows, Columns];
            Buffer.BlockCopy(Value ?? new double[0], 0, result, 0, sizeof(double) * Math.Min(result.Length, Value?.Length ?? 0));
            return result;
        }

        internal DataArray Clone() =>
            new DataArray { Value = (double[])(Value ?? new double[0]).Clone(), Dim = (uint[])(Dim ?? new uint[] { 1, 1 }).Clone() };

        internal static DataArray Scalar(double value)
        {
            var result = new DataArray();
            result.FromDouble(value);
            return result;
        }

        internal double FirstOrZero => Value != null && Value.Length > 0 ? Value[0] : 0d;
    }

    /// <summary>How <see cref="IWorkspace2.ConnectToSystem"/> deploys or connects.</summary>
    public partial class DeployOptions
    {
        public bool DeploySystemDefinition { get; set; } = true;

        public string CalibrationFilePath { get; set; }

        /// <summary>Deployment timeout in seconds (uint.MaxValue: none).</summary>
        public uint Timeout { get; set; } = 90;

        /// <summary>Targets of the system definition that are left undeployed.</summary>
        public string[] FilteredTargets { get; set; } = new string[0];
    }

    /// <summary>What the gateway knows about one node of the deployed system definition; Name is null for unknown paths.</summary>
    public partial class NodeInfo
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        /// <summary>The node's type GUID.</summary>
        public string Type { get; set; }

        public uint ChannelRowDimension { get; set; } = 1;

        public uint ChannelColumnDimension { get; set; } = 1;

        public bool IsReadable { get; set; }

        public bool IsWritable { get; set; }

        public bool IsFaultable { get; set; }
    }

    public partial class TargetStateChangeEventArgs : EventArgs
    {
        public TargetStateChangeEventArgs(string target, TargetState targetState)
        {
            Target = target;
            TargetState = targetState;
        }

        /// <summary>The target's name.</summary>
        public string Target { get; }

        public TargetState TargetState { get; }
    }

    public partial class ParameterValueChangeEventArgs : EventArgs
    {
        public ParameterValueChangeEventArgs(string target, string parameterName, DataArray newValue)
        {
            Target = target;
            ParameterName = parameterName;
            NewValue = newValue;
        }

        public string Target { get; }

        public string ParameterName { get; }

        public DataArray NewValue { get; }
    }

    /// <summary>Configuration and live state of one alarm.</summary>
    public partial class AlarmInfo
    {
        public AlarmInfo()
        {
        }

        public AlarmInfo(string name, string fullName)
        {
            Name = name;
            FullName = fullName;
        }

        public string Name { get; set; }

        /// <summary>The alarm's path in the system definition.</summary>
        public string FullName { get; set; }

        public string WatchChannel { get; set; } = string.Empty;

        public double HighLimit { get; set; }

        public string HighLimitChannelName { get; set; } = string.Empty;

        public bool HighLimitIsConstant { get; set; } = true;

        public double LowLimit { get; set; }

        public string LowLimitChannelName { get; set; } = string.Empty;

        public bool LowLimitIsConstant { get; set; } = true;

        /// <summary>Seconds the watched value must stay out of range before the alarm trips.</summary>
        public double DelayDuration { get; set; }

        public AlarmMode Mode { get; set; }

        public AlarmState State { get; set; } = AlarmState.Normal;

        public uint PriorityNumber { get; set; }

        public string ProcedureName { get; set; } = string.Empty;

        public AlarmFlagData SetFlag { get; set; } = new AlarmFlagData();

        public AlarmFlagData ClearedFlag { get; set; } = new AlarmFlagData();

        public AlarmFlagData AcknowledgeFlag { get; set; } = new AlarmFlagData();

        public AlarmInfo Clone()
        {
            var copy = (AlarmInfo)MemberwiseClone();
            copy.SetFlag = SetFlag?.Clone();
            copy.ClearedFlag = ClearedFlag?.Clone();
            copy.AcknowledgeFlag = AcknowledgeFlag?.Clone();
            return copy;
        }
    }

    public partial class AlarmChangeEventArgs : EventArgs
    {
        public AlarmChangeEventArgs(string target, AlarmInfo alarmInfo, AlarmFlag flag)
        {
            Target = target;
            AlarmInfo = alarmInfo;
            Flag = flag;
        }

        public string Target { get; }

        public AlarmInfo AlarmInfo { get; }

        public AlarmFlag Flag { get; }

        public string AlarmName => AlarmInfo?.Name;

        public string Path => AlarmInfo?.FullName;

        public AlarmFlagData SetFlag => AlarmInfo?.SetFlag;

        public AlarmFlagData AcknowledgeFlag => AlarmInfo?.AcknowledgeFlag;
    }

    public partial class AlarmTriggerEventArgs : EventArgs
    {
        public AlarmTriggerEventArgs(string alarmName)
        {
            this.alarmName = alarmName;
        }

        public readonly string alarmName;
    }

    public partial class SequenceParameterAssignmentInfo
    {
        public SequenceParameterAssignmentInfo(string parameterName, DataResource value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }

        public DataResource Value { get; }
    }

    /// <summary>One real-time sequence to run in a stimulus profile session.</summary>
    public partial class SequenceCallInfo
    {
        public SequenceCallInfo(string sequencePath, string target, SequenceParameterAssignmentInfo[] parameters, bool autoStart, double timeout)
        {
            SequencePath = sequencePath;
            Target = target;
            Parameters = parameters ?? new SequenceParameterAssignmentInfo[0];
            AutoStart = autoStart;
            Timeout = timeout;
        }

        public string SequencePath { get; }

        public string Target { get; }

        public SequenceParameterAssignmentInfo[] Parameters { get; }

        public bool AutoStart { get; }

        public double Timeout { get; }
    }

    /// <summary>A sequence call for a remote gateway: the sequence travels as a distribution made in <see cref="DistributionPath"/>.</summary>
    public partial class RemoteSequenceCallInfo : SequenceCallInfo
    {
        /// <summary>
        /// The stub drops the distributionPath argument and keeps no member for it, so this object
        /// differs from a plain SequenceCallInfo only in its type, unlike the real class, which
        /// uses the path to build the sequence distribution.
        /// </summary>
        public RemoteSequenceCallInfo(string sequencePath, string target, SequenceParameterAssignmentInfo[] parameters, bool autoStart, double timeout, string distributionPath)
            : base(sequencePath, target, parameters, autoStart, timeout)
        {
        }
    }

    public partial class SequenceStateChangeEventArgs : EventArgs
    {
        public SequenceStateChangeEventArgs(SequenceState state, bool isSingleStep)
        {
            this.state = state;
            this.isSingleStep = isSingleStep;
        }

        public readonly SequenceState state;

        public readonly bool isSingleStep;
    }

    public partial class SequenceCompleteEventArgs : EventArgs
    {
        public SequenceCompleteEventArgs(object returnValue, bool aborted)
        {
            ReturnValue = returnValue;
        }

        public object ReturnValue { get; }
    }

    /// <summary>Workspace calls shared by all gateway versions.</summary>
    public partial interface IWorkspace
    {
        Error GetAliasList(out string[] aliases, out string[] channels);

        Error GetMultipleSystemNodesData(string[] paths, out NodeInfo[] nodeInfo);
    }

    /// <summary>Deployment, system state and channel values of one gateway.</summary>
    public partial interface IWorkspace2 : IWorkspace
    {
        event EventHandler<TargetStateChangeEventArgs> TargetStateChangeEvent;

        event DOnSystemStateChange OnSystemStateChange;

        event DOnGatewayStatusNotification OnGatewayStatusNotification;

        event DOnGatewayErrorNotification OnGatewayErrorNotification;

        Error ConnectToSystem(string systemDefinitionFile, DeployOptions options);

        Error ReconnectToSystem(string targetName, DeployOptions options);

        Error DisconnectFromSystem(string password, bool undeploy);

        Error DisconnectTarget(string targetName, bool undeploy);

        Error GetSystemState(out SystemState state, out string systemDefinitionFile, out string[] targets);

        Error GetSystemDefinitionMD5Checksum(out string md5Checksum);

        Error GetTargetState(string targetName, out TargetState state);

        Error GetChannelValues(string[] channels, out DataArray[] values);

        Error GetMultipleChannelValues(string[] channels, out double[] values);

        Error SetChannelValues(string[] channels, DataArray[] values);

        Error RestartEngine(string ipAddress, string operatingSystem);

        IUDPChannelStreamSession GetIUDPChannelStreamSession(string[] channels);
    }

    public partial interface IModelManager2
    {
        event EventHandler<ParameterValueChangeEventArgs> ParameterValueChanged;

        Error GetParametersList(string target, out string[] parameters);

        Error GetParametersList(string target, out string[] parameters, out uint[] rowDimensions, out uint[] columnDimensions);

        Error GetMultipleParameterDataArrayValues(string target, string[] parameters, out DataArray[] values);

        Error SetParameterValues(string target, string[] parameters, DataArray[] values);

        Error RegisterForParameterValueChange(string target, string parameter, EventHandler<ParameterValueChangeEventArgs> callback);

        Error UnregisterForParameterValueChange(string target, string parameter, EventHandler<ParameterValueChangeEventArgs> callback);

        Error GetSignalValues(string target, string model, int[] signalIndices, out double[] values);
    }

    public partial interface IAlarmManager2
    {
        event DOnAlarmTrigger2 OnAlarmTrigger2;

        event EventHandler<AlarmChangeEventArgs> AlarmResetEvent;

        Error GetAlarmList(string target, out string[] alarms);

        Error GetMultipleAlarmsData(string target, string[] alarms, int timeout, out AlarmInfo[] data);

        Error RegisterForAlarmChange(string target, string alarm, EventHandler<AlarmChangeEventArgs> callback);

        Error UnregisterForAlarmChange(string target, string alarm, EventHandler<AlarmChangeEventArgs> callback);
    }

    /// <summary>One deployed alarm.</summary>
    public partial interface IAlarm
    {
        Error GetAlarmData(out AlarmInfo data, int timeout);

        Error SetAlarmData(AlarmInfo data);

        Error SetEnabledState(bool enabled);

        Error SetAcknowledgementStatus(AcknowledgementStatus status);
    }

    public partial interface ICalibration2
    {
        Error GetCalibration(string channel, out double[] coefficients);

        Error IsUsingLegacyCalibration(out bool usingLegacyCalibration);
    }

    public partial interface IChannelFault
    {
        Error SetFaultValue(string channel, double value);

        Error SetMultipleFaults(string[] channels, double[] values);

        Error GetFaultValue(string channel, out bool isFaulted, out double value);

        Error GetFaultList(out string[] channels, out double[] values);

        Error ClearFault(string channel);

        Error ClearMultipleFaults(string[] channels);

        Error ClearAllFaults();
    }

    /// <summary>Channel value change notifications (the misspelt names are the API's).</summary>
    public partial interface IChannelMonitor
    {
        Error RegisterChannelValueMontior(string channel, EventHandler<ChannelValueChangeEventArgs> callback);

        Error UnregisterChannelValueMontior(string channel, EventHandler<ChannelValueChangeEventArgs> callback);
    }

    /// <summary>A UDP channel stream: once deployed the gateway sends UDP datagrams to the client port on this machine.</summary>
    public partial interface IUDPChannelStreamSession
    {
        ByteOrder ByteOrder { get; set; }

        bool Multicast { get; set; }

        /// <summary>Samples per second per channel.</summary>
        double MaxRate { get; set; }

        ushort ClientPort { get; set; }

        Error DeployUDPChannelStreamSession(out string serverAddress, out ushort serverPort, out int returnStatus, out int[] channelIds, out int[] packetIds);

        Error UndeployUDPChannelStreamSession();
    }

    /// <summary>A group of real-time sequences deployed together.</summary>
    public partial interface IStimulusProfileSession
    {
        string[] SequenceNames { get; }

        ISequenceControl get_Sequence(string sequenceName);

        void Deploy(bool waitForDeployment, out string sessionGuid, out Error error);
    }

    public partial interface ISequenceControl
    {
        event DOnSequenceComplete SequenceComplete;

        event DOnSequenceStateChange StateChange;

        SequenceState State { get; }

        void Run(out Error error);

        void Pause(out Error error);

        void Stop(out Error error);

        void Abort(out Error error);

        double GetSequenceTime(out Error error);
    }

    /// <summary>A legacy (.nivsproj) project opened on the gateway's project server.</summary>
    public partial interface IProject
    {
        bool Visible { get; set; }

        Error Deploy(bool deploySystemDefinition);

        Error Undeploy();

        Error OpenTool(string toolPath);

        Error SendToolMessage(string toolPath, string command, string data, uint timeout, out string output);

        void OpenWorkspace();

        void CloseWorkspace();

        void Disconnect();

        Error Close();

        Error Quit();
    }

    /// <summary>Implemented by the application feature set for the ni.com product services.</summary>
    public partial interface INiDotComProductServicesClient
    {
        bool SupportsLicenseCompliance { get; }

        bool SupportsUserFeedback { get; }

        string LicenseComplianceClientName { get; }
    }

    /// <summary>Implemented by the application feature set to say whether host and studio window are recycled between projects.</summary>
    public partial interface IProjectRecycler
    {
        bool ShouldRecycleHostAndStudioWindow { get; }
    }

    /// <summary>
    /// Entry point of the client API: hands out the interfaces of the gateway at an address. Every address names its own
    /// in-memory gateway; all factories share them.
    /// </summary>
    public partial class Factory
    {
        public IWorkspace2 GetIWorkspace2(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).Workspace;

        public IModelManager2 GetIModelManager2(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).ModelManager;

        public IAlarmManager2 GetIAlarmManager2(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).AlarmManager;

        public ICalibration2 GetICalibration2(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).Calibration;

        public IChannelFault GetIChannelFault(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).ChannelFault;

        public IChannelMonitor GetChannelMonitor(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).ChannelMonitor;

        public IDataLogging GetIDataLogging(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).DataLogging;

        public IWaveformStreaming GetIWaveformStreaming(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).WaveformStreaming;

        public IAlarm GetIAlarm(string target, string name, string gatewayIpAddress) => new AlarmHandle(GatewayServer.Get(gatewayIpAddress), target, name);

        /// <summary>Creates a stimulus profile session with the given sequences (not yet deployed).</summary>
        public IStimulusProfileSession GetIStimulusProfileSession(string gatewayIpAddress, string sessionName, SequenceCallInfo[] sequences, string description) =>
            GatewayServer.Get(gatewayIpAddress).CreateStimulusProfileSession(sessionName, sequences, description);

        /// <summary>Finds a deployed session by its GUID or name; throws if the gateway has none.</summary>
        public IStimulusProfileSession GetIStimulusProfileSession(string gatewayIpAddress, string sessionName)
        {
            var session = GatewayServer.Get(gatewayIpAddress).FindStimulusProfileSession(sessionName);
            if (session == null)
            {
                throw new DataTypes.VeriStandException((uint)VeriStand.ErrorCode.SessionNotFound, "No stimulus profile session '" + sessionName + "' is deployed.");
            }
            return session;
        }

        public IProject GetIProject(string gatewayIpAddress, string projectPath, string username, string password) =>
            GatewayServer.Get(gatewayIpAddress).OpenProject(projectPath, username);

        public string[] GetActiveProjects(string gatewayIpAddress) => GatewayServer.Get(gatewayIpAddress).ActiveProjects();

        /// <summary>Starts the local gateway and project server (the stand-in gateway lives in this process).</summary>
        public Task StartGatewayAndProjectServerAsync()
        {
            // The returned task is already complete once Start returns, so awaiting it adds no
            // wait beyond that synchronous call.
            GatewayServer.Get("localhost").Start();
            return Task.CompletedTask;
        }
    }
}
