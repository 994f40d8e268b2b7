/*
 * Represents one table row for a channel. A dictionary keyed by five shared columns holds its
 * name, path, units, live value and pending value. Static factories build a row from a system
 * definition node and work out its units, writability and parameter status. PagedIn and PagedOut
 * toggle LiveChannelUpdates, which registers or unregisters the channel path through the shared
 * registration collator and adds or removes a run-time status listener. Incoming values pass
 * through OnChannelValueChange and are queued on the gateway collator. Each value change raises
 * ColumnValueChanged with the row's index in its group.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.ConfigurationUI.RuntimeSerialization;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModel;
using NationalInstruments.Hmi.Core.Resources;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.VeriStand.Resources;
using LocalizedStrings = NationalInstruments.VeriStand.Resources.LocalizedStrings;

namespace NationalInstruments.VeriStand.Tools
{
	// Contains the state of channel data
	public class ChannelDataModel : ToolDataModel, NationalInstruments.VeriStand.SourceModel.IChannelModel, IReceivePageNotifications,
        INotifyColumnValueChanged<IRowContent>, IDisposable, IDataEngineStateChangeObserver
	{
        /// <summary>
        /// These column descriptors are shared by every row and serve as the keys of _values. The
        /// constructor adds an entry for each of the five.
        /// </summary>
        public static readonly ChannelDataColumn ChannelColumn = new ChannelDataColumn(XName.Get("Name", "http://www.ni.com/VeriStand"), LocalizedStrings.NameColumnName, typeof(string), isReadOnly: true, forceUpdate: false);
        public static readonly ChannelDataColumn PathColumn = new ChannelDataColumn(XName.Get("Path", "http://www.ni.com/VeriStand"), LocalizedStrings.PathColumnName, typeof(string), isReadOnly: true, forceUpdate: false);
        public static readonly ChannelDataColumn UnitsColumn = new ChannelDataColumn(XName.Get("Units", "http://www.ni.com/VeriStand"), LocalizedStrings.UnitsColumnName, typeof(string), isReadOnly: true, forceUpdate: false);
        /// <summary>
        /// Even though this column is not read-only, IsEditable allows editing it only when its
        /// bundle holds an array.
        /// </summary>
        public static readonly ChannelDataColumn ValueColumn = new ChannelDataColumn(XName.Get("Value", "http://www.ni.com/VeriStand"), LocalizedStrings.ValueColumnName, typeof(ChannelDataBundle), isReadOnly: false, forceUpdate: true) { IsBatchEditable = false };
        public static readonly ChannelDataColumn PendingValueColumn = new ChannelDataColumn(XName.Get(nameof(PendingValue), "http://www.ni.com/VeriStand"), LocalizedStrings.PendingValue, typeof(ChannelDataBundle), isReadOnly: false, forceUpdate: true) { IsBatchEditable = false };
        public static readonly IList<ChannelDataColumn> AllColumns = new List<ChannelDataColumn>
        {
            ChannelColumn,
            PathColumn,
            UnitsColumn,
            ValueColumn,
            PendingValueColumn
        };
        /// <summary>
        /// Maps each column to its cell. Name, path and units are strings. The Value and
        /// PendingValue cells are ChannelDataBundle instances, which the setters replace rather
        /// than mutate.
        /// </summary>
        private readonly Dictionary<IDataColumn, Object> _values;

        private bool _bindingValid = true;
        private string _errorMessage = string.Empty;
        /// <summary>
        /// Backs LiveChannelUpdates. When true, the row wants gateway registration.
        /// </summary>
        private bool _liveChannelUpdates;
        /// <summary>
        /// Set by PagedIn and sent as Index in every ColumnValueChanged event.
        /// </summary>
        private int _rowIndexInGroup;
        public event EventHandler<ColumnValueChangedEventArgs<IRowContent>> ColumnValueChanged;

        /// <summary>
        /// The Value bundle starts read-only and the pending bundle starts editable. The
        /// ChannelValue and PendingValue setters later rebuild the pending bundle with IsReadOnly =
        /// !IsWritable.
        /// </summary>
        public ChannelDataModel(string channelPath, string channelName, string units, bool isWritable, bool isParameter, ICompositionHost host)
        {
            IsWritable = isWritable;
            IsParameter = isParameter;
            _values = new Dictionary<IDataColumn, object>();
            _values.Add(ChannelColumn, channelName);
            _values.Add(PathColumn, channelPath);
            _values.Add(UnitsColumn, units);
            _values.Add(ValueColumn, new ChannelDataBundle() { IsReadOnly = true });
            _values.Add(PendingValueColumn, new ChannelDataBundle() { IsReadOnly = false });
            Host = host;
        }

        /// <summary>
        /// True while this row is registered as a status listener on the run-time service provider.
        /// </summary>
        private bool ObservingRunTimeStatus { get; set; }

        /// <summary>
        /// Set when a registration is queued, before its success or failure is known.
        /// </summary>
        public bool IsRegistered { get; private set; }

        // Whether or not LiveChannelUpdates to the channel value are currently enabled
        public bool LiveChannelUpdates
        {
            get => _liveChannelUpdates;
            set
            {
                // Acts only on a real change, so repeated PagedIn or PagedOut calls do not queue
                // duplicate register or unregister actions.
                if (_liveChannelUpdates != value)
                {
                    _liveChannelUpdates = value;
                    if (value)
                    {
                        EnsureChannelConnectedToGateway();
                    }
                    else
                    {
                        EnsureDisconnectedFromGateway();
                    }
                }
            }
        }

        protected virtual void OnColumnValueChanged(IDataColumn column)
        {
            ColumnValueChanged?.Invoke(this, new ColumnValueChangedEventArgs<IRowContent>(this, column) { Index = _rowIndexInGroup });
        }

        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Later checks override earlier ones. For example, a ModelParameter with empty ScaleUnits
        /// returns Units. A null node yields an empty string.
        /// </summary>
        private static string GetUnitsForNode(BaseNode baseNode)
        {
            var units = string.Empty;
            if (baseNode is IChannel simModelChannel)
            {
                units = simModelChannel.ScaleUnits;
            }

            if (baseNode?.BaseNodeType is NationalInstruments.VeriStand.SystemStorage.WaveformType waveform)
            {
                units = waveform.Units;
            }

            if (baseNode is ModelParameter modelParameter)
            {
                units = string.IsNullOrEmpty(modelParameter.ScaleUnits) ? modelParameter.Units : modelParameter.ScaleUnits;
            }

            return units;
        }

        private static bool GetNodeIsWritable(BaseNode baseNode)
        {
            // Waveform nodes are never writable. Any other node follows IsOperatorConfigurable.
            if (baseNode.IsWaveform())
            {
                return false;
            }

            return baseNode.IsOperatorConfigurable();
        }

        private static bool GetNodeIsParameter(BaseNode baseNode)
        {
            // A parameter reached through an alias counts as a parameter, just like a direct
            // ModelParameter.
            if (baseNode is Alias alias && alias.LinkedChannel is ModelParameter)
            {
                return true;
            }

            if (baseNode is ModelParameter)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when there is no active system definition or the path is not found.
        /// </summary>
        public static ChannelDataModel InitializeChannelModelFromSystemDefinition(ICompositionHost host, string channelPath)
        {
            var sdfModel = host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition;
            if (sdfModel != null && sdfModel.Root.FindNodeByPath(channelPath, out var baseNode))
            {
                return InitializeChannelModelFromSystemDefinition(host, baseNode.BaseNodeType);
            }

            return null;
        }

        public static ChannelDataModel InitializeChannelModelFromSystemDefinition(ICompositionHost host, NationalInstruments.VeriStand.SystemStorage.BaseNodeType baseNodeType)
        {
            if (baseNodeType == null)
            {
                return null;
            }

            // Converts the storage node into a BaseNode so that the alias, waveform and parameter
            // checks can run on it.
            var baseNode = NationalInstruments.VeriStand.SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode(baseNodeType);

            if (baseNode is Alias alias && alias.LinkedChannel == null)
            {
                // an alias that is not linked to a channel cannot be bound
                return null;
            }

            // The node's path and name become the Path and Name cells.
            return new ChannelDataModel(baseNode.NodePath, baseNode.Name, GetUnitsForNode(baseNode), GetNodeIsWritable(baseNode),
                GetNodeIsParameter(baseNode), host);
        }

		#region Metadata 
		public string ChannelName
		{
			get => (string)_values[ChannelColumn];
		    // Setting the name, units or path raises PropertyChanged only, not ColumnValueChanged.
		    set
		    {
		        _values[ChannelColumn] = value;
                OnPropertyChanged(nameof(ChannelName));
		    }
		}

        public string ChannelUnits
        {
            get => (string)_values[UnitsColumn];
            set
            {
                _values[UnitsColumn] = value;
                OnPropertyChanged(nameof(ChannelUnits));
            }
        }

        public string ChannelPath
        {
            get => (string)_values[PathColumn];
            set
            {
                _values[PathColumn] = value;
                OnPropertyChanged(nameof(ChannelPath));
            }
        }

        /// <summary>
        /// Fixed at construction. It gates IsEditable, pending-value writes, and the pending
        /// bundle's IsReadOnly.
        /// </summary>
        public bool IsWritable { get; }

        public bool IsParameter { get; private set; }
        #endregion

        #region State
        public string GroupName { get; set; }

        public ITagValue ChannelValue
        {
            get => ((ChannelDataBundle) _values[ValueColumn]).CurrentValue;
            // Replaces the value bundle and rebuilds the pending bundle. The pending bundle keeps
            // its current value but takes the new live value as its DefaultValue. For example,
            // when a live value of 5 arrives while 7 is pending, the pending bundle holds 7 with
            // default 5.
            set
            {
                _values[ValueColumn] = new ChannelDataBundle {CurrentValue = value};
                ChannelDataBundle pendingValue = new ChannelDataBundle
                {
                    CurrentValue = ((ChannelDataBundle)_values[PendingValueColumn]).CurrentValue,
                    DefaultValue = value,
                    IsReadOnly = !IsWritable
                };
                _values[PendingValueColumn] = pendingValue;
                OnPropertyChanged(nameof(ChannelValue));
                OnColumnValueChanged(ValueColumn);
            }
        }

        public ITagValue PendingValue
        {
            get => ((ChannelDataBundle) _values[PendingValueColumn]).CurrentValue;
            // Keeps the existing DefaultValue, so editing the pending value does not disturb the
            // last live value stored there.
            set
            {
                ChannelDataBundle pendingValue = new ChannelDataBundle
                {
                    CurrentValue = value,
                    DefaultValue = ((ChannelDataBundle) _values[PendingValueColumn]).DefaultValue,
                    IsReadOnly = !IsWritable
                };
                _values[PendingValueColumn] = pendingValue;
                OnPropertyChanged(nameof(PendingValue));
                OnColumnValueChanged(PendingValueColumn);
            }
        }

        public bool BindingValid
        {
            get => _bindingValid;
            set
            {
                _bindingValid = value;
                OnPropertyChanged(nameof(BindingValid));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

	    /// <summary>
	    /// While true, values arriving from the gateway are discarded instead of queued, so
	    /// ChannelValue stops updating.
	    /// </summary>
	    public bool HoldingValue { get; set; }

	    internal void OnChannelValueChange(ITagValue value)
	    {
	        if (!HoldingValue)
	        {
	            // The value is cloned and applied later by the collator under this row as the key,
	            // not on the calling thread at once.
	            GatewayActionCollator.AddAction(this,() => {ChannelValue = value.Clone();});
	        }
        }
	    #endregion

		#region ToolDataModel overrides
		public override IReadOnlyDictionary<IDataColumn, Object> Values
		{
			get { return _values; }
		}

		// Return whether a given editable cell should respond to input
		public override Boolean IsEditable(IDataColumn column)
		{
			// A writable row can edit the pending column, and can edit another column only if it
			// is not read-only and its bundle wraps an array. A non-writable row can edit nothing.
			return IsWritable && !column.IsReadOnly && (column == PendingValueColumn || IsArrayValue(column));
		}
		
		private Boolean IsArrayValue(IDataColumn column)
		{
			var cdb = GetValue(column) as ChannelDataBundle;
			return cdb?.UnderlyingValue is Array;
		}

		// Return whether the given entry of the row has a set value
		public override Boolean IsSet(IDataColumn column)
		{
			// A missing column and a null cell both count as unset.
			_values.TryGetValue(column, out Object obj);
			return obj != null;
		}

		// Return the value in the given entry of the row
		public override Object GetValue(IDataColumn column)
		{
			_values.TryGetValue(column, out Object obj);
			return obj;
		}

		// Update the value in a given entry of the row
		public override Boolean SetValue(IDataColumn column, Object newValue)
		{ 
            // Writes to read-only columns are ignored. Every path reports true.
            if(column.IsReadOnly)
            {
                return true;
            }

		    var newBundle = newValue as ChannelDataBundle;
		    if (column == PendingValueColumn && IsWritable)
		    {
                // A bundle supplies its CurrentValue. A raw double, double[] or double[,] is
                // wrapped into a tag. Any other input, or a bundle without a value, sets the
                // pending value to null.
                var newTag = newBundle?.CurrentValue ?? CreateTag(newValue);
                this.PendingValue = newTag;
            }
            else if (column == ValueColumn && newBundle != null)
		    {
		        this.ChannelValue = newBundle.CurrentValue;
            }
		    else if (_values.ContainsKey(column) && column.Type.IsAssignableFrom(newValue?.GetType()))
		    {
		        _values[column] = newValue;
                OnColumnValueChanged(column);
            }
                        
            return true;
		}

        /// <summary>
        /// Only double, one-dimensional double[] and two-dimensional double[,] are converted. Every
        /// other type returns null.
        /// </summary>
        private static ITagValue CreateTag(object value)
        {
            if (value is double dVal)
            {
                return TagFactory.CreateTag(dVal);
            }

            if (value is double[] arrVal)
            {
                return TagFactory.CreateTag(arrVal);
            }

            if (value is double[,] arrVal2D)
            {
                return TagFactory.CreateTag(arrVal2D);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Invoked from OnFailure when tag registration fails.
        /// </summary>
        public Action<Exception, string> OnFailureCallback { get; set; }

        /// <summary>
        /// Invoked from OnSuccess with the registered tag name, only for Register and Reregister
        /// results.
        /// </summary>
        public Action<string> OnSuccessCallback { get; set; }

        public virtual void PagedOut(int index)
		{
			LiveChannelUpdates = false;
		}

		/// <summary>
		/// Does nothing once the host is disposed. An unregister is queued only while connected.
		/// Otherwise IsRegistered keeps its value. The status listener is removed only when live
		/// updates are off, so a disconnect during live updates keeps listening and
		/// OnConnectedAsync can register again.
		/// </summary>
		private void EnsureDisconnectedFromGateway()
		{
            if (Host.IsDisposed)
            {
                return;
            }

            if (IsRegistered && RunTimeServiceProvider.Status == RunTimeProviderStatus.Connected)
            {
                IsRegistered = false;
                // Unregistration outcomes are passed to the no-op handlers, so they never reach
                // OnSuccessCallback or OnFailureCallback.
                RegistrationCollator.AddAction(this, new TagRegistrationAction(Host, TagRegistrationType.Unregister, ChannelPath, OnChannelValueChange, OnSuccessIgnore, OnFailureIgnore));
            }

            if (ObservingRunTimeStatus && !LiveChannelUpdates)
            {
                ObservingRunTimeStatus = false;
                RunTimeServiceProvider.UnregisterStatusListener(this);
            }
		}

        private static void OnFailureIgnore(Exception error, String parameter)
        {
            // just ignore any exceptions related to unregistration
        }

        private static void OnSuccessIgnore(TagRegistrationType registrationType, String unregisteredTag, String registeredTag)
        {
            // just ignore the result of the unregistration
        }

        private void OnFailure(Exception error, String parameter)
        {
            OnFailureCallback?.Invoke(error, parameter);
        }

        private void OnSuccess(TagRegistrationType registrationType, String unregisteredTag, String registeredTag)
        {
            // Unregister results are not forwarded.
            if (registrationType == TagRegistrationType.Register || registrationType == TagRegistrationType.Reregister)
            {
                OnSuccessCallback?.Invoke(registeredTag);
            }
        }

        public virtual void PagedIn(int index)
		{
            // The index is stored before live updates start, so any event raised by the new
            // registration carries the right row index.
            _rowIndexInGroup = index;
			LiveChannelUpdates = true;
		}

		/// <summary>
		/// The status listener is added even when the provider is disconnected, so a later
		/// OnConnectedAsync can complete the registration. A tag is registered only if it is not
		/// already registered and the provider is connected.
		/// </summary>
		private void EnsureChannelConnectedToGateway()
		{
		    if (!LiveChannelUpdates || Host.IsDisposed)
		    {
		        return;
		    }

            if (!ObservingRunTimeStatus)
            {
                ObservingRunTimeStatus = true;
                RunTimeServiceProvider.RegisterStatusListener(this);
            }
            
		    bool connected = RunTimeServiceProvider.Status == RunTimeProviderStatus.Connected;

            if (!IsRegistered & connected)
		    {
                IsRegistered = true;
                RegistrationCollator.AddAction(this, new TagRegistrationAction(Host, TagRegistrationType.Register, ChannelPath, OnChannelValueChange, OnSuccess, OnFailure));
                // Reads the current value at once instead of waiting for the first change
                // notification. The task is not awaited, and its returned exception is discarded.
                AsyncHelpers.IgnoreAwait(GetLatestValueAsync());
            }
		}

        /// <summary>
        /// Returns a caught exception instead of throwing it, and null on success. Exceptions that
        /// ShouldExceptionBeCaught rejects still propagate.
        /// </summary>
        internal async Task<Exception> GetLatestValueAsync()
        {
            try
            {
                ChannelValue = await Host.GetRunTimeService<ITagService>().GetTagValueAsync(ChannelPath);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                return e;
            }

            return null;
        }

        /// <summary>
        /// Resolved from the host on every access, as is GatewayActionCollator. Actions are queued
        /// with this row as their key.
        /// </summary>
        public CondensingActionCollator RegistrationCollator => Host.GetSharedExportedValue<CondensingActionCollator>();

        public ActionCollator GatewayActionCollator => Host.VeriStandRunTimeServiceProvider().GatewayActionCollator;

        private IRunTimeServiceProvider RunTimeServiceProvider 
            => Host.ActiveRunTimeServiceProvider();

        #region IDisposable

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of managed resources
        /// </summary>
        /// <param name="disposing">True if disposing should be performed</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                LiveChannelUpdates = false;
            }
        }
        #endregion

        #region IDataEngineStateChangeObserver implementation
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnConnectedAsync()
        {
            // Called when the connection gets reestablished after a previous disconnect
            EnsureChannelConnectedToGateway();

            return Task.CompletedTask;
        }

        public Task OnDisconnectingAsync()
        {
            // LiveChannelUpdates is still true at this point, so only the tag is unregistered and
            // the status listener stays in place for reconnection.
            EnsureDisconnectedFromGateway();
            return Task.CompletedTask;
        }

        public Task OnDisconnectedAsync()
        {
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
    }
}
