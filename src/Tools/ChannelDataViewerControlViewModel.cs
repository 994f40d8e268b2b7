/*
 * Shows live values of system definition channels in a table and drives the commands around them:
 * hold and resume, export to a tab-separated text file, start and stop logging, build a new
 * logging specification document, and write or undo pending values on the gateway. Rows come from
 * the active system definition, either every alias and channel node that passes the filter for the
 * chosen ChannelFilterType, or a custom path list stored in the project user settings through
 * ChannelDataViewerSettingsManager. The rows live in _dataSource, which the table view model, the
 * commands and the logging code all read. IsLogging and HoldingValues together decide
 * CanAddChannels. Connection callbacks from the runtime service provider reload the rows when
 * connecting and stop logging when disconnecting. InitializeNewProject must set
 * _userSettingsInitialized before AddInitialChannels will load anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// Implements IDataEngineStateChangeObserver and registers itself in the constructor, so the
	/// On*Async methods below are called as the gateway connection changes.
	/// </summary>
	public sealed class ChannelDataViewerControlViewModel : ToolViewModel, IDataEngineStateChangeObserver
	{
		/// <summary>
		/// Every write also recomputes CanAddChannels, so the channel list can't be changed while
		/// logging or holding. For example, setting this to false while HoldingValues is true still
		/// leaves CanAddChannels false.
		/// </summary>
		internal bool IsLogging
		{
			get
			{
				return this._isLogging;
			}
			private set
			{
				this._isLogging = value;
				this.CanAddChannels = (!value && !this.HoldingValues);
			}
		}

		/// <summary>
		/// Mirrors IsLogging: channels can be added only when both flags are false.
		/// </summary>
		internal bool HoldingValues
		{
			get
			{
				return this._holdingValues;
			}
			private set
			{
				this._holdingValues = value;
				this.CanAddChannels = (!value && !this.IsLogging);
			}
		}

		/// <summary>
		/// The setter raises PropertyChanged on every write, even when the value is unchanged.
		/// CanExecuteSelectChannels reads this value to enable the channel selection command.
		/// </summary>
		public bool CanAddChannels
		{
			get
			{
				return this._canAddChannels;
			}
			set
			{
				this._canAddChannels = value;
				this.NotifyPropertyChanged("CanAddChannels");
			}
		}

		/// <summary>
		/// Read fresh from the host on each access and never cached. Because it raises no change
		/// notification, the connection callbacks ask WPF to requery the commands instead.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return this.Host.IsConnectedToRunningGateway();
			}
		}

		/// <summary>
		/// The shared services are subscribed to through WeakEventManager, so they hold no strong
		/// reference to this view model. Flags are set before InitializeNewProject runs, because
		/// that call may load rows straight away.
		/// </summary>
		public ChannelDataViewerControlViewModel(ICompositionHost host, ChannelDataViewerControl view, ToolWindowEditSite editSite)
		{
			this.Host = host;
			base.EditSite = editSite;
			// Reacts to the document manager's project changes until the user settings have been
			// read once.
			WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler((INotifyPropertyChanged)this.Host.GetSharedExportedValue<IDocumentManager>(), "PropertyChanged", new EventHandler<PropertyChangedEventArgs>(this.DocumentManagerPropertyChanged));
			this._proxiedElement = view;
			this._dataSource = new ChannelDataModelDataSource();
			this._dataViewModel = new ChannelDataViewerTableViewModel(this._dataSource);
			this.SetChannelsCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteShowSelectChannelsDialog), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteSelectChannels));
			this.HoldDataCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteHoldData), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteHoldData));
			this.ResumeDataCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteResumeData), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteResumeData));
			this.ExportValuesCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteExportValues), new ShellRelayCommand.CanExecuteHandler(ChannelDataViewerControlViewModel.CanExportValues));
			this.StartLoggingCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteStartLogging), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteStartLogging));
			this.StopLoggingCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteStopLogging), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteStopLogging));
			this.ExportLogCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.ExecuteExportLog));
			// Undo and Apply are enabled only while connected to a running gateway. Their UniqueId
			// values identify the commands to the shell.
			this.UndoPendingValuesCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.OnUndoPendingValues), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteRequiresGatewayConnection))
			{
				UniqueId = "NI.ChannelDataViewerControlViewModel:UndoPendingValuesCommand"
			};
			this.ApplyPendingValuesCommand = new ShellRelayCommand(new ShellRelayCommand.ExecuteHandler(this.OnApplyPendingValues), new ShellRelayCommand.CanExecuteHandler(this.CanExecuteRequiresGatewayConnection))
			{
				UniqueId = "NI.ChannelDataViewerControlViewModel:ApplyPendingValuesCommand"
			};
			WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler((INotifyPropertyChanged)this.Host.GetSharedExportedValue<VeriStandHelper>(), "PropertyChanged", new EventHandler<PropertyChangedEventArgs>(this.VeriStandHelperPropertyChanged));
			// Without this registration the OnConnecting, OnConnected, OnDisconnecting and
			// OnDisconnected callbacks would never arrive.
			this.Host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);
			// The order matters: after these three writes, CanAddChannels ends up true because
			// both flags are false.
			this.IsLogging = false;
			this.CanAddChannels = true;
			this.HoldingValues = false;
			this.InitializeNewProject();
			this._logChannelNameProvider = new UniqueNameProvider();
		}

		/// <summary>
		/// Clears old errors and rebuilds the rows from the current system definition before the
		/// connection is used.
		/// </summary>
		public Task OnConnectingAsync()
		{
			this.ClearAllErrorMessages();
			this.AddInitialChannels();
			return Task.CompletedTask;
		}

		/// <summary>
		/// IsConnected changed without a notification, so the message bindings are refreshed and
		/// command CanExecute is requeried on the host dispatcher.
		/// </summary>
		public Task OnConnectedAsync()
		{
			this.NotifyPropertyChanged("Message");
			this.NotifyPropertyChanged("HasMessages");
			this.Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, new Action(CommandManager.InvalidateRequerySuggested), "OnConnectedAsync");
			return Task.CompletedTask;
		}

		/// <summary>
		/// Logging is stopped before the connection goes away. StopLogging does nothing harmful
		/// when logging never started.
		/// </summary>
		public Task OnDisconnectingAsync()
		{
			this.StopLogging();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Requeries the commands so the buttons that need a connection are disabled.
		/// </summary>
		public Task OnDisconnectedAsync()
		{
			this.Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, new Action(CommandManager.InvalidateRequerySuggested), "OnDisconnectedAsync");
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

		/// <summary>
		/// Filters the visible rows by case-insensitive substring over the channel name and path
		/// columns. The predicate reads _filterText when it runs, so the newest text is always
		/// used. For example, "volt" matches a path containing "Voltage". An empty string matches
		/// every row, because Contains("") is true.
		/// </summary>
		public string FilterText
		{
			get
			{
				return this._filterText;
			}
			set
			{
				if (this._filterText != value)
				{
					this._filterText = value;
					// Only rows that implement IRowContent can pass; anything else is filtered
					// out.
					this._dataViewModel.AddFilterDescription(new FilterDescription((object o) => {
                        var f = o as IRowContent;
                        return f != null &&
                        (((string)f.Values[ChannelDataModel.ChannelColumn])
                        .ToUpperInvariant()
                        .Contains(_filterText.ToUpperInvariant()) ||
                        ((string)f.Values[ChannelDataModel.PathColumn])
                        .ToUpperInvariant()
                        .Contains(_filterText.ToUpperInvariant()));
				}, null), true);
					this._dataViewModel.Filter();
					this.NotifyPropertyChanged("FilterText");
				}
			}
		}

		/// <summary>
		/// A new system definition path means the rows must be rebuilt from the new definition.
		/// </summary>
		private void VeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SystemDefinitionPath")
			{
				this.InitializeNewProject();
			}
		}

		/// <summary>
		/// Acts only until the first successful initialization, when ProjectUserSettings changes or
		/// the active project is newly created. It also stops once the host is disposed.
		/// </summary>
		private void DocumentManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.Host.IsDisposed)
			{
				return;
			}
			if (!this._userSettingsInitialized && (e.PropertyName == "ProjectUserSettings" || this.Host.GetSharedExportedValue<IDocumentManager>().ActiveProject.NewlyCreated))
			{
				this.InitializeNewProject();
			}
		}

		/// <summary>
		/// Handles three cases. A valid definition that is not being updated is loaded now. One
		/// that is being updated is loaded once the update completes. Otherwise
		/// _userSettingsInitialized stays as it was, so AddInitialChannels remains a no-op.
		/// </summary>
		private void InitializeNewProject()
		{
			if (this.Host.GetSharedExportedValue<VeriStandHelper>().IsSystemDefinitionValid && !this.Host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinition)
			{
				this._userSettingsInitialized = true;
				this.AddInitialChannels();
				return;
			}
			if (this.Host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinition)
			{
				this._userSettingsInitialized = true;
				// AddInitialChannels is queued so it runs after the system definition update
				// finishes, instead of reading a half-updated definition.
				this.Host.GetSharedExportedValue<VeriStandHelper>().AddSystemDefinitionCompleteAction(new Action(this.AddInitialChannels));
			}
		}

		/// <summary>
		/// Rebuilds every row. It clears the existing ones, restores the stored filter type, then
		/// loads either the stored custom paths or all alias and channel nodes. Setting
		/// ChannelFilterType here can re-enter this method through FilterTypeChanged. The lock is
		/// re-entrant on the same thread, and AddChannels skips paths already present, so the outer
		/// pass adds no duplicates.
		/// </summary>
		private void AddInitialChannels()
		{
			if (!this._userSettingsInitialized || this.Host.IsDisposed)
			{
				return;
			}
			object channelCollectionLock = this._channelCollectionLock;
			lock (channelCollectionLock)
			{
				this.ClearExistingChannels();
				ChannelDataViewerSettingsManager channelDataViewerSettingsManager = ChannelDataViewerSettingsManager.GetChannelDataViewerSettingsManager(this.Host);
				// Only the first stored filter type is used; any others are ignored.
				if (channelDataViewerSettingsManager != null && channelDataViewerSettingsManager.FilterType.Any<SerializableChannelFilterType>())
				{
					this.ChannelFilterType = channelDataViewerSettingsManager.FilterType.First<SerializableChannelFilterType>().ChannelFilterType;
				}
				VeriStandHelper veriStandHelper = this.Host.GetSharedExportedValue<VeriStandHelper>();
				if (veriStandHelper.IsSystemDefinitionValid)
				{
					if (this.ChannelFilterType == ChannelFilterType.Custom)
					{
						// In Custom mode nothing is added when no stored channel list exists, so
						// the table stays empty.
						if (channelDataViewerSettingsManager != null && channelDataViewerSettingsManager.Channels.Any<ChannelUserSetting>())
						{
							this.AddChannels(channelDataViewerSettingsManager.Channels.Select((ChannelUserSetting c) => c.ChannelPath));
						}
					}
					else
					{
						// Keeps only alias and channel nodes here. AddChannels then applies the
						// filter for the current type.
						IEnumerable<BaseNodeType> enumerable = from child in veriStandHelper.ActiveSystemDefinition.Root.BaseNodeType.GetNodeChildren(true, TraversalMode.ObjectsOnly)
						where child is AliasType || child is ChannelType
						select child;
						this.AddChannels(enumerable);
					}
				}
			}
		}

		/// <summary>
		/// Each row model is disposed before the data source drops it.
		/// </summary>
		private void ClearExistingChannels()
		{
			foreach (ChannelDataModel channel in this.Channels)
			{
				channel.Dispose();
			}
			this._dataSource.Clear();
		}

		internal LoggingConfigurationModel LoggingModel
		{
			get
			{
				return this._loggingConfiguration;
			}
		}

		/// <summary>
		/// Hold and resume are mutually exclusive through HoldingValues, and both need a live
		/// connection.
		/// </summary>
		private bool CanExecuteResumeData(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return this.HoldingValues && this.IsConnected;
		}

		private bool CanExecuteHoldData(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return !this.HoldingValues && this.IsConnected;
		}

		private bool CanExecuteStartLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return !this.IsLogging && this.IsConnected;
		}

		/// <summary>
		/// Unlike start, stop does not require a connection, so logging can still be stopped after
		/// the gateway goes away.
		/// </summary>
		private bool CanExecuteStopLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return this.IsLogging;
		}

		private bool CanExecuteSelectChannels(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return this.CanAddChannels;
		}

		/// <summary>
		/// Clears the view-level flag and each row's flag, then fetches fresh values.
		/// </summary>
		private void ExecuteResumeData(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			this.HoldingValues = false;
			foreach (ChannelDataModel channel in this.Channels)
			{
				channel.HoldingValue = false;
			}
			AsyncHelpers.IgnoreAwait(this.UpdateAllChannelsAsync());
		}

		/// <summary>
		/// Returns at once when disconnected. Otherwise every fetch runs concurrently. Per-row
		/// failures are reported through OnFailure inside UpdateChannelValueAsync, and the error
		/// messages are cleared only when every channel succeeded. With no rows, All over an empty
		/// set is true, so the messages are cleared.
		/// </summary>
		private async Task UpdateAllChannelsAsync()
		{
			if (!this.IsConnected)
			{
				return;
			}
			var tasks = (from channel in Channels
					 			 select this.UpdateChannelValueAsync(channel)).ToArray<Task<bool>>();
			await Task.WhenAll(tasks);
			if (tasks.All((Task<bool> t) => t.Result))
			{
				this.ClearAllErrorMessages();
			}
		}

		/// <summary>
		/// GetLatestValueAsync returns an exception instead of throwing one. This method turns that
		/// into a row error plus a false result.
		/// </summary>
		private async Task<bool> UpdateChannelValueAsync(ChannelDataModel channel)
		{
			Exception startException = await channel.GetLatestValueAsync();
			if (startException != null)
			{
				this.OnFailure(startException, channel.ChannelPath);
				return false;
			}
			return true;
		}

		private static bool CanExportValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return host.IsConnectedToRunningGateway();
		}

		private void ExecuteExportValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			AsyncHelpers.IgnoreAwait(this.ExportValuesAsync());
		}

		/// <summary>
		/// Values are refreshed first only when the view is live and not holding, so held values
		/// are exported as held.
		/// </summary>
		private async Task ExportValuesAsync()
		{
			if (this.Host.IsConnectedToRunningGateway() && !this.HoldingValues)
			{
				await this.UpdateAllChannelsAsync();
			}
			this.ExportCurrentDataToFile();
		}

		private void ExportCurrentDataToFile()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				Title = "Export",
				CheckFileExists = false,
				CheckPathExists = true,
				DefaultExt = ".txt",
				Filter = "TXT(.txt)|*.txt"
			};
			bool? flag = saveFileDialog.ShowDialog();
			bool flag2 = true;
			// The dialog returns a nullable bool. Only an explicit true, meaning the user
			// confirmed a file, starts the export.
			if ((flag.GetValueOrDefault() == flag2) & (flag != null))
			{
				AsyncHelpers.IgnoreAwait(this.ExportDataAsync(saveFileDialog.FileName));
			}
		}

		/// <summary>
		/// Overwrites fileName with one line per row: path, value and units joined by tabs. Rows
		/// without a path or value are skipped. Missing units are stored back on the model as an
		/// empty string, so each line keeps three fields. For example, path P with value 2.5 and no
		/// units gives "P&lt;tab&gt;2.5&lt;tab&gt;".
		/// </summary>
		internal async Task ExportDataAsync(string fileName)
		{
			await this.UpdateAllChannelsAsync();
			using (CsvWriter csvWriter = new CsvWriter(new StreamWriter(fileName)))
			{
				foreach (ChannelDataModel channelModel in this.Channels)
				{
					if (channelModel.ChannelPath != null && channelModel.ChannelValue != null)
					{
						if (channelModel.ChannelUnits == null)
						{
							channelModel.ChannelUnits = string.Empty;
						}
						CsvWriter csvWriter2 = csvWriter;
						string text = string.Join("\t", new string[]
						{
							channelModel.ChannelPath,
							channelModel.ChannelValue.ToString(),
							channelModel.ChannelUnits
						});
						csvWriter2.WriteSingleElementLine(text);
					}
				}
			}
		}

		/// <summary>
		/// Sets the view-level and per-row hold flags, then fetches values once so the held
		/// snapshot is current.
		/// </summary>
		private void ExecuteHoldData(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			this.HoldingValues = true;
			foreach (ChannelDataModel channel in this.Channels)
			{
				channel.HoldingValue = true;
			}
			AsyncHelpers.IgnoreAwait(this.UpdateAllChannelsAsync());
		}

		private void ExecuteStartLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			AsyncHelpers.IgnoreAwait(this.ExecuteStartLoggingAsync());
		}

		/// <summary>
		/// Refreshes values first, so RowHasError reflects current failures before rows are chosen
		/// for logging. Each start builds a fresh configuration, so no channels carry over from
		/// earlier runs. Reported errors clear IsLogging, while warnings only post a message.
		/// </summary>
		private async Task ExecuteStartLoggingAsync()
		{
			await this.UpdateAllChannelsAsync();
			// The configuration is created inside this scratch identifier scope, which is disposed
			// before logging starts.
			using (NullRecruiter.Current.SwitchToScratchIdentifierDictionary())
			{
				// Names from earlier logs are forgotten, so they don't force renamed channels.
				this._logChannelNameProvider.Clear();
				this._loggingConfiguration = (LoggingConfigurationModel)LoggingConfigurationModel.CreateLoggingConfigurationModel(new ElementCreateInfo(this.Host));
				this._loggingConfiguration.Host = this.Host;
				this._loggingConfiguration.ReportErrorCallback = delegate(string category, Element originatingSource, MessageDescriptor descriptor, Exception error)
				{
					this.OnTopLevelFailure(category, error);
					this.IsLogging = false;
				};
				this._loggingConfiguration.ReportWarningCallback = delegate(string category, Element originatingSource, MessageDescriptor code, Exception error)
				{
					this.OnTopLevelFailure(category, error);
				};
				this._loggingConfiguration.ClearErrorCallback = new ClearErrorCallback(this.OnTopLevelSuccess);
				this._loggingConfiguration.SetName(null, "Channel Data Viewer");
				this._loggingConfiguration.BaseLogFilePath = "Logs\\Channel Data Viewer Logs\\";
				this.AddChannelsToLoggingConfiguration(this._loggingConfiguration);
			}
			LoggingConfigurationCommands.StartLoggingModels(new List<LoggingConfigurationModel>
			{
				this._loggingConfiguration
			});
			this.IsLogging = true;
		}

		/// <summary>
		/// Adds one logging channel per row that has no error, reading the row's name and path
		/// columns. When a name is already taken in the configuration, the name provider builds a
		/// unique name from name + "_". Every name used is recorded, so later duplicates are also
		/// renamed. All channels go into "DefaultGroup", at the default custom rate instead of the
		/// target rate.
		/// </summary>
		private void AddChannelsToLoggingConfiguration(LoggingConfigurationModel loggingConfiguration)
		{
			for (int i = 0; i < this._dataSource.Count; i++)
			{
				IRowContent rowContent = this._dataSource[i];
				if (!this.RowHasError(i))
				{
					string name = (string)rowContent.GetValue(ChannelDataModel.ChannelColumn);
					if (loggingConfiguration.Channels.Any((SerializableChannelModel x) => x.ChannelName == name))
					{
						name = this._logChannelNameProvider.GetName(name + "_", new string[0]);
					}
					this._logChannelNameProvider.AddNames(new string[]
					{
						name
					});
					loggingConfiguration.Channels.Add(new SerializableChannelModel
					{
						ChannelName = name,
						ChannelPath = (string)rowContent.GetValue(ChannelDataModel.PathColumn),
						GroupName = "DefaultGroup"
					});
				}
			}
			loggingConfiguration.CustomRate = VeriStandPreferences.DefaultLoggingRate;
			loggingConfiguration.UseTargetRate = false;
		}

		private void ExecuteExportLog(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			AsyncHelpers.IgnoreAwait(this.ExportLogAsync());
		}

		/// <summary>
		/// Creates a new logging specification document, fills its configuration from the current
		/// rows inside one transaction, and opens it for editing before the commit.
		/// </summary>
		private async Task ExportLogAsync()
		{
			await this.UpdateAllChannelsAsync();
			this._logChannelNameProvider.Clear();
			IDocumentManager documentManager = this.Host.GetSharedExportedValue<IDocumentManager>();
			LoggingSpecificationDocument newLoggingSpecificationDocument = await this.CreateNewLoggingSpecificationDocumentAsync(documentManager);
			using (IActiveTransaction activeTransaction = newLoggingSpecificationDocument.LoggingSpecificationModel.TransactionManager.BeginTransaction("edit logging specification", TransactionPurpose.Normal))
			{
				this.AddChannelsToLoggingConfiguration(newLoggingSpecificationDocument.LoggingSpecificationModel.LoggingConfigurationModel);
				documentManager.EditDocument(newLoggingSpecificationDocument, true);
				activeTransaction.Commit();
			}
		}

		private Task<LoggingSpecificationDocument> CreateNewLoggingSpecificationDocumentAsync(IDocumentManager documentManager)
		{
			return documentManager.CreateNewDocumentAsync<LoggingSpecificationDocument>(LoggingSpecificationModel.BindingKeyword, null, null);
		}

		private void ExecuteStopLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			this.StopLogging();
		}

		/// <summary>
		/// Changes the log state only when a configuration exists and is not already stopped.
		/// IsLogging is always cleared, so this is fine to call even when logging never started.
		/// </summary>
		private void StopLogging()
		{
			if (this._loggingConfiguration != null && this._loggingConfiguration.LogState != LoggingConfigurationState.Stopped)
			{
				this._loggingConfiguration.LogState = LoggingConfigurationState.Stopped;
			}
			this.IsLogging = false;
		}

		/// <summary>
		/// Records the failure under its category and refreshes the Message and HasMessages
		/// bindings.
		/// </summary>
		private void OnTopLevelFailure(string category, Exception error)
		{
			this.AddTopLevelFailure(category, error);
			this.NotifyPropertyChanged("Message");
			this.NotifyPropertyChanged("HasMessages");
		}

		/// <summary>
		/// Clears only the given category's failure, then refreshes the message bindings.
		/// </summary>
		private void OnTopLevelSuccess(string category)
		{
			this.ClearTopLevelFailure(category);
			this.NotifyPropertyChanged("Message");
			this.NotifyPropertyChanged("HasMessages");
		}

		/// <summary>
		/// Marks the value cell of the first row whose path matches. Nothing happens when the path
		/// is no longer in the table, for example after the rows were cleared.
		/// </summary>
		private void ReportErrorForChannelPath(string channelPath, string errorText)
		{
			IRowContent row;
			int rowIndex = this._dataSource.FindItem((IRowContent c) => (string)c.GetValue(ChannelDataModel.PathColumn) == channelPath, out row);
			if (rowIndex >= 0)
			{
				this.ReportErrorOnRow(rowIndex, errorText, ChannelDataModel.ValueColumn, false);
			}
		}

		/// <summary>
		/// Errors whose inner VeriStandException carries ClientNonFatalErrorCode are dropped
		/// silently. A string[] parameter reports the raw message on each path. A single string
		/// reports the resolved message, when one is available. Any other parameter type reports
		/// nothing.
		/// </summary>
		private void OnFailure(Exception error, object parameter)
		{
			VeriStandException ex = error.InnerException as VeriStandException;
			if (ex != null && (int)new Error(ex).ErrorCode == ClientNonFatalErrorCode)
			{
				return;
			}
			string[] array = parameter as string[];
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					this.ReportErrorForChannelPath(array[i], error.Message);
				}
			}
			string text = parameter as string;
			if (text != null)
			{
				this.ReportErrorForChannelPath(text, this.GetResolvedErrorMessageIfAvailable(error));
			}
		}

		/// <summary>
		/// Clears the error on the row whose path matches the string parameter.
		/// </summary>
		private void OnSpecificSuccess(object parameter)
		{
			string channel = parameter as string;
			IRowContent row;
			int rowIndex = this._dataSource.FindItem((IRowContent c) => (string)c.GetValue(ChannelDataModel.PathColumn) == channel, out row);
			if (rowIndex >= 0)
			{
				this.ClearErrorOnRow(rowIndex);
			}
		}

		public SctViewModel DataViewModel
		{
			get
			{
				return this._dataViewModel;
			}
		}

		/// <summary>
		/// Enumerates the data source's underlying rows lazily, on each use.
		/// </summary>
		public IEnumerable<ChannelDataModel> Channels
		{
			get
			{
				return Enumerable.Cast<ChannelDataModel>(this._dataSource.UnderlyingRows);
			}
		}

		/// <summary>
		/// Changes are ignored while logging or when the value is unchanged. A real change is
		/// persisted and the rows are reloaded under the new filter.
		/// </summary>
		public ChannelFilterType ChannelFilterType
		{
			get
			{
				return this._channelFilterType;
			}
			set
			{
				if (value != this._channelFilterType && !this.IsLogging)
				{
					this._channelFilterType = value;
					this.NotifyPropertyChanged("ChannelFilterType");
					this.FilterTypeChanged();
				}
			}
		}

		private void FilterTypeChanged()
		{
			this.RefreshStoredFilter();
			this.AddInitialChannels();
		}

		/// <summary>
		/// A null filter, which Custom or any type missing from _filterDictionary gives, accepts
		/// every node. Otherwise the node passes when filtering a one-element array still leaves
		/// one element.
		/// </summary>
		private bool CheckFilter(BaseNodeType baseNode, ITraverseNodeFilter filter)
		{
			if (filter == null)
			{
				return true;
			}
			BaseNodeType[] baseNodeTypes = new BaseNodeType[]
			{
				baseNode
			};
			return baseNode.FilterBaseNodeTypes(ref baseNodeTypes, filter).Length == 1;
		}

		/// <summary>
		/// Stores the current filter type in the user settings as one committed transaction.
		/// </summary>
		private void RefreshStoredFilter()
		{
			ChannelDataViewerSettingsManager channelDataViewerSettingsManager = ChannelDataViewerSettingsManager.GetChannelDataViewerSettingsManager(this.Host);
			using (IActiveTransaction activeTransaction = ((Element)channelDataViewerSettingsManager).TransactionManager.BeginTransaction("set filter type", TransactionPurpose.Normal))
			{
				SerializableChannelFilterType serializableChannelFilterType = (SerializableChannelFilterType)SerializableChannelFilterType.CreateSerializableChannelFilterType(ElementCreateInfo.ForNew);
				serializableChannelFilterType.ChannelFilterType = this.ChannelFilterType;
				channelDataViewerSettingsManager.SetFilter(serializableChannelFilterType);
				activeTransaction.Commit();
			}
		}

		/// <summary>
		/// Takes a snapshot of every row's path and replaces the stored custom channel list with
		/// it, in one transaction.
		/// </summary>
		private void RefreshStoredUserChannelData()
		{
			ChannelDataViewerSettingsManager channelDataViewerSettingsManager = ChannelDataViewerSettingsManager.GetChannelDataViewerSettingsManager(this.Host);
			List<ChannelUserSetting> list = new List<ChannelUserSetting>();
			foreach (ChannelDataModel channelDataModel in this.Channels)
			{
				ChannelUserSetting channelUserSetting = (ChannelUserSetting)ChannelUserSetting.CreateChannelUserSetting(ElementCreateInfo.ForNew);
				channelUserSetting.ChannelPath = channelDataModel.ChannelPath;
				list.Add(channelUserSetting);
			}
			using (IActiveTransaction activeTransaction = ((Element)channelDataViewerSettingsManager).TransactionManager.BeginTransaction("set channels", TransactionPurpose.Normal))
			{
				channelDataViewerSettingsManager.SetChannels(list.ToArray());
				activeTransaction.Commit();
			}
		}

		/// <summary>
		/// Resolves each path against the active system definition. Paths that don't resolve are
		/// dropped without an error.
		/// </summary>
		public void AddChannels(IEnumerable<string> channelsToAdd)
		{
			List<BaseNodeType> list = new List<BaseNodeType>();
			foreach (string path in channelsToAdd)
			{
				BaseNode baseNode;
				if (this.Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root.FindNodeByPath(path, out baseNode))
				{
					list.Add(baseNode.BaseNodeType);
				}
			}
			this.AddChannels(list);
		}

		/// <summary>
		/// The hash set holds existing paths plus ones added in this call, so each path appears
		/// once. For example, with "A" present and input [A, B, B], only one B is added. Nodes that
		/// yield no model or fail the type's filter are skipped. New rows inherit the current hold
		/// state. In Custom mode the full list is persisted afterwards.
		/// </summary>
		public void AddChannels(IEnumerable<BaseNodeType> channelsToAdd)
		{
			HashSet<string> hashSet = new HashSet<string>();
			foreach (ChannelDataModel channelDataModel in this.Channels)
			{
				hashSet.Add(channelDataModel.ChannelPath);
			}
			ITraverseNodeFilter filter;
			this._filterDictionary.TryGetValue(this.ChannelFilterType, out filter);
			List<ChannelDataModel> sourceRows = new List<ChannelDataModel>();
			foreach (BaseNodeType channelNode in channelsToAdd)
			{
				ChannelDataModel channelDataModel2 = ChannelDataModel.InitializeChannelModelFromSystemDefinition(this.Host, channelNode);
				if (channelDataModel2 != null)
				{
					channelDataModel2.OnSuccessCallback = new Action<string>(this.OnSpecificSuccess);
					channelDataModel2.OnFailureCallback = new Action<Exception, string>(this.OnFailure);
					channelDataModel2.HoldingValue = this.HoldingValues;
					if (this.CheckFilter(channelNode, filter) && !hashSet.Contains(channelDataModel2.ChannelPath))
					{
						sourceRows.Add(channelDataModel2);
						hashSet.Add(channelDataModel2.ChannelPath);
					}
				}
			}
			this._dataSource.AddItems(sourceRows);
			if (this.ChannelFilterType == ChannelFilterType.Custom)
			{
				this.RefreshStoredUserChannelData();
			}
		}

		/// <summary>
		/// Replaces all rows with the selection. Every item must be a BaseNodeType, or the cast
		/// throws.
		/// </summary>
		public void SetNewChannelsCallback(IList<object> channelsToAdd)
		{
			this.ClearExistingChannels();
			this.AddChannels(channelsToAdd.Select((object obj) => (BaseNodeType)obj).ToList<BaseNodeType>());
		}

		/// <summary>
		/// Anchors the popup to the invoking visual when there is one, and passes the current rows
		/// so the browser can show them.
		/// </summary>
		private void ExecuteShowSelectChannelsDialog(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			UIElement uielement = parameter.AssociatedVisual as UIElement;
			if (uielement != null)
			{
				this._proxiedElement.ChannelSelectionPopup.PlacementTarget = uielement;
			}
			this._proxiedElement.ChannelSelectionPopup.ShowSdfBrowser(this.Channels, host, false);
		}

		public ICommandEx SetChannelsCommand { get; private set; }

		public ICommandEx HoldDataCommand { get; private set; }

		public ICommandEx ResumeDataCommand { get; private set; }

		public ICommandEx ExportValuesCommand { get; private set; }

		public ICommandEx UndoPendingValuesCommand { get; private set; }

		public ICommandEx ApplyPendingValuesCommand { get; private set; }

		public ICommandEx StartLoggingCommand { get; private set; }

		public ICommandEx StopLoggingCommand { get; private set; }

		public ICommandEx ExportLogCommand { get; private set; }

		/// <summary>
		/// The count comes from the table view model, while GetRowAt indexes _dataSource directly.
		/// </summary>
		public override int GetItemCount(SctViewModel tableViewModel)
		{
			return tableViewModel.TotalRowCount;
		}

		protected override IRowContent GetRowAt(SctViewModel tableViewModel, int index)
		{
			return this._dataSource[index];
		}

		protected override SctViewModel TableViewModel
		{
			get
			{
				return this._dataViewModel;
			}
		}

		public override ICompositionHost Host { get; set; }

		private bool CanExecuteRequiresGatewayConnection(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			return host.IsConnectedToRunningGateway();
		}

		public event EventHandler ApplyingChanges;

		/// <summary>
		/// The delegate is copied to a local first, so a handler removed between the null check and
		/// the call can't cause a null invocation.
		/// </summary>
		private void OnApplyingChanges()
		{
			EventHandler applyingChanges = this.ApplyingChanges;
			if (applyingChanges == null)
			{
				return;
			}
			applyingChanges(this, EventArgs.Empty);
		}

		private void OnUndoPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			this.ClearPendingValues(null);
		}

		/// <summary>
		/// Raises ApplyingChanges first, then collects the rows with a pending value into paths and
		/// values arrays that line up by index.
		/// </summary>
		private void OnApplyPendingValues(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			this.OnApplyingChanges();
			List<ChannelDataModel> list = (from x in this.Channels
			where x.PendingValue != null
			select x).ToList<ChannelDataModel>();
			AsyncHelpers.IgnoreAwait(this.SetChannelValuesAsync((from x in list
			select x.ChannelPath).ToArray<string>(), (from x in list
			select x.PendingValue).ToArray<ITagValue>()));
		}

		/// <summary>
		/// Writes values one at a time. A failure is reported on its row and does not stop later
		/// writes. Pending values and error messages are cleared only when all writes succeed.
		/// After a partial failure, every pending value stays, including the ones already written.
		/// </summary>
		private async Task SetChannelValuesAsync(string[] channels, ITagValue[] values)
		{
			bool anyErrors = false;
			for (int i = 0; i < channels.Length; i++)
			{
				try
				{
					await this.Host.GetRunTimeService<ITagService>().SetTagValueAsync(channels[i], values[i]);
				}
				catch (Exception startException) when (ExceptionHelper.ShouldExceptionBeCaught(startException))
				{
					anyErrors = true;
					this.SetChannelValuesFailure(startException, channels[i]);
				}
			}
			if (!anyErrors)
			{
				this.ClearPendingValues(null);
				this.ClearAllErrorMessages();
			}
		}

		private void SetChannelValuesFailure(Exception e, object parameter)
		{
			string text = parameter as string;
			if (text != null)
			{
				this.ReportErrorForChannelPath(text, e.Message);
			}
		}

		/// <summary>
		/// A null target clears the pending value on every row that has one. Otherwise only rows
		/// whose Target equals target are cleared.
		/// </summary>
		private void ClearPendingValues(string target = null)
		{
			foreach (ChannelDataModel channelDataModel in (target != null) ? (from x in this.Channels
			where x.Target == target && x.PendingValue != null
			select x) : (from x in this.Channels
			where x.PendingValue != null
			select x))
			{
				channelDataModel.PendingValue = null;
			}
		}

		/// <summary>
		/// OnFailure ignores errors whose inner VeriStandException has this code.
		/// </summary>
		private const int ClientNonFatalErrorCode = -307664;

		/// <summary>
		/// Table view model that wraps _dataSource, exposed as both DataViewModel and
		/// TableViewModel.
		/// </summary>
		private readonly SctViewModel _dataViewModel;

		private bool _holdingValues;

		/// <summary>
		/// The view that owns the channel selection popup shown by SetChannelsCommand.
		/// </summary>
		private readonly ChannelDataViewerControl _proxiedElement;

		/// <summary>
		/// Null until logging first starts, and replaced on each start; StopLogging checks it for
		/// null.
		/// </summary>
		private LoggingConfigurationModel _loggingConfiguration;

		private bool _isLogging;

		private readonly ChannelDataModelDataSource _dataSource;

		/// <summary>
		/// Shared by start logging and log export, and cleared at the start of each.
		/// </summary>
		private readonly UniqueNameProvider _logChannelNameProvider;

		/// <summary>
		/// Gate for AddInitialChannels, set only by InitializeNewProject.
		/// </summary>
		private bool _userSettingsInitialized;

		private bool _canAddChannels = true;

		private ChannelFilterType _channelFilterType;

		private string _filterText = string.Empty;

		/// <summary>
		/// Taken only by AddInitialChannels, around clearing and reloading the rows.
		/// </summary>
		private readonly object _channelCollectionLock = new object();

		/// <summary>
		/// Maps each filter type to a node filter. Custom has no entry, so CheckFilter accepts
		/// every node for it. Aliases and Parameters match the listed identifiers through
		/// TravNdMatchGUIDFilter. Writable and Channels use channel-direction filters.
		/// </summary>
		private readonly Dictionary<ChannelFilterType, ITraverseNodeFilter> _filterDictionary = new Dictionary<ChannelFilterType, ITraverseNodeFilter>
		{
			{
				ChannelFilterType.Aliases,
				new TravNdMatchGUIDFilter(new string[]
				{
					"2c11e122-dad9-44da-989c-a66ff203fa31"
				})
			},
			{
				ChannelFilterType.Parameters,
				new TravNdMatchGUIDFilter(new string[]
				{
					"03D3B9A5-1485-13A6-56C6D6209A7E7998"
				})
			},
			{
				ChannelFilterType.Writable,
				new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.WriteChannelsOnly)
			},
			{
				ChannelFilterType.Channels,
				new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.InputChannelsOnly)
			}
		};
	}
}
