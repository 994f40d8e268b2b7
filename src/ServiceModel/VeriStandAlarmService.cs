using NationalInstruments.Composition;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Provides communication between HMI and the VeriStand alarm API
    /// </summary>
    public class VeriStandAlarmService : BaseGatewayService, IAlarmService, IGatewayService
    {
        /// <summary>
        /// These stay null until GatewayConnectionCompletedAsync assigns them. Every action below
        /// checks for null and does nothing while they are unset.
        /// </summary>
        private IWorkspace2 _workspace;
        internal IAlarmManager2 AlarmManager2 { get; set; }

        private readonly string _gateway;
        /// <summary>
        /// Used for both the single-alarm and the multi-alarm data reads.
        /// </summary>
        private const int GetAlarmDataTimeout = 10000; // 10 seconds, in milliseconds

        public VeriStandAlarmService(ICompositionHost host, string gateway) : base(host)
        {
            //AlarmManager2 gets assigned in GatewayConnectionCompletedAsync because that is the first time it is available
            _gateway = gateway;
        }

        /// <summary>
        /// Fixed value, so every instance reports the same identity.
        /// </summary>
        public override Guid UniqueId { get; } = new Guid("04a43ea8-910c-49e8-a20c-fb021de84bcc");

        /// <summary>
        /// Registers to receive callbacks for a specified deployed alarm.
        /// </summary>
        public async Task RegisterForAlarmChangeAsync(string target, string name, EventHandler<AlarmChangeEventArgs> callback)
        {
            // Each public method packs its arguments and passes the private overload of the same
            // name. Overload resolution picks that overload by its args-type parameter.
            await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<string, string, EventHandler<AlarmChangeEventArgs>>(target, name, callback), RegisterForAlarmChangeAsync);
        }

        private Task RegisterForAlarmChangeAsync(TripleParameterGatewayActionArgs<string, string, EventHandler<AlarmChangeEventArgs>> parameters)
        {
            // Register actions require IsConnected and AlarmManager2. The unregister actions check
            // only AlarmManager2, so a handler can still be removed while IsConnected is false.
            if (IsConnected)
            {
                if (AlarmManager2 != null)
                {
                    AlarmManager2.RegisterForAlarmChange(parameters.FirstParameter, parameters.SecondParameter, parameters.ThirdParameter);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregisters to receive callbacks for a specified deployed alarm.
        /// </summary>
        public async Task UnregisterForAlarmChangeAsync(string target, string name, EventHandler<AlarmChangeEventArgs> callback)
        {
            await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<string, string, EventHandler<AlarmChangeEventArgs>>(target, name, callback), UnregisterForAlarmChangeAsync);
        }

        private Task UnregisterForAlarmChangeAsync(TripleParameterGatewayActionArgs<string, string, EventHandler<AlarmChangeEventArgs>> parameters)
        {
            if (AlarmManager2 != null)
            {
                AlarmManager2.UnregisterForAlarmChange(parameters.FirstParameter, parameters.SecondParameter, parameters.ThirdParameter);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers to receive callbacks any time the gateway triggers an alarm. 
        /// </summary>
        public async Task RegisterForAlarmTriggerEventAsync(DOnAlarmTrigger2 callback)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<DOnAlarmTrigger2>(callback), RegisterForAlarmTriggerEventAsync);
        }

        private Task RegisterForAlarmTriggerEventAsync(SingleParameterGatewayActionArgs<DOnAlarmTrigger2> parameters)
        {
            if (IsConnected)
            {
                if (AlarmManager2 != null)
                {
                    AlarmManager2.OnAlarmTrigger2 += parameters.FirstParameter;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregisters to receive callbacks any time the gateway triggers an alarm. 
        /// </summary>
        public async Task UnregisterForAlarmTriggerEventAsync(DOnAlarmTrigger2 callback)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<DOnAlarmTrigger2>(callback), UnregisterForAlarmTriggerEventAsync);
        }

        private Task UnregisterForAlarmTriggerEventAsync(SingleParameterGatewayActionArgs<DOnAlarmTrigger2> parameters)
        {
            if (AlarmManager2 != null)
            {
                AlarmManager2.OnAlarmTrigger2 -= parameters.FirstParameter;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers to receive callbacks every time an alarm is reset. When an alarm resets, it is disabled and its state is cleared. 
        /// You must re-enable the alarm before it will monitor and trigger alarm events. You can call SetEnabledState to re-enable a specified alarm.
        /// </summary>
        public async Task RegisterForResetAlarmEventAsync(EventHandler<AlarmChangeEventArgs> callback)
        {
            // The string slot is passed as null and never read. Only SecondParameter, the
            // callback, is used.
            await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string, EventHandler<AlarmChangeEventArgs>>(null, callback), RegisterForResetAlarmEventAsync);
        }

        private Task RegisterForResetAlarmEventAsync(DoubleParameterGatewayActionArgs<string, EventHandler<AlarmChangeEventArgs>> parameters)
        {
            if (IsConnected)
            {
                if (AlarmManager2 != null)
                {
                    AlarmManager2.AlarmResetEvent += parameters.SecondParameter;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregisters to receive callbacks every time an alarm is reset.
        /// </summary>
        public async Task UnregisterForResetAlarmEventAsync(EventHandler<AlarmChangeEventArgs> callback)
        {
            await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string, EventHandler<AlarmChangeEventArgs>>(null, callback), UnregisterForResetAlarmEventAsync);
        }

        private Task UnregisterForResetAlarmEventAsync(DoubleParameterGatewayActionArgs<string, EventHandler<AlarmChangeEventArgs>> parameters)
        {
            if (AlarmManager2 != null)
            {
                AlarmManager2.AlarmResetEvent -= parameters.SecondParameter;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Enables any disabled VeriStand gateway alarm that triggered and is now waiting to acknowledged. 
        /// Once acknowledged, the system enables the alarm to monitor and, when a condition crosses the alarm's high or low limit, the system triggers the alarm. 
        /// Calling Acknowledge_Alarm doesn't set the alarm state to ICPE_Triggered. That only occurs when the alarm crosses its high or low limits. 
        /// You must acknowledge an alarm before you can reset it.
        /// </summary>
        public async Task AcknowledgeAlarmAsync(string alarm)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(alarm), AcknowledgeAlarmAsync);
        }

        private Task AcknowledgeAlarmAsync(SingleParameterGatewayActionArgs<string> parameters)
        {
            if (IsConnected)
            {
                var alarm = parameters.FirstParameter;
                // A null or empty alarm path is skipped silently. VeriStandHelper splits the path
                // into target and alarm name.
                if (!string.IsNullOrEmpty(alarm))
                {
                    var vsHelper = Host.GetSharedExportedValue<VeriStandHelper>();
                    var iAlarm = InterfaceUtilities.TheInstance.GetIAlarm(vsHelper.GetTargetForChannel(alarm), vsHelper.GetNameForChannel(alarm), _gateway);
                    ThrowIfError(iAlarm.SetAcknowledgementStatus(AcknowledgementStatus.Acknowledged));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disables an acknowledged alarm anywhere in the system and reverses what the Acknowledge_Alarm VI did.
        /// The system disables and unacknowledges the alarm and doesn't monitor it until someone acknowledges it.
        /// </summary>
        public async Task UnacknowledgeAlarmAsync(string alarm)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(alarm), UnacknowledgeAlarmAsync);
        }

        private Task UnacknowledgeAlarmAsync(SingleParameterGatewayActionArgs<string> parameters)
        {
            // Unlike AcknowledgeAlarmAsync, this also requires AlarmManager2, although it does not
            // use it.
            if (IsConnected && AlarmManager2 != null)
            {
                var alarm = parameters.FirstParameter;
                if (!string.IsNullOrEmpty(alarm))
                {
                    var vsHelper = Host.GetSharedExportedValue<VeriStandHelper>();
                    var iAlarm = InterfaceUtilities.TheInstance.GetIAlarm(vsHelper.GetTargetForChannel(alarm), vsHelper.GetNameForChannel(alarm), _gateway);
                    ThrowIfError(iAlarm.SetAcknowledgementStatus(AcknowledgementStatus.Unacknowledged));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the enabled state of a specified alarm. (If not in the Deployed state, the system disables the specified alarm and doesn't monitor it).
        /// </summary>
        public async Task SetAlarmEnabledStateAsync(string target, string name, bool state)
        {
            await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<string, string, bool>(target, name, state), SetAlarmEnabledStateAsync);
        }

        private Task SetAlarmEnabledStateAsync(TripleParameterGatewayActionArgs<string, string, bool> parameters)
        {
            // Neither this nor SetAlarmLimitsAsync checks IsConnected or AlarmManager2. They call
            // the gateway directly, and failures surface through ThrowIfError.
            var target = parameters.FirstParameter;
            var name = parameters.SecondParameter;
            var iAlarm = InterfaceUtilities.TheInstance.GetIAlarm(target, name, _gateway);
            ThrowIfError(iAlarm.SetEnabledState(parameters.ThirdParameter));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the high and low limits of the alarm specified by <paramref name="target"/> and <paramref name="name"/> using the limits specified in <paramref name="newAlarmInfo"/>.
        /// Also updates the callbacks of the tags used by the alarm limits in <paramref name="newAlarmInfo"/>, using the provided <paramref name="lowLimitCallback"/> and <paramref name="highLimitCallback"/>.
        /// </summary>
        public async Task SetAlarmLimitsAsync(string target, string name, AlarmInfo newAlarmInfo, Action<ITagValue> lowLimitCallback, Action<ITagValue> highLimitCallback)
        {
            await RunGatewayActionAsync(new FiveParameterGatewayActionArgs<AlarmInfo, string, string, Action<ITagValue>, Action<ITagValue>>(newAlarmInfo, target, name, lowLimitCallback,
                highLimitCallback), SetAlarmLimitsAsync);
        }

        private async Task SetAlarmLimitsAsync(FiveParameterGatewayActionArgs<AlarmInfo, string, string, Action<ITagValue>, Action<ITagValue>> parameters)
        {
            var newAlarmInfo = parameters.FirstParameter;
            var target = parameters.SecondParameter;
            var name = parameters.ThirdParameter;
            var lowLimitCallback = parameters.FourthParameter;
            var highLimitCallback = parameters.FifthParameter;

            var iAlarm = InterfaceUtilities.TheInstance.GetIAlarm(target, name, _gateway);
            // Read-modify-write: the full current configuration is fetched, so fields not
            // overwritten below keep their values when it is written back.
            ThrowIfError(iAlarm.GetAlarmData(out var alarmData, GetAlarmDataTimeout));
            //Save old values so we can clean up any registered tags if need be
            var wasHighLimitConstant = alarmData.HighLimitIsConstant;
            var wasLowLimitConstant = alarmData.LowLimitIsConstant;
            var oldHighLimitChannelName = alarmData.HighLimitChannelName;
            var oldLowLimitChannelName = alarmData.LowLimitChannelName;

            //Overwrite any values we want to change in the config with the new values
            alarmData.HighLimit = newAlarmInfo.HighLimit;
            alarmData.HighLimitChannelName = newAlarmInfo.HighLimitChannelName;
            alarmData.HighLimitIsConstant = newAlarmInfo.HighLimitIsConstant;
            alarmData.LowLimit = newAlarmInfo.LowLimit;
            alarmData.LowLimitChannelName = newAlarmInfo.LowLimitChannelName;
            alarmData.LowLimitIsConstant = newAlarmInfo.LowLimitIsConstant;
            alarmData.DelayDuration = newAlarmInfo.DelayDuration;

            //Set the new information on the alarm
            ThrowIfError(iAlarm.SetAlarmData(alarmData));

            //Unregister any old tags (since the alarm limits have been completely overwritten)
            if (!wasHighLimitConstant && !string.IsNullOrEmpty(oldHighLimitChannelName))
            {
                await Host.GetRunTimeService<ITagService>().UnregisterTagAsync(oldHighLimitChannelName, highLimitCallback);
            }

            if (!wasLowLimitConstant && !string.IsNullOrEmpty(oldLowLimitChannelName))
            {
                await Host.GetRunTimeService<ITagService>().UnregisterTagAsync(oldLowLimitChannelName, lowLimitCallback);
            }

            //Register any new tags for updates on updated values
            if (!alarmData.HighLimitIsConstant && !string.IsNullOrEmpty(alarmData.HighLimitChannelName))
            {
                await Host.GetRunTimeService<ITagService>().RegisterTagAsync(alarmData.HighLimitChannelName, highLimitCallback);
            }

            if (!alarmData.LowLimitIsConstant && !string.IsNullOrEmpty(alarmData.LowLimitChannelName))
            {
                await Host.GetRunTimeService<ITagService>().RegisterTagAsync(alarmData.LowLimitChannelName, lowLimitCallback);
            }
        }

        /// <summary>
        /// Helper function to be called at the beginning of any functions that are interacting with alarm manager. Before this is completed,
        /// AlarmManager2 and WorkspaceInterface should still be null, and the function should return and complete without performing anything.
        /// </summary>
        public Task GatewayConnectionCompletedAsync()
        {
            AlarmManager2 = Host.GetGatewayProvider().AlarmManager2;
            _workspace = Host.GetGatewayProvider().WorkspaceInterface;
            return Task.CompletedTask;
        }

        /// <summary>
        /// For every deployed target, grabs the alarm data for every alarm on that target and returns the results in a dictionary.
        /// </summary>
        public async Task<Dictionary<string, IList<AlarmInfo>>> GetAlarmDataForAllTargetsAsync()
        {
            // The args start with a null result. The private overload fills it only when connected
            // and both interfaces are set, so otherwise the result stays null.
            return await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<Dictionary<string, IList<AlarmInfo>>>(null), GetAlarmDataForAllTargetsAsync);
        }

        private Task GetAlarmDataForAllTargetsAsync(SingleParameterGatewayActionArgs<Dictionary<string, IList<AlarmInfo>>> parameters)
        {
            if (IsConnected && _workspace != null && AlarmManager2 != null)
            {
                // Only the target list is used from the system state.
                ThrowIfError(_workspace.GetSystemState(out _, out _, out var targets));

                var targetToAlarmDictionary = new Dictionary<string, IList<string>>();

                foreach (var target in targets)
                {
                    AlarmManager2.GetAlarmList(target, out var alarmList);
                    // Dictionary.Add throws ArgumentException if the same target name appears
                    // twice.
                    targetToAlarmDictionary.Add(target, alarmList);
                }

                parameters.ResultParameter = PopulateAlarmInfo(targetToAlarmDictionary);
            }

            return Task.CompletedTask;
        }

        public async Task<Dictionary<string, IList<AlarmInfo>>> GetAlarmDataForChannelsAsync(string[] alarmList)
        {
            // The first type argument is the result slot, and the second is the requested channel
            // paths.
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<Dictionary<string, IList<AlarmInfo>>, string[]>(null, alarmList), GetAlarmDataForChannelsAsync);
        }

        private Task GetAlarmDataForChannelsAsync(DoubleParameterGatewayActionArgs<Dictionary<string, IList<AlarmInfo>>, string[]> parameters)
        {
            if (IsConnected && _workspace != null && AlarmManager2 != null)
            {
                // Groups the channel paths by target, giving the same shape that PopulateAlarmInfo
                // expects.
                var targetToAlarms = Host.GetSharedExportedValue<VeriStandHelper>().GetTargetToNameDictionaryForChannels(parameters.SecondParameter);
                parameters.ResultParameter = PopulateAlarmInfo(targetToAlarms);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// One GetMultipleAlarmsData call per target. For example, {"Ctl": ["A","B"], "Rt": ["C"]}
        /// makes two calls that return 2 and 1 alarm records. The output keeps the input keys, and
        /// an empty input gives an empty dictionary. Any error throws and discards the results
        /// gathered so far.
        /// </summary>
        private Dictionary<string, IList<AlarmInfo>> PopulateAlarmInfo(Dictionary<string, IList<string>> targetToAlarmDictionary)
        {
            Dictionary<string, IList<AlarmInfo>> alarmInfoDictionary = new Dictionary<string, IList<AlarmInfo>>();

            foreach (var target in targetToAlarmDictionary.Keys)
            {
                ThrowIfError(AlarmManager2.GetMultipleAlarmsData(target, targetToAlarmDictionary[target].ToArray(), GetAlarmDataTimeout, out var alarmData));
                alarmInfoDictionary.Add(target, new List<AlarmInfo>(alarmData));
            }

            return alarmInfoDictionary;
        }
    }
}
