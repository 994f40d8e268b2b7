using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Restricted.VeriStand.ClientAPI;
using NationalInstruments.Restricted.VeriStand.SystemDefinitionAPI;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Internal;
using DirectoryUtilities = NationalInstruments.VeriStand.Internal.DirectoryUtilities;
using SpecialDirectories = NationalInstruments.VeriStand.Internal.SpecialDirectories;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// This class provides properties and methods for interacting with VeriStand
    /// </summary>
    [Export(typeof(VeriStandHelper))]
    public class VeriStandHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// MEF sets the Host property import after this constructor returns, so Host must not be
        /// used here. The host argument is ignored.
        /// </summary>
        [ImportingConstructor]
        VeriStandHelper([Import]ICompositionHost host)
        {
        }

        /// <summary>
        /// Gets the current system definition file path.
        /// </summary>
        public string SystemDefinitionPath => ActiveSystemDefinition?.Root.GetDocumentPath() ?? string.Empty;

        internal void UpdateActiveSystemDefinitionInProjectFile(Project project, string systemDefinitionPath)
        {
            using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Update value", TransactionPurpose.User))
            {
                var sdfPathEnvoy = ((SdfFilePath)project.GetOrCreateSdfFilePathEnvoy().ReferenceDefinition);
                string activeSdfPath = systemDefinitionPath;
                // When StoragePath is not rooted, the path is stored as given. Otherwise it
                // becomes a symbolic path relative to the project folder.
                if (LongPath.IsPathRooted(project.StoragePath))
                {
                    var projectDirectory = LongPath.GetDirectoryName(project.StoragePath) ?? string.Empty;
                    activeSdfPath = DirectoryUtilities.GetSymbolicPath(systemDefinitionPath, projectDirectory, SpecialDirectories.Project);
                }
                // An empty result keeps the existing SdfPath, yet the transaction is still
                // committed.
                if (!string.IsNullOrEmpty(activeSdfPath))
                {
                    sdfPathEnvoy.SdfPath = activeSdfPath;
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Gets the currently active System Definition object
        /// </summary>
        public SystemDefinition ActiveSystemDefinition =>
            SystemDefinitionReferencedFileService.FromEnvoy(ActiveSystemDefinitionEnvoy)?.SystemDefinitionWrapper.SystemDefinition;

        private VeriStandEnvoyService _veriStandEnvoyService;

        VeriStandEnvoyService VeriStandEnvoyService
        {
            get
            {
                // Cached after the first success, so the non-shared exports are resolved only
                // once.
                if (_veriStandEnvoyService != null)
                {
                    return _veriStandEnvoyService;
                }

                try
                {
                    // First throws if no VeriStandEnvoyServiceInitialization is exported; only
                    // ShutdownException is caught below.
                    var envoyInitializationService = (VeriStandEnvoyServiceInitialization)Host.GetNonSharedExportedValues<IEnvoyServiceFactory>().First(service => service is VeriStandEnvoyServiceInitialization);
                    _veriStandEnvoyService = envoyInitializationService.VeriStandEnvoyService;
                    return _veriStandEnvoyService;
                }
                catch (ShutdownException)
                {
                    // This can happen if the user hits escape on the UI while the editor is loading. 
                    // Just suppress so that the VeriStand engine can shut down gracefully. (976124)
                }

                // Not cached, so the next access tries again.
                return null;
            }
        }

        StorageChannelAndAliasBrowser _activeChannelsSystemDefinitionBrowser;

        /// <summary>
        /// Gets a browser reflecting the channels of the current system definition
        /// </summary>
        public StorageChannelAndAliasBrowser ActiveChannelsSystemDefinitionBrowser
        {
            get
            {
                // Created once and reused; later accesses only rebuild its filters.
                if (_activeChannelsSystemDefinitionBrowser == null)
                {
                    _activeChannelsSystemDefinitionBrowser = new StorageChannelAndAliasBrowser
                    {
                        HideDisabledTargets = true
                    };
                }

                if (IsSystemDefinitionValid)
                {
                    // Set on every access while valid, not only on rebuild.
                    _activeChannelsSystemDefinitionBrowser.ParametersView = true;
                    // GetDirtyAndReset consumes the flag, so filters rebuild once per
                    // invalidation. While no system definition is valid, the flag is not read and
                    // stays set.
                    if (_activeChannelsSystemDefinitionBrowseNeedsUpdate.GetDirtyAndReset())
                    {
                        try
                        {
                            //I'm passing filters of type "and" here because I want each child to be filtered as an item, as opposed to albums.
                            _activeChannelsSystemDefinitionBrowser.SetSystemDefinitionDisplayFilter(
                                ISystemDefinitionBrowserFilterType.And, ScalarReadableOrWritableChannelFilter,
                                ISystemDefinitionBrowserFilterType.And, AliasScalarReadableOrWritableChannelFilter,
                                ISystemDefinitionBrowserFilterType.And, ScalarParameterFilter);
                            // ActiveSystemDefinition is dereferenced here on the strength of the
                            // IsSystemDefinitionValid check just above.
                            _activeChannelsSystemDefinitionBrowser.StartNode = ActiveSystemDefinition.Root.BaseNodeType;
                        }
                        catch (Exception)
                        {
                            //rethrow this as fatal if we are not in calling from within in a unit test
                            if (!GlobalTestingState.IsInTestCode)
                            {
                                // Under test the flag is already reset, so a failed setup is not
                                // retried until the next invalidation.
                                throw;
                            }
                        }
                    }
                }
                return _activeChannelsSystemDefinitionBrowser;
            }
        }

        StorageChannelAndAliasBrowser _activeChannelsAndWaveformsSystemDefinitionBrowser;

        /// <summary>
        /// Gets a browser reflecting the channels and waveforms of the current system definition
        /// </summary>
        public StorageChannelAndAliasBrowser ActiveChannelsAndWaveformsSystemDefinitionBrowser
        {
            get
            {
                if (_activeChannelsAndWaveformsSystemDefinitionBrowser == null)
                {
                    _activeChannelsAndWaveformsSystemDefinitionBrowser = new StorageChannelAndAliasBrowser
                    {
                        HideDisabledTargets = true
                    };
                }

                // Short-circuit evaluation keeps the dirty flag set until a system definition is
                // valid, so the first access after that rebuilds.
                if (IsSystemDefinitionValid && _activeChannelsAndWaveformsSystemDefinitionBrowserNeedsUpdate.GetDirtyAndReset())
                {
                    _activeChannelsAndWaveformsSystemDefinitionBrowser.SetSystemDefinitionDisplayFilter(
                        ISystemDefinitionBrowserFilterType.And, ScalarChannelsAndWaveformsFilter,
                        ISystemDefinitionBrowserFilterType.And, AliasChannelsAndWaveformsFilter,
                        ISystemDefinitionBrowserFilterType.And, ScalarParameterFilter);

                    _activeChannelsAndWaveformsSystemDefinitionBrowser.StartNode = ActiveSystemDefinition.Root.BaseNodeType;
                }

                return _activeChannelsAndWaveformsSystemDefinitionBrowser;
            }
        }


        StorageChannelAndAliasBrowser _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser;

        /// <summary>
        /// Gets a browser reflecting the channels and waveforms of the current system definition. Use this
        /// browser if you would like the tree nodes to have checkboxes
        /// </summary>
        public StorageChannelAndAliasBrowser ActiveChannelsAndWaveformsCheckBoxSystemDefinitionBrowser
        {
            get
            {
                if (_activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser == null)
                {
                    _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser = new StorageChannelAndAliasBrowser
                    {
                        ShowCheckBox = true,
                        HideDisabledTargets = true
                    };
                }

                if (IsSystemDefinitionValid && _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowserNeedsUpdate.GetDirtyAndReset())
                {
                    _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser.SetSystemDefinitionDisplayFilter(
                        ISystemDefinitionBrowserFilterType.And, ScalarChannelsAndWaveformsFilter,
                        ISystemDefinitionBrowserFilterType.And, AliasChannelsAndWaveformsFilter);

                    _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser.StartNode = ActiveSystemDefinition.Root.BaseNodeType;
                    // Turned off only when the filters are rebuilt. The channel and writable
                    // browsers set ParametersView to true instead.
                    _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser.ParametersView = false;
                }

                return _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowser;
            }
        }

        private readonly ThreadSafeDirtyFlag _activeChannelsSystemDefinitionBrowseNeedsUpdate = new ThreadSafeDirtyFlag();
        readonly ThreadSafeDirtyFlag _activeChannelsAndWaveformsSystemDefinitionBrowserNeedsUpdate = new ThreadSafeDirtyFlag();
        readonly ThreadSafeDirtyFlag _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowserNeedsUpdate = new ThreadSafeDirtyFlag();
        readonly ThreadSafeDirtyFlag _writableChannelsOnlySystemDefinitionBrowserNeedsUpdate = new ThreadSafeDirtyFlag();
        readonly ThreadSafeDirtyFlag _alarmsOnlySystemDefinitionBrowserNeedsUpdate = new ThreadSafeDirtyFlag();

        /// <summary>
        /// Gets a filter that matches only the alarms of the current System Definition
        /// </summary>
        public static readonly TravNdCompoundFilter AlarmsFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                new TravNdVisibleNodes(),
                new TravNdMatchGUIDFilter(new string[] { "03D3B791-1485-13A6-56D2B019287A4256" })
            }, TravNdCompoundFilter.CompoundEvaluation.And);

        /// <summary>
        /// Gets a filter for aliases that depend on the alarms matched by <see cref="AlarmsFilter"/>.
        /// </summary>
        public static readonly TravNdAliasDependentFilter AliasAlarmsFilter = new TravNdAliasDependentFilter(AlarmsFilter);

        /// <summary>
        /// Visible nodes that are writable channels or that match the listed type GUID.
        /// </summary>
        private static readonly ITraverseNodeFilter _writableChannelOrParameterFilter = new TravNdCompoundFilter
        (
            new ITraverseNodeFilter[]
            {
                new TravNdVisibleNodes(),
                new TravNdCompoundFilter
                (
                    new ITraverseNodeFilter[]
                    {
                        new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.WritableOnly),
                        new TravNdMatchGUIDFilter(new string[] { "03D3B9A5-1485-13A6-56C6D6209A7E7998" }),
                    },
                    TravNdCompoundFilter.CompoundEvaluation.Or
                ),
            },
            TravNdCompoundFilter.CompoundEvaluation.And
        );

        /// <summary>
        /// Gets a filter for scalar writable channels and parameters of the current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter ScalarWritableChannelOrParameterFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                _writableChannelOrParameterFilter,
                new ScalarFilter()
            },
            TravNdCompoundFilter.CompoundEvaluation.And);

        /// <summary>
        /// Gets a filter for array writable channels and parameters of the current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter ArrayWritableChannelOrParameterFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                _writableChannelOrParameterFilter,
                new ArrayFilter()
            },
            TravNdCompoundFilter.CompoundEvaluation.And);

        /// <summary>
        /// Gets a filter for aliases to scalar writable channels and parameters
        /// of the current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter AliasScalarWritableChannelOrParameterFilter = 
            new TravNdAliasDependentFilter(ScalarWritableChannelOrParameterFilter);

        /// <summary>
        /// Gets a filter for aliases to array writable channels and parameters of the 
        /// current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter AliasArrayWritableChannelOrParameterFilter =
            new TravNdAliasDependentFilter(ArrayWritableChannelOrParameterFilter);

        /// <summary>
        /// Drained only by SetAndLoadActiveSystemDefinitionCoreAsync, in enqueue order.
        /// </summary>
        private readonly ConcurrentQueue<Func<Task>> _updatingSystemDefinitionTasks = new ConcurrentQueue<Func<Task>>();

        /// <summary>
        /// Gets a task representing the system definition add against the engine.
        /// This may or may not be yet completed/started. Do not use this property
        /// or any members of the returned task to trigger the execution of the
        /// add. Instead, the caller should use an AddSystemDefinitionUpdateTask.
        /// Any tasks added to this queue will be executed after the current 
        /// add completes/fails.
        /// </summary>
        public Task UpdatingSystemDefinitionTask { get; private set; } = Task.CompletedTask;

        private async Task RunActionOnUiThreadAsync(Action action)
        {
            // Switches to the UI thread first, so action may touch UI objects.
            await ActivityHelpers.ContinueOnUI(Host, AsyncTaskPriorityHelpers.WorkerNormalOrInheritedPriority, nameof(RunActionOnUiThreadAsync));
            action();
        }

        internal void AddSystemDefinitionUpdateTask(Func<Task> task)
        {
            _updatingSystemDefinitionTasks.Enqueue(task);
        }

        void InvalidateActiveSystemDefinitionBrowsers()
        {
            // Only marks the flags; each browser rebuilds lazily on its next access.
            _activeChannelsAndWaveformsSystemDefinitionBrowserNeedsUpdate.SetDirty();
            _activeChannelsSystemDefinitionBrowseNeedsUpdate.SetDirty();
            _writableChannelsOnlySystemDefinitionBrowserNeedsUpdate.SetDirty();
            _activeChannelsAndWaveformsCheckboxSystemDefinitionBrowserNeedsUpdate.SetDirty();
            _alarmsOnlySystemDefinitionBrowserNeedsUpdate.SetDirty();
        }

        StorageChannelAndAliasBrowser _writableChannelsOnlySystemDefinitionBrowser;

        /// <summary>
        /// Gets a browser that shows only writable channels of the current system definition
        /// </summary>
        public StorageChannelAndAliasBrowser WritableChannelsOnlySystemDefinitionBrowser
        {
            get
            {
                if (_writableChannelsOnlySystemDefinitionBrowser == null)
                {
                    _writableChannelsOnlySystemDefinitionBrowser =
                        new StorageChannelAndAliasBrowser { HideDisabledTargets = true };
                }

                if (IsSystemDefinitionValid)
                {
                    if (_writableChannelsOnlySystemDefinitionBrowserNeedsUpdate.GetDirtyAndReset())
                    {
                        //I'm passing filters of type "and" here because I want each child to be filtered as an item, as opposed to albums.
                        _writableChannelsOnlySystemDefinitionBrowser.SetSystemDefinitionDisplayFilter(
                            ISystemDefinitionBrowserFilterType.And, ScalarWritableChannelOrParameterFilter,
                            ISystemDefinitionBrowserFilterType.And, AliasScalarWritableChannelOrParameterFilter,
                            ISystemDefinitionBrowserFilterType.And, ScalarParameterFilter);

                        _writableChannelsOnlySystemDefinitionBrowser.StartNode = ActiveSystemDefinition.Root.BaseNodeType;
                    }
                    _writableChannelsOnlySystemDefinitionBrowser.ParametersView = true;
                }

                return _writableChannelsOnlySystemDefinitionBrowser;
            }
        }

        StorageChannelAndAliasBrowser _alarmsOnlySystemDefinitionBrowser;

        /// <summary>
        /// Gets a browser that shows both alarms and aliases of the current System Definitions
        /// </summary>
        public StorageChannelAndAliasBrowser AlarmsOnlySystemDefinitionBrowser
        {
            get
            {
                if (_alarmsOnlySystemDefinitionBrowser == null)
                {
                    _alarmsOnlySystemDefinitionBrowser =
                        new StorageChannelAndAliasBrowser { HideDisabledTargets = true };
                }

                // Same short-circuit as the other browsers: the flag survives until a system
                // definition is valid.
                if (IsSystemDefinitionValid && _alarmsOnlySystemDefinitionBrowserNeedsUpdate.GetDirtyAndReset())
                {
                    //I'm passing filters of type "and" here because I want each child to be filtered as an item, as opposed to albums.
                    _alarmsOnlySystemDefinitionBrowser.SetSystemDefinitionDisplayFilter(
                        ISystemDefinitionBrowserFilterType.And, AlarmsFilter,
                        ISystemDefinitionBrowserFilterType.And, AliasAlarmsFilter);

                    _alarmsOnlySystemDefinitionBrowser.StartNode = ActiveSystemDefinition.Root.BaseNodeType;
                }

                return _alarmsOnlySystemDefinitionBrowser;
            }
        }

        /// <summary>
        /// Gets or sets the VeriStand gateway.
        /// </summary>
        public string Gateway
        {
            get
            {
                // Delegates to the runtime service provider; setting it raises no PropertyChanged.
                return Host.VeriStandRunTimeServiceProvider().Gateway;
            }

            set
            {
                Host.VeriStandRunTimeServiceProvider().Gateway = value;
            }
        }

        /// <summary>
        /// Gets whether the system definition in VeriStand is valid
        /// </summary>
        public bool IsSystemDefinitionValid => ActiveSystemDefinition != null;

        /// <summary>
        /// Event that occurs when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the composition host
        /// </summary>
        [Import]
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Fires the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Adds an action that is queued after the currently executing SD add (if any). This action
        /// will run after any pending loading or unloading of an SD currently in the queue.
        /// The action may be dispatched to run on the worker thread.
        /// </summary>
        /// <param name="action">The action to be scheduled.</param>
        public void AddSystemDefinitionCompleteAction(Action action)
        {
            // Only a load drains the queue. If none is running, the action waits for the next
            // SetAndLoadActiveSystemDefinitionAsync call and then runs on the UI thread.
            AddSystemDefinitionUpdateTask(() => RunActionOnUiThreadAsync(action));
        }

        /// <summary>
        /// Gets whether the VeriStand Engine is loading the system definition
        /// </summary>
        public bool UpdatingSystemDefinition => !UpdatingSystemDefinitionTask.IsCompleted;

        /// <summary>
        /// Gets or sets a value indicating the envoy referring to the current system definition.
        /// </summary>
        public Envoy ActiveSystemDefinitionEnvoy
        {
            get { return _activeSystemDefinitionEnvoy; }
            private set
            {
                // Only a real change rewires the file service subscription and raises
                // notifications.
                if (_activeSystemDefinitionEnvoy != value)
                {
                    if (_activeFileService != null)
                    {
                        // Unsubscribed before the swap so the previous file's service no longer
                        // raises changes for a system definition that is no longer active.
                        _activeFileService.PropertyChanged -= ActiveSystemDefinitionEnvoyPropertyChanged;
                        _activeFileService = null;
                    }

                    _activeSystemDefinitionEnvoy = value;

                    if (_activeSystemDefinitionEnvoy != null)
                    {
                        _activeFileService = SystemDefinitionReferencedFileService.FromEnvoy(_activeSystemDefinitionEnvoy);
                        _activeFileService.PropertyChanged += ActiveSystemDefinitionEnvoyPropertyChanged;
                    }

                    OnSystemDefinitionChanged();
                }
            }
        }

        void OnSystemDefinitionChanged()
        {
            // PEF state is settled and browsers are marked dirty before listeners are notified. A
            // handler that reads IsPefSystemDefinition or a browser then sees the new system
            // definition.
            InitializePefEngineIfNeeded();
            InvalidateActiveSystemDefinitionBrowsers();
            OnPropertyChanged(nameof(ActiveSystemDefinition));
            OnPropertyChanged(nameof(SystemDefinitionPath));
            OnPropertyChanged(nameof(IsSystemDefinitionValid));
            CommandExtensions.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the active system definition contains PE Framework code.
        /// </summary>
        public bool IsPefSystemDefinition
        {
            get { return InterfaceUtilities.TheInstance.IsPefSystemDefinition; }
            set
            {
                // The value lives in the InterfaceUtilities.TheInstance singleton; PropertyChanged
                // fires only when it changes.
                if (value != InterfaceUtilities.TheInstance.IsPefSystemDefinition)
                {
                    InterfaceUtilities.TheInstance.IsPefSystemDefinition = value;
                    OnPropertyChanged(nameof(IsPefSystemDefinition));
                }
            }
        }

        void InitializePefEngineIfNeeded()
        {
            // Reset to false whenever the data engine toggle is off, nothing is active, or no data
            // engine targets exist. This includes after the envoy is cleared.
            var isPefSystemDefinition = false;
            if (VeriStandFeatureToggles.IsPefDataEngineSupportEnabled && ActiveSystemDefinition != null
                && DataEngineTargets.TryGetDataEngineTargets(ActiveSystemDefinition, out DataEngineTargets dataEngineTargets))
            {
                isPefSystemDefinition = true;
                var pefEngine = Host.GetSharedExportedValueOrDefault<IVeriStandPefEngine>();
                // Started without awaiting. A missing engine export still marks the definition as
                // PEF.
                pefEngine?.StartEngineAsync().IgnoreAwait();
            }
            
            IsPefSystemDefinition = isPefSystemDefinition;
        }

        void ActiveSystemDefinitionEnvoyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A replaced wrapper counts as a system definition change even though the envoy itself
            // is unchanged.
            if (e.PropertyName == nameof(SystemDefinitionReferencedFileService.SystemDefinitionWrapper))
            {
                OnSystemDefinitionChanged();
            }
        }

        /// <summary>
        /// This function searches for a basenode in the SD by its NodeID value
        /// (NodeID values are used to avoid multiple unique instances of the same
        /// underlying object, whose instance IDs are not unique)
        /// </summary>
        /// <param name="nodeId">The NodeID value to search for</param>
        /// <param name="node">A varabile which will be populated with the found
        /// node (if found)</param>
        /// <returns>True if the node was found, else false</returns>
        public bool FindNode(ulong nodeId, out BaseNode node)
        {
            node = null;
            try
            {
                // Exceptions that ShouldExceptionBeCaught accepts are reported as false; others
                // propagate.
                node = NodeIDUtil.IDToBaseNode(nodeId);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Sets and then loads the specified system definition. If the specified
        /// SD is already loaded, this method will simply unload it first and
        /// then load it again. If it loads the new SD, all of the actions in 
        /// SystemDefinitionCompleteActions will subsequently be executed.
        /// </summary>
        /// <param name="systemDefinitionPath">
        /// The path to the SD. If this is empty or null, the active SD will be unloaded and no new SD will be added.
        /// </param>
        /// <param name="project">
        /// Optional. The caller can specify a project file to set as the active project. If omitted or null,
        /// the project is obtained from the active document currently loaded by the editor.
        /// </param>
        internal async Task SetAndLoadActiveSystemDefinitionAsync(string systemDefinitionPath, Project project = null)
        {
            project = project ?? Host.GetActiveProject();

            // The previous task is captured before being replaced, so concurrent calls form a
            // chain and each load waits for the one started before it.
            Task previousLoadTask = UpdatingSystemDefinitionTask;
            var updatingSystemDefinitionCompletionSource = new NITaskCompletionSource<bool>(nameof(SetAndLoadActiveSystemDefinitionAsync));
            UpdatingSystemDefinitionTask = updatingSystemDefinitionCompletionSource.Task;

            try
            {
                await Host.GetSharedExportedValue<ScheduledActivityManager>().RunUIActivityAsync(
                    AsyncTaskPriorityToken.WorkerNormal, 
                    "Load SystemDefinition", 
                    async () => await SetAndLoadActiveSystemDefinitionCoreAsync(previousLoadTask, systemDefinitionPath, project));
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // Cancellation is swallowed silently. Any other caught failure is shown in the
                // load error dialog, with details when the ShowLoadExceptions preference is set.
                if (!(ex is OperationCanceledException))
                {
                    var errorMessage = DocumentExtensions.GetLoadErrorMessageForException(ex, systemDefinitionPath);
                    DocumentExtensions.ShowLoadErrorHelper(host: null, ex, ShowLoadExceptionDetails, "{0}", errorMessage);
                }
            }
            finally
            {
                // Completed in finally and always with a result, so the next chained load and
                // UpdatingSystemDefinition never wait on a failed or cancelled load.
                updatingSystemDefinitionCompletionSource.SetResult(true);
            }
        }

        async Task SetAndLoadActiveSystemDefinitionCoreAsync(Task previousLoadTask, string systemDefinitionPath, Project project)
        {
            // This never throws for an earlier load, since its completion source is always given a
            // result.
            await previousLoadTask;

            try
            {
                // A null or empty path unloads. Clearing the envoy notifies listeners, and the
                // project file is left as it was.
                if (string.IsNullOrEmpty(systemDefinitionPath))
                {
                    ActiveSystemDefinitionEnvoy = null;
                    return;
                }

                string validSystemDefinitionPath;
                // A path that equals the active one after resolving is not reloaded; only the
                // queued tasks run.
                if (ResolvePathToValidSystemDefinitionPath(project, systemDefinitionPath, out validSystemDefinitionPath) &&
                    !LongPath.PathNameEquals(SystemDefinitionPath, validSystemDefinitionPath))
                {
                    var systemDefinitionEnvoy = project.GetOrCreateSystemDefinitionEnvoy(validSystemDefinitionPath);
                    // The new file is locked before the old lock is released. If LoadAsync throws,
                    // the previous system definition stays active and locked.
                    var newSystemDefinitionLock = await systemDefinitionEnvoy.LoadAsync();

                    _activeSystemDefinitionLock?.Dispose();
                    _activeSystemDefinitionLock = newSystemDefinitionLock;
                    // Set before draining the queue so queued actions already see the new system
                    // definition.
                    ActiveSystemDefinitionEnvoy = systemDefinitionEnvoy;

                    // Evaluate any tasks that came in while we were waiting.
                    while (_updatingSystemDefinitionTasks.TryDequeue(out Func<Task> task))
                    {
                        await task();
                    }

                    // The project file and the legacy project are updated only after the queued
                    // actions have run.
                    UpdateActiveSystemDefinitionInProjectFile(project, validSystemDefinitionPath);
                    await VeriStandInterop.UpdateSystemDefinitionInLegacyProjectAsync(project.Host);
                }
            }
            finally
            {
                // Evaluate any tasks that are still waiting, whether or not a new SD was loaded.
                while (_updatingSystemDefinitionTasks.TryDequeue(out Func<Task> remainingTask))
                {
                    // If a task throws here, draining stops and the remaining tasks wait for the
                    // next load.
                    await remainingTask();
                }
            }
        }

        private static bool ShowLoadExceptionDetails
        {
            get
            {
                bool defaultPref = false;
                // Read on each access, so a changed preference applies to the next error. It
                // defaults to false.
                return PreferencesHelper.Instance.GetPreference<bool>("ShowLoadExceptions", defaultPref);
            }
        }

        /// <summary>
        /// Visible nodes that are readable or writable channels.
        /// </summary>
        private static readonly ITraverseNodeFilter _readableOrWritableChannelFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                new TravNdVisibleNodes(),
                new TravNdCompoundFilter(
                    new ITraverseNodeFilter[]
                    {
                        new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.ReadableOnly),
                        new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.WritableOnly),
                    },
                    TravNdCompoundFilter.CompoundEvaluation.Or
                ),
            },
            TravNdCompoundFilter.CompoundEvaluation.And
        );

        /// <summary>
        /// Gets a filter for channels and parameters that can be read/written to that are scalar
        /// </summary>
        public static readonly ITraverseNodeFilter ScalarReadableOrWritableChannelFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                _readableOrWritableChannelFilter,
                new ScalarFilter()
            },
            TravNdCompoundFilter.CompoundEvaluation.And);

        /// <summary>
        /// Gets the filter for channels and parameters that can be read/written to that are arrays
        /// </summary>
        public static readonly ITraverseNodeFilter ArrayReadableOrWritableChannelFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                _readableOrWritableChannelFilter,
                new ArrayFilter()
            },
            TravNdCompoundFilter.CompoundEvaluation.And);

        /// <summary>
        /// Gets a filter for aliases to channels and parameters that can be read/written to that are scalar
        /// </summary>
        public static readonly ITraverseNodeFilter AliasScalarReadableOrWritableChannelFilter =
            new TravNdAliasDependentFilter(ScalarReadableOrWritableChannelFilter);

        /// <summary>
        /// Gets a filter for aliases to channels and parameters that can be read/written to that are arrays
        /// </summary>
        public static readonly ITraverseNodeFilter AliasArrayReadableOrWritableChannelFilter =
            new TravNdAliasDependentFilter(ArrayReadableOrWritableChannelFilter);

        internal bool ResolvePathToValidSystemDefinitionPath(Project project, string path, out string validSystemDefinitionPath)
        {
            // Relative paths resolve against the project folder only when the project has a rooted
            // StoragePath.
            if (LongPath.IsPathRooted(project.StoragePath))
            {
                DirectoryUtilities.TryGetFullPath(path, LongPath.GetDirectoryName(project.StoragePath), out path);
            }

            validSystemDefinitionPath = null;

            // One level of indirection: a .nivsproj is read for the path it points to, resolved
            // relative to that file's folder. The result must still pass the .nivssdf check below.
            if (LongPath.GetExtension(path) == ".nivsproj")
            {
                var projectToReadDocument = new DocumentType();
                string errorMessage;
                //inside nivsproj file, get the relative path; convert to paths[]; get current value
                projectToReadDocument.LoadSystemStorageFile(path, DirectoryUtilities.CommonApplicationData + @"\Data Storage\System Definition.xsd", out errorMessage);
                // Takes the first node matching this GUID; an empty match result throws.
                var cvt = projectToReadDocument.Item.FindNodeMatchGUID("3a41ca74-36ec-4aff-9219-9d05c8f91208", false)[0];
                cvt.GetDependentFileValue("Path", out string path1, out DependentFilePropertyType type, out string relativeTo, out bool isSymbolicPath, out string symbolicPath, out string name, out string absolutePath);

                //make a full path from the values in project.
                path = Utilities.PathTypePairToAbsolutePath(path1, type, LongPath.GetDirectoryName(path));
            }

            // Extension comparisons are ordinal and case-sensitive, and the file must exist.
            if (LongPath.GetExtension(path) == ".nivssdf" && LongPathFile.Exists(path))
            {
                validSystemDefinitionPath = path;
                return true;
            }

            return false;
        }

        internal async Task OnProjectClosedAsync()
        {
            // Clearing the envoy unsubscribes from its file service and raises the change
            // notifications.
            ActiveSystemDefinitionEnvoy = null;

            if (VeriStandFeatureToggles.IsPefDataEngineSupportEnabled)
            {
                // It's very unlikely that the PE Engine will exist at this point, but if it still does due to an error during shutdown/close, stop it here
                var pefEngine = Host.GetSharedExportedValueOrDefault<IVeriStandPefEngine>();
                if (pefEngine != null)
                {
                    await pefEngine.StopEngineAsync();
                }
            }
        }

        ILockedSourceFile _activeSystemDefinitionLock;
        Envoy _activeSystemDefinitionEnvoy;
        SystemDefinitionReferencedFileService _activeFileService;

        /// <summary>
        /// Gets the node type that represents settings for the given target. Given
        /// any node in the target, navigate back to the parent target and return
        /// its node. This is useful when sending commands to the engine.
        /// </summary>
        /// <param name="baseNode">The node that is a child of the target in the SD</param>
        /// <returns>The target node</returns>
        public static BaseNode GetTargetParent(BaseNode baseNode)
        {
            while (true)
            {
                BaseNode parent;
                // The walk starts at the parent, so the given node is never returned itself. It
                // returns null once the root is passed without a match.
                if (!baseNode.GetParent(out parent))
                {
                    return null;
                }

                // Matching uses exact, case-sensitive string equality with this type GUID.
                if (parent.TypeGUID == "775504BB-1485-13A6-56755DBF2C326980")
                {
                    return parent;
                }

                baseNode = parent;
            }
        }

        /// <summary>
        /// Function for getting active targets from active channels.
        /// This is a utility function that returns a dictionary that maps the
        /// name of a target to the channel name. This makes it easy to batch
        /// the target-based commands from a group of channels.
        /// </summary>
        /// <param name="channels">The channels from which to get targets</param>
        /// <returns></returns>
        public Dictionary<string, IList<string>> GetTargetsForChannels(string[] channels)
        {
            var result = new Dictionary<string, IList<string>>();

            foreach (var channelFullPath in channels)
            {
                BaseNode baseNodeFromChannelPath;
                // Requires an active system definition, since ActiveSystemDefinition is used
                // without a null check. Paths that are not found or have no target parent are
                // skipped.
                if (ActiveSystemDefinition.Root.FindNodeByPath(channelFullPath, out baseNodeFromChannelPath))
                {
                    BaseNode targetNode = GetTargetParent(baseNodeFromChannelPath);
                    if (targetNode != null)
                    {
                        // Grouping is by target name, so two targets with the same name share one
                        // list; duplicate paths are kept.
                        if (!result.ContainsKey(targetNode.Name))
                        {
                            result.Add(targetNode.Name, new List<string>() { channelFullPath });
                        }
                        else
                        {
                            result[targetNode.Name].Add(channelFullPath);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the target associated with a channel path given
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public string GetTargetForChannel(string channel)
        {
            BaseNode baseNodeFromChannelPath;
            // Returns an empty string, not null, when the path is unknown or has no target parent.
            if (ActiveSystemDefinition.Root.FindNodeByPath(channel, out baseNodeFromChannelPath))
            {
                BaseNode target = GetTargetParent(baseNodeFromChannelPath);
                return target?.Name ?? string.Empty;
            }
            return string.Empty;

        }

        /// <summary>
        /// Gets node name from channel path given
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public string GetNameForChannel(string channel)
        {
            BaseNode baseNodeFromChannelPath;
            if (ActiveSystemDefinition.Root.FindNodeByPath(channel, out baseNodeFromChannelPath))
            {
                return baseNodeFromChannelPath.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Function for getting active targets from active channels.
        /// This is a utility function that returns a dictionary that maps the
        /// name of a target to the channel name. This makes it easy to batch
        /// the target-based commands from a group of channels.
        /// </summary>
        /// <param name="channels">The channels from which to get targets</param>
        /// <returns></returns>
        public Dictionary<string, IList<string>> GetTargetToNameDictionaryForChannels(string[] channels)
        {
            var result = new Dictionary<string, IList<string>>();

            foreach (var channelFullPath in channels)
            {
                BaseNode baseNodeFromChannelPath;
                if (ActiveSystemDefinition.Root.FindNodeByPath(channelFullPath, out baseNodeFromChannelPath))
                {
                    BaseNode targetNode = GetTargetParent(baseNodeFromChannelPath);
                    if (targetNode != null)
                    {
                        if (!result.ContainsKey(targetNode.Name))
                        {
                            // Stores leaf names, so channels with the same name under one target
                            // cannot be told apart in the list.
                            result.Add(targetNode.Name, new List<string>() { baseNodeFromChannelPath.Name });
                        }
                        else
                        {
                            result[targetNode.Name].Add(baseNodeFromChannelPath.Name);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a unique, child node name given a prefix.
        /// </summary>
        /// <param name="node">The parent node of the node to be created</param>
        /// <param name="name">The prefix that will have the uniquifying index appended to it</param>
        /// <param name="forRename">Indicates if this is a call for rename. When renaming, we leave the name as is.</param>
        /// <returns></returns>
        public static string FindUniqueNameForChild(BaseNodeType node, string name, bool forRename = false)
        {
            // Requests exactly one name, so First always has an element.
            return FindUniqueNamesForChildren(node, name, 1, forRename).First();
        }

        /// <summary>
        /// Finds internal unique child node names given a prefix.
        /// </summary>
        /// <param name="node">The parent node of the node to be created</param>
        /// <param name="name">The prefix that will have the uniquifying index appended to it</param>
        /// <param name="count">The number of names necessary</param>
        /// <param name="forRename">Indicates if this is a call for rename.</param>
        /// <returns></returns>
        public static IEnumerable<string> FindUniqueNamesForChildren(BaseNodeType node, string name, int count, bool forRename = false)
        {
            // This is an iterator, so sanitizing and reading the children happen only when the
            // result is enumerated.
            if (!forRename)
            {
                name = SanitizeNodeName(name);
            }

            List<string> childNames = node.GetNodeChildren(false, TraversalMode.Children)
                .Select(n => n.Name)
                .ToList();
            for (int i = 0; i < count; i++)
            {
                var uniqueName = childNames.CreateUniqueName(name);
                // Each new name joins the list, so a batch never repeats a name. A count of 0
                // yields nothing.
                childNames.Add(uniqueName);
                yield return uniqueName;
            }
        }

        internal const string FallbackNodeBaseName = "Default Name";
        /// <summary>
        /// Trims '/' only at the ends and drops control characters; inner slashes and surrounding
        /// spaces stay. Example: "/Engine\tSpeed/" becomes "EngineSpeed". A null input or an empty
        /// result becomes FallbackNodeBaseName, but a spaces-only name is kept.
        /// </summary>
        internal static string SanitizeNodeName(string desiredName)
        {
            // We don't know what the originating source of a node's name is.
            // For example, it could be from an .sdf, .pdp, .sdfx file, or from Set Value.
            // As such, we "sanitize" or cleanse all file path separator chars that we know
            // will cause VS to error. Instead we just replace all inputs with "_", which we know
            // works for the None model (but parsing would take more work in and around
            // LibraryItem.DeserializedName).

            var sanitizedName = new string(desiredName?.Trim('/').Where(c => !char.IsControl(c)).ToArray());

            if (string.IsNullOrEmpty(sanitizedName))
            {
                // Empty name would cause VS to error. Use some non-missing, non-empty fallback string.
                return FallbackNodeBaseName;
            }

            return sanitizedName;
        }

        /// <summary>
        /// Finds a unique, property name given a prefix.
        /// </summary>
        /// <param name="node">The parent node to check the uniqueness against</param>
        /// <param name="name">The prefix that will have the uniquifying index appended to it</param>
        /// <returns></returns>
        public static string FindUniqueNameForProperty(BaseNodeType node, string name)
        {
            var uniqueName = name;
            var i = 1;
            // Suffixes always count from the original name. If "Gain" and "Gain 1" exist, the
            // result is "Gain 2", never "Gain 1 1".
            while (node.HasNodeProperty(name, out PropertyContent content))
            {
                name = string.Format(CultureInfo.InvariantCulture, "{0} {1}", uniqueName, i++);
            }

            return name;
        }

        /// <summary>
        /// Similiar to a channel, gets the NIType of a terminal
        /// </summary>
        /// <param name="terminal">The terminal to use</param>
        /// <returns>NITypes.Void (real) if no link for an alias.  
        /// Otherwise NITypes.Single/Double (0,x) or SglArray1D/DblArray1D (x,0,y) or SglArray2d/DblArray2D (x,y)</returns>
        public static NIType GetDataType(BaseNode terminal)
        {
            // we need to determine type from terminal type and if it's a single or double
            var channel = terminal as IChannel;
            var section = terminal as Section;
            if (channel != null)
            {
                // the channel is an alias
                var alias = channel as Alias;
                // An alias with no linked channel has no data type.
                if (alias != null && alias.LinkedChannel == null)
                {
                    return NITypes.Void;
                }

                // if the channel is an array, we will need to look at dimensions
                int row = channel.RowDimensions;
                // Only double types are produced. For example, 1x1 gives Double, 1x5 or 5x1 gives
                // DoubleArray1D, and 3x4 gives DoubleArray2D.
                int col = channel.ColumnDimensions;

                // both dimensions are 1, scalar
                if (((row == 1) && (col == 1)))
                {
                    return NITypes.Double;
                }
                    
                // one of the dimensions is greater than 0
                // 1D array, row or col is a 1
                if (((row == 1) || (col == 1)))
                {
                    return NITypes.DoubleArray1D;
                }
                    
                // 2D array chosen
                return NITypes.DoubleArray2D;
            }

            if (section != null)
            {
                // Sections become clusters with one field per child, in child order. Children are
                // typed recursively, so nested sections become nested clusters.
                var builder = NITypeExtensions.DefineCluster(NITypes.Factory);
                builder.Name = section.Name;
                foreach (var child in section.GetChildren())
                {
                    builder.DefineField(GetDataType(child), child.Name);
                }

                return builder.CreateType();
            }

            // Nodes that are neither channels nor sections give Void.
            return NITypes.Void;
        }

        /// <summary>
        /// Execute a function until it returns true or the retry timeout has elapsed - the attempts are backed-off to avoid aggresive polling.
        /// In the spirit of the windows network stack, the retry delay starts out at zero,
        /// The greater of the retry timeout or maximum retry delay above is used (the maximum retry delay cannot be zero as the multiplication below will just result in zero).
        /// If the retries fail, the delay is increased by a multiple of the retryDelayinMilliseconds
        /// and the (additionally backed-off) retry is executed again, and the multiple is increased again up to the maximum specified by <paramref name="maximumRetryDelayInMilliseconds"/>.
        /// </summary>
        /// <param name="execute">The function to execute. Return true once successful</param>
        /// <param name="retryTimeoutInSeconds">How long to retry in seconds</param>
        /// <param name="maximumRetryDelayInMilliseconds">The maximum delay between retries in milliseconds</param>
        /// <returns>true if the function executed successfully; otherwise false.</returns>
        internal async Task<bool> ExecuteWithBackedOffRetryAsync(Func<Task<bool>> execute, int retryTimeoutInSeconds, int maximumRetryDelayInMilliseconds)
        {
            int retryDelayInMilliseconds = 0;
            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime;

            do
            {
                // The first attempt runs with no delay.
                await Task.Delay(retryDelayInMilliseconds);

                if (await execute())
                {
                    return true;
                }

                if (retryDelayInMilliseconds < maximumRetryDelayInMilliseconds)
                {
                    // Delays grow as 0, 10, 110, 1110 ms and stop growing once they reach the
                    // maximum, possibly overshooting it. With a 500 ms maximum, the delay settles
                    // at 1110 ms.
                    retryDelayInMilliseconds = 10 * (retryDelayInMilliseconds + 1);
                }

                elapsedTime = DateTime.Now - startTime;
            }
            while (elapsedTime.TotalSeconds < retryTimeoutInSeconds);

            return false;
        }

        /// <summary>
        /// Also used as ScalarParameterFilter, which therefore matches scalar channels and aliases
        /// too, not only parameters.
        /// </summary>
        class ScalarFilter : ITraverseNodeFilter
        {
            /// <summary>
            /// Parameters count as scalar when they are 1x1. An alias is judged by the channel it
            /// resolves to, a channel by its own dimensions, and anything else is rejected.
            /// </summary>
            public bool CheckWithFilter(BaseNodeType node)
            {
                if (node is ParameterType parameter)
                {
                    return parameter.ColDim == 1 && parameter.RowDim == 1;
                }
                else
                {
                    var visibleChannel = (node as AliasType)?.ResolveAliasReference as ChannelType;
                    visibleChannel = visibleChannel ?? node as ChannelType;
                    return visibleChannel != null && visibleChannel.ColDim == 1 && visibleChannel.RowDim == 1;
                }
            }
        }

        class ArrayFilter : ITraverseNodeFilter
        {
            public bool CheckWithFilter(BaseNodeType node)
            {
                if (node is ParameterType parameter)
                {
                    // Any dimension above 1 makes an array, so 1x5 and 3x4 pass while 1x1 does
                    // not.
                    return parameter.ColDim > 1 || parameter.RowDim > 1;
                }
                else
                {
                    var visibleChannel = (node as AliasType)?.ResolveAliasReference as ChannelType;
                    visibleChannel = visibleChannel ?? node as ChannelType;
                    return visibleChannel != null && (visibleChannel.ColDim > 1 || visibleChannel.RowDim > 1);
                }
            }
        }

        /// <summary>
        /// Gets a filter for scalar channels and waveforms of the current system definition
        /// </summary>
        public static readonly TravNdCompoundFilter ScalarChannelsAndWaveformsFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                new TravNdCompoundFilter(
                    new ITraverseNodeFilter[]
                    {
                        new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.ReadableOnly),
                        new ScalarFilter()
                    },
                    TravNdCompoundFilter.CompoundEvaluation.And
                ),
                new TravNdMatchWFMDataType(WaveformTypeDataType.All)
            },
            TravNdCompoundFilter.CompoundEvaluation.Or);

        /// <summary>
        /// Gets a filter for channels and waveforms of the current system definition
        /// </summary>
        public static readonly TravNdCompoundFilter ReadableChannelsAndWaveformsFilter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
            {
                new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.ReadableOnly),
                new TravNdMatchWFMDataType(WaveformTypeDataType.All),
            },
            TravNdCompoundFilter.CompoundEvaluation.Or);

        /// <summary>
        /// Gets a filter for scalar parameters in the current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter ScalarParameterFilter = new ScalarFilter();

        /// <summary>
        /// Gets a filter for array parameters in the current system definition
        /// </summary>
        public static readonly ITraverseNodeFilter ArrayParameterFilter = new ArrayFilter();

        /// <summary>
        /// Gets a filter for aliases to channels and waveforms in the current system definition
        /// </summary>
        public static readonly TravNdAliasDependentFilter AliasChannelsAndWaveformsFilter =
            new TravNdAliasDependentFilter(ScalarChannelsAndWaveformsFilter);
    }
}
