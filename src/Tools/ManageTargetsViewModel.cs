using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using ICmd = NationalInstruments.Core.ICommandEx;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// ViewModel class for Manage Targets tool window
	/// </summary>
	public sealed class ManageTargetsViewModel : ToolWindowViewModelBase, IDataEngineStateChangeObserver
	{
		/// <summary>
		/// The unique id of the Tool Window
		/// </summary>
		public const string WindowIdValue = "{86940733-2EA5-44B6-8BC8-400285416A0A}";

		/// <summary>
		/// The unique id of the Tool Window as a Guid
		/// </summary>
		public static readonly Guid WindowId = new Guid(WindowIdValue);
		private TargetViewModel _selectedTarget;
		/// <summary>
		/// Set by InitializeTargets so that a running OnConnectedAsync loop stops once Targets has
		/// been rebuilt.
		/// </summary>
		private bool _stopEnumeratingTargets;

		/// <summary>
		/// The host for the ManageTargets view model
		/// </summary>
		public ICompositionHost Host { get; set; }

		/// <summary>
		/// Constructor for the ManageTargetsViewModel
		/// </summary>
		/// <param name="host">The composition host</param>
		/// <param name="editSite">The Document EditSite</param>
		public ManageTargetsViewModel(ICompositionHost host, ToolWindowEditSite editSite)
		{
			Host = host;
			EditSite = editSite;
			Targets = new ObservableCollection<TargetViewModel>();
			InitializeTargets();

			ConnectCommand = new ShellRelayCommand(HandleConnect, HandleCanConnect)
			{
				UniqueId = "NI.ManageTargetsViewModel.Connect"
			};
			DisconnectCommand = new ShellRelayCommand(HandleDisconnect, HandleCanDisconnect)
			{
				UniqueId = "NI.ManageTargetsViewModel.Disconnect"
			};
			DeployCommand = new ShellRelayCommand(HandleDeploy, HandleCanConnect)
			{
				UniqueId = "NI.ManageTargetsViewModel.Deploy"
			};
			UndeployCommand = new ShellRelayCommand(HandleUndeploy, HandleCanDisconnect)
			{
				UniqueId = "NI.ManageTargetsViewModel.Undeploy"
			};
			RestartEngineCommand = new ShellRelayCommand(HandleRestartEngine, HandleCanRestartEngine)
			{
				UniqueId = "NI.ManageTargetsViewModel.Restart"
			};

			// Weak handlers keep these shared services from holding this view model alive after
			// the window goes away.
			WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(Host.GetSharedExportedValue<VeriStandHelper>(), "PropertyChanged", VeriStandHelperPropertyChanged);
			WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(Host.GetSharedExportedValue<IDocumentManager>(), "PropertyChanged", DocumentManagerPropertyChanged);

			// Only OnConnectedAsync does work among the state callbacks; the rest complete at
			// once.
			this.Host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);
		}

		/// <summary>
		/// Property to keep track of the selected target
		/// </summary>
		public TargetViewModel SelectedTarget
		{
			get { return _selectedTarget; }
			set
			{
				// Raises PropertyChanged only on a real change of reference.
				if (_selectedTarget != value)
				{
					_selectedTarget = value;
					NotifyPropertyChanged("SelectedTarget");
				}
			}
		}

		private bool HandleCanDisconnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			var targetviewModel = SelectedTarget;
			if (targetviewModel == null)
			{
				return false;
			}
			return targetviewModel.State == TargetState.Connected;
		}

		private bool HandleCanConnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			// Connect and Deploy are enabled for Disconnected or Unverified targets, while
			// Disconnect and Undeploy need Connected.
			return SelectedTarget != null &&
			       (SelectedTarget.State == TargetState.Disconnected || SelectedTarget.State == TargetState.Unverified);
		}

		private void HandleDisconnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			// Fire-and-forget: the command returns before the disconnect finishes. The flag is
			// true only for Undeploy.
			SelectedTarget.DisconnectFromTargetAsync(false).IgnoreAwait();
		}

		private void HandleUndeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			SelectedTarget.DisconnectFromTargetAsync(true).IgnoreAwait();
		}

		private void HandleDeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			SelectedTarget.ConnectToTargetAsync(true, site).IgnoreAwait();
		}

		private void HandleConnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			SelectedTarget.ConnectToTargetAsync(false, site).IgnoreAwait();
		}

		private void HandleRestartEngine(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			// Uses the tool window's root edit site rather than the site passed to the command.
			SelectedTarget.Target.RestartVeriStandEngine(Host, EditSite.RootEditSite);
		}

		private bool HandleCanRestartEngine(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			var targetviewModel = SelectedTarget;
			if (targetviewModel == null)
			{
				return false;
			}
			return targetviewModel.Target.CanRestartVeriStandEngine(Host);
		}


		#region Commands

		/// <summary>
		/// Command to connect to a target
		/// </summary>
		public ICmd ConnectCommand { get; private set; }

		/// <summary>
		/// Command to disconnect from a target
		/// </summary>
		public ICmd DisconnectCommand { get; private set; }

		/// <summary>
		/// Command to deploy code to a target
		/// </summary>
		public ICmd DeployCommand { get; private set; }

		/// <summary>
		/// Command to undeploy code from a target
		/// </summary>
		public ICmd UndeployCommand { get; private set; }

		/// <summary>
		/// Command to restart a deploy engine
		/// </summary>
		public ICmd RestartEngineCommand { get; private set; }

		#endregion

		private void VeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActiveSystemDefinition")
			{
				InitializeTargets();
			}
		}

		/// <summary>
		/// Determines whether the gateway is running
		/// </summary>
		public bool IsConnected
		{
			get { return Host.IsGatewayRunning(); }
		}

		/// <summary>
		/// Observable Collection of TargetViewModels that are listed on the Manage Targets Tool Window
		/// </summary>
		public ObservableCollection<TargetViewModel> Targets { get; }

		private void DocumentManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property changes can still arrive while the host is shutting down, so nothing is
			// rebuilt after disposal.
			if (Host.IsDisposed)
			{
				return;
			}
			if (e.PropertyName == "ActiveProject")
			{
				InitializeTargets();
			}
		}

		private void InitializeTargets()
		{
			// We need to stop the update while we are enumerating the targets.
			_stopEnumeratingTargets = true;
			// Rebuilding creates new view models, so selection is restored by name. It falls back
			// to the first target, or null when the list is empty.
			var selectedTargetName = SelectedTarget?.Name;
			Targets.Clear();
			Targets.AddRange(TargetViewModel.CreateTargets(Host));
			SelectedTarget = Targets.FirstOrDefault(t => t.Name == selectedTargetName) ?? Targets.FirstOrDefault();
		}

		/// <inheritdoc />
		public Task OnConnectingAsync()
		{
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public async Task OnConnectedAsync()
		{
			// Cleared at the start of each pass; InitializeTargets sets it again.
			_stopEnumeratingTargets = false;
			foreach (var target in Targets)
			{
				await target.UpdateFromGatewayAsync();
				// Checked right after the await because InitializeTargets may have cleared Targets
				// meanwhile, and moving the foreach on over the changed collection would throw.
				if (_stopEnumeratingTargets)
				{
					break;
				}
			}
		}

		/// <inheritdoc />
		public Task OnDisconnectingAsync()
		{
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task OnDisconnectedAsync()
		{
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task OnStartAsync()
		{
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task OnShutdownAsync()
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Shows or brings to front the Manage Targets window 
		/// </summary>
		/// <param name="site">The DocumentEditSite calling this method.</param>
		/// <param name="activate">Whether manage targets toolwindow should activate</param>
		/// <returns>Manage target ViewModel.</returns>
		public static ManageTargetsViewModel ShowToolWindow(DocumentEditSite site, bool activate)
		{
			// Yields null when the control's DataContext is not a ManageTargetsViewModel.
			return site.ShowToolWindow(WindowId, activate).AsType<ManageTargetsControl>().DataContext as ManageTargetsViewModel;
		}
	}
}
