using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// The manage services for HMIs for reading alarm information.
    /// </summary>
    public interface IAlarmService : IRunTimeService
    {
        /// <summary>
        /// Registers to receive asynchronous call backs for Alarm Change events.
        /// </summary>
        /// <param name="target">The target that hosts the alarm.</param>
        /// <param name="name">The alarm name.</param>
        /// <param name="callback">The call back when alarm changes</param>
        Task RegisterForAlarmChangeAsync(string target, string name, EventHandler<AlarmChangeEventArgs> callback);

        /// <summary>
        /// Unregister to receive asynchronous call backs for Alarm Change events.
        /// </summary>
        /// <param name="target">The target that hosts the alarm.</param>
        /// <param name="name">The alarm name.</param>
        /// <param name="callback">The call back when alarm changes</param>
        Task UnregisterForAlarmChangeAsync(string target, string name, EventHandler<AlarmChangeEventArgs> callback);

        /// <summary>
        /// Register to receive asynchronous call backs when alarms are triggered.
        /// </summary>
        /// <param name="callback">The call back when alarm is triggered</param>
        Task RegisterForAlarmTriggerEventAsync(DOnAlarmTrigger2 callback);

        /// <summary>
        /// Unregister to receive asynchronous call backs when alarms are triggered.
        /// </summary>
        /// <param name="callback">The call back when alarm is triggered</param>
        Task UnregisterForAlarmTriggerEventAsync(DOnAlarmTrigger2 callback);

        /// <summary>
        /// Register to receive asynchronous call backs when alarms are reset.
        /// </summary>
        /// <param name="callback">The call back when alarm is reset</param>
        Task RegisterForResetAlarmEventAsync(EventHandler<AlarmChangeEventArgs> callback);

        /// <summary>
        /// Unregister to receive asynchronous call backs when alarms are reset.
        /// </summary>
        /// <param name="callback">The call back when alarm is reset</param>
        Task UnregisterForResetAlarmEventAsync(EventHandler<AlarmChangeEventArgs> callback);

        /// <summary>
        /// Acknowledge an alarm.
        /// </summary>
        /// <param name="alarm">The alarm path.</param>
        Task AcknowledgeAlarmAsync(string alarm);

        /// <summary>
        /// Unacknowledge an alarm.
        /// </summary>
        /// <param name="alarm">The alarm path.</param>
        Task UnacknowledgeAlarmAsync(string alarm);

        /// <summary>
        /// Set the enabled state of an alarm.
        /// </summary>
        /// <param name="target">The target that hosts the alarm.</param>
        /// <param name="name">The alarm name.</param>
        /// <param name="state">Whether or not to enable the alarm. True to enable.</param>
        Task SetAlarmEnabledStateAsync(string target, string name, bool state);

        /// <summary>
        /// Async set the alarm's limit.
        /// </summary>
		/// <param name="target">The target that hosts the alarm.</param>
		/// <param name="name">The alarm name.</param>
        /// <param name="newAlarmInfo">The new alarm info object.</param>
        /// <param name="lowLimitCallback">Call back after the low limit setting is done.</param>
        /// <param name="highLimitCallback">Call back after the high limit setting is done.</param>
        Task SetAlarmLimitsAsync(string target, string name, AlarmInfo newAlarmInfo, Action<ITagValue> lowLimitCallback, Action<ITagValue> highLimitCallback);

        /// <summary>
        /// Get alarm information for all targets
        /// </summary>
        /// <returns>All alarm information for each target, indexed by target name</returns>
        Task<Dictionary<string, IList<AlarmInfo>>> GetAlarmDataForAllTargetsAsync();

        /// <summary>
        /// Get alarm info for specific channels
        /// </summary>
        /// <param name="alarmList">Alarm channels to get alarm information for</param>
        /// <returns>Alarm information</returns>
        Task<Dictionary<string, IList<AlarmInfo>>> GetAlarmDataForChannelsAsync(string[] alarmList);
    }
}
