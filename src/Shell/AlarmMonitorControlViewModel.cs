/*
 * Builds and maintains three alarm tables for the monitor tool: every alarm, the alarms now
 * active, and the alarms that have been reset, all fed by the runtime alarm service. On
 * construction (when a gateway is already running) or in OnConnectedAsync, RegisterForAlarmsAsync
 * pulls alarm data for every target, wraps each entry in an AlarmModel, adds it to AllAlarms, and
 * adds active or unacknowledged ones to ActiveAlarms. Trigger events then copy matching models
 * into ActiveAlarms, and reset events add a new snapshot model to AlarmsHistory and drop the
 * active row. Commands act on the rows selected in the DataViewer found under the proxied control,
 * and most of their CanExecute checks also require a running gateway connection.
 * OnDisconnectingAsync unregisters every handler and empties all three sources through queued UI
 * updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives.Tables;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// View Model class for Alarm Monitor control.
    /// </summary>
    public sealed class AlarmMonitorControlViewModel : ToolViewModel, IDataEngineStateChangeObserver
    {
        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// The SelectedChannel property name.
        /// </summary>
        public const string SelectedChannelPropertyName = "SelectedChannel";

        /// <summary>
        /// Each table view model wraps one of the content sources below; GetItemCount and GetRowAt
        /// compare the view model they receive against these fields by reference to decide which
        /// source supplies rows.
        /// </summary>
        private readonly SctViewModel _activeAlarmsViewModel;
        private readonly SctViewModel _allAlarmsViewModel;
        private readonly SctViewModel _alarmsHistoryViewModel;
        /// <summary>
        /// AllAlarms rows are the live AlarmModel instances. ActiveAlarms holds references to some
        /// of those same instances. AlarmsHistory holds separate models built at reset time.
        /// </summary>
        private readonly ContentDataSource _activeAlarmsSource;
        private readonly ContentDataSource _allAlarmsSource;
        private readonly ContentDataSource _alarmsHistorySource;

        // Because we derive from ToolViewModel, we don't have a .Window anymore. We have to hang onto
        // our proxied element to properly implement some of our commands (those which operate on selection state
        // within the tool).
        private readonly AlarmMonitorControl _proxiedElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmMonitorControlViewModel"/> class.
        /// </summary>
        /// <param name="host">The host for the composite application.</param>
        /// <param name="view">The tool entry for this tool.</param>
        /// <param name="editSite">The tool window's edit site.</param>
        public AlarmMonitorControlViewModel(ICompositionHost host, AlarmMonitorControl view, ToolWindowEditSite editSite)
        {
            // Host is set before the registration calls below because they and every later handler
            // reach the runtime services through this property.
            Host = host;
            EditSite = editSite;
            _proxiedElement = view;

            // register this tool for data engine state changes.
            host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);

            // Create our DataSource
            _activeAlarmsSource = new ContentDataSource();
            // Columns are added in display order, and a blank descriptor follows the data columns,
            // as in the other two tables.
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.LiveAlarmStatusColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.NameColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.TargetColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ChannelColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ChannelValueColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.LowLimitColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.HighLimitColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.SetTimeColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ClearedTimeColumn));
            _activeAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.AcknowledgedTimeColumn));
            _activeAlarmsSource.AllColumns.Add(DataColumn.BlankDataColumnDescriptor);
            _activeAlarmsViewModel = new VeriStandTableViewModel(_activeAlarmsSource);

            // History rows are built in AlarmResetHandler and never register for channel updates,
            // so this table has no live status, value or limit columns, only identity, priority
            // and the three timestamps.
            _alarmsHistorySource = new ContentDataSource();
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.NameColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.TargetColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ChannelColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.PriorityColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.SetTimeColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ClearedTimeColumn));
            _alarmsHistorySource.AllColumns.Add(new ColumnDescriptor(AlarmModel.AcknowledgedTimeColumn));
            _alarmsHistorySource.AllColumns.Add(DataColumn.BlankDataColumnDescriptor);
            _alarmsHistoryViewModel = new VeriStandTableViewModel(_alarmsHistorySource);

            // The all-alarms table shows configuration (limits, delay) and state rather than the
            // set, cleared and acknowledged times.
            _allAlarmsSource = new ContentDataSource();
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.NameColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.TargetColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ChannelColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.PriorityColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.ChannelValueColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.LowLimitColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.HighLimitColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.DelayDurationColumn));
            _allAlarmsSource.AllColumns.Add(new ColumnDescriptor(AlarmModel.AlarmStateColumn));
            _allAlarmsSource.AllColumns.Add(DataColumn.BlankDataColumnDescriptor);
            _allAlarmsViewModel = new VeriStandTableViewModel(_allAlarmsSource);

            // Loading happens here only if a running gateway is already connected; otherwise the
            // same loading and event registration run later in OnConnectedAsync.
            if (host.IsConnectedToRunningGateway())
            {
                // A constructor cannot await, so loading is started and not awaited; failures of
                // the data request are reported inside RegisterForAlarmsAsync as a top-level
                // error.
                RegisterForAlarmsAsync().IgnoreAwait();
                host.GetRunTimeService<IAlarmService>().RegisterForAlarmTriggerEventAsync(AlarmTriggeredHandler).IgnoreAwait();
                host.GetRunTimeService<IAlarmService>().RegisterForResetAlarmEventAsync(AlarmResetHandler).IgnoreAwait();
            }

            // Each command pairs an execute method with its predicate; Apply and Undo share
            // CanExecutePendingChangesAction, so both enable and disable together.
            AcknowledgeAlarmCommand = new ShellRelayCommand(ExecuteAcknowledgeAlarm, CanExecuteAcknowledgeAlarm);
            UnacknowledgeAlarmCommand = new ShellRelayCommand(ExecuteUnacknowledgeAlarm, CanExecuteUnacknowledgeAlarm);
            EnableAlarmCommand = new ShellRelayCommand(ExecuteEnableAlarm, CanExecuteEnableAlarm);
            DisableAlarmCommand = new ShellRelayCommand(ExecuteDisableAlarm, CanExecuteDisableAlarm);
            ApplyPendingAlarmEditsCommand = new ShellRelayCommand(ExecuteCommitAlarmEdits, CanExecutePendingChangesAction);
            UndoPendingAlarmEditsCommand = new ShellRelayCommand(ExecuteUndoPendingAlarmChanges, CanExecutePendingChangesAction);
            ExportAlarmHistoryCommand = new ShellRelayCommand(ExecuteExportAlarmsHistory, CanExecuteExportAlarmsHistory);
        }

        /// <summary>
        /// True when at least one row of AllAlarms has pending edits and a gateway is connected;
        /// the cast relies on AllAlarms being filled only with AlarmModel instances, as
        /// RegisterForAlarmsAsync does.
        /// </summary>
        private bool CanExecutePendingChangesAction(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return AllAlarms.Any(alarm => ((AlarmModel)alarm).HasPendingChanges) && CanExecuteRequiresGatewayConnection();
        }

        private async Task RegisterForAlarmsAsync()
        {
            // Starts as an empty dictionary so that if the service call throws, the error is
            // reported and both loops below simply run zero times.
            var alarmDictionary = new Dictionary<string, IList<AlarmInfo>>();
            try
            {
                alarmDictionary = await Host.GetRunTimeService<IAlarmService>().GetAlarmDataForAllTargetsAsync();
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                TopLevelErrorHandler(e, null);
            }

            foreach (var alarm in alarmDictionary)
            {
                foreach (var alarmInfo in alarm.Value)
                {
                    var info = alarmInfo;
                    var alarmName = info.FullName;
                    var watchChannel = info.WatchChannel;
                    var lowLimit = info.LowLimit;
                    var lowLimitChannelName = info.LowLimitChannelName;
                    var lowLimitIsConstant = info.LowLimitIsConstant;
                    var highLimit = info.HighLimit;
                    var highLimitChannelName = info.HighLimitChannelName;
                    var highLimitIsConstant = info.HighLimitIsConstant;
                    var dalay = info.DelayDuration;
                    var mode = info.Mode;
                    var procedureName = info.ProcedureName;
                    var state = info.State;
                    var temporalAlarm = alarm;

                    // The dictionary key is passed as the alarm's target, which
                    // AlarmTriggeredHandler later compares against the event sender.
                    var alarmModel = new AlarmModel(Host, temporalAlarm.Key, info.Name, alarmName, info.PriorityNumber, watchChannel, lowLimit,
                            lowLimitChannelName, lowLimitIsConstant, highLimit, highLimitChannelName, highLimitIsConstant, dalay, mode, procedureName, state)
                        {
                            OnFailureCallback = AllAlarmsErrorHandler
                        };

                    // The model is added to AllAlarms before its flags, status and handlers are
                    // set up, so the row already exists when ColumnValueChanged fires or when
                    // AllAlarmsErrorHandler looks it up by index; a model not yet in AllAlarms
                    // would have its errors reported only at top level.
                    Host.InvokeIfNecessary(() => { AllAlarms.Add(alarmModel); }, nameof(RegisterForAlarmsAsync));

                    alarmModel.UpdateAlarmFlags(info);
                    alarmModel.UpdateLiveAlarmStatus();
                    // This subscription is removed again in OnDisconnectingAsync; it forwards
                    // every column change of this model to all three sources.
                    alarmModel.ColumnValueChanged += AlarmsOnColumnValueChanged;
                    // Awaited inside the loop, so handler registration proceeds one alarm at a
                    // time in dictionary order.
                    await alarmModel.RegisterHandlersAsync();

                    // Only alarms loaded in the Active or Unacknowledged state start in the active
                    // table; alarms that trigger later arrive through AlarmTriggeredHandler.
                    if (alarmModel.AlarmState == AlarmState.Active || alarmModel.AlarmState == AlarmState.Unacknowledged)
                    {
                        // Queued at screen-update priority rather than run inline, so the active
                        // row may appear slightly after the model was added to AllAlarms.
                        Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => { ActiveAlarms.Add(alarmModel); }, nameof(RegisterForAlarmsAsync));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the bindable collection for the active Alarms.
        /// </summary>
        public SctViewModel ActiveAlarmsViewModel => _activeAlarmsViewModel;

        /// <summary>
        /// Gets the bindable collection for the alarm History.
        /// </summary>
        public SctViewModel AlarmsHistoryViewModel => _alarmsHistoryViewModel;

        /// <summary>
        /// Gets the bindable collection for the all alarms.
        /// </summary>
        public SctViewModel AllAlarmsViewModel => _allAlarmsViewModel;

        /// <summary>
        /// Export is offered only when a DataViewer is found under the proxied control and it shows
        /// at least one row in its viewport.
        /// </summary>
        private bool CanExecuteExportAlarmsHistory(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            return dataViewer != null && dataViewer.RowsInViewport.Any();
        }

        /// <summary>
        /// Returns true when at least one selected row holds an AlarmModel in the Disabled state
        /// and a gateway is connected; rows whose content is not an AlarmModel become null through
        /// the as-cast and are skipped.
        /// </summary>
        private bool CanExecuteEnableAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            if (dataViewer == null || !dataViewer.SelectedItems.Any())
            {
                return false;
            }

            var alarms = dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>().Select(tableItem => tableItem.RowContent as AlarmModel);
            var onlyDisabled = alarms.Any(alarmModel => alarmModel != null && alarmModel.AlarmState == AlarmState.Disabled);
            return onlyDisabled && CanExecuteRequiresGatewayConnection();
        }

        /// <summary>
        /// Returns true when at least one selected alarm is in any state other than Disabled and a
        /// gateway is connected.
        /// </summary>
        private bool CanExecuteDisableAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            if (dataViewer == null || !dataViewer.SelectedItems.Any())
            {
                return false;
            }

            var alarms = dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>().Select(tableItem => tableItem.RowContent as AlarmModel);
            var enabledOnly = alarms.Any(alarmModel => alarmModel.AlarmState != AlarmState.Disabled);
            return enabledOnly && CanExecuteRequiresGatewayConnection();
        }

        /// <summary>
        /// Shared by the command predicates so they all use the same connection test.
        /// </summary>
        private bool CanExecuteRequiresGatewayConnection()
        {
            return Host.IsConnectedToRunningGateway();
        }

        /// <summary>
        /// CommitPendingChanges runs first so an edit still sitting in a focused numeric box is
        /// finished before ClearPendingChanges is called with false on every alarm; the apply path
        /// below passes true instead.
        /// </summary>
        private void ExecuteUndoPendingAlarmChanges(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            CommitPendingChanges();
            foreach (var alarm in AllAlarms)
            {
                ((AlarmModel)alarm).ClearPendingChanges(false);
            }
        }

        /// <summary>
        /// Each alarm first commits its bounds and then clears pending changes with true; the order
        /// matters because clearing first would leave nothing to commit.
        /// </summary>
        private void ExecuteCommitAlarmEdits(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            CommitPendingChanges();
            foreach (var alarm in AllAlarms)
            {
                ((AlarmModel)alarm).CommitAlarmBounds();
                ((AlarmModel)alarm).ClearPendingChanges(true);
            }
        }

        /// <summary>
        /// Acts only when keyboard focus is in a TextBox inside both a NumericTextBoxDouble and an
        /// AlarmMonitorControl; it then clears keyboard focus and collapses that numeric editor.
        /// </summary>
        private static void CommitPendingChanges()
        {
            // If the focus is inside one of the textboxes, then we need to commit any pending changes.
            var focusedTextBox = Keyboard.FocusedElement as TextBox;
            // No focused TextBox means no inline edit is in progress, so there is nothing to
            // finish.
            if (focusedTextBox == null)
            {
                return;
            }

            var alarmMonitor = focusedTextBox.FindAncestorOfType<AlarmMonitorControl>();
            var numericTextBox = focusedTextBox.FindAncestorOfType<NumericTextBoxDouble>();
            // Focus in a text box outside the alarm monitor, or in one that is not part of a
            // numeric editor, is left alone.
            if (alarmMonitor == null || numericTextBox == null)
            {
                return;
            }

            Keyboard.ClearFocus();
            numericTextBox.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The sender is cast to a string and used as the target name. An alarm is queued into
        /// ActiveAlarms only when no active row matches both name and target. Example: a trigger
        /// for alarm A from target T1 while ActiveAlarms holds A from T2 passes the check, because
        /// the targets differ, and the T1 model is added.
        /// </summary>
        private void AlarmTriggeredHandler(object sender, AlarmTriggerEventArgs alarmTriggerEventArgs)
        {
            if (ActiveAlarms.All(a => ((AlarmModel)a).Name != alarmTriggerEventArgs.alarmName || ((AlarmModel)a).Target != (string)sender))
            {
                var alarm = (AlarmModel)AllAlarms.FirstOrDefault(a => ((AlarmModel)a).Name == alarmTriggerEventArgs.alarmName && ((AlarmModel)a).Target == (string)sender);
                // If AllAlarms has no model with this name and target, the event is ignored.
                if (alarm != null)
                {
                    Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => { ActiveAlarms.Add(alarm); }, nameof(AlarmTriggeredHandler));
                }
            }
        }

        /// <summary>
        /// Matches the live model by Name and FullPath. When one is found, the snapshot takes its
        /// channel path and limit channel names; otherwise those values come from the event's
        /// AlarmInfo. All other fields always come from the event.
        /// </summary>
        private void AlarmResetHandler(object sender, AlarmChangeEventArgs alarmResetEventArgs)
        {
            var referenceAlarm = (AlarmModel)AllAlarms.FirstOrDefault(alarm => (((AlarmModel)alarm).Name == alarmResetEventArgs.AlarmName && ((AlarmModel)alarm).FullPath == alarmResetEventArgs.Path));
            var alarmInfo = alarmResetEventArgs.AlarmInfo;
            var target = alarmResetEventArgs.Target;
            var alarmModel = new AlarmModel(Host, target, alarmInfo.Name, alarmInfo.FullName, alarmInfo.PriorityNumber, referenceAlarm == null ? alarmInfo.WatchChannel : referenceAlarm.ChannelPath, alarmInfo.LowLimit,
                referenceAlarm == null ? alarmInfo.LowLimitChannelName : referenceAlarm.LowLimitChannelName, alarmInfo.LowLimitIsConstant, alarmInfo.HighLimit, referenceAlarm == null ? alarmInfo.HighLimitChannelName : referenceAlarm.HighLimitChannelName,
                alarmInfo.HighLimitIsConstant, alarmInfo.DelayDuration, alarmInfo.Mode, alarmInfo.ProcedureName, alarmInfo.State)
            {
                OnFailureCallback = AllAlarmsErrorHandler
            };
            // Flags are set before the snapshot is queued, so the history row shows the event's
            // flags when it first appears.
            alarmModel.UpdateAlarmFlags(alarmInfo);
            // One queued action adds the history snapshot, removes every active row with the same
            // Name and FullPath, and requeries commands because removing selected rows can change
            // what the predicates return.
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => {
                AlarmsHistory.Add(alarmModel);
                ActiveAlarms.RemoveWhere(alarm => ((AlarmModel)alarm).Name == alarmResetEventArgs.AlarmName && ((AlarmModel)alarm).FullPath == alarmResetEventArgs.Path);
                CommandManager.InvalidateRequerySuggested();
            }, nameof(AlarmResetHandler));
        }

        /// <summary>
        /// Returns true when at least one selected alarm has live status Acknowledged and a gateway
        /// is connected.
        /// </summary>
        private bool CanExecuteUnacknowledgeAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            if (dataViewer == null || !dataViewer.SelectedItems.Any())
            {
                return false;
            }

            var alarms = dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>().Select(tableItem => tableItem.RowContent as AlarmModel);
            var onlyAcknowledged = alarms.Any(alarmModel => alarmModel != null && alarmModel.LiveAlarmStatus == LiveAlarmStatus.Acknowledged);
            return onlyAcknowledged && CanExecuteRequiresGatewayConnection();
        }

        /// <summary>
        /// Sends one unacknowledge request per selected AlarmModel, identified by FullPath;
        /// requests are not awaited, so each reports its own failure.
        /// </summary>
        private void ExecuteUnacknowledgeAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            var model =
                dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>()
                    .Select(tableItem => tableItem.RowContent)
                    .OfType<AlarmModel>();

            foreach (var alarm in model)
            {
                UnacknowledgeAlarmAsync(alarm.FullPath).IgnoreAwait();
            }
        }

        /// <summary>
        /// A failure here is reported as a top-level error rather than on the alarm's row, because
        /// only the path is passed in.
        /// </summary>
        private async Task UnacknowledgeAlarmAsync(string alarm)
        {
            try
            {
                await Host.GetRunTimeService<IAlarmService>().UnacknowledgeAlarmAsync(alarm);
                OnSuccess(null);
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                TopLevelErrorHandler(e, null);
            }
        }

        /// <summary>
        /// Returns true when at least one selected alarm has a live status other than Acknowledged
        /// and a gateway is connected.
        /// </summary>
        private bool CanExecuteAcknowledgeAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            if (dataViewer == null || !dataViewer.SelectedItems.Any())
            {
                return false;
            }

            var alarms = dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>().Select(tableItem => tableItem.RowContent as AlarmModel);
            var onlyUnAcknowledged = alarms.Any(alarmModel => alarmModel != null && alarmModel.LiveAlarmStatus != LiveAlarmStatus.Acknowledged);
            return onlyUnAcknowledged && CanExecuteRequiresGatewayConnection();
        }

        /// <summary>
        /// Same pattern as unacknowledge: one request per selected AlarmModel, each started without
        /// awaiting.
        /// </summary>
        private void ExecuteAcknowledgeAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            var model =
                dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>()
                    .Select(tableItem => tableItem.RowContent)
                    .OfType<AlarmModel>();

            foreach (var alarm in model)
            {
                AcknowledgeAlarmAsync(alarm.FullPath).IgnoreAwait();
            }
        }

        /// <summary>
        /// Like UnacknowledgeAlarmAsync, errors go to the top-level error area.
        /// </summary>
        private async Task AcknowledgeAlarmAsync(string alarm)
        {
            try
            {
                await Host.GetRunTimeService<IAlarmService>().AcknowledgeAlarmAsync(alarm);
                OnSuccess(null);
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                TopLevelErrorHandler(e, null);
            }
        }

        /// <summary>
        /// Requerying afterwards lets the enable and disable predicates reflect the new states.
        /// </summary>
        private void ExecuteEnableAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            SetAlarmState(true);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Passes state to SetEnabledState on each selected AlarmModel; true enables and false
        /// disables. Rows that are not AlarmModel are filtered out by OfType.
        /// </summary>
        private void SetAlarmState(bool state)
        {
            var dataViewer = _proxiedElement.FindVisualChild<DataViewer>();
            var model =

                dataViewer.SelectedItems.OfType<SctRowViewModel<IRowContent>>()
                    .Select(tableItem => tableItem.RowContent)
                    .OfType<AlarmModel>();

            foreach (var alarm in model)
            {
                alarm.SetEnabledState(state);
            }
        }

        /// <summary>
        /// Mirrors ExecuteEnableAlarm with state false.
        /// </summary>
        private void ExecuteDisableAlarm(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            SetAlarmState(false);
            CommandManager.InvalidateRequerySuggested();
        }

        private void ExecuteExportAlarmsHistory(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Only .txt is offered. CheckPathExists makes the dialog reject folders that do not
            // exist, while a new file name is accepted.
            var saveFileDialog = new SaveFileDialog
            {
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt",
            };

            // ShowDialog returns a nullable bool, so only an explicit true (the user confirmed)
            // leads to writing.
            if (saveFileDialog.ShowDialog() == true)
            {
                ExportAlarmsHistory(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// Writes one tab-separated line per history row: name, channel path, priority, set time,
        /// cleared time, acknowledged time. A time equal to the default PrecisionDateTime becomes
        /// an empty field; for an alarm never acknowledged, the line ends with a tab followed by
        /// nothing. StreamWriter opened with only a path overwrites an existing file.
        /// </summary>
        internal void ExportAlarmsHistory(string filePath)
        {
            using (var sw = new StreamWriter(filePath))
            {
                foreach (var alarmModel in AlarmsHistory)
                {
                    var setTime = ((AlarmModel)alarmModel).SetTime != default(PrecisionDateTime)
                        ? ((AlarmModel)alarmModel).SetTime.ToString()
                        : string.Empty;
                    var clearedTime = ((AlarmModel)alarmModel).ClearedTime != default(PrecisionDateTime)
                        ? ((AlarmModel)alarmModel).ClearedTime.ToString()
                        : string.Empty;
                    var acknowledgedTime = ((AlarmModel)alarmModel).AcknowledgedTime != default(PrecisionDateTime)
                        ? ((AlarmModel)alarmModel).AcknowledgedTime.ToString()
                        : string.Empty;
                    sw.WriteLine($"{((AlarmModel)alarmModel).Name}\t{((AlarmModel)alarmModel).ChannelPath}\t{((AlarmModel)alarmModel).Priority}\t{setTime}\t{clearedTime}\t{acknowledgedTime}");
                }
            }
        }

        /// <summary>
        /// Gets the number of items in the given table view model.
        /// </summary>
        /// <param name="tableViewModel">The table view model to count.</param>
        /// <returns>The item count, or zero if not known.</returns>
        public override int GetItemCount(SctViewModel tableViewModel)
        {
            // Chooses the source by reference identity; a view model that is none of the three
            // gets a count of zero.
            if (ReferenceEquals(tableViewModel, _allAlarmsViewModel))
            {
                return AllAlarms.Count;
            }

            if (ReferenceEquals(tableViewModel, _alarmsHistoryViewModel))
            {
                return AlarmsHistory.Count;
            }

            if (ReferenceEquals(tableViewModel, _activeAlarmsViewModel))
            {
                return ActiveAlarms.Count;
            }

            return 0;
        }

        /// <summary>
        /// Gets the item at a given zero-based index.  If the item is not available because it is
        /// still loading, return null and the GetItemCount method will be called again shortly.
        /// </summary>
        /// <param name="tableViewModel">The data associated with a (possibly different) the table view model, indicated its source.</param>
        /// <param name="index">The zero-based index of the item to retrieve.</param>
        /// <returns>The content of the requested row.</returns>
        protected override IRowContent GetRowAt(SctViewModel tableViewModel, int index)
        {
            // Uses the same reference checks as GetItemCount and forwards the index to the
            // matching source; an unknown view model yields null.
            if (ReferenceEquals(tableViewModel, _allAlarmsViewModel))
            {
                return AllAlarms[index];
            }

            if (ReferenceEquals(tableViewModel, _alarmsHistoryViewModel))
            {
                return AlarmsHistory[index];
            }

            if (ReferenceEquals(tableViewModel, _activeAlarmsViewModel))
            {
                return ActiveAlarms[index];
            }

            return null;
        }

        /// <summary>
        /// Retrieves the root SctViewModel; the one used to initialize the control.
        /// This allows the error popups to work relative to the whole control, rather than the active child.
        /// </summary>
        protected override SctViewModel TableViewModel => _allAlarmsViewModel;

        /// <summary>
        /// Gets and sets the host object.
        /// </summary>
        public override ICompositionHost Host { get; set; }

        /// <summary>
        /// Gets the content data source for the Active Alarms table.
        /// </summary>
        public ContentDataSource ActiveAlarms => _activeAlarmsSource;

        /// <summary>
        /// Gets the content data source for the Alarm History table.
        /// </summary>
        public ContentDataSource AlarmsHistory => _alarmsHistorySource;

        /// <summary>
        /// Gets the content data source for the All Alarms table.
        /// </summary>
        public ContentDataSource AllAlarms => _allAlarmsSource;

        /// <summary>
        /// Gets the acknowledge alarm command.
        /// </summary>
        public ICommandEx AcknowledgeAlarmCommand { get; private set; }

        /// <summary>
        /// Gets the unacknowledge alarm command.
        /// </summary>
        public ICommandEx UnacknowledgeAlarmCommand { get; private set; }

        /// <summary>
        /// Gets the enable alarm command.
        /// </summary>
        public ICommandEx EnableAlarmCommand { get; private set; }

        /// <summary>
        /// Gets the disable alarm command.
        /// </summary>
        public ICommandEx DisableAlarmCommand { get; private set; }

        /// <summary>
        /// Gets the apply pending edits command.
        /// </summary>
        public ICommandEx ApplyPendingAlarmEditsCommand { get; private set; }

        /// <summary>
        /// Gets the cancel pending edits command.
        /// </summary>
        public ICommandEx UndoPendingAlarmEditsCommand { get; private set; }

        /// <summary>
        /// Gets the export alarm history command.
        /// </summary>
        public ICommandEx ExportAlarmHistoryCommand { get; private set; }

        /// <summary>
        /// Places an alarm error on a cell. The parameter may be an AlarmInfo, whose Name is used,
        /// or a string channel name. An alarm not found in AllAlarms, such as a history snapshot,
        /// gets a top-level error instead.
        /// </summary>
        internal void AllAlarmsErrorHandler(AlarmModel alarm, Exception error, object parameter)
        {
            var alarmInfo = parameter as AlarmInfo;
            var parameterChannelName = alarmInfo?.Name ?? parameter as string;

            var alarmRow = AllAlarms.IndexOf(alarm);
            if (alarmRow == -1)
            {
                AddTopLevelFailure(MessageType.VeriStandException, error);
                return;
            }

            // The default is the name column. The high limit is tested before the low limit, so a
            // channel used for both non-constant limits is reported on the high-limit column.
            // Example: unregistering a low-limit channel fails, the path matches
            // LowLimitChannelName, and the error lands on that row's low-limit cell.
            var column = AlarmModel.NameColumn;
            if (!alarm.HighLimitIsConstant && alarm.HighLimitChannelName == parameterChannelName)
            {
                column = AlarmModel.HighLimitColumn;
            }
            else if (!alarm.LowLimitIsConstant && alarm.LowLimitChannelName == parameterChannelName)
            {
                column = AlarmModel.LowLimitColumn;
            }

            ReportErrorOnRow(alarmRow, GetResolvedErrorMessageIfAvailable(error), column);
        }

        /// <summary>
        /// The parameter is ignored; the signature matches the other error callbacks so this can be
        /// passed where those are expected.
        /// </summary>
        internal void TopLevelErrorHandler(Exception error, object parameter)
        {
            AddTopLevelFailure(MessageType.VeriStandException, error);
        }

        /// <summary>
        /// One AlarmModel can be a row in both AllAlarms and ActiveAlarms, so every source is
        /// notified. Live status changes also trigger a requery because the acknowledge predicates
        /// read that status.
        /// </summary>
        private void AlarmsOnColumnValueChanged(object sender, ColumnValueChangedEventArgs<IRowContent> e)
        {
            _allAlarmsSource.NotifyRowColumnValueChanged(e.Row, e.Index, e.Column, null, null);
            _activeAlarmsSource.NotifyRowColumnValueChanged(e.Row, e.Index, e.Column, null, null);
            _alarmsHistorySource.NotifyRowColumnValueChanged(e.Row, e.Index, e.Column, null, null);

            if (Equals(e.Column, AlarmModel.LiveAlarmStatusColumn))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The value channel and both pending limit channels are always unregistered; the active
        /// limit channels only when those limits are channel-driven rather than constant. Null or
        /// empty paths are skipped in UnregisterTagAsync.
        /// </summary>
        private async Task UnregisterChannelsAsync(AlarmModel alarmModel)
        {
            await UnregisterTagAsync(alarmModel, alarmModel.ChannelPath, alarmModel.OnChannelValueChange);
            await UnregisterTagAsync(alarmModel, alarmModel.PendingHighLimitChannelName, alarmModel.OnPendingHighLimitChannelValueChange);
            await UnregisterTagAsync(alarmModel, alarmModel.PendingLowLimitChannelName, alarmModel.OnPendingLowLimitChannelValueChange);
            if (!alarmModel.HighLimitIsConstant)
            {
                await UnregisterTagAsync(alarmModel, alarmModel.HighLimitChannelName, alarmModel.OnHighLimitChannelValueChange);
            }

            if (!alarmModel.LowLimitIsConstant)
            {
                await UnregisterTagAsync(alarmModel, alarmModel.LowLimitChannelName, alarmModel.OnLowLimitChannelValueChange);
            }
        }

        /// <summary>
        /// The path is passed as the error parameter so AllAlarmsErrorHandler can match it to a
        /// limit channel and choose the cell.
        /// </summary>
        private async Task UnregisterTagAsync(AlarmModel alarm, string path, Action<ITagValue> callback)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    await Host.GetRunTimeService<ITagService>().UnregisterTagAsync(path, callback);
                }
                catch (Exception e) when (e.ShouldExceptionBeCaught())
                {
                    AllAlarmsErrorHandler(alarm, e, path);
                }
            }
        }

        /// <summary>
        /// Ignore the success here (this callback occurs in the synchronous case).
        /// </summary>
        /// <param name="parameter">unused</param>
        private void OnSuccess(object parameter)
        { }

        /// <summary>
        /// Nothing to do when a connection/configuration load begins.
        /// </summary>
        /// <returns>Completed task.</returns>
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Listen for the on connected events.
        /// </summary>
        public async Task OnConnectedAsync()
        {
            // Errors left from an earlier connection are cleared before the tables reload.
            ClearAllErrorMessages(AllAlarmsViewModel);
            ClearAllErrorMessages(ActiveAlarmsViewModel);
            ClearAllErrorMessages(AlarmsHistoryViewModel);
            // Awaited, so alarms are loaded before trigger and reset events are subscribed.
            await RegisterForAlarmsAsync();

            // Unlike the constructor path, this registration is skipped when no alarm service is
            // available.
            var alarmService = Host.GetRunTimeService<IAlarmService>();
            if (alarmService != null)
            {
                await alarmService.RegisterForAlarmTriggerEventAsync(AlarmTriggeredHandler);
                await alarmService.RegisterForResetAlarmEventAsync(AlarmResetHandler);
            }
        }

        /// <summary>
        /// Listen for the on disconnecting events.
        /// </summary>
        public async Task OnDisconnectingAsync()
        {
            // Iterates a copy, because the loop awaits between alarms and the live source is
            // emptied by the queued actions below.
            var runtimeAlarms = AllAlarms.ToList();
            foreach (AlarmModel alarm in runtimeAlarms)
            {
                try
                {
                    // A failure for one alarm is reported on its row, and the loop continues with
                    // channel unregistration and the remaining alarms.
                    await Host.GetRunTimeService<IAlarmService>().UnregisterForAlarmChangeAsync(alarm.Target, alarm.Name, alarm.OnAlarmChange);
                    alarm.OnAlarmChangeRegistrationSuccess(alarm.Name);
                }
                catch (Exception e) when (e.ShouldExceptionBeCaught())
                {
                    AllAlarmsErrorHandler(alarm, e, alarm.Name);
                }

                await UnregisterChannelsAsync(alarm);
                // Detaching stops this model from forwarding column changes into the sources after
                // disconnect.
                alarm.ColumnValueChanged -= AlarmsOnColumnValueChanged;
            }

            // The reset handler is removed before the tables are cleared; the trigger handler is
            // removed last, after the clears are queued.
            await Host.GetRunTimeService<IAlarmService>().UnregisterForResetAlarmEventAsync(AlarmResetHandler);
            // Each RemoveWhere with a non-null test removes every row; the three clears are queued
            // separately at screen-update priority and may run after this method continues.
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => { ActiveAlarms.RemoveWhere(r => r != null); }, nameof(OnDisconnectingAsync));
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => { AllAlarms.RemoveWhere(r => r != null); }, nameof(OnDisconnectingAsync));
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => { AlarmsHistory.RemoveWhere(r => r != null); }, nameof(OnDisconnectingAsync));
            await Host.GetRunTimeService<IAlarmService>().UnregisterForAlarmTriggerEventAsync(AlarmTriggeredHandler);
        }

        /// <summary>
        /// Listen for the data engine disconnected state changes.
        /// </summary>
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing to do, these packages aren't around when the control's in startup mode.
        /// </summary>
        /// <returns>Completed task.</returns>
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing to do, these packages aren't around when the control's shutting down.
        /// </summary>
        /// <returns>Completed task.</returns>
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }
    }
}
