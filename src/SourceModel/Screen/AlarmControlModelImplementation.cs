/*
 * Provides the alarm behavior shared by alarm-aware panel controls. It stores four properties as
 * immediate values on the owning model and keeps that model registered with the runtime
 * IAlarmService. The alarm channel is registered on connect and unregistered on disconnect. When
 * the Alarm property changes through a transaction and a running gateway is connected, the
 * registration moves from the old channel to the new one. Service notifications come in through
 * OnAlarmStateChange, which raises AlarmStateChanged under the model read lock for weakly held
 * subscribers. Service calls run without being awaited, and their outcome goes to OnSuccess or
 * OnFailure, which clear or post VeriStandConnection messages through the host dispatcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.Controls.Booleans.SourceModel;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.DataInfrastructure.Descriptors;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Shared elements of an Alarm Control Model.
    /// </summary>
    /// <typeparam name="TOwner">The type of main model whose factory method uses the implementation</typeparam>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidCircularDependencies")]
    public class AlarmControlModelImplementation<TOwner> where TOwner : VisualModel, IAlarmControlModel
    {
        #region Private Fields

        /// <summary>
        /// The owner is set once in the constructor. All property values in this class live in its
        /// immediate-value store.
        /// </summary>
        private readonly TOwner _owningModel;

        #endregion

        #region Construction / Destruction / Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmControlModelImplementation{TOwner}" /> class.
        /// </summary>
        /// <param name="owningModel">The main model</param>
        public AlarmControlModelImplementation(TOwner owningModel)
        {
            _owningModel = owningModel;
            // Content starts out Visible. The Alarm setter sets it to Visible again on every real
            // change.
            OwningModel.SetOrReplaceImmediateValue(BooleanControlModel.ContentVisibilitySymbol, Visibility.Visible);
        }

        #endregion

        #region Public IAlarmControlModel Members

        /// <summary>
        /// Raised only through OnAlarmStateChanged. Outside code subscribes through
        /// RegisterAlarmStateChangedEventHandler, which looks up this event by its name.
        /// </summary>
        public event EventHandler<AlarmChangeEventArgs> AlarmStateChanged;

        #region Property Symbols

        /// <summary>
        /// The property symbol for the Alarm.
        /// </summary>
        public static readonly PropertySymbol AlarmSymbol = UIModel.ExposePropertySymbol<TOwner>("Alarm", string.Empty);

        public static readonly PropertySymbol IsLabelBoundToAlarmSymbol =
            UIModel.ExposePropertySymbol<TOwner>(nameof(IsLabelBoundToAlarm), true);

        public static readonly PropertySymbol IsContentBoundToAlarmSymbol =
            UIModel.ExposePropertySymbol<TOwner>(nameof(IsContentBoundToAlarm), true);

        public static readonly PropertySymbol BlinkPeriodSymbol =
            UIModel.ExposePropertySymbol<TOwner>(nameof(BlinkPeriod), 1.0);

        #endregion

        /// <summary>
        /// When nothing has subscribed, the null-conditional invoke does nothing.
        /// </summary>
        protected virtual void OnAlarmStateChanged(AlarmChangeEventArgs eventArgs)
        {
            AlarmStateChanged?.Invoke(this, eventArgs);
        }

        public void PropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // The screen is looked up before the name check. A null result makes HandleAlarmChange
            // return without touching the service.
            ScreenModel screen = ScreenModel.GetScreen(OwningModel);
            // Only changes to the Alarm property matter here. Binding flags and BlinkPeriod need
            // no re-registration.
            if (propertyName == nameof(Alarm))
            {
                HandleAlarmChange(transactionItem, screen);
            }
        }

        private void HandleAlarmChange(TransactionItem transactionItem, ScreenModel owningScreen)
        {
            // Only property expression transactions carry old and new values. Any other item, or a
            // change whose old and new values are equal, is ignored.
            var alarmChangeTransactionItem = transactionItem as PropertyExpressionTransactionItem;
            if (alarmChangeTransactionItem == null ||
                Equals(alarmChangeTransactionItem.OldValue, alarmChangeTransactionItem.NewValue))
            {
                return;
            }

            // Models that are not on a screen are never registered, so there is nothing to move.
            if (owningScreen == null)
            {
                return;
            }

            string newValue;
            string oldValue;

            // On undo, the transaction's NewValue is the value being removed and its OldValue is
            // the one being restored, so they are swapped. For example, after an edit from A to B,
            // undo unregisters B and registers A.
            if (transactionItem.State == TransactionState.Undo)
            {
                oldValue = alarmChangeTransactionItem.NewValue as string;
                newValue = alarmChangeTransactionItem.OldValue as string;
            }
            else
            {
                oldValue = alarmChangeTransactionItem.OldValue as string;
                newValue = alarmChangeTransactionItem.NewValue as string;
            }

            // Not awaited. Service errors are caught inside the register and unregister methods
            // and reported through OnFailure.
            HandleAlarmChangeRegistrationAsync(oldValue, newValue).IgnoreAwait();
        }

        private async Task HandleAlarmChangeRegistrationAsync(string oldValue, string newValue)
        {
            // When no running gateway is connected, nothing is registered now. OnConnectedAsync
            // registers the current Alarm later.
            if (OwningModel.Host.IsConnectedToRunningGateway())
            {
                // The old channel is unregistered before the new one is registered. Empty values
                // are skipped, so setting an alarm for the first time only registers.
                if (!string.IsNullOrEmpty(oldValue))
                {
                    await UnregisterAlarmAsync(oldValue);
                }
                if (!string.IsNullOrEmpty(newValue))
                {
                    await RegisterAlarmAsync(newValue);
                }
            }
        }

        /// <inheritdoc />
        public string Alarm
        {
            // When no value is stored, the symbol default applies, which is an empty string.
            get { return OwningModel.ImmediateValueOrDefault<string>(AlarmSymbol); }
            set
            {
                // Assigning an equal value does nothing, which keeps a manually edited label or
                // content from being overwritten.
                if (value != Alarm)
                {
                    OwningModel.SetOrReplaceImmediateValue(AlarmSymbol, value);
                    if (IsContentBoundToAlarm)
                    {
                        // The content becomes the label form of the channel path, produced by
                        // ChannelUtilities.ConvertChannelToLabel.
                        OwningModel.SetOrReplaceImmediateValue(BooleanControlModel.ContentSymbol, ChannelUtilities.ConvertChannelToLabel(value));
                    }

                    OwningModel.SetOrReplaceImmediateValue(BooleanControlModel.ContentVisibilitySymbol, Visibility.Visible);
                    // The label is rewritten only when the control has a label and the converted
                    // text is not empty. Otherwise the existing label stays.
                    if (IsLabelBoundToAlarm && OwningModel.ToPanelControl().Label != null)
                    {
                        string labelText = ChannelUtilities.ConvertChannelToLabel(value);
                        if (!string.IsNullOrEmpty(labelText))
                        {
                            OwningModel.ToPanelControl().Label.Text = labelText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored as given, with no change check or side effects.
        /// </summary>
        public double BlinkPeriod
        {
            get { return OwningModel.ImmediateValueOrDefault<double>(BlinkPeriodSymbol); }
            set
            {
                OwningModel.SetOrReplaceImmediateValue(BlinkPeriodSymbol, value);
            }
        }

        public bool IsContentBoundToAlarm
        {
            get { return OwningModel.ImmediateValueOrDefault<bool>(IsContentBoundToAlarmSymbol); }
            set
            {
                OwningModel.SetOrReplaceImmediateValue(IsContentBoundToAlarmSymbol, value);
            }
        }

        public bool IsLabelBoundToAlarm
        {
            get { return OwningModel.ImmediateValueOrDefault<bool>(IsLabelBoundToAlarmSymbol); }
            set
            {
                // Acts only on a real change. Turning binding on copies the current alarm's label
                // text at once, and turning it off leaves the label as it is.
                if (IsLabelBoundToAlarm != value)
                {
                    OwningModel.SetOrReplaceImmediateValue(IsLabelBoundToAlarmSymbol, value);
                    if (value && Alarm != null)
                    {
                        string labelText = ChannelUtilities.ConvertChannelToLabel(Alarm);
                        if (!string.IsNullOrEmpty(labelText) && OwningModel.ToPanelControl().Label != null)
                        {
                            OwningModel.ToPanelControl().Label.Text = labelText;
                        }
                    }
                }
            }
        }

        protected TOwner OwningModel
        {
            get { return _owningModel; }
        }

        /// <inheritdoc />
        public async Task OnConnectedAsync()
        {
            // Like HandleAlarmChange, this registers only models that are on a screen.
            if (ScreenModel.GetScreen(OwningModel) != null)
            {
                if (!string.IsNullOrEmpty(Alarm))
                {
                    // Raises AlarmStateChanged with null event args before registering, and only
                    // if the owner has a visual parent. Handlers must accept null args.
                    OnAlarmStateChange(this, null);
                    await RegisterAlarmAsync(Alarm);
                }
            }
        }

        /// <summary>
        /// This function will register the Alarm.
        /// </summary>
        /// <param name="alarm">Alarm to register.</param>
        private async Task RegisterAlarmAsync(string alarm)
        {
            try
            {
                // The channel string is split into target and name by VeriStandHelper.
                // OnAlarmStateChange is passed as the callback, and UnregisterAlarmAsync passes
                // the same method so the service can match it.
                VeriStandHelper veriStandHelper = OwningModel.Host.GetSharedExportedValue<VeriStandHelper>();
                await GetAlarmServiceAndThrowIfDisconnected().RegisterForAlarmChangeAsync(
                    veriStandHelper.GetTargetForChannel(alarm),
                    veriStandHelper.GetNameForChannel(alarm),
                    OnAlarmStateChange);
                // A successful registration clears any earlier connection message for this model.
                OnSuccess(null);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // Exceptions accepted by ShouldExceptionBeCaught are reported as connection
                // errors. Any others propagate to the caller, which does not await the task.
                OnFailure(ex, null);
            }
        }

        /// <summary>
        /// Helper function to check that the data service is available
        /// </summary>
        /// <returns>Alarm service, if available</returns>
        private IAlarmService GetAlarmServiceAndThrowIfDisconnected()
        {
            IAlarmService alarmService = OwningModel.Host.GetRunTimeService<IAlarmService>();

            // This is to avoid possible race condition where alarm service isn't properly cleaned up after being
            // disconnected.
            if (alarmService == null)
            {
                // A missing service becomes a VeriStandException. Callers catch it and turn it
                // into a reported connection error instead of a null dereference.
                throw new VeriStandException(ErrorCode.SkippingToAvoidNullReference, "Not connected to deployed system definition.");
            }

            return alarmService;
        }

        /// <summary>
        /// Invoked when the model has been disconnected from the system definition.
        /// </summary>
        public async Task OnDisconnectedAsync()
        {
            if (!string.IsNullOrEmpty(Alarm))
            {
                // Uses the current Alarm value, the same one that registration used while
                // connected.
                await UnregisterAlarmAsync(Alarm);
            }
        }

        /// <summary>
        /// This function will unregister the Alarm.
        /// </summary>
        /// <param name="alarm">Alarm to unregister.</param>
        private async Task UnregisterAlarmAsync(string alarm)
        {
            try
            {
                VeriStandHelper veriStandHelper = OwningModel.Host.GetSharedExportedValue<VeriStandHelper>();
                await GetAlarmServiceAndThrowIfDisconnected().UnregisterForAlarmChangeAsync(
                    veriStandHelper.GetTargetForChannel(alarm),
                    veriStandHelper.GetNameForChannel(alarm),
                    OnAlarmStateChange);
                OnSuccess(null);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                OnFailure(ex, null);
            }
        }

        #region Helper methods

        /// <summary>
        /// Called when the alarm state has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAlarmStateChange(object sender, AlarmChangeEventArgs e)
        {
            // The read lock is held while the visual parent is checked and while handlers run, so
            // handlers execute inside the lock.
            using (AcquireReadLock())
            {
                // Models detached from the visual tree do not raise the event.
                if (OwningModel.VisualParent != null)
                {
                    OnAlarmStateChanged(e);
                }
            }
        }

        /// <summary>
        /// Acquires a read lock on the element
        /// </summary>
        /// <returns>The disposable read lock</returns>
        private IDisposable AcquireReadLock()
        {
            return OwningModel.AcquireModelReadLock();
        }

        private bool ModelStateValid
        {
            get
            {
                var screen = ScreenModel.GetScreen(OwningModel);
                // Valid means the host exists and is not disposed and the model is still on a
                // screen. This is checked both before and inside the dispatched callbacks.
                return OwningModel.Host != null &&
                       OwningModel.Host.IsDisposed == false &&
                       screen != null;
            }
        }
        /// <summary>
        /// Function called on failure (any type: DataServiceError,
        /// MessageDataServiceError, or exceptions).  This function
        /// will log and report the error using the specified dataservice.
        /// </summary>
        /// <param name="error">The exception thrown</param>
        /// <param name="parameter">The optional parameters</param>
        private void OnFailure(Exception error, object parameter)
        {
            using (AcquireReadLock())
            {
                if (error != null && ModelStateValid)
                {
                    // Reporting is moved to the host dispatcher at error-reporting priority. The
                    // state is checked again inside, because the model may have been removed or
                    // the host disposed by the time the callback runs.
                    OwningModel.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                    {
                        if (ModelStateValid)
                        {
                            var messageScope = OwningModel.MessageScope;
                            if (messageScope != null)
                            {
                                // Earlier VeriStandConnection messages from this model are cleared
                                // first, so only the latest error is shown.
                                messageScope.AllMessages.ClearMessageByCategoryAndReportingElement(
                                    MessageType.VeriStandConnection, OwningModel);
                            }
                            OwningModel.ReportError(MessageType.VeriStandConnection, null, MessageDescriptor.Empty, error);
                        }
                    }, "OnFailure");
                }
            }
        }

        /// <summary>
        /// Function called on success (MessageDataServiceSuccess or
        /// DataServiceSuccess).  Clears the connection messages
        /// reported for the model.
        /// </summary>
        /// <param name="parameter">The optional parameters</param>
        private void OnSuccess(object parameter)
        {
            using (AcquireReadLock())
            {
                if (ModelStateValid)
                {
                    // Success only clears the model's VeriStandConnection messages, on the
                    // dispatcher and after the same validity checks as failures.
                    OwningModel.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                    {
                        if (ModelStateValid)
                        {
                            var messageScope = OwningModel.MessageScope;
                            if (messageScope != null)
                            {
                                messageScope.AllMessages.ClearMessageByCategoryAndReportingElement(
                                    MessageType.VeriStandConnection, OwningModel);
                            }
                        }
                    }, "OnSuccess");
                }
            }
        }

        /// <inheritdoc />
        public void RegisterAlarmStateChangedEventHandler(EventHandler<AlarmChangeEventArgs> alarmStateChangedEventHandler)
        {
            // Handlers are held weakly, so a subscriber that is collected drops out without having
            // to unregister.
            WeakEventManager<AlarmControlModelImplementation<TOwner>, AlarmChangeEventArgs>.AddHandler(this, nameof(AlarmStateChanged), alarmStateChangedEventHandler);
        }

        /// <inheritdoc />
        public void UnregisterAlarmStateChangedEventHandler(EventHandler<AlarmChangeEventArgs> alarmStateChangedEventHandler)
        {
            WeakEventManager<AlarmControlModelImplementation<TOwner>, AlarmChangeEventArgs>.RemoveHandler(this, nameof(AlarmStateChanged), alarmStateChangedEventHandler);
        }

        /// <inheritdoc />
        public virtual bool GetPropertyType(PropertySymbol identifier, out Type propertyType)
        {
            propertyType = null;
            // Matching is by symbol name, so any PropertySymbol whose name matches one of these
            // four gets the alarm type.
            switch (identifier.Name)
            {
                case nameof(IsLabelBoundToAlarm):
                    propertyType = typeof(Boolean);
                    return true;
                case nameof(Alarm):
                    propertyType = typeof(string);
                    return true;
                case nameof(BlinkPeriod):
                    propertyType = typeof(double);
                    return true;
                case nameof(IsContentBoundToAlarm):
                    propertyType = typeof(Boolean);
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public virtual bool GetDefaultValue(PropertySymbol identifier, out object defaultValue)
        {
            // These values must stay equal to the defaults passed to ExposePropertySymbol above.
            switch (identifier.Name)
            {
                case nameof(IsLabelBoundToAlarm):
                    defaultValue = true;
                    return true;
                case nameof(Alarm):
                    defaultValue = string.Empty;
                    return true;
                case nameof(BlinkPeriod):
                    defaultValue = 1.0;
                    return true;
                case nameof(IsContentBoundToAlarm):
                    defaultValue = true;
                    return true;
                default:
                    defaultValue = null;
                    return false;
            }
        }
        #endregion

        #endregion IAlarmControlModel Public Members

        #region IAlarmControlModel Members

        public void UnacknowledgeAlarm()
        {
            // Runs without being awaited. Failures, including a missing service, are reported
            // through OnFailure.
            UnacknowledgeAlarmAsync().IgnoreAwait();
        }

        private async Task UnacknowledgeAlarmAsync()
        {
            try
            {
                // The whole Alarm string is sent, unlike registration, which splits it into target
                // and name.
                await GetAlarmServiceAndThrowIfDisconnected().UnacknowledgeAlarmAsync(Alarm);
                OnSuccess(null);
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                OnFailure(e, null);
            }
        }

        public void AcknowledgeAlarm()
        {
            AcknowledgeAlarmAsync().IgnoreAwait();
        }

        private async Task AcknowledgeAlarmAsync()
        {
            try
            {
                await GetAlarmServiceAndThrowIfDisconnected().AcknowledgeAlarmAsync(Alarm);
                OnSuccess(null);
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                OnFailure(e, null);
            }
        }

        #endregion

        public void UpdateISearchable(ISearchable searchableService)
        {
            // The alarm channel is added after any searchable properties the service already has.
            searchableService.SearchableProperties = searchableService.SearchableProperties.Concat(new[]
            {
                new SearchableProperty(Alarm)
            });
            // The replace function is overwritten, so replacing text goes through ReplaceMethod
            // for this model.
            searchableService.ReplaceFunction = ReplaceMethod;
        }

        private void ReplaceMethod(ReplaceInfo replaceInfo)
        {
            string text = Alarm;
            if (!string.IsNullOrEmpty(text))
            {
                text = SearchableHelper.ReplaceTextInField(text, replaceInfo.OldText, replaceInfo.NewText);
                // This assigns through the Alarm setter, so bound content and bound label text are
                // updated as well.
                Alarm = text;
            }

            // When the label is not bound to the alarm, the owner's name gets the same text
            // replacement. When it is bound, the Alarm assignment above already updated the label.
            if (!IsLabelBoundToAlarm)
            {
                text = ((INameable)OwningModel).GetName();
                if (!string.IsNullOrEmpty(text))
                {
                    text = SearchableHelper.ReplaceTextInField(text, replaceInfo.OldText, replaceInfo.NewText);
                    ((INameable)OwningModel).SetName(text);
                }
            }
        }
    }
}
