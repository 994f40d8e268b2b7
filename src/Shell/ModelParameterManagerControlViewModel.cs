/*
 * Backs a tool window that lists the model parameters of every connected target and lets the user
 * stage pending values, then apply, undo, import or export them. On connection it reads each
 * target's parameter names and values through the workspace and model services. It then rebuilds
 * AllParameters on the UI thread, rereads vector and matrix values, and registers a callback that
 * copies live value changes into matching rows. AllParameters feeds a WPF collection view, sorted
 * and grouped by target and model, and a table data source kept in step by its CollectionChanged
 * handler; text filtering runs on the table view model. Data engine status callbacks drive
 * registration and unregistration, and the shared collections are synchronized through one static
 * lock.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.Restricted;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Tools;
using DataArray = NationalInstruments.VeriStand.ClientAPI.DataArray;
using ITagValue = NationalInstruments.Hmi.Core.Services.ITagValue;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// View model for Tool Window
    /// </summary>
    public sealed class ModelParameterManagerControlViewModel : ToolViewModel, IDataEngineStateChangeObserver
    {
        #region Private Fields
        // Object for locking the items
        private static readonly object _itemsLock = new object();

        // Registration state to the gateway parameter
        private RegistrationState _registrationState;
        /// <summary>
        /// Default WPF view over AllParameters; its sort and group descriptions are added once, in
        /// InitializeCollectionView.
        /// </summary>
        private readonly ICollectionView _parameterView;
        /// <summary>
        /// The three initial lists are parallel: index i of names, targets and values describes the
        /// same parameter. They are refilled on every registration and read to build the rows.
        /// </summary>
        private readonly List<string> _initialParameterNames;
        private readonly List<string> _initialParameterTargets;
        private readonly List<ITagValue> _initialParameterValues;
        // Filtering data
        private readonly SctViewModel _dataViewModel;
        /// <summary>
        /// Holds the table rows that mirror AllParameters; GetRowAt indexes into it.
        /// </summary>
        private ModelParameterManagerDataSource _dataSource;
        // ModelService to get to the parameter values
        private IModelService _modelService;
        // WorkspaceService to get the parameter names
        private IWorkspaceService _workspaceService;

        /// <summary>
        /// Created lazily by the AllParameters getter; code that reads this field directly relies
        /// on the constructor having read AllParameters first.
        /// </summary>
        private SctObservableCollection<ModelParameterModel> _sortedParameters;
        private ModelParameterModel _selectedParameter;
        /// <summary>
        /// Starts empty rather than null, so the filter predicate can call ToUpperInvariant on it.
        /// </summary>
        private string _filterText = string.Empty;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host"></param>
        /// <param name="editSite"></param>
        public ModelParameterManagerControlViewModel(
            ICompositionHost host,
            ToolWindowEditSite editSite)
        {
            Host = host;
            EditSite = editSite;
            _initialParameterNames = new List<string>();
            _initialParameterTargets = new List<string>();
            _initialParameterValues = new List<ITagValue>();
            // Each command can execute only while the host is connected to a running gateway, and
            // each gets its own fixed UniqueId.
            UndoPendingValuesCommand = new ShellRelayCommand(OnUndoPendingValues, CanExecuteRequiresGatewayConnection) { UniqueId = "NI.ModelParameterManagerControlViewModel:UndoPendingValuesCommand" };
            ApplyPendingValuesCommand = new ShellRelayCommand(OnApplyPendingValues, CanExecuteRequiresGatewayConnection) { UniqueId = "NI.ModelParameterManagerControlViewModel:ApplyPendingValuesCommand" };
            ImportFileCommand = new ShellRelayCommand(OnImportFile, CanExecuteRequiresGatewayConnection) { UniqueId = "NI.ModelParameterManagerControlViewModel:ImportFileCommand" };
            ExportValuesCommand = new ShellRelayCommand(OnExportValues, CanExecuteRequiresGatewayConnection) { UniqueId = "NI.ModelParameterManagerControlViewModel:ExportValuesCommand" };
            _dataSource = new ModelParameterManagerDataSource();
            // Reading AllParameters here creates _sortedParameters, so the synchronization call
            // below receives a non-null collection. The handler keeps _dataSource in step with
            // adds, removes and resets.
            AllParameters.CollectionChanged += AllParameters_CollectionChanged;
            // The table view model is built over the data source and sorted by GroupDescription,
            // the model name column ascending.
            _dataViewModel = new GroupingTableViewModel(_dataSource, GroupDescription);
            _parameterView = CollectionViewSource.GetDefaultView(AllParameters);
            // Enable collection synchronization because the _sortedParameters and _dataSource are updated 
            // on the GUI thread and in the SystemExplorerDataChanged event, where _sortedParameters is cleared
            BindingOperations.EnableCollectionSynchronization(_sortedParameters, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_initialParameterNames, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_initialParameterTargets, _itemsLock);
            BindingOperations.EnableCollectionSynchronization(_initialParameterValues, _itemsLock);
            InitializeCollectionView();
            // Registering as a status listener routes later connection changes to
            // OnConnectingAsync, OnConnectedAsync, OnDisconnectingAsync and the other status
            // methods.
            host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);

            // When the window is created while already connected, the services are fetched and
            // loading starts here. A constructor cannot await, so the task is started with
            // IgnoreAwait.
            if (host.ActiveRunTimeServiceProvider().Status == RunTimeProviderStatus.Connected)
            {
                _modelService = host.GetRunTimeService<IModelService>();
                _workspaceService = host.GetRunTimeService<IWorkspaceService>();
                InitializeParametersFromGatewayAsync().IgnoreAwait();
            }
        }

        /// <summary>
        /// Mirrors AllParameters into _dataSource. Added and removed items are passed on as
        /// IRowContent and a reset clears the source; replace and move changes are not forwarded.
        /// </summary>
        private void AllParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _dataSource.AddItems(e.NewItems.OfType<IRowContent>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _dataSource.Remove(e.OldItems.OfType<IRowContent>());
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _dataSource.Clear();
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        private void InitializeCollectionView()
        {
            // Sorts descending by Target, then groups by Target and, inside each target, by Model.
            _parameterView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Target", ListSortDirection.Descending));
            _parameterView.GroupDescriptions.Add(new PropertyGroupDescription("Target"));
            _parameterView.GroupDescriptions.Add(new PropertyGroupDescription("Model"));
        }

        /// <summary>
        /// Each change of text replaces the filter on the table view model with a case-insensitive
        /// substring test on the row's channel column, then reapplies it. For example, "gain" keeps
        /// a row whose channel reads "Model/Gain1".
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    // The predicate reads the _filterText field each time it runs, so later
                    // filtering always uses the current text. Objects that are not IRowContent are
                    // filtered out.
                    _dataViewModel.AddFilterDescription(
                        new FilterDescription(
                            o =>
                            {
                                var param = o as IRowContent;
                                return
                                    (param != null) &&
                                    (((string) param.Values[ChannelDataModel.ChannelColumn])
                                        .ToUpperInvariant()
                                        .Contains(_filterText.ToUpperInvariant()));
                            },
                            null),
                        true);
                    // Filtering is rerun explicitly, so the new predicate takes effect
                    // immediately.
                    _dataViewModel.Filter();
                    NotifyPropertyChanged("FilterText");
                }
            }
        }

        #endregion

        #region ICommand

        public ICommandEx UndoPendingValuesCommand { get; private set; }

        public ICommandEx ApplyPendingValuesCommand { get; private set; }

        public ICommandEx ImportFileCommand { get; private set; }

        public ICommandEx ExportValuesCommand { get; private set; }

        /// <summary>
        /// Shared CanExecute for all four commands.
        /// </summary>
        private bool CanExecuteRequiresGatewayConnection(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return host.IsConnectedToRunningGateway();
        }

        /// <summary>
        /// The import dialog is given the host and this view model, and is shown modally over the
        /// site's root visual.
        /// </summary>
        private void OnImportFile(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var dialog = new ConfigureParameterImportDialog(host, this);
            dialog.ShowModal(site.RootVisual);
        }

        private void OnExportValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // CheckFileExists is false so a new file name is accepted, while CheckPathExists
            // requires the folder to exist.
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Export",
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt",
            };

            // ShowDialog returns a nullable bool; only true, meaning the user confirmed, leads to
            // an export.
            if (saveFileDialog.ShowDialog() == true)
            {
                ExportParameterValues(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Writes one line per parameter in AllParameters order: the name in braces, a tab, then
        /// the string form of ChannelValue. For example, a parameter named "Gain" gives a line
        /// starting "{Gain}" and a tab. StreamWriter overwrites an existing file.
        /// </summary>
        internal void ExportParameterValues(string filePath)
        {
            using (var exportFile = new StreamWriter(filePath))
            {
                foreach (var param in AllParameters)
                {
                    exportFile.WriteLine("{" + param.Name + "}\t" + param.ChannelValue);
                }
            }
        }

        /// <summary>
        /// Raised synchronously at the start of apply, before pending values are grouped or sent.
        /// </summary>
        public event EventHandler ApplyingChanges;
        private void OnApplyingChanges()
        {
            // Copies the delegate to a local first, so the null check and the call see the same
            // handler list.
            var e = ApplyingChanges;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }

        private void OnUndoPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            ClearPendingValues();
        }

        /// <summary>
        /// Groups every row with a pending value by Target, so one SetParameterValuesAsync call is
        /// made per target. For example, pending rows p1 and p2 on target A and p3 on target B give
        /// {A: [p1, p2], B: [p3]}.
        /// </summary>
        private void OnApplyPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            OnApplyingChanges();
            var pendingParameterList = _sortedParameters.Where(x => x.PendingValue != null);
            var targetDictionary = new Dictionary<string, List<ModelParameterModel>>();

            foreach (var pendingParameter in pendingParameterList)
            {
                if (targetDictionary.ContainsKey(pendingParameter.Target))
                {
                    targetDictionary[pendingParameter.Target].Add(pendingParameter);
                }
                else
                {
                    targetDictionary.Add(pendingParameter.Target, new List<ModelParameterModel>() { pendingParameter });
                }
            }

            // Started without awaiting, so the command returns before any values are sent.
            ApplyPendingValuesAsync(targetDictionary).IgnoreAwait();
        }

        /// <summary>
        /// Targets are sent one after another. The names and values arrays come from the same list
        /// in the same order, so index i pairs a name with its value. Pending values are cleared
        /// only for a target whose call succeeded. An exception that ShouldExceptionBeCaught
        /// accepts leaves that target's pending values in place and moves on to the next target.
        /// </summary>
        private async Task ApplyPendingValuesAsync(Dictionary<string, List<ModelParameterModel>> targetDictionary)
        {
            foreach (var target in targetDictionary.Keys)
            {
                try
                {
                    await _modelService.SetParameterValuesAsync(
                        target,
                        targetDictionary[target].Select(x => x.Name).ToArray(),
                        targetDictionary[target].Select(x => x.PendingValue).ToArray());
                    ClearPendingValues(target);
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Stages imported values for one target. Each name is matched to its row, and a value is
        /// staged only if it has the same dimensions as the row's current value. Names that are not
        /// found or do not match are collected and reported together in one message box.
        /// </summary>
        public void SetNewPendingValues(string target, string[] parameterNames, DataArray[] parameterValues, bool allowTemporaryVariables)
        {
            var failedParamNames = new List<string>();
            
            var parameterIndex = new Dictionary<string, int>();
            int currentindex = 0;
            foreach ( var param in AllParameters)
            {
                // The key is the target and name joined with no separator; for example, target
                // "T1" and name "Gain" give "T1Gain". Dictionary.Add throws ArgumentException if
                // two rows produce the same key.
                parameterIndex.Add(string.Join(string.Empty,param.Target, param.Name), currentindex);
                currentindex++;
            }

            // parameterValues is read with the same index as parameterNames, so it must be at
            // least as long.
            for (int i = 0; i < parameterNames.Length; i++)
            {
                int index = 0;
                if (parameterIndex.TryGetValue(string.Join(string.Empty,target, parameterNames[i]), out index))
                {
                    ModelParameterModel param = AllParameters[index];
                    if (param != null)
                    {
                        // Converts the imported DataArray to a tag value and compares its
                        // dimensions with the row's current value before staging it.
                        bool sameDimension = param.ChannelValue.HasSameDimensions(parameterValues[i].ConvertDataArrayToTag());
                        if (sameDimension)
                        {
                            param.PendingValue = parameterValues[i].ConvertDataArrayToTag();
                        }
                        else
                        {
                            failedParamNames.Add(param.Name);
                        }
                    }
                }
                else
                {
                    failedParamNames.Add(parameterNames[i]);
                }
            }

            // Returns with no dialog when every name was staged.
            if (failedParamNames.IsEmpty())
            {
                return;
            }
            // Lists the failed names one per line inside the localized message.
            string errorMsg = string.Format(CultureInfo.CurrentCulture,
                                            LocalizedStrings.InvalidParameterImports,
                                            string.Join("\n", failedParamNames));
            // Posted to the UI thread at dialog priority, so this method returns without waiting
            // for the message box.
            Host.BeginInvoke(PriorityGroups.DialogBoxPriority, () =>
            {
                NIMessageBox.Show(errorMsg, "Error on Importing Parameters",
                    NIMessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }, "SetNewPendingValues");
        }

        /// <summary>
        /// Data view model
        /// </summary>
        public SctViewModel DataViewModel { get { return _dataViewModel; } }

        /// <summary>
        /// Return our parameters as a collection view
        /// </summary>
        public ICollectionView Parameters
        {
            get { return _parameterView; }
        }

        /// <summary >
        /// Whether the tool is currently registered for data engine status events
        /// </summary >
        public bool IsRegistered 
        { 
            get { return _registrationState == RegistrationState.Registered; } 
        }

        public SctObservableCollection<ModelParameterModel> AllParameters
        {
            get
            {
                // Lazy creation happens under the shared lock, so concurrent first reads still
                // create only one collection.
                lock (_itemsLock)
                {
                    return _sortedParameters ?? (_sortedParameters = new SctObservableCollection<ModelParameterModel>());
                }
            }
        }

        public ModelParameterModel SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                // Raises the change notification on every set, even when the value is the same.
                _selectedParameter = value; 
                NotifyPropertyChanged("SelectedParameter");
            }
        }

        /// <summary>
        /// Returns the ISCT table view model that holds all the datamodels for the rows and grouping
        /// </summary>
        protected override SctViewModel TableViewModel
        {
            get { return DataViewModel; }
        }

        /// <summary>
        /// Returns the number of rows in the table view model
        /// </summary>
        /// <param name="tableViewModel">The ISCT table view model that holds all the datamodels for the rows and grouping</param>
        /// <returns>Returns the total number of parameters</returns>
        public override int GetItemCount(SctViewModel tableViewModel)
        {
            // Reports the row count of the given table view model rather than AllParameters.Count.
            return tableViewModel.TotalRowCount;
        }

        /// <summary>
        /// Returns the ISCT Row for the specified index from the table view model
        /// </summary>
        /// <param name="tableViewModel">The ISCT table view model that holds all the datamodels for the rows and grouping</param>
        /// <param name="index">The specific index of the ISCT Row</param>
        /// <returns>Returns the ISCT Row for the specified index</returns>
        protected override IRowContent GetRowAt(SctViewModel tableViewModel, int index)
        {
            // The index is into _dataSource, the row mirror of AllParameters.
            return _dataSource[index];
        }

        /// <summary>
        /// Gets or sets the Host for the tool
        /// </summary>
        public override ICompositionHost Host
        {
            get;
            set;
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// Sort used by the table view model to order rows by model name, ascending.
        /// </summary>
        public static SortDescription GroupDescription { get; } = new SortDescription(
            new ColumnDescriptor(ModelParameterModel.ModelNameColumn),
            ListSortDirection.Ascending);
        #endregion

        #region Helper Functions
        /// <summary>
        /// Clear the pending values
        /// </summary>
        private void ClearPendingValues(string target = null)
        {
            // With a target, only that target's pending values are cleared; with null, all of them
            // are. Setting PendingValue does not add or remove items, so the enumeration over the
            // collection stays valid.
            var currentParameters = target != null
                ? _sortedParameters.Where(x => x.Target == target && x.PendingValue != null)
                : _sortedParameters.Where(x => x.PendingValue != null);

            foreach (var parameter in currentParameters)
            {
                parameter.PendingValue = null;
            }
        }

        /// <summary>
        /// The task that gets the parameter(s) from the gateway
        /// </summary>
        /// <returns></returns>
        private async Task InitializeParametersFromGatewayAsync()
        {
            // Loading starts only from Unregistered. A call made while Registering or Registered
            // does nothing, so overlapping connect paths do not load twice.
            if (_registrationState == RegistrationState.Unregistered)
            {
                _registrationState = RegistrationState.Registering;
                
                // The staging lists are emptied so that a reconnect starts from nothing.
                _initialParameterNames.Clear();
                _initialParameterTargets.Clear();
                _initialParameterValues.Clear();

                try
                {
                    var targets = await _workspaceService.GetTargetListAsync();
                    foreach (var target in targets)
                    {
                        var paramList = await _modelService.GetParametersListAsync(target);
                        // Skips targets whose parameter list is null or empty.
                        if (paramList?.Any() != true)
                        {
                            continue;
                        }
                        var initialValues = await _modelService.GetMultipleParameterDataArrayValuesAsync(target, paramList);

                        // Values are kept only when their count matches the name count, which
                        // keeps the three lists aligned. For example, 5 names and 4 values drop
                        // the whole target.
                        if (initialValues?.Length == paramList.Length) // If we are getting values for all the init parameters
                        {
                            _initialParameterNames.AddRange(paramList);
                            _initialParameterTargets.AddRange(Enumerable.Repeat(target,paramList.Length));
                            _initialParameterValues.AddRange(initialValues);
                        }
                    }

                    // Switches to the UI thread before touching the bound collections and the
                    // top-level failure state.
                    await Host.ContinueOnUI("InitializeParametersFromGatewayAsync");

                    // Removes any failure recorded by an earlier attempt.
                    ClearTopLevelFailure(MessageType.VeriStandException);

                    // Clear out the UI if exists
                    AllParameters.Clear();
                    // The data source is cleared directly, in addition to the Reset that
                    // AllParameters.Clear passes through the handler.
                    _dataSource.Clear();

                    lock (_itemsLock)
                    {
                        // Builds one model per index from the parallel lists, passing the
                        // parameter name for both the first and third arguments.
                        IEnumerable<ModelParameterModel> initialModels = Enumerable.Range(0, _initialParameterNames.Count)
                            .Select(index => new ModelParameterModel(_initialParameterNames[index], _initialParameterTargets[index], _initialParameterNames[index],
                                _initialParameterValues[index], Host));
                        AllParameters.AddRange(initialModels.ToList());
                    }

                    // Runs after the rows exist, because it finds rows in _sortedParameters by
                    // name and target.
                    await ReQueryVectorAndMatrixParametersAsync();

                    // The same OnParameterValueChange method is passed later to
                    // UnregisterForParametersAsync.
                    await _modelService.RegisterForParametersAsync(OnParameterValueChange);

                    // Set only after every step has succeeded.
                    _registrationState = RegistrationState.Registered;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation returns the state to Unregistered so a later connection can
                    // retry. A CodedException does the same and is also shown as a top-level
                    // failure.
                    _registrationState = RegistrationState.Unregistered;
                }
                catch (CodedException e)
                {
                    AddTopLevelFailure(MessageType.VeriStandException, e);
                    _registrationState = RegistrationState.Unregistered;
                }
            }
        }

        /// <summary>
        /// The task to unregister the parameters from gateway
        /// </summary>
        /// <returns></returns>
        private async Task UnRegisterParametersFromGatewayAsync()
        {
            // Acts only when Registered. The state returns to Unregistered even if unregistering
            // throws a CodedException, so the next connection can register again.
            if (_registrationState == RegistrationState.Registered)
            {
                try
                {
                    await _modelService.UnregisterForParametersAsync(OnParameterValueChange);
                }
                catch (CodedException ex)
                {
                    AddTopLevelFailure(MessageType.VeriStandException, ex);
                }
                _registrationState = RegistrationState.Unregistered;
            }
        }

        public void SelectParameter(ModelParameterModel parameter)
        {
            SelectedParameter = parameter;
        }

        /// <summary>
        /// Task for querying the vectors and matrices
        /// </summary>
        /// This is necessary due to a defect in VeriStand where the gw does not return vectors and matrices properly
        /// when subscribing in bulk. This work around re-gets those values.
        /// <returns></returns>
        private async Task ReQueryVectorAndMatrixParametersAsync()
        {
            // Reads parameter nodes from the active system definition and returns if there is no
            // definition or no matching group.
            var sys = Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition;
            var parameters = sys?.Root.FindChildrenByGUID("03D3B9A5-1485-13A6-56C6D6209A7E7998"); // guid for inbound process model parameter group
            if (parameters == null)
            {
                return;
            }

            // Keeps parameters with more than one row or more than one column: 1x1 is dropped, and
            // 3x1 is kept. The cast inside the lambda requires every child to be a ModelParameter.
            var bigParams = parameters.Where(
                parameter => ((ModelParameter)parameter).RowDimensions > 1 || ((ModelParameter)parameter).ColumnDimensions > 1)
                .Cast<ModelParameter>().ToList();

            foreach (var parameter in bigParams)
            {
                // The Name of the target parent node is compared with the row's Target.
                var target = VeriStandHelper.GetTargetParent(parameter);

                // The parameter's Expression is matched against the row's Name; parameters without
                // a row are skipped.
                var realParam = _sortedParameters.FirstOrDefault(x => x.Name == parameter.Expression && x.Target == target.Name);
                try
                {
                    if (realParam != null)
                    {
                        // Requests a single value and uses the first element returned, if there is
                        // one.
                        var dataArray = (await _modelService.GetMultipleParameterDataArrayValuesAsync(
                            target.Name, new[] { parameter.Expression })).FirstOrDefault();

                        if (dataArray != null)
                        {
                            realParam.ChannelValue = dataArray;
                        }
                    }
                }
                catch (CodedException cde)
                {
                    AddTopLevelFailure(MessageType.VeriStandException, cde);
                }
            }

        }

        /// <summary>
        /// OnParameterValueChange handler
        /// </summary>
        /// <param name="newValue"></param>
        private void OnParameterValueChange(Tuple<string, string, ITagValue> newValue)
        {
            // The tuple holds target, name and value, in that order. Changes for parameters
            // without a matching row are ignored.
            var param = _sortedParameters.FirstOrDefault(x => x.Name == newValue.Item2 && x.Target == newValue.Item1);
            if (param != null)
            {
                param.ChannelValue = newValue.Item3;
            }
        }

        public Task OnConnectingAsync()
        {
            // A new connection attempt starts with no error messages shown.
            ClearAllErrorMessages();
            return Task.CompletedTask;
        }

        public async Task OnConnectedAsync()
        {
            // The services are fetched again on every connection, before loading starts.
            _modelService = Host.GetRunTimeService<IModelService>();
            _workspaceService = Host.GetRunTimeService<IWorkspaceService>();
            await InitializeParametersFromGatewayAsync();
        }

        public async Task OnDisconnectingAsync()
        {
            ClearAllErrorMessages();
            // Unregisters first, then posts the clearing of rows to the UI thread without waiting
            // for it to run.
            await UnRegisterParametersFromGatewayAsync();
            Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () => _sortedParameters.Clear(),
                "OnDisconnectingAsync");
        }

        public Task OnDisconnectedAsync()
        {
            // No work is needed here, since the rows are already cleared while disconnecting.
            return Task.CompletedTask;
        }

        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }
        #endregion

        private enum RegistrationState
        {
            /// <summary>
            /// Unregistered is 0, the default value, so a new instance starts unregistered.
            /// </summary>
            Unregistered = 0,
            Registering = 1,
            Registered = 2,
        }
    }
}
