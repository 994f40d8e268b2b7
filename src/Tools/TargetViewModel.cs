/*
 * A view model for one target of the active system definition, holding its connection state and
 * six status readings polled from the gateway. CreateTargets builds one instance per target, and
 * each new instance starts UpdateFromGatewayAsync. That refresh registers the instance with
 * DispatcherPeriodicUpdateManager, so Update repeats it at intervals while the gateway runs;
 * HandleDisconnected unregisters it when the gateway stops. ConnectToTargetAsync and
 * DisconnectFromTargetAsync send deploy, reconnect or disconnect requests through the gateway
 * workspace on a background thread. The _updatingFromGateway flag and RegisteredForUpdates are the
 * state shared between these paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using Target = NationalInstruments.VeriStand.SystemDefinitionAPI.Target;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Targets display item on the SystemDefinitionTree
    /// </summary>
    public class TargetViewModel : ViewModelBase, IPeriodicUpdateListener
    {
        #region Private Fields
        private string _name;
        private TargetState _targetState;
        private string _time;
        private string _loopRate;
        private string _lateCount;
        private string _lastLateIteration;
        private string _systemTime;
        private string _modelLateCount;
        /// <summary>
        /// GetPaths fills in these formats in this order, and UpdateFromGatewayAsync reads the
        /// returned values by index: 0 Time, 1 LoopRate, 2 LateCount, 3 LastLateIteration, 4
        /// SystemTime, 5 ModelLateCount. For a target named T1 the first path is "Targets/T1/System
        /// Channels/Absolute Time".
        /// </summary>
        private const string TimePathFormat = "Targets/{0}/System Channels/Absolute Time";
        private const string LoopRatePathFormat = "Targets/{0}/System Channels/Actual Loop Rate";
        private const string LateCountPathFormat = "Targets/{0}/System Channels/HP Count";
        private const string LastLatePathFormat = "Targets/{0}/System Channels/Last Late Iteration";
        private const string SystemTimePathFormat = "Targets/{0}/System Channels/System Time";
        private const string ModelCountPathFormat = "Targets/{0}/System Channels/Model Count";
        /// <summary>
        /// Reentrancy guard: it is true while a refresh is in flight, so periodic ticks that arrive
        /// during the awaits return at once instead of stacking gateway queries.
        /// </summary>
        private bool _updatingFromGateway;
        /// <summary>
        /// Instances are only built through CreateTarget, which sets Target, Host and Name before
        /// any gateway call uses them.
        /// </summary>
        private TargetViewModel()
        {
        }
        /// <summary>
        /// System Definition Target Name
        /// </summary>
        public string Name
        { 
            get
            { 
                return _name;
            }
            private set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Target State received from Workspace
        /// </summary>
        public TargetState State 
        {
            get
            {
                return _targetState;
            }
            private set
            {
                if (_targetState != value)
                {
                    _targetState = value;
                    NotifyPropertyChanged(nameof(State));
                    // Asks for command availability to be re-evaluated, because which connect and
                    // disconnect commands apply depends on the state.
                    CommandExtensions.InvalidateRequerySuggested();
                }
            }

        }

        /// <summary>
        /// Current time
        /// </summary>
        public string Time
        {
            get
            {
                return _time;
            }
            private set
            {
                if (_time != value)
                {
                    _time = value;
                    NotifyPropertyChanged(nameof(Time));
                }
            }
        }

        /// <summary>
        /// Current loop rate
        /// </summary>
        public string LoopRate
        {
            get
            {
                return _loopRate;
            }
            private set
            {
                if (_loopRate != value)
                {
                    _loopRate = value;
                    NotifyPropertyChanged(nameof(LoopRate));
                }
            }
        }

        /// <summary>
        /// High-priority loop count
        /// </summary>
        public string LateCount
        {
            get
            {
                return _lateCount;
            }
            private set
            {
                if (_lateCount != value)
                {
                    _lateCount = value;
                    NotifyPropertyChanged(nameof(LateCount));
                }
            }
        }

        /// <summary>
        /// Last late iteration
        /// </summary>
        public string LastLateIteration
        {
            get
            {
                return _lastLateIteration;
            }
            private set
            {
                if (_lastLateIteration != value)
                {
                    _lastLateIteration = value;
                    NotifyPropertyChanged(nameof(LastLateIteration));
                }
            }
        }

        /// <summary>
        /// System time
        /// </summary>
        public string SystemTime
        {
            get
            {
                return _systemTime;
            }
            private set
            {
                if (_systemTime != value)
                {
                    _systemTime = value;
                    NotifyPropertyChanged(nameof(SystemTime));
                }
            }
        }

        /// <summary>
        /// Model late count
        /// </summary>
        public string ModelLateCount
        {
            get
            {
                return _modelLateCount;
            }
            private set
            {
                if (_modelLateCount != value)
                {
                    _modelLateCount = value;
                    NotifyPropertyChanged(nameof(ModelLateCount));
                }
            }
        }

        #endregion

        /// <summary>
        /// Assemble list of targets in System Definition
        /// </summary>
        public static IEnumerable<TargetViewModel> CreateTargets(ICompositionHost host)
        {
            // The Select is deferred, so every enumeration of the result builds new view models
            // and starts a new gateway refresh for each one.
            return GetAllTargets(host).Select(t => CreateTarget(t, host));
        }

        private static IEnumerable<Target> GetAllTargets(ICompositionHost host)
        {
            // With no active system definition the null-conditional yields null, which is turned
            // into an empty sequence.
            IEnumerable<Target> targets = host.GetActiveSystemDefinition()?.Root.GetTargets().GetTargetList();
            return targets ?? Enumerable.Empty<Target>();
        }

        /// <summary>
        /// Create single target from system definition information
        /// </summary>
        public static TargetViewModel CreateTarget(Target target, ICompositionHost host)
        {
            TargetViewModel viewModel = new TargetViewModel()
            {
                Target = target,
                Host = host,
                Name = target.Name
            };

            // A disabled target starts as Disconnected and every other target as Idle.
            // HandleDisconnected never overwrites Disconnected, so a disabled target keeps that
            // state while the gateway is down.
            viewModel.State = target.DisableTarget ? ClientAPI.TargetState.Disconnected : ClientAPI.TargetState.Idle;
            // Fire-and-forget first refresh. It registers the instance for periodic updates unless
            // the gateway is not running.
            AsyncHelpers.IgnoreAwait(viewModel.UpdateFromGatewayAsync());
            return viewModel;
        }

        private IWorkspace2 WorkspaceInterface
        {
            // Resolved through the host on every access and not cached, so it follows whatever
            // binding the gateway manager currently holds.
            get { return Host.VeriStandRunTimeServiceProvider().GatewayBindingManager.WorkspaceInterface; }
        }

        /// <summary>
        /// Update with status information from Gateway
        /// </summary>
        public async Task UpdateFromGatewayAsync()
        {
            // HandleDisconnected runs first for its side effects (resetting state and
            // unregistering) as well as for its result. A target that is connecting is left alone
            // so this refresh does not overwrite the Connecting state.
            if (HandleDisconnected()
                || (State == TargetState.Connecting)
                || _updatingFromGateway)
            {
                return;
            }

            try
            {
                _updatingFromGateway = true;
                // Registration happens before the first await, so later ticks reach Update.
                // Repeated calls do nothing because RegisterForUpdates checks its flag.
                RegisterForUpdates();

                //Get status info from Workspace
                await ActivityHelpers.ContinueOnBackground(Host);
                // The blocking workspace queries run off the UI thread. The values array is null
                // unless the returned state is NotExecuting.
                TargetState newState = GetTargetState(WorkspaceInterface, Name, out var values);

                //Update UI with new info
                await ActivityHelpers.ContinueOnUI(Host);
                // Back on the UI thread, so property-change notifications and command requery run
                // there.
                State = newState;

                // Only this state fills values, so the indexed reads below run only in this
                // branch. Any other state blanks the status fields.
                if (State == TargetState.NotExecuting)
                {
                    // Index 0 comes from the Absolute Time path. It is converted to a timestamp
                    // and shown in local time using the current culture.
                    PrecisionDateTime precisionDateTime = (PrecisionDateTime)ConversionHelper.ConvertToRepresentationType(values[0], NITypes.Timestamp);
                    Time = precisionDateTime.ToDateTime().ToLocalTime().ToString(CultureInfo.CurrentCulture);
                    LoopRate = values[1].ToString(CultureInfo.CurrentCulture);
                    LateCount = values[2].ToString(CultureInfo.CurrentCulture);
                    LastLateIteration = values[3].ToString(CultureInfo.CurrentCulture);
                    SystemTime = values[4].ToString(CultureInfo.CurrentCulture);
                    ModelLateCount = values[5].ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    ClearStatusFields();
                }
            }
            catch (VeriStandException)
            {
              //This means a bad path has been sent to GetMultipleChannelValues,
              //but its difficult to avoid currently. If this fails we should
              //display no channel data
            }
            finally
            {
                // Runs even when the swallowed VeriStandException ends the refresh early. In that
                // case State and the status fields keep their previous values.
                _updatingFromGateway = false;
            }

            // Checks again after the awaits, so a gateway that stopped during the refresh still
            // resets the state and stops the periodic updates.
            HandleDisconnected();
        }

        /// <summary>
        /// The target state is always queried first. Channel values are read only when the target
        /// is NotExecuting. Any error from either call is raised through ThrowIfError and ends the
        /// caller's refresh.
        /// </summary>
        private static TargetState GetTargetState(IWorkspace2 workspace, string targetName, out double[] values)
        {
            values = null;
            VeriStandExtensions.ThrowIfError(workspace.GetTargetState(targetName, out TargetState state));
            if (state == TargetState.NotExecuting)
            {
                VeriStandExtensions.ThrowIfError(workspace.GetMultipleChannelValues(GetPaths(targetName), out values));
            }
            return state;
        }

        /// <summary>
        /// Returns true when the gateway is not running. Any state except Disconnected, such as
        /// Error, NotExecuting or Connecting, becomes Idle and the fields are cleared.
        /// Unregistering happens in every such case.
        /// </summary>
        private bool HandleDisconnected()
        {
            if (!Host.IsGatewayRunning())
            {
                if (State != ClientAPI.TargetState.Disconnected)
                {
                    State = ClientAPI.TargetState.Idle;
                    ClearStatusFields();
                }
                UnregisterForUpdates();
                return true;
            }
            return false;
        }

        private void ClearStatusFields()
        {
            Time = string.Empty;
            LoopRate = string.Empty;
            LateCount = string.Empty;
            LastLateIteration = string.Empty;
            SystemTime = string.Empty;
            ModelLateCount = string.Empty;
        }

        /// <summary>
        /// Deploys to a target using the active system definition.
        /// </summary>
        /// <param name="deploy">True=Deploy, False=Redeploy</param>
        /// <param name="site">Used to prompt and save a new system definition.  Can be null if saving is not required.</param>
        /// <remarks>
        /// If TDMS API is installed and no system definition is in active node handle gracefully.
        /// </remarks>
        public async Task ConnectToTargetAsync(bool deploy, DocumentEditSite site = null)
        {
            // A true result means the license error has already been shown, so nothing is
            // deployed.
            if (await VeriStandCommands.ShowErrorIfNotLicensedForDeployAsync(Host))
            {
                return;
            }

            IWorkspace2 workspace = WorkspaceInterface;
            // If the gateway is unavailable, the failure is only logged and State is left
            // unchanged.
            if (!Host.IsGatewayValid() || workspace == null)
            {
                LogHelper.LogDeployGatewayUnavailable(deploy ? LogHelper.DeployCommand.Deploy : LogHelper.DeployCommand.Connect);
                return;
            }

            // When the gateway's system state is Offline, the whole system definition is connected
            // by path. Otherwise this one target is reconnected by name.
            bool inSystemState = Host.VeriStandRunTimeServiceProvider().GatewayBindingManager.SystemState == SystemState.Offline;
            // The save prompt appears only for a real deploy with an edit site. If it returns
            // false, the method exits before State changes to Connecting.
            if (inSystemState && deploy && site != null)
            {
                if (!await VeriStandCommands.PromptSaveActiveSystemDefinitionAsync(site))
                {
                    return;
                }
            }

            //Update Target State
            State = TargetState.Connecting;

            //Get System Definition
            Project project = Host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
            string path = Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;
            // CalibrationFilePath is null when the project has no calibration envoy. The project's
            // deployment timeout is cast to uint.
            DeployOptions options = new ClientAPI.DeployOptions
                                        {
                                            CalibrationFilePath = project.GetCalibrationEnvoy()?.GetFilePath(),
                                            DeploySystemDefinition = deploy,
                                            Timeout = (uint)project.GetDeploymentTimeout()
                                        };

            // The gateway calls below block, so they run on a background thread. The State
            // assignments after them also run on that thread.
            await ActivityHelpers.ContinueOnBackground(Host);
            if (inSystemState)
            {
                // Command the gateway to deploy
                IEnumerable<string> targets = GetAllTargets(Host).Select(t => t.Name);

                //Since this call will deploy ALL targets, we need to explicitly specify not to deploy the current target because
                //we specify the rest of the targets to deploy as undeployed. Currently, error handling will stop on the error unless
                //thrown by an exception higher up in the stack.
                options.FilteredTargets = targets.Except(new[] {Name}).ToArray();

                // FilteredTargets holds every other target's name, so only this one is deployed.
                // For targets A, B and C with this one B, FilteredTargets is {A, C}.
                Error error = workspace.ConnectToSystem(path, options);
                // Update UI on result
                if (error.IsError)
                {
                    LogHelper.LogDeployFailedWithGatewayError(error.ResolvedErrorMessage, deploy ? LogHelper.DeployCommand.Deploy : LogHelper.DeployCommand.Connect);
                    ProjectCommands.ShowConnectionError(new VeriStandException(error), Host);
                    // The error is logged and shown, and Error state marks the failed attempt. The
                    // next refresh may change it according to the gateway's report.
                    State = TargetState.Error;
                }
                else
                {
                    LogHelper.LogDeploySucceeded(deploy ? LogHelper.DeployCommand.Deploy : LogHelper.DeployCommand.Connect);
                    // NotExecuting is the state in which later refreshes read the six status
                    // channels.
                    State = TargetState.NotExecuting;
                }
            }
            else
            {
                // The reconnect uses the same options, but FilteredTargets is never set on this
                // path.
                Error error = workspace.ReconnectToSystem(Name, options);
                // Update UI on result
                if (error.IsError)
                {
                    LogHelper.LogDeployFailedWithGatewayError(error.ResolvedErrorMessage, deploy ? LogHelper.DeployCommand.Deploy : LogHelper.DeployCommand.Connect);
                    ProjectCommands.ShowConnectionError(new VeriStandException(error), Host);
                    State = TargetState.Error;
                }
                else
                {
                    LogHelper.LogDeploySucceeded(deploy ? LogHelper.DeployCommand.Deploy : LogHelper.DeployCommand.Connect);
                    State = TargetState.NotExecuting;
                }
            }
        }

        /// <summary>
        /// Undeploy a single targets
        /// </summary>
        /// <param name="undeploy">True if we want to undeploy when disconnecting</param>
        public async Task DisconnectFromTargetAsync(bool undeploy)
        {
            // DisconnectFromTargetAsync never sets State itself. The displayed state changes only
            // through a later gateway refresh.
            IWorkspace2 workspace = WorkspaceInterface;
            if (!Host.IsGatewayValid() || workspace == null)
            {
                LogHelper.LogDeployGatewayUnavailable(undeploy ? LogHelper.DeployCommand.Undeploy : LogHelper.DeployCommand.Disconnect);
                return;
            }

            await ActivityHelpers.ContinueOnBackground(Host);
            // Blocking gateway call on the background thread. Success or failure is only logged,
            // with no dialog.
            Error error = workspace.DisconnectTarget(Name, undeploy);
            if (error.IsError)
            {
                LogHelper.LogDeployFailedWithGatewayError(error.ResolvedErrorMessage, undeploy ? LogHelper.DeployCommand.Undeploy : LogHelper.DeployCommand.Disconnect);
            }
            else
            {
                LogHelper.LogDeploySucceeded(undeploy ? LogHelper.DeployCommand.Undeploy : LogHelper.DeployCommand.Disconnect);
            }
        }

        /// <summary>
        /// Idempotent. The RegisteredForUpdates flag keeps the manager from receiving duplicate
        /// registrations of this listener.
        /// </summary>
        private void RegisterForUpdates()
        {
            if (!RegisteredForUpdates)
            {
                DispatcherPeriodicUpdateManager.Register(this);
                RegisteredForUpdates = true;
            }
        }

        /// <summary>
        /// Idempotent counterpart of RegisterForUpdates. It is safe to call on every
        /// HandleDisconnected pass.
        /// </summary>
        private void UnregisterForUpdates()
        {
            if (RegisteredForUpdates)
            {
                DispatcherPeriodicUpdateManager.Unregister(this);
                RegisteredForUpdates = false;
            }
        }

        /// <summary>
        /// System Definition Target
        /// </summary>
        public Target Target { get; private set; }

        private ICompositionHost Host { get; set; }

        private bool RegisteredForUpdates { get; set; }

        /// <summary>
        /// The array order is what UpdateFromGatewayAsync relies on when it indexes values.
        /// Reordering these entries would put readings into the wrong properties.
        /// </summary>
        private static string[] GetPaths(string targetName)
        {
            return new[] {
                    string.Format(CultureInfo.InvariantCulture, TimePathFormat, targetName),
                    string.Format(CultureInfo.InvariantCulture, LoopRatePathFormat, targetName),
                    string.Format(CultureInfo.InvariantCulture, LateCountPathFormat, targetName),
                    string.Format(CultureInfo.InvariantCulture, LastLatePathFormat, targetName),
                    string.Format(CultureInfo.InvariantCulture, SystemTimePathFormat, targetName),
                    string.Format(CultureInfo.InvariantCulture, ModelCountPathFormat, targetName)};
        }

        /// <summary>
        /// The method that all implementors of <see cref="IPeriodicUpdateListener"/> must implement. This method will be invoked at regular intervals by
        /// the <see cref="DispatcherPeriodicUpdateManager"/> when the listener is registered with this class. This method will not be invoked if the dispatcher is shutting down.
        /// </summary>
        /// <param name="condition">Contains data about the <see cref="DispatcherPeriodicUpdateManager"/> which determines whether or not this listener should reate UI for display.</param>
        public void Update(PeriodicUpdateCondition condition)
        {
            // Fire-and-forget. Ticks that arrive while a refresh is still running are dropped by
            // the _updatingFromGateway guard.
            AsyncHelpers.IgnoreAwait(UpdateFromGatewayAsync());
        }
    }
}
