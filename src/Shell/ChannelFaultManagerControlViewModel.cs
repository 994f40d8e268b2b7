using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Microsoft.Win32;

using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// View model for the Channel Fault Manager pane.
    /// </summary>
    public sealed partial class ChannelFaultManagerControlViewModel : ToolViewModel, IDataEngineStateChangeObserver
    {
        /// <summary>
        /// One lock shared by every instance. It guards the four fault lists and the grid merges,
        /// and EnableCollectionSynchronization below hands the same lock to WPF binding so bound
        /// readers take it too.
        /// </summary>
        private static readonly object _itemsLock = new object();

        /// <summary>
        /// The associated property name for the SelectedChannel property
        /// </summary>
        public const string SelectedChannelPropertyName = "SelectedChannel";

        /// <summary>
        /// Poll period in milliseconds. Every timer created here uses a due time of 0, so the first
        /// refresh runs at once and then every 5000 ms (5 seconds).
        /// </summary>
        internal const int RefreshPaneDelay = 5000;

        /// <summary>
        /// Filled once per connect by InitializeFaultValuesAsync. Index i of _initialFaultChannels
        /// pairs with index i of _initialFaultValues.
        /// </summary>
        private readonly List<string> _initialFaultChannels;
        private readonly List<double> _initialFaultValues;
        /// <summary>
        /// Refilled on every poll by RefreshFaultsAsync. Channels and values are parallel lists,
        /// always cleared and refilled together under _itemsLock.
        /// </summary>
        private readonly List<string> _updatedFaultChannels;
        private readonly List<double> _updatedFaultValues;
        /// <summary>
        /// Holds import candidates. Unfaultable entries are removed before the merge, and the list
        /// is cleared once UpdateChannelList runs with onImport set.
        /// </summary>
        private readonly List<ChannelDataModel> _importedChannels;

        private readonly SctViewModel _dataViewModel;
        private readonly ContentDataSource _backingDataSource;
        private ChannelDataModel _selectedChannel;

        private Timer _refreshTimer;
        private IFaultService _faultService;
        private readonly ChannelFaultManagerControl _proxiedElement;

        /// <summary>
        /// Construct a channel fault manager view model.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="view">Channel Fault Manager View.</param>
        /// <param name="editSite">The parent tool window.</param>
        public ChannelFaultManagerControlViewModel(ICompositionHost host, ChannelFaultManagerControl view, ToolWindowEditSite editSite)
        {
            Host = host;
            EditSite = editSite;
            _proxiedElement = view;

            _initialFaultChannels = new List<string>();
            _initialFaultValues = new List<double>();
            _updatedFaultChannels = new List<string>();
            _updatedFaultValues = new List<double>();
            _importedChannels = new List<ChannelDataModel>();
            _backingDataSource = new ContentDataSource();
            // Column order here is the grid's column order: channel, current fault value, pending
            // value.
            _backingDataSource.AllColumns.Add(new ColumnDescriptor(ChannelDataModel.ChannelColumn));
            _backingDataSource.AllColumns.Add(new ColumnDescriptor(ChannelDataModel.ValueColumn));
            _backingDataSource.AllColumns.Add(new ColumnDescriptor(ChannelDataModel.PendingValueColumn));
            // Blank column added so that some column of its size will fill extra space if visible.
            _backingDataSource.AllColumns.Add(DataColumn.BlankDataColumnDescriptor);
            _dataViewModel = new VeriStandTableViewModel(_backingDataSource);

            SetChannelsCommand = new ShellRelayCommand(ExecuteShowSelectChannelsDialog, CanExecuteRequiresGatewayConnection) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:AddFaultsCommand"};
            UndoPendingValuesCommand = new ShellRelayCommand(OnUndoPendingValues, CanExecuteRequiresGatewayConnection) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(UndoPendingValuesCommand)}"};
            ApplyPendingValuesCommand = new ShellRelayCommand(OnApplyPendingValues, CanExecuteRequiresGatewayConnection) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(ApplyPendingValuesCommand)}"};
            ImportFaultsCommand = new ShellRelayCommand(OnImportFaultsCommand, CanExecuteRequiresGatewayConnection) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(ImportFaultsCommand)}"};
            ExportFaultsCommand = new ShellRelayCommand(OnExportFaultsCommand, CanExecuteRequiresGatewayConnection) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(ExportFaultsCommand)}"};
            ClearFaultCommand = new ShellRelayCommand(OnClearFault, CanClearFault) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(ClearFaultCommand)}"};
            ClearAllFaultsCommand = new ShellRelayCommand(OnClearAllFaults, CanClearAllFaults) {UniqueId = $"NI.{nameof(ChannelFaultManagerControlViewModel)}:{nameof(ClearAllFaultsCommand)}"};

            // Lets the binding engine read these lists from other threads, because the timer
            // callback refills them off the UI thread.
            BindingOperations.EnableCollectionSynchronization(_initialFaultChannels, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_initialFaultValues, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_updatedFaultChannels, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_updatedFaultValues, _itemsLock);

            // Registers before checking the connection so later connect and disconnect events
            // reach this pane.
            host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);

            // If a gateway is already running, loading starts now. InitializeFaultValuesAsync also
            // starts the refresh timer.
            if (host.IsConnectedToRunningGateway())
            {
                _faultService = host.GetRunTimeService<IFaultService>();
                AsyncHelpers.IgnoreAwait(InitializeFaultValuesAsync());
            }
        }

        /// <summary>
        /// The SctViewModel this pane's SctViewer is bound to.
        /// </summary>
        public SctViewModel DataViewModel => _dataViewModel;

        /// <summary>
        /// Exports faults and their fault values to a text file.
        /// </summary>
        /// <param name="parameter">The parameter passed to the command.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="site">The document the command was raised in.</param>
        private void OnExportFaultsCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Export",
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt",
            };

            var result = dialog.ShowDialog();

            if (result == true)
            {
                ExportFaults(dialog.FileName);
            }
        }

        /// <summary>
        /// Exports faults and their fault values to the specified text file.
        /// </summary>
        /// <param name="filePath">The full path of the file where the fault values will be saved.</param>
        internal void ExportFaults(string filePath)
        {
            // StreamWriter(path) creates or overwrites the file. Each line holds the channel path,
            // a tab, then the string form of ChannelValue.
            using (var writer = new StreamWriter(filePath))
            {
                // Rows with a null ChannelValue are left out, such as pending-only rows or ones no
                // longer faulted.
                foreach (var item in AllFaultChannels.Where(x => x.ChannelValue != null))
                {
                    writer.WriteLine(item.ChannelPath + "\t" + item.ChannelValue);
                }
            }
        }

        /// <summary>
        /// May be called off the UI thread, so the message box is queued to the dispatcher at
        /// dialog priority.
        /// </summary>
        private void GetChannelDataErrorHandler(Exception error, string[] parameter)
        {
            Host.BeginInvoke(PriorityGroups.DialogBoxPriority, () => NIMessageBox.Show(error.Message, "Error Importing Faults", NIMessageBoxButton.OK, MessageBoxImage.Error));
        }

        /// <summary>
        /// Opens an Open File Dialog and runs the <see cref="ChannelFaultManagerControlViewModel.ImportFaultsAsync"/> method on the file path
        /// provided by the dialog. Fault values in the .txt will override any existing fault values to the specified.
        /// </summary>
        /// <param name="parameter">The parameter passed to the command.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="site">The document the command was raised in.</param>
        private void OnImportFaultsCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt",
            };

            var result = dialog.ShowDialog();

            if (result == true)
            {
                AsyncHelpers.IgnoreAwait(ImportFaultsAsync(dialog.FileName));
            }
        }

        private bool CanExecuteRequiresGatewayConnection(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return host.IsConnectedToRunningGateway();
        }

        /// <summary>
        /// Runs on a thread-pool timer thread. The fetch is not awaited, so a slow service call can
        /// overlap the next tick. Each fetch replaces the updated lists whole, under the lock.
        /// </summary>
        private void RefreshTimerCallback(object state)
        {
            AsyncHelpers.IgnoreAwait(RefreshFaultsAsync());
        }

        private async Task RefreshFaultsAsync()
        {
            try
            {
                // Item1 holds fault paths and Item2 their values, index for index. A null result
                // leaves the grid untouched.
                var result = await _faultService.GetAllFaultsAsync();
                if (result != null)
                {
                    // Copies under the lock so a UI-thread merge never sees a channel list and
                    // value list of different lengths.
                    lock (_itemsLock)
                    {
                        _updatedFaultChannels.Clear();
                        _updatedFaultValues.Clear();
                        _updatedFaultChannels.AddRange(result.Item1);
                        _updatedFaultValues.AddRange(result.Item2);
                    }
                    // Grid changes happen on the UI thread. The lambda reads the shared lists when
                    // it runs, so it sees whatever poll last filled them.
                    Host.BeginInvoke(
                        PriorityGroups.RepeatingScreenUpdatePriority,
                        () =>
                        {
                            ClearAllErrorMessages();
                            UpdateFaultList(_updatedFaultChannels, _updatedFaultValues);
                        });
                }
            }
            catch (CodedException e)
            {
                // One service failure marks the Value column of every row.
                ReportErrorOnAllRows(e.ResolvedErrorMessage, ChannelDataModel.ValueColumn, true);
            }
        }

        /// <summary>
        /// Merges a service snapshot into the grid. The service decides ChannelValue, and rows it
        /// no longer reports are dropped unless the user has a pending value on them.
        /// </summary>
        private void UpdateFaultList(List<string> newFaultChannels, List<double> newFaultValues)
        {
            lock (_itemsLock)
            {
                if (this.BackingDataSource != null)
                {
                    // Get a list of all currently added data models that will remain after we call the Update method.  This includes
                    // fault channels that are being updated as well as those that are new added and those that are currently being edited.
                    // If the pending value is not null the user is editing the data model and leave it in the grid.
                    var updatedDataModels = new HashSet<ChannelDataModel>();
                    // Keyed by ChannelPath. ToDictionary throws if two rows share a path, so rows
                    // must stay unique by path.
                    var allFaultChannelDictionary = AllFaultChannels.ToDictionary(c => c.ChannelPath);
                    for (var i = 0; i < newFaultChannels.Count; i++)
                    {
                        var path = newFaultChannels[i];
                        var value = TagFactory.CreateTag(newFaultValues[i]);
                        ChannelDataModel model;
                        // Matches an existing row by exact path first, then through aliases.
                        // Otherwise a new row is created and subscribed.
                        if (!ItemExistsForNodePathOrAlias(allFaultChannelDictionary, path, out model))
                        {
                            model = CreateChannelDataModelForFaultPane(path, Host);
                            AddFaultChannelDataModel(model);
                        }

                        model.ChannelValue = value;
                        updatedDataModels.Add(model);
                    }

                    // Remove any data models that are no longer valid.  This is meant to allow the user to work with the grid while the Update method is running.
                    this.RemoveFaultChannelsWhere(x => !updatedDataModels.Contains(x) && ((ChannelDataModel)x).PendingValue == null);

                    // If a value does not exist, set the value as null
                    var updatedModels = AllFaultChannels.Except(updatedDataModels);
                    // Rows left here were not in the snapshot and survived only because of a
                    // pending value. Their live value is nulled so they show as not currently
                    // faulted.
                    foreach (var updatedModel in updatedModels)
                    {
                        if (updatedModel.PendingValue != null)
                        {
                            updatedModel.ChannelValue = null;
                        }
                    }
                }
            }
        }

        internal static ChannelDataModel CreateChannelDataModelForFaultPane(string faultPath, ICompositionHost host)
        {
            // Path is passed as both path and name. Live updates are off, and the row's value is
            // set from the fault list in UpdateFaultList.
            return new ChannelDataModel(faultPath, faultPath, string.Empty, true, false, host) { LiveChannelUpdates = false };
        }

        /// <summary>
        /// Every removed row is unsubscribed, pairing with the subscribe in
        /// AddFaultChannelDataModel, so removed rows stop forwarding change events here.
        /// </summary>
        private void RemoveFaultChannelsWhere(Func<IRowContent, bool> predicate)
        {
            List<IRowContent> rowsRemoved;
            BackingDataSource.RemoveWhere(predicate, false, out rowsRemoved);

            foreach (var row in rowsRemoved)
            {
                ((ChannelDataModel)row).ColumnValueChanged -= this.OnFaultColumnValueChanged;
            }
        }

        private void AddFaultChannelDataModel(ChannelDataModel newFaultChannelDataModel)
        {
            // Add to the data source and subscribe together. Removal must go through
            // RemoveFaultChannelsWhere to undo both.
            BackingDataSource.Add(newFaultChannelDataModel);
            newFaultChannelDataModel.ColumnValueChanged += this.OnFaultColumnValueChanged;
        }

        /// <summary>
        /// Opens a dialog where the user may add channels to fault.
        /// </summary>
        public ICommandEx SetChannelsCommand { get; private set; }

        /// <summary>
        /// Reverts a changed fault value back to its original value.
        /// </summary>
        public ICommandEx UndoPendingValuesCommand { get; private set; }

        /// <summary>
        /// Sets a new fault value for added channels. Added channels not displayed on the table will display a grayed-out value
        /// until Apply is finished and the pane is updated.
        /// </summary>
        public ICommandEx ApplyPendingValuesCommand { get; private set; }

        /// <summary>
        /// Clears the selected fault channel and sets a null fault value.
        /// </summary>
        public ICommandEx ClearFaultCommand { get; private set; }

        /// <summary>
        /// Clears all fault channels and sets a null fault value.
        /// </summary>
        public ICommandEx ClearAllFaultsCommand { get; private set; }

        /// <summary>
        /// Imports a .txt file  of faults and their fault values. Added faults will be added to the existing fault channels and will override any
        /// existing fault values to match what is specified in the input .txt file.
        /// </summary>
        public ICommandEx ImportFaultsCommand { get; private set; }

        /// <summary>
        /// Exports a .txt file of the active faults and their fault values.
        /// </summary>
        public ICommandEx ExportFaultsCommand { get; private set; }

        private void OnUndoPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            AsyncHelpers.IgnoreAwait(ClearPendingValuesAsync(false));
        }

        private void OnApplyPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            AsyncHelpers.IgnoreAwait(ApplyPendingValuesAsync());
        }

        internal async Task ApplyPendingValuesAsync()
        {
            // Deferred query. It is evaluated in the loop below, after the timer is stopped and
            // errors are cleared.
            var channels = AllFaultChannels.Where(x => x.PendingValue != null);
            // Pauses polling while the pending values are read and sent, so a refresh cannot merge
            // in between. Polling restarts at the end whether or not the call failed.
            _refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);

            ClearAllErrorMessages();
            List<string> channelNameList = new List<string>();
            List<double> channelValueList = new List<double>();
            List<ChannelDataModel> channelModelList = new List<ChannelDataModel>();
            foreach (var channel in channels.Where(model => model.PendingValue != null))
            {
                channelNameList.Add(channel.ChannelPath);
                // Pending values are tags. The service takes doubles, in the same order as
                // channelNameList.
                channelValueList.Add(channel.PendingValue.TagToDouble());
                channelModelList.Add(channel);
            }

            try
            {
                // A single batch call. Success clears exactly the rows that were sent and then
                // refreshes.
                await _faultService.SetMultipleFaultsAsync(channelNameList.ToArray(), channelValueList.ToArray());
                // Refresh all values and remove all pending values from existing channels.
                await ClearPendingValuesAsync(false, channelModelList);
            }
            catch (CodedException ex)
            {
                // Set error message for all faults that are reported as null
                Host.Dispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
                {
                    // The batch raises one exception, so every channel sent is marked with it.
                    // IndexOf yields the row by path at the time the dispatcher runs.
                    foreach (var channel in channelNameList)
                    {
                        var channelForClosure = channel;
                        var index = this.AllFaultChannels.IndexOf(r => (string)r.GetValue(ChannelDataModel.PathColumn) == channelForClosure);
                        this.ReportErrorOnRow(index, ex.ResolvedErrorMessage, ChannelDataModel.ValueColumn, false);
                    }
                });
            }

            // Restarts with a due time of 0 so the pane shows the applied values immediately.
            _refreshTimer.Change(0, RefreshPaneDelay);
        }

        private void ExecuteShowSelectChannelsDialog(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            _proxiedElement.ChannelSelectionPopup.ShowSdfBrowser(host, false);
        }

        private void OnClearFault(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            AsyncHelpers.IgnoreAwait(ClearFaultAsync());
        }

        private async Task ClearFaultAsync()
        {
            // Selection comes from the DataViewer in the visual tree rather than SelectedChannel,
            // so several selected rows can be cleared at once.
            var dataViewer = (NationalInstruments.Controls.DataViewer)_proxiedElement.FindVisualChild<NationalInstruments.Controls.DataViewer>();
            var faultsToClear = new List<string>();

            // Each selected fault first loses its pending value. Every ClearPendingValuesAsync
            // call also triggers a refresh.
            foreach (var selectedItem in dataViewer.SelectedItems)
            {
                var selectedViewModel = selectedItem as SctRowViewModel<IRowContent>;
                if (selectedViewModel != null)
                {
                    var channelModel = selectedViewModel.RowContent as ChannelDataModel;
                    if (channelModel != null)
                    {
                        // Clear pending values if any exist
                        await ClearPendingValuesAsync(false, new List<ChannelDataModel>() { channelModel });
                        faultsToClear.Add(channelModel.ChannelPath);
                    }
                }
            }

            try
            {
                // Batch faults together in a single wrapper API call
                await _faultService.ClearMultipleFaultsAsync(faultsToClear.ToArray());

                // Success clears the row error for each path. ClearFaultSuccess also drops the
                // selection.
                foreach (var parameter in faultsToClear)
                {
                    ClearFaultSuccess(parameter);
                }
            }
            catch (CodedException ex)
            {
                // One exception for the batch, so every path sent gets the same row error.
                foreach (var parameter in faultsToClear)
                {
                    ClearFaultFailure(ex, parameter);
                }
            }
        }

        private void ClearFaultFailure(CodedException ex, string parameter)
        {
            var index = this.AllFaultChannels.IndexOf(r => (string)r.GetValue(ChannelDataModel.PathColumn) == parameter);
            ReportErrorOnRow(index, ex.ResolvedErrorMessage, ChannelDataModel.ValueColumn, false);
        }

        private void ClearFaultSuccess(string parameter)
        {
            // Dropping the selection disables ClearFault until the user selects again.
            SelectedChannel = null;
            var index = this.AllFaultChannels.IndexOf(r => (string)r.GetValue(ChannelDataModel.PathColumn) == parameter);
            ClearErrorOnRow(index);
        }

        private bool CanClearFault(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Only a selected row with a live fault value can be cleared. Pending-only rows have
            // nothing to clear on the gateway.
            return SelectedChannel != null && SelectedChannel.ChannelValue != null;
        }

        private void OnClearAllFaults(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            AsyncHelpers.IgnoreAwait(ClearAllFaultsAsync());
        }

        /// <summary>
        /// With allFaultsCleared true, only rows that have both a pending and a live value lose
        /// their pending value. Pending-only rows keep theirs.
        /// </summary>
        private async Task ClearAllFaultsAsync()
        {
            // Remove any pending values that have yet to be applied
            await ClearPendingValuesAsync(true);
            try
            {
                await _faultService.ClearAllFaultsAsync();
                // Walks the rows as they stand after the refresh above.
                foreach (var channel in AllFaultChannels)
                {
                    ClearFaultSuccess(channel.ChannelPath);
                }
            }
            catch (CodedException ex)
            {
                foreach (var channel in AllFaultChannels)
                {
                    ClearFaultFailure(ex, channel.ChannelPath);
                }
            }
        }

        private bool CanClearAllFaults(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Enabled only while at least one row shows a live fault value.
            return AllFaultChannels.Any(x => x.ChannelValue != null);
        }

        /// <summary>
        /// Channels monitored by the Channel Fault Manager Pane
        /// </summary>
        internal ContentDataSource BackingDataSource => _backingDataSource;

        /// <summary>
        /// All Fault channels added to the Channel Fault Manager Pane
        /// </summary>
        public IEnumerable<ChannelDataModel> AllFaultChannels => BackingDataSource?.Cast<ChannelDataModel>() ?? Enumerable.Empty<ChannelDataModel>();

        /// <summary>
        /// The <see cref="ChannelDataModel"/> that is currently selected in the DataViewer.
        /// </summary>
        public ChannelDataModel SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }

            set
            {
                _selectedChannel = value;
                this.NotifyPropertyChanged(SelectedChannelPropertyName);
            }
        }

        /// <inheritdoc/>
        public override int GetItemCount(SctViewModel tableViewModel)
        {
            // Count and index come from the backing source, so the grid's row order is the data
            // source order.
            return BackingDataSource.Count;
        }

        /// <inheritdoc/>
        protected override IRowContent GetRowAt(SctViewModel tableViewModel, int index)
        {
            return BackingDataSource[index];
        }

        /// <inheritdoc/>
        protected override SctViewModel TableViewModel
        {
            get { return DataViewModel; }
        }

        /// <inheritdoc/>
        public override ICompositionHost Host
        {
            get; set;
        }

        /// <summary>
        /// Adds selected channel items to the Channel Fault Manager Pane
        /// </summary>
        public void SetNewChannelsCallback(IList<object> channelsToAdd)
        {
            // Channels are added only while connected, which is when the refresh timer exists.
            // Polling is paused around the add.
            if (_refreshTimer != null)
            {
                _refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                UpdateChannelList(channelsToAdd.Cast<ChannelDataModel>(), false);
                _refreshTimer.Change(0, RefreshPaneDelay);
            }
        }

        private void UpdateChannelList(IEnumerable<ChannelDataModel> channelsToAdd, bool onImport)
        {
            // Queued to the UI thread. The merge and the import-list clear run there under
            // _itemsLock.
            Host.BeginInvoke(
            PriorityGroups.RepeatingScreenUpdatePriority,
            () =>
            {
                // If the data source becomes null the grid is currently clearing.
                lock (_itemsLock)
                {
                    if (this.BackingDataSource != null)
                    {
                        foreach (var channel in channelsToAdd)
                        {
                            var channelForClosure = channel; // Prevent access to modified closure warnings.
                            IRowContent row;
                            // Matches on exact ChannelPath only, with no alias lookup here.
                            var index = this.BackingDataSource.FindItem(x => ((ChannelDataModel)x).ChannelPath == channelForClosure.ChannelPath, out row);
                            // An existing row takes the incoming pending value and the incoming
                            // model is dropped. Otherwise the incoming model becomes the row.
                            if (index >= 0)
                            {
                                // If a fault is already present change the pending value so that it will apply on Apply.  This way, whether the channel was present
                                // or not the user will see and be able to apply the change.
                                AllFaultChannels.ElementAt(index).PendingValue = channel.PendingValue;
                            }
                            else
                            {
                                // Add new fault channels to the data source.  If the fault channel is already there update with the pending value.
                                AddFaultChannelDataModel(channel);
                            }
                        }
                    }
                }

                // Clearing after the merge keeps a later import from re-adding this import's
                // channels.
                if (onImport)
                {
                    _importedChannels.Clear();
                }
            });
        }

        /// <summary>
        /// Chooses which rows to reset. allFaultsCleared picks pending rows that also have a live
        /// value. A null or empty list picks every pending row. Otherwise exactly the given rows
        /// are reset.
        /// </summary>
        private async Task ClearPendingValuesAsync(bool allFaultsCleared, IList<ChannelDataModel> channels = null)
        {
            // Pending values are set if allFaultsCleared because we aren't making an API call on the selected channel
            var faultsToClear = allFaultsCleared ? AllFaultChannels.Where(x => x.PendingValue != null && x.ChannelValue != null) :
                                                    (channels == null || channels.IsEmpty()) ? AllFaultChannels.Where(x => x.PendingValue != null) : channels;
            foreach (var pendingFaults in faultsToClear)
            {
                pendingFaults.PendingValue = null;
            }

            // Always refreshes, even when no pending value was reset.
            await RefreshFaultsAsync();
        }

        private async Task InitializeFaultValuesAsync()
        {
            try
            {
                var faults = await _faultService.GetAllFaultsAsync();
                lock (_itemsLock)
                {
                    _initialFaultChannels.Clear();
                    _initialFaultValues.Clear();
                    _initialFaultChannels.AddRange(faults.Item1);
                    _initialFaultValues.AddRange(faults.Item2);
                }
                Host.BeginInvoke(
                    PriorityGroups.RepeatingScreenUpdatePriority,
                    () => UpdateFaultList(_initialFaultChannels, _initialFaultValues));
                // The timer is created once. OnConnectedAsync applies the same null check.
                if (_refreshTimer == null)
                {
                    _refreshTimer = new Timer(RefreshTimerCallback, null, 0, RefreshPaneDelay);
                }
            }
            catch (CodedException e)
            {
                ReportErrorOnAllRows(e.ResolvedErrorMessage, ChannelDataModel.ValueColumn, true);
            }
        }

        /// <summary>
        /// Selects a channel data model.
        /// </summary>
        public void SelectChannel(ChannelDataModel channel)
        {
            SelectedChannel = channel;
        }

        /// <summary>
        /// channelData describes the imported paths. A null array leaves the import list and grid
        /// untouched.
        /// </summary>
        private void UpdateWithImportedChannels(ChannelData[] channelData)
        {
            if (channelData != null)
            {
                // Verify all channels are faultable before applying fault values.
                var importedDictionary = channelData.ToDictionary(d => d.ChannelPath);
                // ToDictionary throws if two entries share a ChannelPath.
                var invalidChannels = new List<ChannelDataModel>();
                foreach (var importedChannel in _importedChannels)
                {
                    ChannelData importedData;
                    // Verify it has a value to compare
                    if (ItemExistsForNodePathOrAlias(importedDictionary, importedChannel.ChannelPath, out importedData))
                    {
                        // A channel is rejected if its path resolves but is not faultable, or if
                        // it resolves to nothing at all.
                        if (!importedData.IsFaultable)
                        {
                            invalidChannels.Add(importedChannel);
                        }
                    }
                    else
                    {
                        invalidChannels.Add(importedChannel);
                    }
                }

                // Warn about all non-faultable channels in the import list
                if (invalidChannels.Any())
                {
                    var importFaultMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        LocalizedStrings.ImportFaultInvalidItems,
                        string.Join("\n", invalidChannels.Select(x => x.ChannelPath).ToArray()));
                    Host.BeginInvoke(PriorityGroups.DialogBoxPriority, () => NIMessageBox.Show(importFaultMessage, "Error Importing Faults", NIMessageBoxButton.OK, MessageBoxImage.Warning));
                }

                // Remove the non-faultable channels from the import list
                foreach (var invalidFaultChannel in invalidChannels)
                {
                    // Rejected channels are removed before the merge so only faultable ones reach
                    // the grid.
                    _importedChannels.Remove(invalidFaultChannel);
                }

                // UpdateChannelList queues its own dispatcher work, so the merge runs two UI
                // dispatches after this call.
                Host.BeginInvoke(
                    PriorityGroups.RepeatingScreenUpdatePriority,
                    () => UpdateChannelList(_importedChannels, true));
            }
        }

        /// <summary>
        /// The exact key wins. Otherwise the first associated node path of an alias that is present
        /// in items is returned. Without a match, item is left at its default.
        /// </summary>
        private bool ItemExistsForNodePathOrAlias<T>(Dictionary<string, T> items, string nodePath, out T item)
        {
            if (items.TryGetValue(nodePath, out item))
            {
                return true;
            }

            // The path may be an alias, so look the item up by the node paths it stands for.
            var aliases = new AliasCollection(Host.GetActiveSystemDefinition().Root.GetAliases());
            IEnumerable<string> associatedNodePaths;
            // The alias table is rebuilt from the active system definition on every lookup that
            // misses the exact key.
            if (aliases.TryGetAssociatedNodePaths(nodePath, out associatedNodePaths))
            {
                foreach (var associatedNodePath in associatedNodePaths)
                {
                    if (items.TryGetValue(associatedNodePath, out item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void OnFaultColumnValueChanged(object sender, ColumnValueChangedEventArgs<IRowContent> e)
        {
            // Forwards a row's value change to the data source so the grid redraws that cell. Old
            // and new values are not passed.
            this.BackingDataSource.NotifyRowColumnValueChanged(e.Row, e.Index, e.Column, null, null);
        }

        /// <summary>
        /// Displays the Channel Fault Manager Pane.
        /// </summary>
        public static ChannelFaultManagerControlViewModel Show(DocumentEditSite site, bool activate)
        {
            // Opens or focuses the pane's tool window and returns its view model.
            return site.ShowToolWindow(VeriStandGlobalConstants.ChannelFaultManagerWindowId, true).AsType<ChannelFaultManagerControl>().ViewModel;
        }

        /// <inheritdoc/>
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnConnectedAsync()
        {
            // On each connect, old row errors are cleared and a fresh service is fetched before
            // any poll uses _faultService.
            ClearAllErrorMessages();
            _faultService = Host.GetRunTimeService<IFaultService>();
            AsyncHelpers.IgnoreAwait(InitializeFaultValuesAsync());
            // InitializeFaultValuesAsync may also create the timer. Both places create one only
            // when none exists.
            if (_refreshTimer == null)
            {
                _refreshTimer = new Timer(RefreshTimerCallback, null, 0, RefreshPaneDelay);
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnDisconnectingAsync()
        {
            // The predicate matches every row, so all rows are removed and unsubscribed on the UI
            // thread.
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => RemoveFaultChannelsWhere(r => r != null));

            if (_refreshTimer != null)
            {
                // Disposed and nulled right away so no further polls run and
                // SetNewChannelsCallback ignores additions until the next connect.
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }
    }
}
