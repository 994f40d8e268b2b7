using System;
using System.Threading.Tasks;
using NationalInstruments.Controls.Primitives;
using Composition = System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Restricted.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Base class for VeriStand run-time service providers in the Configuration Editor.
    /// </summary>
    public abstract class BaseVeriStandRunTimeServiceProvider : BaseRunTimeServiceProvider, IGatewayProvider, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Status code passed to Log.LogError when InitializeApplicationAsync fails to launch or
        /// reach the gateway.
        /// </summary>
        private const uint GatewayLaunchFailureCode = 1080360243u;

        /// <summary>
        /// Both flags are set only inside a using block, so they clear even when deploy or undeploy
        /// throws. While set, GetGatewayState reports Deploying or Undeploying.
        /// </summary>
        private readonly ScopedFlag _deploying = new ScopedFlag("Deploying");
        private readonly ScopedFlag _undeploying = new ScopedFlag("Undeploying");

        ActionCollator _gatewayActionCollator;

        /// <summary>
        /// Gets the gateway action collator
        /// </summary>
        public ActionCollator GatewayActionCollator
        {
            get
            {
                // Created and started on first access. Dispose only disposes it if some caller has
                // read this property.
                if (_gatewayActionCollator == null)
                {
                    _gatewayActionCollator = new ActionCollator(Host,
                        throttleFirst: true,
                        throttleLast: true,
                        throttleTime: TimeSpan.FromMilliseconds(250),
                        priority: PriorityGroups.DispatcherRepeatingScreenUpdatePriority);

                    _gatewayActionCollator.Start();
                }

                return _gatewayActionCollator;
            }
        }

        /// <inheritdoc />
        public string Gateway
        {
            get
            {
                return GatewayBindingManager.Gateway;
            }
            set
            {
                GatewayBindingManager.Gateway = value;
            }
        }

        /// <inheritdoc />
        public bool DeployMismatch
        {
            get
            {
                string sdComponentFile = GatewayBindingManager.SystemDefinitionFile;
                string sdGatewayFile = Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;
                // If either path is empty, the path comparison is skipped and only the MD5
                // mismatch decides the result.
                return (!string.IsNullOrEmpty(sdComponentFile) &&
                    !string.IsNullOrEmpty(sdGatewayFile) &&
                    !VeriStandInterop.IsSameSystemDefinition(sdComponentFile, sdGatewayFile)) ||
                    (GatewayBindingManager.MD5Mismatch);
            }
        }

        /// <summary>
        /// Deploys the system and connects to the Gateway.
        /// </summary>
        public async Task DeployAsync()
        {
            // Continue on UI because we're about to Modify our UI related properties
            await Host.ContinueOnUI();
            // The finally block raises GatewayState again after the deploying flag has been
            // released, whether deploy succeeded or threw.
            try
            {
                using (_deploying.SetFlag())
                {
                    // Raised after the flag is set, so listeners that re-read GatewayState see
                    // Deploying.
                    OnPropertyChanged(nameof(GatewayState));

                    await GatewayBindingManager.UpdateSystemStateAsync();
                    // Throwing inside the using block still clears the flag, and the finally block
                    // still notifies listeners.
                    if (GatewayBindingManager.WorkspaceInterface == null)
                    {
                        throw new InvalidOperationException("Cannot connect to gateway.");
                    }

                    // When the toggle is on, the condition short-circuits and no connection to the
                    // legacy project service is attempted.
                    if (VeriStandFeatureToggles.IsRemoveIProjectEnabled
                        || !await VeriStandInterop.TryConnectToLegacyProjectServiceAsync(Host))
                    {
                        // Without iProject, we can't deploy from within the config editor.  Just connect.
                        VeriStandCalibrationService.CheckCalibrations(Host);
                        // The system connection runs on a background thread. The next branch
                        // returns to the UI thread before the using block ends.
                        await Host.ContinueOnBackground();
                        GatewayBindingManager.ConnectToSystem(true);
                    }
                    else
                    {
                        await VeriStandInterop.GetLegacyProjectService(Host).DeployAsync();
                        await this.StartAsync();
                    }

                    await Host.ContinueOnUI();
                }

                // Runs after the deploying flag is cleared, so during the connection GatewayState
                // reports Connecting (Status Activating) rather than Deploying.
                await this.ConnectAsync();
            }
            finally
            {
                OnPropertyChanged(nameof(GatewayState));
            }
        }

        /// <summary>
        /// Disconnects the run-time service providers from the Gateway
        /// and stops the current project's run-time and shuts down the gateway.
        /// </summary>
        public async Task UndeployAsync()
        {
            try
            {
                using (_undeploying.SetFlag())
                {

                    // Raised after the flag is set, so listeners see Undeploying.
                    OnPropertyChanged(nameof(GatewayState));

                    // Disconnect active target if we're connected to it.
                    if (Host.IsConnectedToRunningGateway())
                    {
                        await Host.DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync();
                    }

                    if (VeriStandFeatureToggles.IsRemoveIProjectEnabled ||
                        !VeriStandInterop.CanConnectToLegacyProjectService(Host))
                    {
                        // Without iProject, we can't undeploy from within the config editor.  Just disconnect.
                        // Send true explicitly because we're not using iProject's undeploy method.
                        await GatewayBindingManager.DisconnectFromSystemsAsync(true);
                        // Returning here still clears the undeploying flag and raises GatewayState
                        // through the finally block.
                        return;
                    }

                    // Disconnect from gateway before calling undeploy on iProject (it will disconnect from gateway).
                    await ShutdownAsync();
                    await VeriStandInterop.GetLegacyProjectService(Host).UndeployAsync();
                }
            }
            finally
            {
                OnPropertyChanged(nameof(GatewayState));
            }
        }

        /// <summary>
        /// Gets the gateway binding manager for this Service Provider
        /// </summary>
        protected internal GatewayBindingManager GatewayBindingManager { get; private set; }

        /// <summary>
        /// Notifies users of the Error Notification event for command refresh purposes.
        /// </summary>
        public event EventHandler<ErrorNotificationEventArgs> ErrorNotification;

        /// <summary>
        /// Notify users of the Error Notification event for command refresh purposes. 
        /// Adds the error as an <see cref="ErrorNotificationEventArgs"/> and then invokes the ErrorNotification event handler
        /// </summary>
        /// <param name="gatewayError"><see cref="Error"/> to be notified</param>
        public void PublishGatewayErrorNotification(Error gatewayError)
        {
            ErrorNotification?.Invoke(this, new ErrorNotificationEventArgs(gatewayError));
        }

        /// <summary>
        /// Gets and sets whether the disconnect from client dialog will pop up when the gateway is shutdown.
        /// </summary>
        public bool HideDisconnectDialog { get; set; }

        /// <summary>
        /// Gets the IModelManager interface to the engine.
        /// </summary>
        public IModelManager2 ModelInterface { get; protected set; }

        /// <summary>
        /// Gets the IWorkspace interface to the gateway.
        /// </summary>
        public IWorkspace2 WorkspaceInterface { get; protected set; }

        /// <summary>
        /// Gets the IWaveformStreaming interface to the gateway.
        /// </summary>
        public IWaveformStreaming WaveformStreaming { get; protected set; }

        /// <summary>
        /// Gets the interface used to monitor state of asynchronous data exchange streams in the gateway.
        /// </summary>
        public IChannelStreamMonitor ChannelStreamMonitor { get; protected set; }

        /// <summary>
        /// Gets the IDataLogging interface to the gateway.
        /// </summary>
        public IDataLogging DataLogging { get; protected set; }

        /// <summary>
        /// Gets the Calibration2 interface to the gateway.
        /// </summary>
        public ICalibration2 Calibration2 { get; protected set; }

        /// <summary>
        /// Gets the Alarm manager interface to the gateway.
        /// </summary>
        public IAlarmManager2 AlarmManager2 { get; protected set; }

        /// <summary>
        /// Gets the channel fault manager interface to the gateway.
        /// </summary>
        public IChannelFault ChannelFaultInterface { get; protected set; }

        /// <summary>
        /// Gets the IChannelMonitor interface to the gateway.
        /// </summary>
        public IChannelMonitor ChannelMonitor { get; protected set; }

        /// <summary>
        /// Gets a task that completes when the provider completes initialization.
        /// </summary>
        public Task InitializeGatewayTask { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Gets the state of the Gateway.
        /// This api explicitly implies that the state value returned always represents the state of the active gateway.
        /// And it implies that the caller of this api can check the status due to either :
        /// 1. Deploy or Undeploy expressing an intent to change the state. OR
        /// 2. InitializeApplication has been executed successfully, otherwise this value will be Initializing.
        /// </summary>
        public GatewayState GatewayState
        {
            get
            {
                GatewayState state = GetGatewayState();
                // For a PEF system definition, the engine status replaces the gateway state. If no
                // engine is exported, the gateway state is kept.
                if (VeriStandFeatureToggles.IsPefDataEngineSupportEnabled && InterfaceUtilities.TheInstance.IsPefSystemDefinition)
                {
                    // if PEF is configured and enabled, then we change the gateway state to reflect the status of the PEF engine
                    IVeriStandPefEngine pefEngine = Host.GetSharedExportedValueOrDefault<IVeriStandPefEngine>();
                    if (pefEngine != null)
                    {
                        state = GetPefState(pefEngine);
                    }
                }

                return state;
            }
        }

        /// <summary>
        /// Checks run in priority order, and the first match wins. For example, while the workspace
        /// is missing, Error is reported even during a deploy.
        /// </summary>
        private GatewayState GetGatewayState()
        { 
            // Perform gateway initialization checks:
            if (!InitializeGatewayTask.IsCompleted)
            {
                return ServiceModel.GatewayState.Initializing;
            }

            // A null workspace counts as Error, so a failed InitializeApplicationAsync ends here
            // once its task completes.
            if (GatewayBindingManager.SystemStateError?.IsError == true ||
                GatewayBindingManager.WorkspaceInterface == null)
            {
                return ServiceModel.GatewayState.Error;
            }

            if (!VeriStandInterop.GetLegacyProjectService(Host).IsActiveProject())
            {
                return ServiceModel.GatewayState.ProjectMismatch;
            }

            if (_deploying.IsSet)
            {
                return ServiceModel.GatewayState.Deploying;
            }

            if (_undeploying.IsSet)
            {
                return ServiceModel.GatewayState.Undeploying;
            }

            if (Status == RunTimeProviderStatus.Activating)
            {
                return ServiceModel.GatewayState.Connecting;
            }

            if (Status == RunTimeProviderStatus.Active)
            {
                return ServiceModel.GatewayState.Active;
            }

            if (GatewayBindingManager.SystemState == SystemState.Active)
            {
                return ServiceModel.GatewayState.ActiveButDisconnected;
            }

            return ServiceModel.GatewayState.Idle;
        }

        private GatewayState GetPefState(IVeriStandPefEngine engine)
        {
            switch (engine.Status)
            {
                case VeriStandPefEngineStatus.Loading:
                    return ServiceModel.GatewayState.Initializing;
                case VeriStandPefEngineStatus.Stopped:
                // A stopping engine is already reported as Idle.
                case VeriStandPefEngineStatus.Stopping:
                    return ServiceModel.GatewayState.Idle;
                case VeriStandPefEngineStatus.Error:
                    return ServiceModel.GatewayState.Error;
                case VeriStandPefEngineStatus.Running:
                    return ServiceModel.GatewayState.Active;
                case VeriStandPefEngineStatus.Disconnected:
                    return ServiceModel.GatewayState.ActiveButDisconnected;
                default:
                    // Any status not listed is treated as an error.
                    return ServiceModel.GatewayState.Error;
            }
        }

        #region Protected Methods

        /// <summary>
        /// Disposes of the resources held by this provider.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When overridden, disposes of native resources and optionally disposes of managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> to dispose unmanaged and managed resources.
        /// <see langword="false"/> to dispose only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                (this.GatewayBindingManager as IDisposable)?.Dispose();
                _gatewayActionCollator?.Dispose();
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Lets DeployAsync and UndeployAsync raise the event from background continuations.
            // Handlers may run after this method returns.
            Host.BeginInvokeIfNecessary(
                () => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)),
                nameof(OnPropertyChanged));
        }
        #endregion

        private void GatewayBindingManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // GatewayState is derived from the binding manager's state, so any change to that
            // state re-raises GatewayState.
            OnPropertyChanged(nameof(GatewayState));
        }

        /// <inheritdoc />
        public override void OnImportsSatisfied()
        {
            base.OnImportsSatisfied();
            // Members that use GatewayBindingManager before this point see null.
            GatewayBindingManager = new GatewayBindingManager(Host);
            GatewayBindingManager.PropertyChanged += GatewayBindingManager_PropertyChanged;
        }

        /// <summary>
        /// Performs application-specific initialization needed before the 
        /// application user interface (UI) is created.
        /// </summary>
        public async Task InitializeApplicationAsync()
        {
            // Replaces the completed default task with a pending one, so GatewayState reports
            // Initializing until the SetResult call below.
            var initializeTaskCompletionSource = new NITaskCompletionSource<bool>("InitializeGatewayTask");
            InitializeGatewayTask = initializeTaskCompletionSource.Task;

            try
            {
                // A null result means no workspace is reachable yet. The gateway and project
                // server are started, and the check is repeated.
                if (GatewayBindingManager.InitializeWorkspace() == null)
                {
                    await InterfaceUtilities.TheInstance.StartGatewayAndProjectServerAsync();
                }

                // Only a local gateway counts as a launch failure. For any other host, a missing
                // workspace is not logged here and shows up later as GatewayState Error.
                if (GatewayBindingManager.InitializeWorkspace() == null &&
                    GatewayBindingManager.Gateway == "localhost")
                {
                    throw new InvalidStateException("Could not connect to gateway process");
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // Failures are logged and shown to the user but not rethrown, so initialization
                // still completes below. An exception rejected by the filter skips SetResult and
                // leaves InitializeGatewayTask pending.
                Log.LogError(GatewayLaunchFailureCode, ex, "Gateway launch failure.");
        
                Host.LogUserMessage(new DebugMessage("Gateway", DebugMessageSeverity.Error,
                    "Could not find or create gateway."));
            }

            // The task always completes with true, even after a failure. Callers must use
            // GatewayState, not this task, to learn the outcome.
            initializeTaskCompletionSource.SetResult(true);
            // Makes commands re-query their state now that GatewayState has left Initializing.
            CommandExtensions.InvalidateRequerySuggested();
        }
    }
}
