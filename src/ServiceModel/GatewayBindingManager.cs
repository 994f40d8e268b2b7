using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.ServiceModel
{
	/// <summary>
	/// Top-level utility for working with the <see cref="IWorkspace2"/> interface.
	/// </summary>
	public class GatewayBindingManager : INotifyPropertyChanged, IDisposable
	{
		private readonly static object _workspaceLock = new object();

		private string _gateway;
		private readonly Lazy<ScheduledActivityManager> _activityManager;
		private SystemState _systemState;
		private Error _systemStateError;
		private string _systemDefinitionFile;
		private readonly ObservableCollection<string> _deployedTargets = new ObservableCollection<string>();
		private DateTime _deployTime = DateTime.MinValue;

		internal IWorkspace2 WorkspaceInterface { get; private set; }
		public ICompositionHost Host { get; }

		/// <summary>
		/// Creates the instance of the manager.
		/// </summary>
		/// <param name="host"></param>
		public GatewayBindingManager(ICompositionHost host)
		{
			_gateway = InterfaceUtilities.DefaultGateway;

			Host = host;
			Host.GetSharedExportedValue<VeriStandHelper>().PropertyChanged += HandleVeriStandHelperPropertyChanged;
			_activityManager = new Lazy<ScheduledActivityManager>(() => Host.GetSharedExportedValue<ScheduledActivityManager>());
		}

		private void HandleVeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(VeriStandHelper.IsPefSystemDefinition))
			{
				InitializeWorkspace();
			}
		}

		/// <summary>
		/// The state of the System (Deployed, Running, or No System).
		/// </summary>
		public SystemState SystemState
		{
			get
			{
				return _systemState;
			}

			private set
			{
				if (_systemState != value)
				{
					_systemState = value;
					OnPropertyChanged(nameof(SystemState));
				}
			}
		}

		/// <summary>
		/// The last GetSystemState error.
		/// </summary>
		public Error SystemStateError
		{
			get
			{
				return _systemStateError;
			}

			private set
			{
				if (_systemStateError != value)
				{
					_systemStateError = value;
					OnPropertyChanged(nameof(SystemStateError));

					if (value.IsError)
					{
						// initialize workspace after a short delay to see if we're able to re-establish communication with the gateway
						// this is because the WorkspaceInterface handle will be closed at some point for unknown reasons, and there's
						// no LabVIEW API to help us determine accurately this has happened without trying to make a call
						InitializeWorkspaceAsync().IgnoreAwait(nameof(SystemStateError));
					}
				}
			}
		}

		/// <summary>
		/// The file path of the current System Definition.
		/// </summary>
		public string SystemDefinitionFile
		{
			get
			{
				return _systemDefinitionFile ?? string.Empty;
			}

			private set
			{
				if (_systemDefinitionFile != value)
				{
					_systemDefinitionFile = value;
					OnPropertyChanged(nameof(SystemDefinitionFile));
				}
			}
		}

		/// <summary>
		/// Targets that the last <see cref="ConnectToSystem"/> call deployed to.
		/// </summary>
		public IEnumerable<string> DeployedTargets
		{
			get
			{
				return _deployedTargets;
			}

			private set
			{
				bool targetsChanged = false;

				lock(_deployedTargets)
				{
					targetsChanged = !_deployedTargets.UnorderedEquals(value);
					if (targetsChanged)
					{
						_deployedTargets.Clear();
						_deployedTargets.AddRange(value);
					}
				}
				if (targetsChanged)
				{
					OnPropertyChanged(nameof(DeployedTargets));
				}
			}
		}

		/// <summary>
		/// The address of the Workspace's current gateway. Will switch to that gateway.
		/// </summary>
		/// <remarks>
		/// If Empty/Null is passed in, will default to the default gateway.
		/// Setting is considered an invalid operation if the system is connected to a running gateway.
		/// May throw a <see cref="VeriStandException"/> if the setting fails.
		/// </remarks>
		public string Gateway
		{
			get
			{
				return _gateway;
			}

			set
			{
				if (string.IsNullOrEmpty(value))
				{
					value = InterfaceUtilities.DefaultGateway;
				}

				if (_gateway != value)
				{
					// Since Set property requires re-initializing the workspace, don't allow it if currently connect to a VeriStand gateway
					// Still allows user to change the gateway address manually for advanced configurations
					if (Host.IsConnectedToRunningGateway() && Host.ActiveRunTimeServiceProvider() is VeriStandRunTimeServiceProvider)
					{
						throw new InvalidOperationException("Cannot change gateway address while connected.");
					}
					_gateway = value;
					InitializeWorkspace();
				}
			}
		}

		/// <summary>
		/// The Gateway Md5 checksum does not match the provided System Definition
		/// </summary>
		internal bool MD5Mismatch { get; private set; }

		/// <summary>
		/// Loads the System Definition current selected in the user interface.
		/// If the system is already connected and the URI is empty or unspecified, the currently loaded system definition will be used.
		/// If no system definition is specified and no system is currently loaded, the default system definition will be used.
		/// </summary>
		public async Task ConnectToGatewayAsync()
		{
			await RunWorkerActivityAsync("Connect To Gateway", ConnectToGatewayTask);
		}

		/// <summary>
		/// This method exists only for the scenario were the calibration and monitoring activities
		/// need to be connected to Gateway during the execution. In future, if there are activities where
		/// we know exactly when and where the Gateway is needed, we should use synchronized/awaited calls.
		/// </summary>
		private void ConnectToGatewayTask()
		{
			var workspace = WorkspaceInterface;
			if (Host.IsConnectedToRunningGateway() || workspace == null)
			{
				return;
			}

			//Get the active project and system definition paths
			string activeSystemDefPath = Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;

			UpdateSystemState();

			if (SystemStateError.IsError)
			{
				return;
			}

			//If a system is already deployed (we just have a port) then we can just connect
			if (this.SystemState == SystemState.NoDefinitionOrDeployment)
			{
				ConnectToSystem(false);
			}

			//This shouldn't happen after a proper ConnectToSystem call, but has clearly happened before the refactor of this behavior.
			//It surely points to some state synchronization bug
			if (string.IsNullOrEmpty(SystemDefinitionFile))
			{
				throw new VeriStandException(ErrorCode.NoSystemDefinitionLoaded, LocalizedStrings.NoSystemDefinitionFileLoaded);
			}

			if (string.IsNullOrEmpty(activeSystemDefPath) || !VeriStandInterop.IsSameSystemDefinition(this.SystemDefinitionFile, activeSystemDefPath))
			{
				throw new VeriStandException(ErrorCode.DifferentSystemDefinitionDeployed, LocalizedStrings.DifferentSystemDefinitionDeployed);
			}

			// Check if system definition file is different from the one deployed by gateway
			MD5Mismatch = false;
			workspace.GetSystemDefinitionMD5Checksum(out string deployedSystemDefinitionMd5Checksum).ThrowIfError();
			string localSystemDefinitionMd5Checksum = Internal.MD5Utilities.getMD5ForFile(activeSystemDefPath);
			if (deployedSystemDefinitionMd5Checksum != localSystemDefinitionMd5Checksum)
			{
				MD5Mismatch = true;
				if (Application.VeriStandPreferences.ShowSystemDefinitionDoesNotMatchGatewayWarning)
				{
					Host.BeginInvoke(Hmi.Core.Screen.PriorityGroups.DialogBoxPriority, () =>
					{
						var messageBox = new Shell.VeriStandWarningBox(null);
						Application.VeriStandPreferences.ShowSystemDefinitionDoesNotMatchGatewayWarning = !messageBox.ShowMessageBox();
					}, nameof(ConnectToGatewayTask));
				}
			}
		}

		/// <summary>
		/// Connect to or deploy the system given the passed options.
		/// </summary>
		/// <param name="deploy">When true, the system is deployed. When false, system will just connect, and system definition specified will be ignored</param>
		internal void ConnectToSystem(bool deploy)
		{
			IWorkspace2 workspace = WorkspaceInterface;
			if (workspace == null)
			{
				throw new VeriStandException(ErrorCode.WorkspaceRefnumIsInvalid, $"Failed to open a connection to VeriStand Server process");
			}

			//Get the active project and system definition paths
			string activeSystemDefPath = Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;

			var options = new DeployOptions { DeploySystemDefinition = deploy };

			var project = Host.GetActiveProject();
			using (project.AcquireModelReadLock())
			{
				options.CalibrationFilePath = project.GetCalibrationEnvoy()?.GetFilePath();
				options.Timeout = GetTimeoutValue();
			}

			workspace.ConnectToSystem(activeSystemDefPath, options).ThrowIfError();
			UpdateSystemState();
			_deployTime = DateTime.Now;
		}

		internal async Task DisconnectFromSystemsAsync(bool undeploy)
		{
			var workspace = WorkspaceInterface;
			if (workspace == null)
			{
				throw new VeriStandException(ErrorCode.WorkspaceRefnumIsInvalid, $"Failed to open a connection to VeriStand Server process");
			}

			// reset this state
			MD5Mismatch = false;

			// force the disconnect from systems onto a worker thread so as to not create any deadlocks if framework messages are waiting for the UI thread
			await Host.ContinueOnBackground(AsyncTaskPriorityToken.WorkerNormal);

			// trying to calibrate quickly right after the deployment fails (also see "RMS_update_from_read_SW_broken")
			if (undeploy && (DateTime.Now - _deployTime < TimeSpan.FromSeconds(2)))
			{
				await Task.Delay(TimeSpan.FromSeconds(2));
			}

			UpdateSystemState();
			if (SystemState == SystemState.DefinitionDeployedInDesignMode && !SystemStateError.IsError)
			{
				workspace.DisconnectFromSystem(string.Empty, undeploy).ThrowIfError();
				UpdateSystemState();
			}

			await Host.ContinueOnUI();
		}

		/// <summary>
		/// We use a uint with a value of uint.MaxValue in case the user chooses "No Deployment Timeout".
		/// </summary>
		/// <returns>The user set deployment timeout value in seconds</returns>
		private uint GetTimeoutValue()
		{
			var project = Host.GetActiveProject();
			if (!project.IsIndefiniteDeploymentTimeout())
			{
				return (uint)project.GetDeploymentTimeout();
			}
			else
			{
				return UInt32.MaxValue;
			}
		}

		/// <summary>
		/// Updates the <see cref="SystemState"/>, <see cref="DeployedTargets"/>, <see cref="SystemDefinitionFile"/> and <see cref="SystemStateError"/> properties.
		/// </summary>
		private void UpdateSystemState()
		{
			var workspace = WorkspaceInterface;
			if (workspace == null)
			{
				SystemStateError = new Error(ErrorCode.WorkspaceRefnumIsInvalid);
				return;
			}

			SystemStateError = workspace.GetSystemState(out SystemState systemState, out string systemDefinitionPath, out string[] deployedTargets);
			SystemState = systemState;
			SystemDefinitionFile = systemDefinitionPath;
			DeployedTargets = deployedTargets;
		}

		internal Task UpdateSystemStateAsync()
		{
			return RunWorkerActivityAsync("Update System State", () => UpdateSystemState());
		}

		private void HandleSystemStateChange(byte state)
		{
			UpdateSystemStateAsync().IgnoreAwait(nameof(HandleSystemStateChange));
		}

		private void HandleTargetStateChange(object sender, TargetStateChangeEventArgs e)
		{
			OnTargetStateChangedAsync(e).IgnoreAwait(nameof(HandleTargetStateChange));
		}

		private async Task OnTargetStateChangedAsync(TargetStateChangeEventArgs e)
		{
			await UpdateSystemStateAsync();
			await Host.ContinueOnUI();

			string openSystemDefinitionFile = Host.GetActiveSystemDefinition()?.DocumentType.DocumentFilePath;
			var serviceProvider = Host.VeriStandRunTimeServiceProvider();
			if (e.TargetState == TargetState.Running && serviceProvider.Status == Hmi.Core.Services.RunTimeProviderStatus.Normal && openSystemDefinitionFile == SystemDefinitionFile)
			{
				if (serviceProvider.GatewayState != GatewayState.Deploying)
				{
					// Reconnect to finish deployment when the target starts running.
					// Specifically, this also accomplishes (see comment in StateMachine):
					//  * Reconnect, which triggers download of the calibration file if it was changed while deploying.  It can only conditionally run on the
					//    OnSystemStateChange event because the gateway will not have reached DefinitionDeployedInDesignMode yet when OnTargetStateChange fires (nor will it ever).
					//  * Retarget of GDSs (again, see comment in StateMachine)
					await Host.ConnectActiveRunTimeServiceProviderAndReportErrorsAsync();
				}
			}
		}

		private Task RunWorkerActivityAsync(string description, Action action)
		{
			if(_activityManager.Value.IsShuttingDown)
			{
				return Task.CompletedTask;
			}
			var activity = new BasicActivity(ActivityResourceAffinities.None, AsyncTaskPriority.WorkerNormal, description, () => true, action);
			return _activityManager.Value.RunActivityAsync(activity);
		}

		private void WorkspaceOnOnGatewayErrorNotification(Error error)
		{
			Host.LogUserMessage(new DebugMessage("Gateway", DebugMessageSeverity.Error, error.Message));
		}

		private void WorkspaceOnOnGatewayStatusNotification(string status)
		{
			Host.LogUserMessage(new DebugMessage("Gateway", DebugMessageSeverity.Normal, status));
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region IDisposable

		private static int _initializingWorkspace;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanupWorkspace();
			}
		}
		#endregion

		internal IWorkspace2 InitializeWorkspace()
		{
			lock(_workspaceLock)
			{
				CleanupWorkspace();

				try
				{
					// Handle to be used for any calls
					WorkspaceInterface = InterfaceUtilities.TheInstance.GetIWorkspace2(Gateway);
					if (WorkspaceInterface == null)
					{
						return null;
					}

					//Subscribe for events
					this.WorkspaceInterface.TargetStateChangeEvent += this.HandleTargetStateChange;
					this.WorkspaceInterface.OnSystemStateChange += this.HandleSystemStateChange;
					this.WorkspaceInterface.OnGatewayStatusNotification += this.WorkspaceOnOnGatewayStatusNotification;
					this.WorkspaceInterface.OnGatewayErrorNotification += this.WorkspaceOnOnGatewayErrorNotification;

					UpdateSystemState();
				}
				catch (Exception)
				{
					CleanupWorkspace();
				}
				return WorkspaceInterface;
			}
		}

		private void CleanupWorkspace()
		{
			lock(_workspaceLock)
			{
				if (WorkspaceInterface != null)
				{
					this.WorkspaceInterface.TargetStateChangeEvent -= this.HandleTargetStateChange;
					this.WorkspaceInterface.OnSystemStateChange -= this.HandleSystemStateChange;
					this.WorkspaceInterface.OnGatewayStatusNotification -= this.WorkspaceOnOnGatewayStatusNotification;
					this.WorkspaceInterface.OnGatewayErrorNotification -= this.WorkspaceOnOnGatewayErrorNotification;
					this.WorkspaceInterface = null;
				}
			}
		}

		private async Task InitializeWorkspaceAsync()
		{
			// don't overlap these, as SystemStateError is polled independently of game state and can quickly bombard the gateway with many connection actions
			if (Interlocked.Exchange(ref _initializingWorkspace, 1) != 0)
			{
				return;
			}

			CleanupWorkspace();

			// debounce
			await Host.ContinueOnBackground(AsyncTaskPriorityToken.WorkerNormal);

			//try to bind the workspace, retry until bound.
			while (WorkspaceInterface == null)
			{
				await Task.Delay(TimeSpan.FromSeconds(1));
				InitializeWorkspace();
			}
			Interlocked.Exchange(ref _initializingWorkspace, 0);
		}
	}
}
