/*
 * Holds one alarm as a table row. Column values live in a dictionary keyed by static column
 * descriptors, and properties read or replace those entries, raise PropertyChanged, and in some
 * cases queue ColumnValueChanged on the host's gateway action collator. Each limit is kept in an
 * AlarmDataBundle that holds both the live resolved limit and a pending, user-edited limit,
 * constant flag and channel name. SetValue routes table edits into those pending properties and
 * marks the bundle changed. RegisterHandlersAsync subscribes the row to its watched channel, its
 * alarm and any channel-driven limits, and from then on OnAlarmChange and the tag callbacks push
 * runtime data in. CommitAlarmBounds sends the pending values to the alarm service,
 * ClearPendingChanges keeps or reverts them, and service failures go to OnFailureCallback instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Contracts;
using NationalInstruments.VeriStand.ScriptingAPI;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using System.Runtime.CompilerServices;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using AlarmInfo = NationalInstruments.VeriStand.ClientAPI.AlarmInfo;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// A row whose Values dictionary is the table's data. The limit columns hold AlarmDataBundle
    /// objects rather than numbers, so a cell for them sees the whole pending and resolved state of
    /// that limit.
    /// </summary>
    public class AlarmModel : RowContent, INotifyPropertyChanged, INotifyColumnValueChanged<IRowContent>
    {
        #region Private members

        /// <summary>
        /// Storage for the column data of this (row) object.
        /// </summary>
        private readonly Dictionary<IDataColumn, object> _values;

        /// <summary>
        /// Committed high-limit channel name as last reported through OnAlarmChange. The name being
        /// edited is held separately in the HighLimitColumn bundle, and ClearPendingChanges(false)
        /// copies this value back into that bundle.
        /// </summary>
        private string _highLimitChannelName;

        /// <summary>
        /// Committed flag for whether the high limit is a fixed number. RegisterHandlersAsync
        /// subscribes to HighLimitChannelName only when this is false and the name is non-empty.
        /// </summary>
        private bool _highLimitIsConstant;

        /// <summary>
        /// Indicates the delay duration on the alarm was changed when committing changes
        /// </summary>
        private bool _delayDurationChanged;

        /// <summary>
        /// The current delay duration value on the alarm (in milliseconds)
        /// </summary>
        private double _delayDuration;

        /// <summary>
        /// Committed low-limit channel name, kept apart from the pending name in the LowLimitColumn
        /// bundle so that a cancelled edit can be restored from it.
        /// </summary>
        private string _lowLimitChannelName;

        /// <summary>
        /// Committed constant flag for the low limit. When it is true, no low-limit channel is
        /// registered.
        /// </summary>
        private bool _lowLimitIsConstant;

        private AlarmMode _alarmMode;

        private string _procedureName;

        /// <summary>
        /// Fixed at construction. These are the target and alarm keys that the enable and limit
        /// calls send to the alarm service.
        /// </summary>
        private readonly string _name;

        private readonly string _target;

        /// <summary>
        /// Flag objects taken from the last AlarmInfo. UpdateLiveAlarmStatus reads the acknowledged
        /// and cleared flags and treats a null flag as inactive.
        /// </summary>
        private AlarmFlagData _acknowledgedFlag;

        private AlarmFlagData _setFlag;

        private AlarmFlagData _clearedFlag;

        private string _fullPath;
        #endregion Private members

        #region Host

        /// <summary>
        /// Composition host through which every runtime alarm and tag service lookup and every
        /// queued column notification is reached.
        /// </summary>
        public ICompositionHost Host { get; set; }

        #endregion Host

        #region Constructor

        /// <summary>
        /// Builds a placeholder row with a value for every column: empty strings, zero priority and
        /// value, fresh bundles, Disabled state, zero delay, Unacknowledged status, and
        /// PrecisionDateTime.MaxValue for the three times.
        /// </summary>
        public AlarmModel(ICompositionHost host)
        {
            Host = host;
            _values = new Dictionary<IDataColumn, object>
            {
                {NameColumn, string.Empty},
                {TargetColumn, string.Empty},
                {ChannelColumn, string.Empty},
                {PriorityColumn, (UInt32)0},
                {ChannelValueColumn, 0d},
                {LowLimitColumn, new AlarmDataBundle()},
                {HighLimitColumn, new AlarmDataBundle()},
                {AlarmStateColumn, AlarmState.Disabled},
                {DelayDurationColumn, 0d}
            };
            // No delay edit is pending yet, so HasPendingChanges depends only on the fresh
            // bundles.
            _delayDurationChanged = false;
            _values.Add(LiveAlarmStatusColumn, LiveAlarmStatus.Unacknowledged);
            // MaxValue is used here, unlike the null in the other constructor, so IsSet reports
            // these time columns as set.
            _values.Add(SetTimeColumn, PrecisionDateTime.MaxValue);
            _values.Add(ClearedTimeColumn, PrecisionDateTime.MaxValue);
            _values.Add(AcknowledgedTimeColumn, PrecisionDateTime.MaxValue);
        }

        /// <summary>
        /// Builds a row from known alarm configuration. Only the pending fields of each limit
        /// bundle are seeded, and PendingResolvedLimitValue receives the same number, so
        /// PendingResolvedHighLimit and PendingResolvedLowLimit return it before any channel
        /// reading arrives. ResolvedLimitValue is not assigned here, so HighLimit and LowLimit keep
        /// the bundle's initial value until RegisterHandlersAsync or OnAlarmChange sets them.
        /// </summary>
        public AlarmModel(
            ICompositionHost host,
            string target,
            string name,
            string fullPath,
            uint priority,
            string channelPath,
            double lowLimit,
            string lowLimitChannelName,
            bool lowLimitIsConstant,
            double highLimit,
            string highLimitChannelName,
            bool highLimitIsConstant,
            double delayDuration,
            AlarmMode alarmMode,
            string procedureName,
            AlarmState alarmState)
        {
            // Unlike the default constructor, the live status starts as Tripped.
            // UpdateLiveAlarmStatus replaces it once OnAlarmChange delivers flags.
            this._values = new Dictionary<IDataColumn, object>
            {
                {NameColumn, name},
                {TargetColumn, target},
                {ChannelColumn, channelPath},
                {PriorityColumn, priority},
                {AlarmStateColumn, alarmState},
                {DelayDurationColumn, delayDuration},
                {
                    HighLimitColumn,
                    new AlarmDataBundle
                    {
                        PendingLimitValue = highLimit,
                        PendingIsLimitConstant = highLimitIsConstant,
                        PendingLimitChannelName = highLimitChannelName,
                        PendingResolvedLimitValue = highLimit
                    }
                },
                {
                    LowLimitColumn,
                    new AlarmDataBundle
                    {
                        PendingLimitValue = lowLimit,
                        PendingIsLimitConstant = lowLimitIsConstant,
                        PendingLimitChannelName = lowLimitChannelName,
                        PendingResolvedLimitValue = lowLimit
                    }
                },
                { LiveAlarmStatusColumn, LiveAlarmStatus.Tripped}
            };
            this.Host = host;
            // The committed copies of the delay, channel names and constant flags go into fields,
            // separate from the pending copies in the dictionary, so that
            // ClearPendingChanges(false) has something to restore from.
            _delayDuration = delayDuration;
            _fullPath = fullPath;
            this._lowLimitChannelName = lowLimitChannelName;
            this._lowLimitIsConstant = lowLimitIsConstant;
            this._highLimitIsConstant = highLimitIsConstant;
            this._highLimitChannelName = highLimitChannelName;
            _alarmMode = alarmMode;
            _procedureName = procedureName;
            _target = target;
            _name = name;
            _delayDurationChanged = false;
            // Null times mean no set, cleared or acknowledged event yet. IsSet reports them as
            // unset and the time getters return null.
            _values.Add(SetTimeColumn, null);
            _values.Add(ClearedTimeColumn, null);
            _values.Add(AcknowledgedTimeColumn, null);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Updates the local state first so the view reflects the request at once, then asks the
        /// alarm service. Only Disabled to Normal and Normal to Disabled are mirrored locally. For
        /// example, enabling an alarm that is in any other state leaves AlarmState as it is, but
        /// the request is still sent.
        /// </summary>
        public void SetEnabledState(bool state)
        {
            if (state && AlarmState == AlarmState.Disabled)
            {
                AlarmState = AlarmState.Normal;
            }
            else if (!state && AlarmState == AlarmState.Normal)
            {
                AlarmState = AlarmState.Disabled;
            }

            // The task is not awaited here. Its own try/catch reports the result through
            // OnSuccessCallback or OnFailureCallback.
            SetAlarmEnabledStateAsync(state).IgnoreAwait();
        }

        /// <summary>
        /// Success reports the alarm name. An exception accepted by ShouldExceptionBeCaught is
        /// passed with the name to AlarmsErrorHandler; any other exception is not caught here.
        /// </summary>
        private async Task SetAlarmEnabledStateAsync(bool state)
        {
            try
            {
                await Host.GetRunTimeService<IAlarmService>().SetAlarmEnabledStateAsync(_target, _name, state);
                OnSuccess(_name);
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                AlarmsErrorHandler(error, _name);
            }
        }

        /// <summary>
        /// Sends the pending limits, constant flags, channel names and delay together as one
        /// AlarmInfo. Nothing is sent unless a bundle or the delay is marked changed, and both
        /// limits go out even when only one side was edited. The change markers are left set here;
        /// ClearPendingChanges resets them.
        /// </summary>
        public void CommitAlarmBounds()
        {
            if (HasPendingChanges)
            {
                // set VeriStand alarm here
                var newAlarmInfo = new ClientAPI.AlarmInfo(Name, string.Empty)
                {
                    HighLimit = PendingHighLimit,
                    HighLimitChannelName = PendingHighLimitChannelName,
                    HighLimitIsConstant = PendingHighLimitIsConstant,
                    LowLimitChannelName = PendingLowLimitChannelName,
                    LowLimit = PendingLowLimit,
                    LowLimitIsConstant = PendingLowLimitIsConstant,
                    DelayDuration = PendingDelayDuration
                };
                // Not awaited. The outcome is reported only through the success and failure
                // callbacks.
                SetAlarmLimitsAsync(newAlarmInfo).IgnoreAwait();
            }
        }

        /// <summary>
        /// The live-limit handlers OnLowLimitChannelValueChange and OnHighLimitChannelValueChange
        /// are handed to the service together with the new limits. These are the callbacks that
        /// write LowLimit and HighLimit.
        /// </summary>
        private async Task SetAlarmLimitsAsync(AlarmInfo newAlarmInfo)
        {
            try
            {
                await Host.GetRunTimeService<IAlarmService>().SetAlarmLimitsAsync(_target, _name, newAlarmInfo, OnLowLimitChannelValueChange, OnHighLimitChannelValueChange);
                OnSuccess(_name);
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                AlarmsErrorHandler(error, _name);
            }
        }

        #region INotifyColumnValueChanged

        public event EventHandler<ColumnValueChangedEventArgs<IRowContent>> ColumnValueChanged;

        /// <summary>
        /// Raises ColumnValueChanged for the specified column. This method is called when the value in the data store is changed.
        /// </summary>
        /// <param name="column">The column that has changed.</param>
        protected virtual void OnColumnValueChanged(IDataColumn column)
        {
            // The delegate is copied once, so the null check and the queued call use the same
            // subscriber list even if handlers are removed in between.
            var currentEvent = ColumnValueChanged;
            if (currentEvent != null)
            {
                // The event is not raised here. Instead it is queued on the gateway action
                // collator under a key made of this row and the column, and the handler runs when
                // the collator executes the action. With no subscribers, nothing is queued.
                Host.VeriStandRunTimeServiceProvider().GatewayActionCollator.AddAction(
                    new Tuple<AlarmModel, IDataColumn>(this, column),
                    () => { currentEvent(this, new ColumnValueChangedEventArgs<IRowContent>(this, column)); });
            }
        }

        #endregion INotifyColumnValueChanged

        /// <summary>
        /// Receives this row, the exception, and the item it concerns, which is the alarm name or a
        /// channel path. When this is unset, the invoke is skipped and the error goes nowhere.
        /// </summary>
        public Action<AlarmModel, Exception, object> OnFailureCallback { get; set; }
        /// <summary>
        /// Receives the alarm name or channel path after a successful service or tag call.
        /// </summary>
        public Action<object> OnSuccessCallback { get; set; }

        internal void AlarmsErrorHandler(Exception error, object parameter)
        {
            OnFailureCallback?.Invoke(this, error, parameter);
        }

        private void OnSuccess(object parameter)
        {
            OnSuccessCallback?.Invoke(parameter);
        }
        #endregion Methods

        #region PropertyChanged

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public string Name
        {
            get { return (String)_values[NameColumn]; }
            set
            {
                // Name is treated as fixed: debug builds assert that the new value equals the
                // current one, so the update below can only run in builds without asserts.
                Debug.Assert(Name == value);
                if (Name != value)
                {
                    _values[NameColumn] = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public string Target
        {
            get { return (String)_values[TargetColumn]; }
            set
            {
                // Unlike most setters here, Target and Priority write and notify even when the
                // value is unchanged.
                _values[TargetColumn] = value;
                OnPropertyChanged("Target");
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public uint Priority
        {
            get { return (uint)_values[PriorityColumn]; }
            set
            {
                _values[PriorityColumn] = value;
                OnPropertyChanged("Priority");
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double ChannelValue
        {
            get { return (double)_values[ChannelValueColumn]; }
            set
            {
                // Live reading of the watched channel, written by OnChannelValueChange. There is
                // no equality check, so every tag update queues a column notification.
                _values[ChannelValueColumn] = value;
                OnPropertyChanged("ChannelValue");
                OnColumnValueChanged(ChannelValueColumn);
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double HighLimit
        {
            // Reads the live resolved limit, not the pending limit that the user edits.
            get { return ((AlarmDataBundle)_values[HighLimitColumn]).ResolvedLimitValue; }
            set
            {
                if (value != ((AlarmDataBundle) _values[HighLimitColumn]).ResolvedLimitValue)
                {
                    // A copy of the current bundle, made with AlarmDataBundle's copy constructor
                    // and with ResolvedLimitValue set afresh, replaces the stored object rather
                    // than modifying it in place.
                    var newBundle = new AlarmDataBundle((AlarmDataBundle) _values[HighLimitColumn])
                    {
                        ResolvedLimitValue = value
                    };
                    _values[HighLimitColumn] = newBundle;
                    OnPropertyChanged("HighLimit");
                    OnColumnValueChanged(HighLimitColumn);
                }
            }
        }

        /// <summary>
        /// Committed channel name. Its setter also raises HighLimit because the displayed limit
        /// depends on its source. Setting it does not change any tag registration;
        /// RegisterHandlersAsync and the pending-name setters do that.
        /// </summary>
        public string HighLimitChannelName
        {
            get
            {
                return _highLimitChannelName;
            }
            set
            {
                if (value != _highLimitChannelName)
                {
                    _highLimitChannelName = value;
                    OnPropertyChanged("HighLimitChannelName");
                    OnPropertyChanged("HighLimit");
                }
            }
        }

        public bool HighLimitIsConstant
        {
            get
            {
                return _highLimitIsConstant;
            }
            set
            {
                if (value != _highLimitIsConstant)
                {
                    _highLimitIsConstant = value;
                    OnPropertyChanged("HighLimitIsConstant");
                    OnPropertyChanged("HighLimit");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double LowLimit
        {
            get { return ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue; }
            set
            {
                if (value != ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue)
                {
                    var newBundle = new AlarmDataBundle((AlarmDataBundle)_values[LowLimitColumn])
                    {
                        ResolvedLimitValue = value
                    };
                    _values[LowLimitColumn] = newBundle;
                    OnPropertyChanged("LowLimit");
                    OnColumnValueChanged(LowLimitColumn);
                }
            }
        }

        public string LowLimitChannelName
        {
            get
            {
                return _lowLimitChannelName;
            }
            set
            {
                if (value != LowLimitChannelName)
                {
                    _lowLimitChannelName = value;
                    OnPropertyChanged("LowLimitChannelName");
                    OnPropertyChanged("LowLimit");
                }
            }
        }

        public bool LowLimitIsConstant
        {
            get
            {
                return _lowLimitIsConstant;
            }
            set
            {
                if (value != _lowLimitIsConstant)
                {
                    _lowLimitIsConstant = value;
                    OnPropertyChanged("LowLimitIsConstant");
                    OnPropertyChanged("LowLimit");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double PendingResolvedHighLimit
        {
            get
            {
                // A constant pending limit returns the typed number, and a channel-driven one
                // returns the last reading from the pending channel. For example, with constant
                // true and PendingLimitValue 50 the result is 50; with constant false and a last
                // reading of 42.5 the result is 42.5.
                if(((AlarmDataBundle) _values[HighLimitColumn]).PendingIsLimitConstant)
                {
                    return ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitValue;
                }

                return ((AlarmDataBundle)_values[HighLimitColumn]).PendingResolvedLimitValue;
            }
            set
            {
                // The comparison goes through the getter, so while the pending limit is constant,
                // a reading equal to PendingLimitValue is not stored. The new bundle copies every
                // other field, including HasLimitChanged, so a channel reading never sets or
                // clears the edit marker.
                if (value != PendingResolvedHighLimit)
                {
                    _values[HighLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).ResolvedLimitValue,
                        PendingLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[HighLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged,
                        PendingResolvedLimitValue = value
                    };
                    // HasPendingChanges is not raised here because no edit marker changed.
                    OnPropertyChanged("PendingResolvedHighLimit");
                    OnColumnValueChanged(HighLimitColumn);
                }
            }
        }
        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double PendingResolvedLowLimit
        {
            get
            {
                if (((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant)
                {
                    return ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitValue;
                }

                return ((AlarmDataBundle)_values[LowLimitColumn]).PendingResolvedLimitValue;
            }
            set
            {
                // Same scheme as PendingResolvedHighLimit, applied to the low-limit bundle.
                if (value != PendingResolvedLowLimit)
                {
                    _values[LowLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue,
                        PendingLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged,
                        PendingResolvedLimitValue = value
                    };
                    OnPropertyChanged("PendingResolvedLowLimit");
                    OnColumnValueChanged(LowLimitColumn);
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double PendingHighLimit
        {
            // Pending constant high limit, typed in the table or copied in by OnAlarmChange.
            get { return ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitValue;  }
            set
            {
                // HasLimitChanged is left as it was. SetValue sets that marker before calling this
                // setter, and OnAlarmChange calls it only when nothing is pending.
                if (value != ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitValue)
                {
                    _values[HighLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[HighLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged,
                        PendingLimitValue = value
                    };
                    OnPropertyChanged("PendingHighLimit");
                    OnPropertyChanged("PendingResolvedHighLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(HighLimitColumn);
                }
            }
        }
        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public string PendingHighLimitChannelName
        {
            get { return ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitChannelName;  }
            set
            {
                // The old pending name is read from the bundle before the bundle is replaced, so
                // DoRegistrationWorkAsync unsubscribes the previous channel and subscribes the new
                // one with OnPendingHighLimitChannelValueChange. Going from an empty name to a
                // channel only registers; going from a channel to an empty name only unregisters.
                if (value != ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitChannelName)
                {
                    DoRegistrationWorkAsync(((AlarmDataBundle) _values[HighLimitColumn]).PendingLimitChannelName,
                        value, OnPendingHighLimitChannelValueChange).IgnoreAwait();
                    _values[HighLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[HighLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = value,
                        HasLimitChanged = ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged,
                        PendingLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitValue
                    };
                    OnPropertyChanged("PendingHighLimitChannelName");
                    OnPropertyChanged("PendingResolvedHighLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(HighLimitColumn);
                }
            }
        }

        /// <summary>
        /// Swaps a tag subscription that uses the same callback. Unregister and register sit in
        /// separate try blocks, so a failed unregister does not stop the new registration, and a
        /// null or empty name skips its step. Successes are reported as they happen. Failures are
        /// held and reported after the UI continuation, the unregister failure first.
        /// </summary>
        private async Task DoRegistrationWorkAsync(string oldChannel, string newChannel, Action<ITagValue> callback)
        {
            // no need to explicitly set AlarmState.ConfigurationUpdated since we recieve an UpdateNotificationReceived
            Exception unregisterError = null;
            Exception registerError = null;
            try
            {
                if (!string.IsNullOrEmpty(oldChannel))
                {
                    await Host.GetRunTimeService<ITagService>().UnregisterTagAsync(oldChannel, callback);
                    OnSuccess(oldChannel);
                }
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                unregisterError = error;
            }
            try
            {
                if (!string.IsNullOrEmpty(newChannel))
                {
                    await Host.GetRunTimeService<ITagService>().RegisterTagAsync(newChannel, callback);
                    OnSuccess(newChannel);
                }
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                registerError = error;
            }

            // Report errors on the UI thread
            await ActivityHelpers.ContinueOnUI(Host, "DoRegistrationWorkAsync");
            if (unregisterError != null)
            {
                AlarmsErrorHandler(unregisterError, oldChannel);
            }
            if (registerError != null)
            {
                AlarmsErrorHandler(registerError, newChannel);
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public bool PendingHighLimitIsConstant
        {
            get { return ((AlarmDataBundle)_values[HighLimitColumn]).PendingIsLimitConstant;  }
            set
            {
                if (value != ((AlarmDataBundle)_values[HighLimitColumn]).PendingIsLimitConstant)
                {
                    // Toggling the source moves the last pending-channel reading into
                    // PendingLimitValue. For example, with a channel reading of 42.5 and a typed
                    // constant of 50, switching to constant makes PendingLimitValue 42.5, so the
                    // constant starts at what the channel last showed.
                    _values[HighLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = value,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[HighLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged,
                        PendingLimitValue = ((AlarmDataBundle)_values[HighLimitColumn]).PendingResolvedLimitValue
                    };
                    // PendingHighLimit is announced because PendingLimitValue changed along with
                    // the flag.
                    OnPropertyChanged("PendingHighLimit");
                    OnPropertyChanged("PendingResolvedHighLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(HighLimitColumn);
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double PendingLowLimit
        {
            get { return ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitValue; }
            set
            {
                // Low-limit counterpart of PendingHighLimit, with the same copy rules.
                // HasLimitChanged is carried over unchanged.
                if (value != ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitValue)
                {
                    _values[LowLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged,
                        PendingLimitValue = value
                    };
                    OnPropertyChanged("PendingLowLimit");
                    OnPropertyChanged("PendingResolvedLowLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(LowLimitColumn);
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public string PendingLowLimitChannelName
        {
            get { return ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName; }
            set
            {
                if (value != ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName)
                {
                    // As on the high side, the subscription swap reads the old pending name before
                    // the bundle is replaced.
                    DoRegistrationWorkAsync(((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName, value,
                        OnPendingLowLimitChannelValueChange).IgnoreAwait();
                    _values[LowLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = ((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant,
                        PendingLimitChannelName = value,
                        HasLimitChanged = ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged,
                        PendingLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitValue
                    };
                    OnPropertyChanged("PendingLowLimitChannelName");
                    OnPropertyChanged("PendingResolvedLowLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(LowLimitColumn);
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public bool PendingLowLimitIsConstant
        {
            get { return ((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant; }
            set
            {
                if (value != ((AlarmDataBundle)_values[LowLimitColumn]).PendingIsLimitConstant)
                {
                    // As on the high side, PendingLimitValue takes PendingResolvedLimitValue when
                    // the source is toggled.
                    _values[LowLimitColumn] = new AlarmDataBundle
                    {
                        ResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).ResolvedLimitValue,
                        PendingResolvedLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingResolvedLimitValue,
                        PendingIsLimitConstant = value,
                        PendingLimitChannelName = ((AlarmDataBundle)_values[LowLimitColumn]).PendingLimitChannelName,
                        HasLimitChanged = ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged,
                        PendingLimitValue = ((AlarmDataBundle)_values[LowLimitColumn]).PendingResolvedLimitValue
                    };
                    OnPropertyChanged("PendingLowLimitIsConstant");
                    OnPropertyChanged("PendingResolvedLowLimit");
                    OnPropertyChanged("HasPendingChanges");
                    OnColumnValueChanged(LowLimitColumn);
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double PendingDelayDuration
        {
            get { return (double) _values[DelayDurationColumn]; }
            set
            {
                // The dictionary holds the pending delay edited in the table, while DelayDuration
                // holds the committed delay. Any difference larger than Double.Epsilon marks
                // DelayDurationChanged, which feeds HasPendingChanges. For example, 100 to 250
                // sets the marker, while 100 to 100 does nothing. Writing the original value back
                // afterwards does not clear the marker.
                if (Math.Abs(value - (double)_values[DelayDurationColumn]) > Double.Epsilon)
                {
                    DelayDurationChanged = true;
                    _values[DelayDurationColumn] = value;
                    // No ColumnValueChanged is queued for the delay column here.
                    // ClearPendingChanges queues it.
                    OnPropertyChanged("PendingDelayDuration");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public double DelayDuration
        {
            // Committed delay, written by OnAlarmChange. ClearPendingChanges(false) copies it back
            // into the delay column.
            get { return _delayDuration; }
            set
            {
                if (_delayDuration != value)
                {
                    _delayDuration = value;
                    OnPropertyChanged("DelayDuration");
                }
            }
        }

        /// <summary>
        /// HMI only indicator the delay duration on the alarm has been changed upon saving
        /// It is not persisted or updated by the configuration service
        /// </summary>
        public bool DelayDurationChanged
        {
            // This setter announces only DelayDurationChanged. HasPendingChanges is announced by
            // RefreshLimitStates and at the end of OnAlarmChange.
            get { return _delayDurationChanged; }
            set
            {
                if (_delayDurationChanged != value)
                {
                    _delayDurationChanged = value;
                    OnPropertyChanged("DelayDurationChanged");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public PrecisionDateTime? SetTime
        {
            get
            {
                // A null entry means no time. Otherwise the boxed value is unboxed to the nullable
                // type.
                return _values[SetTimeColumn] != null
                           ? (PrecisionDateTime?)_values[SetTimeColumn]
                           : null;
            }

            set
            {
                // Zero-like stamps are stored as null so that empty times show blank. These are
                // null, a PrecisionDateTime built from 0, the default value, and one equal to
                // LabVIEW time zero in UTC. UpdateAlarmFlags relies on this by passing new
                // PrecisionDateTime(0d) when a flag is missing or inactive.
                if (value == null
                    || value.Equals(new PrecisionDateTime(0d))
                    || value.Equals(default(PrecisionDateTime))
                    || value.Value.ToUniversalTime().Equals(PrecisionDateTime.FromLabViewTime(0, 0, DateTimeKind.Utc)))
                {
                    // SetValue is used because it accepts null for the three time columns while
                    // refusing null for every other column.
                    SetValue(SetTimeColumn, null);
                }
                else
                {
                    SetValue(SetTimeColumn, value);
                }

                OnPropertyChanged("SetTime");
                OnColumnValueChanged(SetTimeColumn);
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public PrecisionDateTime? ClearedTime
        {
            get
            {
                return _values[ClearedTimeColumn] != null
                           ? (PrecisionDateTime?)_values[ClearedTimeColumn]
                           : null;
            }

            set
            {
                // Same zero-to-null rule as SetTime.
                if (value == null
                    || value.Equals(new PrecisionDateTime(0d))
                    || value.Equals(default(PrecisionDateTime))
                    || value.Value.ToUniversalTime().Equals(PrecisionDateTime.FromLabViewTime(0, 0, DateTimeKind.Utc)))
                {
                    SetValue(ClearedTimeColumn, null);
                }
                else
                {
                    SetValue(ClearedTimeColumn, value);
                }

                OnPropertyChanged("ClearedTime");
                OnColumnValueChanged(ClearedTimeColumn);
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public PrecisionDateTime? AcknowledgedTime
        {
            get
            {
                return _values[AcknowledgedTimeColumn] != null
                           ? (PrecisionDateTime?)_values[AcknowledgedTimeColumn]
                           : null;
            }

            set
            {
                // Same zero-to-null rule as SetTime.
                if (value == null
                    || value.Equals(new PrecisionDateTime(0d))
                    || value.Equals(default(PrecisionDateTime))
                    || value.Value.ToUniversalTime().Equals(PrecisionDateTime.FromLabViewTime(0, 0, DateTimeKind.Utc)))
                {
                    SetValue(AcknowledgedTimeColumn, null);
                }
                else
                {
                    SetValue(AcknowledgedTimeColumn, value);
                }

                OnPropertyChanged("AcknowledgedTime");
                OnColumnValueChanged(AcknowledgedTimeColumn);
            }
        }

        /// <summary>
        /// Unlike SetFlag and ClearedFlag, this setter raises PropertyChanged on every assignment,
        /// whether or not the value changed.
        /// </summary>
        public AlarmFlagData AcknowledgedFlag
        {
            get { return _acknowledgedFlag; }
            set
            {
                _acknowledgedFlag = value;
                OnPropertyChanged("AcknowledgedFlag");
            }
        }

        public AlarmFlagData SetFlag
        {
            get { return _setFlag; }
            set
            {
                if (_setFlag != value)
                {
                    _setFlag = value;
                    OnPropertyChanged("SetFlag");
                }
            }
        }

        public AlarmFlagData ClearedFlag
        {
            get { return _clearedFlag; }
            set
            {
                if (_clearedFlag != value)
                {
                    _clearedFlag = value;
                    OnPropertyChanged("ClearedFlag");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public string ChannelPath
        {
            get { return (String)_values[ChannelColumn]; }
            set
            {
                // Assigning a new path does not move the tag subscription. That is why
                // OnAlarmChange calls ChangeRegisteredTagForAlarmAsync before assigning it.
                if (ChannelPath != value)
                {
                    _values[ChannelColumn] = value;
                    OnPropertyChanged("ChannelPath");
                }
            }
        }

        public string ProcedureName
        {
            get { return _procedureName; }
            set
            {
                if (_procedureName != value)
                {
                    _procedureName = value;
                    OnPropertyChanged("ProcedureName");
                }
            }
        }

        /// <summary>
        /// The full path of the Alarm based on it's parent Alarm group name
        /// and its name.
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    OnPropertyChanged("FullPath");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public AlarmState AlarmState
        {
            get { return (AlarmState)_values[AlarmStateColumn]; }
            set
            {
                // Only PropertyChanged is raised; no ColumnValueChanged is queued for
                // AlarmStateColumn here.
                if (AlarmState != value)
                {
                    _values[AlarmStateColumn] = value;
                    OnPropertyChanged("AlarmState");
                }
            }
        }

        [SuppressMessage("NationalInstruments.Analyzers", "NI1400:PublicPropertiesMustNotHavePublicBackingFields", Justification = "Property publishes ColumnValueChanged events")]
        public LiveAlarmStatus LiveAlarmStatus
        {
            get { return (LiveAlarmStatus)_values[LiveAlarmStatusColumn]; }
            set
            {
                // Stored through SetValue, which queues ColumnValueChanged itself, and only when
                // the status actually changes.
                if (value != LiveAlarmStatus)
                {
                    SetValue(LiveAlarmStatusColumn, value);
                    OnPropertyChanged("LiveAlarmStatus");
                    OnColumnValueChanged(LiveAlarmStatusColumn);
                }
            }
        }

        public AlarmMode AlarmMode
        {
            get { return this._alarmMode; }
            set
            {
                if (this._alarmMode != value)
                {
                    this._alarmMode = value;
                    OnPropertyChanged("AlarmMode");
                }
            }
        }

        public bool HasPendingChanges
        {
            // True when either bundle is marked edited or the delay marker is set. For example, a
            // table edit of the low limit alone makes it true. Within this class the bundle
            // markers are set by SetValue and cleared only by ClearPendingChanges.
            get { return  ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged
                || ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged
                || DelayDurationChanged; }
        }

        /// <summary>
        /// Only raises the notification, so views re-read HasPendingChanges after markers change
        /// without announcing it.
        /// </summary>
        public void RefreshLimitStates()
        {
            OnPropertyChanged("HasPendingChanges");
        }

        /// <summary>
        /// Called when our parent DataView is no longer editing a particular row
        /// </summary>
        public void ClearPendingChanges(bool commitChanges)
        {
            // Revert path. Both bundles are rebuilt from the committed limits, constant flags and
            // channel names, and the delay column is reset from DelayDuration, so the table shows
            // the live configuration again with the markers off.
            if (!commitChanges)
            {
                _values[HighLimitColumn] = new AlarmDataBundle
                {
                    ResolvedLimitValue = HighLimit,
                    PendingResolvedLimitValue = HighLimit,
                    PendingIsLimitConstant = HighLimitIsConstant,
                    PendingLimitChannelName = HighLimitChannelName,
                    HasLimitChanged = false,
                    PendingLimitValue = HighLimit
                };
                OnColumnValueChanged(HighLimitColumn);

                _values[LowLimitColumn] = new AlarmDataBundle
                {
                    ResolvedLimitValue = LowLimit,
                    PendingResolvedLimitValue = LowLimit,
                    PendingIsLimitConstant = LowLimitIsConstant,
                    PendingLimitChannelName = LowLimitChannelName,
                    HasLimitChanged = false,
                    PendingLimitValue = LowLimit
                };
                OnColumnValueChanged(LowLimitColumn);

                _values[DelayDurationColumn] = DelayDuration;
                OnColumnValueChanged(DelayDurationColumn);
            }

            // Both paths clear the markers. On commit, the pending values stay as entered and only
            // the change markers are removed.
            DelayDurationChanged = false;
            ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged = false;
            ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged = false;

            // Needed because HasLimitChanged was modified in place on the stored bundles, which
            // bypasses every setter and its notification.
            OnColumnValueChanged(HighLimitColumn);
            OnColumnValueChanged(LowLimitColumn);
            OnColumnValueChanged(DelayDurationColumn);
        }

        /// <summary>
        /// Tag callback for the watched channel. Only ConvertDataException from TagToDouble is
        /// caught and reported with the alarm name; any other exception reaches whoever invoked the
        /// callback.
        /// </summary>
        internal void OnChannelValueChange(ITagValue value)
        {
            try
            {
                ChannelValue = value.TagToDouble();
            }
            catch (Restricted.DataTypes.ConvertDataException error)
            {
                AlarmsErrorHandler(error, Name);
            }
        }

        /// <summary>
        /// Callback for the committed high-limit channel. Readings update the live HighLimit, and
        /// conversion failures are reported with the channel name.
        /// </summary>
        internal void OnHighLimitChannelValueChange(ITagValue value)
        {
            try
            {
                HighLimit = value.TagToDouble();
            }
            catch (Restricted.DataTypes.ConvertDataException error)
            {
                AlarmsErrorHandler(error, HighLimitChannelName);
            }
        }

        /// <summary>
        /// Callback for the committed low-limit channel, mirroring the high one.
        /// </summary>
        internal void OnLowLimitChannelValueChange(ITagValue value)
        {
            try
            {
                LowLimit = value.TagToDouble();
            }
            catch (Restricted.DataTypes.ConvertDataException error)
            {
                AlarmsErrorHandler(error, LowLimitChannelName);
            }
        }

        /// <summary>
        /// Callback for the pending high-limit channel registered by PendingHighLimitChannelName.
        /// Readings go only into PendingResolvedLimitValue and leave the live limit alone.
        /// </summary>
        internal void OnPendingHighLimitChannelValueChange(ITagValue value)
        {
            try
            {
                PendingResolvedHighLimit = value.TagToDouble();
            }
            catch (Restricted.DataTypes.ConvertDataException error)
            {
                AlarmsErrorHandler(error, PendingHighLimitChannelName);
            }
        }

        /// <summary>
        /// Callback for the pending low-limit channel, mirroring the high one.
        /// </summary>
        internal void OnPendingLowLimitChannelValueChange(ITagValue value)
        {
            try
            {
                PendingResolvedLowLimit = value.TagToDouble();
            }
            catch (Restricted.DataTypes.ConvertDataException error)
            {
                AlarmsErrorHandler(error, PendingLowLimitChannelName);
            }
        }
        #endregion  PropertyChanged

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously on the calling thread, unlike ColumnValueChanged, which is queued.
        /// CallerMemberName only fills in a name when none is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        #region RowContent

        /// <summary>
        /// Returns the live dictionary behind a read-only type, so readers see later updates.
        /// </summary>
        public override IReadOnlyDictionary<IDataColumn, Object> Values => _values;
        public override bool IsSet(IDataColumn column)
        {
            // TryGetValue leaves o null for a missing key, so a missing column and a null value
            // both count as unset. The time columns holding null are therefore unset.
            object o;
            _values.TryGetValue(column, out o);
            return o != null;
        }

        public override bool IsEditable(IDataColumn column)
        {
            // Only the delay and the two limit columns can be edited, and then only when the
            // column is not read-only.
            return !column.IsReadOnly && (column == DelayDurationColumn ||
                                          column == LowLimitColumn ||
                                          column == HighLimitColumn);
        }

        public override object GetValue(IDataColumn column)
        {
            // Returns null for a column this row does not hold.
            object o;
            _values.TryGetValue(column, out o);
            return o;
        }

        public override bool SetValue(IDataColumn column, object newValue)
        {
            // Convert.ChangeType uses the current culture, so text input is parsed by local number
            // and date rules. A value that cannot be converted to column.Type throws out of
            // SetValue.
            var convertedValue = newValue == null
                                     ? null
                                     : Convert.ChangeType(newValue, column.Type, System.Globalization.CultureInfo.CurrentCulture);

            // special case some columns to sentinel null if convertedValue is null
            if (convertedValue == null
                && column != AcknowledgedTimeColumn
                && column != SetTimeColumn
                && column != ClearedTimeColumn)
            {
                // Returning false refuses the edit. This happens for a null on any non-time
                // column.
                return false;
            }

            if (column == DelayDurationColumn)
            {
                // The delay goes through PendingDelayDuration so that the change marker is set.
                // The committed DelayDuration is not touched here.
                PendingDelayDuration = (double)convertedValue;
                return true;
            }

            if (column == HighLimitColumn)
            {
                var resolveBundle = (AlarmDataBundle) convertedValue;
                // The incoming bundle is compared with the pending constant flag, value and
                // channel name. An edit that repeats all three changes nothing and leaves
                // HasLimitChanged as it was.
                if (PendingHighLimitIsConstant != resolveBundle.PendingIsLimitConstant 
                    || PendingHighLimit != resolveBundle.PendingLimitValue 
                    || PendingHighLimitChannelName != resolveBundle.PendingLimitChannelName)
                    {
                    ((AlarmDataBundle)_values[HighLimitColumn]).HasLimitChanged = true; 
                    // HasLimitChanged is set on the current bundle first, and each setter below
                    // copies it into its replacement, so the marker survives. The constant flag is
                    // written before the value because toggling it overwrites PendingLimitValue
                    // with the last channel reading; the value written next restores the user's
                    // number. The name goes last, which restarts the pending-channel subscription.
                    PendingHighLimitIsConstant = resolveBundle.PendingIsLimitConstant;
                    PendingHighLimit = resolveBundle.PendingLimitValue;
                    PendingHighLimitChannelName = resolveBundle.PendingLimitChannelName;
                }
                return true;
            }

            if (column == LowLimitColumn)
            {
                // Low-limit edits follow the same order and rules as the high limit.
                var resolveBundle = (AlarmDataBundle)convertedValue;
                if (PendingLowLimitIsConstant != resolveBundle.PendingIsLimitConstant
                    || PendingLowLimit != resolveBundle.PendingLimitValue
                    || PendingLowLimitChannelName != resolveBundle.PendingLimitChannelName)
                {
                    ((AlarmDataBundle)_values[LowLimitColumn]).HasLimitChanged = true;
                    PendingLowLimitIsConstant = resolveBundle.PendingIsLimitConstant;
                    PendingLowLimit = resolveBundle.PendingLimitValue;
                    PendingLowLimitChannelName = resolveBundle.PendingLimitChannelName;
                }
                return true;
            }

            // Any other known column, including a time column set to null, is stored as converted
            // and announced. An unknown column is ignored, but the call still returns true.
            if (_values.ContainsKey(column))
            {
                _values[column] = convertedValue;
                OnColumnValueChanged(column);
            }
            return true;
        }

        #endregion RowContent

        /// <summary>
        /// Subscribes the row to runtime updates in order: the watched channel, then alarm changes,
        /// then the high and low limit channels when those limits come from named channels. Each
        /// step has its own try, so a failure is reported and the next step still runs. A missing
        /// service skips its steps, and the limit channels also need the tag service.
        /// </summary>
        public async Task RegisterHandlersAsync()
        {
            // Register channel
            var tagService = Host.GetRunTimeService<ITagService>();
            if (tagService != null)
            {
                try
                {
                    await tagService.RegisterTagAsync(ChannelPath, OnChannelValueChange);
                }
                catch (Exception error) when (error.ShouldExceptionBeCaught())
                {
                    AlarmsErrorHandler(error, ChannelPath);
                }
            }

            // Register alarm
            var alarmService = Host.GetRunTimeService<IAlarmService>();
            if (alarmService != null)
            {
                try
                {
                    await alarmService.RegisterForAlarmChangeAsync(Target, Name, OnAlarmChange);
                    OnAlarmChangeRegistrationSuccess(Name);
                }
                catch (Exception error) when (error.ShouldExceptionBeCaught())
                {
                    AlarmsErrorHandler(error, Name);
                }
            }

            // Register high limit
            if (!HighLimitIsConstant && !string.IsNullOrEmpty(HighLimitChannelName) && tagService != null)
            {
                try
                {
                    await tagService.RegisterTagAsync(HighLimitChannelName, OnHighLimitChannelValueChange);
                    // The current value is read right after subscribing, so HighLimit is filled in
                    // without waiting for the channel to change.
                    HighLimit = await VeriStandInterop.GetScalarChannelValueAsync(Host, HighLimitChannelName);
                }
                catch (Exception error) when (error.ShouldExceptionBeCaught())
                {
                    AlarmsErrorHandler(error, HighLimitChannelName);
                }
            }
            // Register low limit
            if (!LowLimitIsConstant && !string.IsNullOrEmpty(LowLimitChannelName) && tagService != null)
            {
                try
                {
                    await tagService.RegisterTagAsync(LowLimitChannelName, OnLowLimitChannelValueChange);
                    // Same immediate read for the low limit.
                    LowLimit = await VeriStandInterop.GetScalarChannelValueAsync(Host, LowLimitChannelName);
                }
                catch (Exception error) when (error.ShouldExceptionBeCaught())
                {
                    AlarmsErrorHandler(error, LowLimitChannelName);
                }
            }
        }

        /// <summary>
        /// Moves the OnChannelValueChange subscription from one path to another. As in
        /// DoRegistrationWorkAsync, a failed unregister does not stop the register, but here each
        /// error is reported as soon as it is caught, and the paths are used as given, without an
        /// empty check.
        /// </summary>
        private async Task ChangeRegisteredTagForAlarmAsync(string oldChannelPath, string newChannelPath)
        {
            try
            {
                await Host.GetRunTimeService<ITagService>().UnregisterTagAsync(oldChannelPath, OnChannelValueChange);
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                AlarmsErrorHandler(error, oldChannelPath);
            }
            try
            {
                await Host.GetRunTimeService<ITagService>().RegisterTagAsync(newChannelPath, OnChannelValueChange);
            }
            catch (Exception error) when (error.ShouldExceptionBeCaught())
            {
                AlarmsErrorHandler(error, newChannelPath);
            }
        }

        /// <summary>
        /// Handler for alarm change notifications from the alarm service. Pending fields are
        /// refreshed from the server only when nothing is pending, so an open edit is not
        /// overwritten. Live limits, flags, state, mode, priority and delay are updated on every
        /// call.
        /// </summary>
        internal void OnAlarmChange(object sender, AlarmChangeEventArgs e)
        {
            // If changes are pending, let the pending changes have priority. All other information will get updated.
            if (!HasPendingChanges)
            {
                // The constant flags come before the values because the IsConstant setters
                // overwrite PendingLimitValue. The channel names come last, and each one that
                // differs triggers a pending-channel subscription swap.
                PendingDelayDuration = e.AlarmInfo.DelayDuration;
                PendingLowLimitIsConstant = e.AlarmInfo.LowLimitIsConstant;
                PendingHighLimitIsConstant = e.AlarmInfo.HighLimitIsConstant;
                PendingLowLimit = e.AlarmInfo.LowLimit;
                PendingHighLimit = e.AlarmInfo.HighLimit;
                PendingLowLimitChannelName = e.AlarmInfo.LowLimitChannelName;
                PendingHighLimitChannelName = e.AlarmInfo.HighLimitChannelName;
            }

            if ((e.Flag == AlarmFlag.ConfigUpdate) && (ChannelPath != e.AlarmInfo.WatchChannel))
            {
                // The subscription is moved first, while ChannelPath still holds the old path to
                // pass as the argument, and only then is the property updated.
                ChangeRegisteredTagForAlarmAsync(ChannelPath, e.AlarmInfo.WatchChannel).IgnoreAwait();
                ChannelPath = e.AlarmInfo.WatchChannel;
            }

            // Live limits come straight from AlarmInfo. For channel-driven limits, the registered
            // channel callbacks keep overwriting them afterwards.
            LowLimit = e.AlarmInfo.LowLimit;
            HighLimit = e.AlarmInfo.HighLimit;

            // Flags must be updated before UpdateLiveAlarmStatus below, which reads them.
            UpdateAlarmFlags(e.AlarmInfo);

            LowLimitChannelName = e.AlarmInfo.LowLimitChannelName;
            LowLimitIsConstant = e.AlarmInfo.LowLimitIsConstant;

            HighLimitIsConstant = e.AlarmInfo.HighLimitIsConstant;
            HighLimitChannelName = e.AlarmInfo.HighLimitChannelName;

            AlarmState = e.AlarmInfo.State;
            AlarmMode = e.AlarmInfo.Mode;

            Priority = e.AlarmInfo.PriorityNumber;
            DelayDuration = e.AlarmInfo.DelayDuration;

            // Update the LiveAlarmStatusColumn based on the Alarm flags
            UpdateLiveAlarmStatus();

            // Announced at the end because not every pending setter above raises it, and the delay
            // marker's setter never does.
            OnPropertyChanged("HasPendingChanges");
        }

        /// <summary>
        /// Acknowledged takes priority over cleared, and cleared over tripped, with null flags
        /// counting as inactive. For example, acknowledged and cleared both active gives
        /// Acknowledged, only cleared active gives Unacknowledged, and neither active gives
        /// Tripped.
        /// </summary>
        internal void UpdateLiveAlarmStatus()
        {
            if (AcknowledgedFlag != null && AcknowledgedFlag.IsActive)
            {
                LiveAlarmStatus =  LiveAlarmStatus.Acknowledged;
            }
            else if (ClearedFlag != null && ClearedFlag.IsActive)
            {
                LiveAlarmStatus = LiveAlarmStatus.Unacknowledged;
            }
            else
            {
                LiveAlarmStatus = LiveAlarmStatus.Tripped;
            }
        }

        /// <summary>
        /// SetTime takes the set flag's time whenever that flag exists, while the cleared and
        /// acknowledged times also need their flag to be active. Otherwise a zero time is passed,
        /// which the time setters store as null. For example, a cleared flag that is present but
        /// inactive leaves ClearedTime null.
        /// </summary>
        internal void UpdateAlarmFlags(AlarmInfo newAlarmInfo)
        {
            SetFlag = newAlarmInfo.SetFlag;
            SetTime = newAlarmInfo.SetFlag == null
                            ? new PrecisionDateTime(0d)
                            : new PrecisionDateTime(newAlarmInfo.SetFlag.AbsoluteTime);

            ClearedFlag = newAlarmInfo.ClearedFlag;
            ClearedTime = newAlarmInfo.ClearedFlag != null && newAlarmInfo.ClearedFlag.IsActive
                                ? new PrecisionDateTime(newAlarmInfo.ClearedFlag.AbsoluteTime)
                                : new PrecisionDateTime(0d);

            AcknowledgedFlag = newAlarmInfo.AcknowledgeFlag;
            AcknowledgedTime = newAlarmInfo.AcknowledgeFlag != null && newAlarmInfo.AcknowledgeFlag.IsActive
                                    ? new PrecisionDateTime(newAlarmInfo.AcknowledgeFlag.AbsoluteTime)
                                    : new PrecisionDateTime(0d);
        }

        internal void OnAlarmChangeRegistrationSuccess(string parameter)
        {
        }

        #region Columns

        /// <summary>
        /// Static column descriptors shared by all rows. They are the dictionary keys and the
        /// objects compared against in IsEditable, SetValue and the constructors.
        /// </summary>
        public static readonly ChannelDataColumn NameColumn = new ChannelDataColumn(
            XName.Get("Name", "http://www.ni.com/VeriStand"),
            LocalizedStrings.NameColumnName, typeof(string), true, false);

        public static readonly ChannelDataColumn TargetColumn = new ChannelDataColumn(
            XName.Get("Target", "http://www.ni.com/VeriStand"),
            LocalizedStrings.TargetColumnName, typeof(string), true, false);

        public static readonly ChannelDataColumn ChannelColumn = new ChannelDataColumn(
            XName.Get("Channel", "http://www.ni.com/VeriStand"),
            LocalizedStrings.ChannelColumnName, typeof(string), true, false);

        public static readonly ChannelDataColumn PriorityColumn = new ChannelDataColumn(
            XName.Get("Priority", "http://www.ni.com/VeriStand"),
            LocalizedStrings.PriorityColumnName, typeof(uint), true, true);

        public static readonly ChannelDataColumn ChannelValueColumn = new ChannelDataColumn(
            XName.Get("Value", "http://www.ni.com/VeriStand"),
            LocalizedStrings.ValueColumnName, typeof(double), true, true);

        /// <summary>
        /// The limit columns take AlarmDataBundle as their type, so SetValue expects a whole bundle
        /// for them, not a number.
        /// </summary>
        public static readonly ChannelDataColumn HighLimitColumn = new ChannelDataColumn(
            XName.Get("HighLimit", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmHighLimit, typeof(AlarmDataBundle), false, true);

        public static readonly ChannelDataColumn LowLimitColumn = new ChannelDataColumn(
            XName.Get("LowLimit", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmLowLimit, typeof(AlarmDataBundle), false, true);

        public static readonly ChannelDataColumn AlarmStateColumn = new ChannelDataColumn(
            XName.Get("AlarmState", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmState, typeof(AlarmState), true, true);

        public static readonly ChannelDataColumn SetTimeColumn = new ChannelDataColumn(
            XName.Get("SetTime", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmSetTime, typeof(PrecisionDateTime), true, true);

        public static readonly ChannelDataColumn ClearedTimeColumn = new ChannelDataColumn(
            XName.Get("ClearedTime", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmClearedTime, typeof(PrecisionDateTime), true, true);

        public static readonly ChannelDataColumn AcknowledgedTimeColumn = new ChannelDataColumn(
            XName.Get("AcknowledgedTime", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmAcknowledgedTime, typeof(PrecisionDateTime), true, true);

        /// <summary>
        /// The delay column holds the pending delay, which SetValue routes through
        /// PendingDelayDuration.
        /// </summary>
        public static readonly ChannelDataColumn DelayDurationColumn = new ChannelDataColumn(
            XName.Get("DelayDuration", "http://www.ni.com/VeriStand"),
            NationalInstruments.VeriStand.Resources.LocalizedStrings.AlarmDelayDuration, typeof(double), false, true);

        /// <summary>
        /// A read-only column that uses a LiveAlarmStatus object to reflect alarm state in the view.
        /// </summary>
        public static readonly ChannelDataColumn LiveAlarmStatusColumn = new ChannelDataColumn(
            XName.Get("LiveAlarmStatus", "http://www.ni.com/VeriStand"),
            String.Empty, typeof(LiveAlarmStatus), true, true);

        #endregion Columns
    }
}
