/*
 * Backs a tool window that shows a table of chosen model signals, grouped by a signal group
 * column. It stores the selected signals and each group's expanded state through a settings
 * manager, and it checks the rows against the active system definition. The constructor restores
 * the saved rows and group states, builds a grouping table over one ModelSignalsDataSource that
 * every other member reads or changes, and listens for data engine state changes. New selections
 * come from a tree view dialog and go through SetSignalsToView, which swaps rows, rebuilds
 * samplers, keeps the active filter, saves and registers rows again when the gateway is running.
 * Verification looks signals up on a background thread and marks rows valid or invalid back on the
 * UI thread.
 */
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.XMLReader;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// View model for the model signal viewer.
    /// </summary>
    public sealed class ModelSignalViewerViewModel : ToolWindowViewModelBase, IDataEngineStateChangeObserver
    {
        /// <summary>
        /// Current filter text, read lazily by the filter predicate each time the table filters
        /// rather than captured when the filter is added.
        /// </summary>
        private string _filterText;

        /// <summary>
        /// The id for this window as a string.
        /// </summary>
        public const string WindowIdValue = "{93CE3D06-3F02-4F49-BFA6-59001062D616}";

        /// <summary>
        /// The id for this window.
        /// </summary>
        public static readonly Guid WindowId = new Guid("{93CE3D06-3F02-4F49-BFA6-59001062D616}");

        /// <summary>
        /// Gets or sets the composition host.
        /// </summary>
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSignalViewerViewModel"/> class.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="editSite">The edit site being shown in.</param>
        public ModelSignalViewerViewModel(ICompositionHost host, ToolWindowEditSite editSite)
        {
            // Host must be set first, because the saved-signal lookup and the data source below
            // both read it.
            Host = host;
            EditSite = editSite;

            // Rows rebuilt from saved settings, or an empty list when there is no settings manager
            // or nothing was saved.
            var signalRows = GetSavedSignals();
            ModelSignalsDataSource = new ModelSignalsDataSource(Host);
            if (signalRows.Any())
            {
                ModelSignalsDataSource.AddItems(signalRows);
            }

            // Sorting on the signal group column orders the grouping table by group, ascending.
            var descendingSignalGroupColumnDescription = new SortDescription(
                ModelSignalsDataSource.SignalGroupColumnDescriptor,
                ListSortDirection.Ascending);

            ModelSignalTableViewModel = new GroupingTableViewModel(ModelSignalsDataSource, descendingSignalGroupColumnDescription);
            ((GroupingTableViewModel)ModelSignalTableViewModel).SetGroupExpandedState(GetSavedGroupStates());
            // Only an ExpandedRowCount change triggers a save of the group states; every other
            // property change is ignored.
            ModelSignalTableViewModel.PropertyChanged += OnGroupExpandedCollapsed;

            // The rows passed here are the ones just added above, so this call is made mostly for
            // its other steps: creating samplers, saving, registering with the gateway when it is
            // running, notifying HasSignals and logging.
            if (signalRows.Any())
            {
                SetSignalsToView(signalRows);
            }

            SignalSelectionCommand = new RelayCommandEx(HandleSignalSelection) { UniqueId = "NI.ModelSignalViewer:SignalSelectionCommand"};
            VerifySignalsCommand = new RelayCommandEx(HandleVerifySignals) { UniqueId = "NI.ModelSignalViewer:VerifySignalsCommand" };

            // Registering as a status listener makes the connect and disconnect callbacks below
            // register and unregister rows as the engine state changes.
            host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);
        }

        /// <summary>
        /// Holds the rows shown in the table; the grouping table view model, filtering, saving and
        /// validation all work on this one instance.
        /// </summary>
        private ModelSignalsDataSource ModelSignalsDataSource { get; set; }

        private void HandleVerifySignals(ICommandParameter parameter)
        {
            // Validation is wrapped in a UI-affinity activity so the busy dialog can show progress
            // until the activity finishes.
            var asyncActivity =
                new BasicAsyncActivity<bool>(
                    ActivityResourceAffinities.Ui,
                    AsyncTaskPriority.Normal,
                    "Verify signals in table",
                    async () =>
                {
                    await ValidateSignalsInTableAsync();
                    return true;
                });
            BusyDialog.ShowIndeterminateBusyDialog(
                RootEditSite,
                asyncActivity,
                "Verifying signals...",
                "Verifying Signals");
        }

        private void HandleSignalSelection(ICommandParameter parameter)
        {
            // Fire-and-forget, because the command handler is synchronous while the dialog flow is
            // asynchronous.
            AsyncHelpers.IgnoreAwait(GetAndShowSelectedSignalsAsync());
        }

        private async Task GetAndShowSelectedSignalsAsync()
        {
            var documentEditSite = DocumentEditSite.GuessEditSite(Host);
            var selectedSignals = GetSelectedSignalPaths();
            // The dialog starts with the rows already in the table marked as selected.
            var signalsTreeViewDialogViewModel = new ModelSignalTreeViewDialogViewModel(documentEditSite, Host, selectedSignals);
            // The table changes only when the dialog reports success; otherwise it is left as it
            // was.
            if (await signalsTreeViewDialogViewModel.ShowDialogAndUpdateItemsInModelAsync())
            {
                var selectedSignalsInTreeView = signalsTreeViewDialogViewModel.GetSctSignals();
                SetSignalsToView(selectedSignalsInTreeView);
            }
        }

        /// <summary>
        /// Makes the table match the given collection. Despite their names, rowsToAdd holds rows
        /// that are present but no longer wanted and are removed, and rowsToRemove holds wanted
        /// rows that are not yet present and are added. For example, with table rows {A, B} and
        /// signals {B, C}, A is removed, C is added and B stays.
        /// </summary>
        internal void SetSignalsToView(ICollection<ModelSignalRowModel> signals)
        {
            var rowsToAdd = ModelSignalsDataSource.UnderlyingRows.Except(signals);
            var rowsToRemove = signals.Except(ModelSignalsDataSource.UnderlyingRows);

            // All rows are unregistered and samplers cleared before the change, so only the final
            // set is registered and sampled afterward.
            ModelSignalsDataSource.UnregisterRows();
            ModelSignalsDataSource.ClearSignalSamplers();

            ModelSignalsDataSource.Remove(rowsToAdd);
            // The current filter state is captured before clearing, so the same descriptions can
            // be applied again once the new rows are in.
            var wasFiltered = ModelSignalsDataSource.IsFiltered;
            var filterDescriptions = ModelSignalsDataSource.FilterDescriptions.ToArray();
            if (wasFiltered)
            {
                ModelSignalsDataSource.ClearFilters();
            }
            ModelSignalsDataSource.AddItems(rowsToRemove);
            ModelSignalsDataSource.CreateSignalSamplers();
            // After the descriptions are restored, Filter runs again so the filter also covers the
            // rows that were just added.
            if (wasFiltered)
            {
                foreach (var filterDescription in filterDescriptions)
                {
                    ModelSignalsDataSource.AddFilterDescription(filterDescription);
                }
                ModelSignalsDataSource.Filter();
            }
            SaveSelectedSignals();

            // Rows are registered only while the gateway runs; otherwise OnConnectedAsync
            // registers them later.
            if (Host.IsGatewayRunning())
            {
                ModelSignalsDataSource.RegisterRows();
            }

            NotifyPropertyChanged(nameof(HasSignals));
            
            LogHelper.LogModelSignalViewerCeipInformation(signals, Host);
        }

        /// <summary>
        /// Gets a value indicating whether the table has any signals in it.
        /// </summary>
        public bool HasSignals => ModelSignalsDataSource.HasMoreThan(0);

        /// <summary>
        /// Gets or sets the string to filter the signals with.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            // Setting the same text again does nothing; a new text adds a case-insensitive
            // substring filter on the signal path column.
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    // For example, the text "gain" matches the path "Model/Gain1", because both
                    // sides are upper-cased before Contains. Entries that are not IRowContent
                    // never match.
                    ModelSignalTableViewModel.AddFilterDescription(new FilterDescription(
                        o =>
                        {
                            if (o is IRowContent row)
                            {
                                return ((string)row.Values[ModelSignalsDataSource.SignalPathColumnDescriptor.Column]).ToUpperInvariant().Contains(_filterText.ToUpperInvariant());
                            }

                            return false;
                        }), true);
                    ModelSignalTableViewModel.Filter();
                    NotifyPropertyChanged("FilterText");
                    NotifyPropertyChanged("HasSignals");
                }
            }
        }

        /// <summary>
        /// Command to verify signals in the table.
        /// </summary>
        public ICommandEx VerifySignalsCommand { get; }

        /// <summary>
        /// Command for handling the selection of a new signal.
        /// </summary>
        public ICommandEx SignalSelectionCommand { get; }

        /// <summary>
        /// Import command.
        /// </summary>
        public ICommandEx ImportSignalListCommand { get; }

        /// <summary>
        /// Export command.
        /// </summary>
        public ICommandEx ExportSignalListCommand { get; }

        /// <summary>
        /// Visibility of the import and export buttons.
        /// </summary>
        public Visibility ImportExportVisibility => VeriStandFeatureToggles.IsModelSignalViewerToolImportExportEnabled ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the signals table control view model.
        /// </summary>
        public SctViewModel ModelSignalTableViewModel { get; }

        /// <summary>
        /// Shows the tool window for the specified document.
        /// </summary>
        /// <param name="site">The document site.</param>
        /// <param name="activate">Whether to make the window active.</param>
        public static ModelSignalViewerViewModel ShowToolWindow(DocumentEditSite site, bool activate)
        {
            // Shows the window by its id and returns the control's data context; the as-cast
            // yields null if that context is not this view model.
            return site.ShowToolWindow(WindowId, activate).AsType<ModelSignalViewerControl>().DataContext as ModelSignalViewerViewModel;
        }

        /// <summary>
        /// Gets the underlying signals in the table.
        /// </summary>
        /// <returns>Model signals in the table.</returns>
        public IEnumerable<ModelSignalRowModel> GetSignals()
        {
            // OfType skips any underlying row that is not a ModelSignalRowModel.
            return ModelSignalsDataSource.UnderlyingRows.OfType<ModelSignalRowModel>();
        }

        /// <summary>
        /// Called when connecting.
        /// </summary>
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers the signal rows when connected.
        /// </summary>
        public Task OnConnectedAsync()
        {
            // Pairs with OnDisconnectingAsync, so rows stay registered only while the engine is
            // connected.
            ModelSignalsDataSource.RegisterRows();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregisters the signal rows when disconnecting.
        /// </summary>
        public Task OnDisconnectingAsync()
        {
            ModelSignalsDataSource.UnregisterRows();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when disconnected.
        /// </summary>
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }


        /// <summary>
        /// Called when starting.
        /// </summary>
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when shutting down.
        /// </summary>
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the pre-selection for the tree dialog from each row's target, model and path.
        /// </summary>
        private SelectedSignalsInformation GetSelectedSignalPaths()
        {
            var selectedSignals = new SelectedSignalsInformation();
            foreach (var row in GetSignals())
            {
                selectedSignals.AddSignalInformation(row.TargetName, row.ModelName, row.SignalPath);
            }

            return selectedSignals;
        }

        /// <summary>
        /// Writes the current rows, including their signal indexes, to the settings manager as a
        /// single committed transaction.
        /// </summary>
        private void SaveSelectedSignals()
        {
            var settingsManager = ModelSignalViewerSettingsManager.GetModelSignalViewerSettingsManager(Host);
            if (settingsManager != null)
            {
                var modelSignalUserSettings = new List<ModelSignalUserSetting>();
                foreach(var row in GetSignals())
                {
                    var signalSettingsElement = (ModelSignalUserSetting)ModelSignalUserSetting.CreateModelSignalUserSetting(ElementCreateInfo.ForNew);
                    signalSettingsElement.TargetName = row.TargetName;
                    signalSettingsElement.ModelName = row.ModelName;
                    signalSettingsElement.SignalPath = row.SignalPath;
                    signalSettingsElement.SignalIndex = row.SignalIndex;

                    modelSignalUserSettings.Add(signalSettingsElement);
                }

                // A write happens when there are rows now or rows were saved before, so emptying
                // the table clears the saved list, while going from empty to empty skips the
                // transaction.
                if(modelSignalUserSettings.Any() || settingsManager.Signals.Any())
                {
                    using (var transaction = settingsManager.TransactionManager.BeginTransaction("save signals added to the table", TransactionPurpose.UserAction))
                    {
                        settingsManager.SetSignals(modelSignalUserSettings.ToArray());
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds row models from saved settings in their stored order, each bound to the host.
        /// </summary>
        private ICollection<ModelSignalRowModel> GetSavedSignals()
        {
            var signalRows = new List<ModelSignalRowModel>();
            var settingsManager = ModelSignalViewerSettingsManager.GetModelSignalViewerSettingsManager(Host);
            if(settingsManager != null && settingsManager.Signals.Any())
            {
                foreach (var signal in settingsManager.Signals)
                {
                    signalRows.Add(new ModelSignalRowModel(signal.TargetName, signal.ModelName, signal.SignalPath,
                        signal.SignalIndex,
                        Host));
                }
            }

            return signalRows;
        }

        private void OnGroupExpandedCollapsed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ExpandedRowCount")
            {
                SaveGroupsExpandedState();
            }
        }

        /// <summary>
        /// Saves one label and expanded flag per group, only when a settings manager exists and the
        /// table has signals, and only if at least one group exists.
        /// </summary>
        private void SaveGroupsExpandedState()
        {
            var settingsManager = ModelSignalViewerSettingsManager.GetModelSignalViewerSettingsManager(Host);
            if (settingsManager != null && HasSignals)
            {
                var groupStatesList = new List<GroupExpandedCollapsedSetting>();
                foreach (var groupViewModel in ModelSignalTableViewModel.AllGroupViewModels)
                {
                    var groupState = (GroupExpandedCollapsedSetting)GroupExpandedCollapsedSetting.CreateGroupExpandedCollapsedSetting(ElementCreateInfo.ForNew);
                    groupState.GroupLabel = groupViewModel.Label;
                    groupState.IsExpanded = groupViewModel.IsExpanded;

                    groupStatesList.Add(groupState);
                }

                if (groupStatesList.Any())
                {
                    using (var transaction = settingsManager.TransactionManager.BeginTransaction("save group states", TransactionPurpose.UserAction))
                    {
                        settingsManager.SaveGroupStates(groupStatesList.ToArray());
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Maps each saved group label to its expanded flag; with no settings manager or no saved
        /// states the map is empty.
        /// </summary>
        private Dictionary<string,bool> GetSavedGroupStates()
        {
            var groupStates = new Dictionary<string, bool>();
            var settingsManager = ModelSignalViewerSettingsManager.GetModelSignalViewerSettingsManager(Host);
            if (settingsManager != null && settingsManager.GroupStates.Any())
            {
                groupStates = settingsManager.GroupStates.ToDictionary(g => g.GroupLabel, g => g.IsExpanded);
            }

            return groupStates;
        }

        /// <summary>
        /// Compares every table row with the active system definition. A row whose target, model
        /// and path all exist is validated, and its index is corrected if it changed. Any other row
        /// is invalidated. The row list is taken on the UI thread before the work moves to a
        /// background thread, and the rows are marked after returning to the UI thread.
        /// </summary>
        internal async Task ValidateSignalsInTableAsync()
        {
            var signalRows = new List<ModelSignalRowModel>();
            var signals = GetSignals();

            await ActivityHelpers.ContinueOnBackground(Host, AsyncTaskPriorityToken.WorkerNormal, nameof(ValidateSignalsInTableAsync));

            var systemDefinitionSignals = GetSignalsFromSystemDefinition();

            foreach (var signal in signals)
            {
                // A missing target or model puts the row straight into the invalid list without
                // any path lookup.
                if (systemDefinitionSignals.ContainsKey(signal.TargetName)
                    && systemDefinitionSignals[signal.TargetName].ContainsKey(signal.ModelName))
                {
                    // Maps model path to index for this target and model. For example, if a row's
                    // path "a/b" has index 3 but the definition lists "a/b" at index 5, the row's
                    // index becomes 5 and the row is later validated.
                    var signalDictionary = systemDefinitionSignals[signal.TargetName][signal.ModelName]
                        .ToDictionary(s => s.ModelPath, s => s.Index);
                    if (signalDictionary.ContainsKey(signal.SignalPath))
                    {
                        // signal is in system definition, update signal index if it has changed
                        if (signalDictionary[signal.SignalPath] != signal.SignalIndex)
                        {
                            signal.SignalIndex = signalDictionary[signal.SignalPath];
                        }
                    }
                    else
                    {
                        signalRows.Add(signal);
                    }
                }
                else
                {
                    signalRows.Add(signal);
                }
            }

            await ActivityHelpers.ContinueOnUI(Host, AsyncTaskPriorityToken.WorkerNormal, nameof(ValidateSignalsInTableAsync));

            if (signalRows.Any())
            {
                foreach (var signalRow in signalRows)
                {
                    signalRow.Invalidate();
                }
            }

            // Every row not collected as invalid is validated, including rows whose index was just
            // updated.
            foreach (var signalRow in signals.Except(signalRows))
            {
                signalRow.Validate();
            }
        }

        /// <summary>
        /// Builds a target name to model name to signals lookup. Every target gets an entry, even
        /// one with no models, but a model is left out when it has no section with all signals or
        /// that section has no signals, so rows for such a model are treated as invalid.
        /// </summary>
        private Dictionary<string, Dictionary<string, ModelSignal[]>> GetSignalsFromSystemDefinition()
        {
            var systemDefinitionSignals = new Dictionary<string, Dictionary<string, ModelSignal[]>>();
            var systemDefinition = Host.GetActiveSystemDefinition();
            foreach (var target in systemDefinition.Root.GetTargets().GetTargetList())
            {
                var modelSignalDictionary = new Dictionary<string, ModelSignal[]>();
                foreach (var model in target.GetSimulationModels().GetModels().GetModels())
                {
                    if (model.TryGetSectionWithAllSignals(out var signalFolder))
                    {
                        var modelSignals = signalFolder.GetSignals(true);
                        if (modelSignals.Any())
                        {
                            modelSignalDictionary.Add(model.Name, modelSignals);
                        }
                    }
                }

                systemDefinitionSignals.Add(target.Name, modelSignalDictionary);
            }

            return systemDefinitionSignals;
        }
    }
}
