using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.MocCommon;
using NationalInstruments.MocCommon.Design;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Restricted;
using NationalInstruments.Search;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Contains platform & view agnostic logic for acting as an Alarm Control view model.
    /// </summary>
    public class AlarmControlViewModelImplementation<TOwner> : IModelObserver
        where TOwner : VisualViewModel, IAlarmControlViewModel
    {
        /// <summary>
        /// The view model this instance serves; every Host, Model and view lookup below goes
        /// through it.
        /// </summary>
        private readonly TOwner _owningViewModel;
        /// <summary>
        /// At most one blink timer exists at a time; RestartBlinkTimer disposes the old one before
        /// creating another.
        /// </summary>
        private PlatformDispatcherTimer _blinkTimer;
        /// <summary>
        /// Set by Placed and cleared once the mapping control has been opened, so it opens
        /// automatically only once per placement.
        /// </summary>
        private bool _showMappingControl;

        /// <summary>
        /// Gets the host
        /// </summary>
        public ICompositionHost Host => OwningViewModel.Model.Host;

        /// <summary>
        /// Gets or sets the current state of the view
        /// </summary>
        internal AlarmControlState AlarmControlState { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmControlViewModelImplementation{TOwner}"/> class
        /// </summary>
        /// <param name="viewModel">The view model</param>
        public AlarmControlViewModelImplementation(TOwner viewModel)
        {
            _owningViewModel = viewModel;
            OwningViewModel.RegisterAlarmStateChangedEventHandler();
            // The label is observed only if it exists at construction; a label added later is not
            // watched for text edits.
            if (OwningViewModel.Model is { } model && model.ToPanelControl() is { } && OwningViewModel.Model.ToPanelControl().Label != null)
            {
                OwningViewModel.Model.ToPanelControl().Label.AddObserver(this);
            }

            // The weak event manager does not keep this instance alive through the owner's
            // ViewChanged event.
            WeakEventManager<ElementViewModel, ViewChangedArgs>.AddHandler(OwningViewModel, nameof(ElementViewModel.ViewChanged), OnViewChanged);
        }

        private void OnViewChanged(object sender, ViewChangedArgs e)
        {
            // A new view starts with no state applied, so the current alarm state is fetched from
            // the runtime service again.
            RefreshAlarmStateAsync().IgnoreAwait();
        }

        /// <summary>
        /// Gets the view model that owns this view model implementation.
        /// </summary>
        protected TOwner OwningViewModel => _owningViewModel;

        #region IModelObserver interface

        /// <summary>
        /// Called by Moc for property changed
        /// </summary>
        public void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            if (modelElement is IAlarmControlModel alarmControlModel)
            {
                if (propertyName == nameof(IAlarmControlModel.Alarm))
                {
                    RefreshAlarmStateAsync().IgnoreAwait();
                }

                // A changed period matters only while blinking; in On or Off the timer is stopped
                // and the new period is picked up on the next blink.
                if (propertyName == nameof(IAlarmControlModel.BlinkPeriod) && AlarmControlState == AlarmControlState.Blinking)
                {
                    RestartBlinkTimer();
                }

                alarmControlModel.PropertyChanged(modelElement, propertyName, transactionItem);
            }

            // Editing the label to anything other than the text derived from the alarm channel
            // unbinds the label from the alarm. Setting it back to exactly that text leaves the
            // binding unchanged.
            if (modelElement is LabelModel &&
                propertyName == nameof(LabelModel.Text) &&
                ((LabelModel)modelElement).Text != ChannelUtilities.ConvertChannelToLabel(AlarmControlModel.Alarm))
            {
                // A NonUser transaction, so this follows the label edit instead of being a
                // separate user action.
                OwningViewModel.TransactionManager.TransactWhenPossibleAndRecommitIfNecessary(
                    "change label binding",
                    TransactionPurpose.NonUser,
                    () => { AlarmControlModel.IsLabelBoundToAlarm = false; });
            }
        }

        /// <summary>
        /// Gets the AlarmControlModel.
        /// </summary>
        private IAlarmControlModel AlarmControlModel => (IAlarmControlModel)OwningViewModel.Model;

        /// <summary>
        /// Called by Moc for component added
        /// </summary>
        public void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        /// <summary>
        /// Called by Moc for component removed
        /// </summary>
        public void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        /// <summary>
        /// Called by Moc when detached
        /// </summary>
        bool IModelObserver.ModelDetached(Element modelElement)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Executes when an attempt as setting a property on the runtime has failed
        /// </summary>
        private void CallOnFailure(Exception error, object parameter)
        {
        }

        /// <summary>
        /// No SetFlag or an inactive one gives Off. An active set flag gives On if acknowledged and
        /// Blinking if not.
        /// </summary>
        private AlarmControlState GetCurrentControlState(ClientAPI.AlarmChangeEventArgs eventArgs)
        {
            return eventArgs.SetFlag != null && eventArgs.SetFlag.IsActive
                   ? eventArgs.AcknowledgeFlag.IsActive
                     ? AlarmControlState.On
                     : AlarmControlState.Blinking
                   : AlarmControlState.Off;
        }

        #region Alarm State Helpers

        /// <summary>
        /// Dispatches actions to change the color of the Alarm Control when the state has changed
        /// </summary>
        public void UpdateViewValue(object view, ClientAPI.AlarmChangeEventArgs eventArgs)
        {
            if (view is BooleanButton)
            {
                // Without event data the state is read from the alarm service instead.
                if (eventArgs == null)
                {
                    RefreshAlarmStateAsync().IgnoreAwait();
                    return;
                }

                UpdateControlState(GetCurrentControlState(eventArgs));
            }
        }

        /// <summary>
        /// Refreshes alarm information
        /// </summary>
        private async Task RefreshAlarmStateAsync()
        {
            IAlarmService alarmService = Host.GetRunTimeService<IAlarmService>();

            string channelName = ((AlarmBooleanLedModel)OwningViewModel.Model).Alarm;
            // With no channel mapped or no alarm service, the control keeps its current state.
            if (!String.IsNullOrEmpty(channelName) && alarmService != null)
            {
                try
                {
                    // Only the first entry of the result and its first AlarmInfo are used; an
                    // empty result leaves the state unchanged.
                    AlarmInfo alarmInfo = (await alarmService.GetAlarmDataForChannelsAsync(new[] { channelName })).FirstOrDefault().Value?.FirstOrDefault();
                    if (alarmInfo != null)
                    {
                        if (alarmInfo.SetFlag != null && alarmInfo.SetFlag.IsActive)
                        {
                            UpdateControlState(alarmInfo.AcknowledgeFlag.IsActive ? AlarmControlState.On : AlarmControlState.Blinking);
                        }
                        else
                        {
                            UpdateControlState(AlarmControlState.Off);
                        }
                    }
                }
                catch (Exception ex) when (ex.ShouldExceptionBeCaught())
                {
                    // Only exceptions accepted by ShouldExceptionBeCaught end up here; the state
                    // is left as it was.
                    CallOnFailure(ex, channelName);
                }
            }
        }

        /// <summary>
        /// Updates the ViewModel based on the state of the control
        /// </summary>
        private void UpdateControlState(AlarmControlState state)
        {
            BooleanButton control = OwningViewModel.ProxiedElement as BooleanButton;
            // If the proxied element is not a BooleanButton, the state is not recorded either.
            if (control != null)
            {
                // The state is stored right away, before the dispatched action runs. A blink tick
                // that is already queued then sees the new state and does not toggle.
                AlarmControlState = state;
                switch (state)
                {
                    case AlarmControlState.On:
                        Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                        {
                            // The timer is stopped in the same dispatched action that sets the
                            // final value, so no later tick overwrites it.
                            _blinkTimer?.Stop();
                            control.Value = true;
                        }, nameof(UpdateControlState));
                        break;
                    case AlarmControlState.Off:
                        Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                        {
                            _blinkTimer?.Stop();
                            control.Value = false;
                        }, nameof(UpdateControlState));
                        break;
                   case AlarmControlState.Blinking:
                        RestartBlinkTimer();
                        break;
                }
            }
        }

        /// <summary>
        /// Restarts the blink timer
        /// </summary>
        private void RestartBlinkTimer()
        {
            // The period is in seconds; 0.5 toggles every 500 ms, which gives a full on/off cycle
            // of 1 s. Zero or a negative value creates no timer.
            if (AlarmControlModel.BlinkPeriod > 0)
            {
                Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    DocumentEditSite editSite = DocumentEditSite.GetEditSite(OwningViewModel.View);
                    // The timer is created from the screen's edit control; without an edit site
                    // nothing blinks.
                    if (editSite != null)
                    {
                        ScreenEditControl viewscreenEditControl = (ScreenEditControl)editSite.EditControl;
                        // The old timer is disposed first so that two timers never toggle the same
                        // control out of phase.
                        if (_blinkTimer != null)
                        {
                            _blinkTimer.Stop();
                            _blinkTimer.Dispose();
                            _blinkTimer = null;
                        }

                        _blinkTimer = viewscreenEditControl.CreatePlatformDispatcherTimer(TimeSpan.FromSeconds(AlarmControlModel.BlinkPeriod), PlatformDispatcher.UIDispatcher, PlatformDispatcherPriority.Background, BlinkPeriodTimerElapsed);
                        _blinkTimer.Start();
                    }
                }, nameof(RestartBlinkTimer));
            }
        }

        /// <summary>
        /// Check blink request status and dispatch a new invoke to toggle the control if State = Blinking
        /// </summary>
        internal void BlinkPeriodTimerElapsed(object sender, EventArgs e)
        {
            Host?.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () =>
            {
                // Toggling happens only against a running gateway and only while still Blinking,
                // so ticks after a state change do nothing.
                if (Host.IsConnectedToRunningGateway())
                {
                    if (OwningViewModel.ProxiedElement is BooleanButton buttonControl && AlarmControlState == AlarmControlState.Blinking)
                    {
                        buttonControl.Value = !buttonControl.Value;
                    }
                }
            }, nameof(BlinkPeriodTimerElapsed));
        }

        #endregion

        /// <summary>
        /// Stores whether to show the mapping control in soft select
        /// </summary>
        public void Placed(PlacementReleaseEventArgs args)
        {
            // Label view models are ignored. The mapping control opens on its own only when
            // exactly one control was placed and it has no alarm yet.
            IEnumerable<IViewModel> newChildren = args.NewItems.Where(x => x.GetType() != typeof(LabelViewModel));
            IAlarmControlModel model = ((IAlarmControlModel)OwningViewModel.Model);
            _showMappingControl = newChildren.Count() == 1 && model.Alarm.IsEmpty();
        }

        #region IControlContextMenuHelper methods

        /// <summary>
        /// Gets hard select (the rectangle which highlights the element which has been placed on the screen) adorner and pass it to alarm control view model implementation.
        /// </summary>
        public System.Collections.ObjectModel.Collection<Adorner> GetHardSelectAdorners(IEnumerable<Adorner> baseViewModelAdorners)
        {
            // Return null to remove the hard select
            return null;
        }

        /// <summary>
        /// Gets soft select (the "dashed line rectangle" which highlights the element while mouse hovering over it) adorner and pass it to alarm control view model implementation.
        /// Creates the controls adder and add it to the list of adorners.
        /// </summary>
        public System.Collections.ObjectModel.Collection<Adorner> GetSoftSelectAdorners(IEnumerable<Adorner> baseViewModelAdorners)
        {
            var softSelectAdorners = new System.Collections.ObjectModel.Collection<Adorner>();

            // With no model there are no adorners at all, not even the base ones.
            if (OwningViewModel.Model == null)
            {
                return softSelectAdorners;
            }

            IMappingControlProvider mappingControlProvider = OwningViewModel.Host.GetSharedExportedValue<IMappingControlProvider>();
            // A new mapping control is created on every call; it reads the alarm lazily through
            // the delegate.
            var mappingControl = mappingControlProvider.CreateMappingControl(() => new List<string> { AlarmControlModel.Alarm }, AlarmControlViewModelImplementation<TOwner>.MappingControlOptions);
            WeakEventManager<IMappingControl, SelectedNodesEventArgs>.AddHandler(mappingControl, nameof(mappingControl.SelectedNodesChanged), AlarmNamePropertyChanged);

            // create the controlAdorner
            ControlAdorner mappingButtonAdorner = mappingControlProvider.CreateMappingSoftSelectAdorner(VisualToAdorn, Placement.BottomRight, mappingControl, OwningViewModel);
            if (mappingButtonAdorner != null)
            {
                softSelectAdorners.Add(mappingButtonAdorner);

                // The flag is cleared before opening, so later soft-select passes do not reopen
                // the control.
                if (_showMappingControl && mappingButtonAdorner is MappingButtonAdorner && OwningViewModel.IsSelected)
                {
                    _showMappingControl = false;
                    ((MappingButtonAdorner)mappingButtonAdorner).OpenMappingControl();
                }
            }

            // appending original and new soft select adorners
            softSelectAdorners.AddRange(baseViewModelAdorners);

            return softSelectAdorners;
        }

        /// <summary>
        /// A new options instance is built on each access. It limits the choice to channels that
        /// are indicator-capable and of the Alarm type.
        /// </summary>
        private static MappingControlOptions MappingControlOptions
        {
            get
            {
                var options = new MappingControlOptions();

                options.RequiredCapabilities = new[] { HmiCapabilities.Indicator };
                options.SupportedTypes = new List<NIType> { CustomTypes.Alarm };

                return options;
            }
        }

        /// <summary>Gets the soft selection rectangle.</summary>
        /// <value>The soft selection rectangle.</value>
        /// <remarks>The soft selection rectangle defines whether a designer node is being hovered over, in which case it is highlighted.</remarks>
        public SMRect SoftSelectionRectangle
        {
            get
            {
                PlatformVisual selectionToolView = SelectionToolViewModel.GetSelectionTool(_owningViewModel.EditControl.EditControl).View;
                // Building the adorners here can also open the mapping control once, because
                // GetSoftSelectAdorners consumes the placement flag.
                return MappingButtonAdorner.ExpandSoftSelectionRectangle(_owningViewModel.View.GetVisualRect(selectionToolView), GetSoftSelectAdorners(new List<Adorner>()));
            }
        }

        /// <summary>
        /// Gets the visual of the owning view model to adorn
        /// </summary>
        private PlatformVisual VisualToAdorn => ((IViewElementViewModel)OwningViewModel).GetVisualForViewModel();

        private void AlarmNamePropertyChanged(object sender, SelectedNodesEventArgs e)
        {
            // An empty selection or a model that is no longer rooted is ignored. Only the first
            // selected node is used.
            if (e.SelectedNodes.Count > 0 && OwningViewModel?.Model?.Rooted == true)
            {
                // Recorded as a User transaction, unlike the NonUser label unbinding.
                using (IActiveTransaction transaction = OwningViewModel.Model.TransactionManager.BeginTransaction("Set alarm", TransactionPurpose.User))
                {
                    AlarmControlModel.Alarm = e.SelectedNodes[0];
                    transaction.Commit();
                }
            }
        }
        #endregion

        /// <summary>
        /// Override this method to add or remove commands from the configuration/inspector pane.
        /// </summary>
        public void CreateCommandContent(ICommandPresentationContext context)
        {
            using (context.AddConfigurationPaneContent())
            {
                // The generic control/indicator command is replaced by the alarm-specific data
                // source below.
                context.Remove(ConfigurationBasedSoftwareControlIndicatorCommands.ControlIndicatorCommand);
                using (context.AddGroup(MocCommonCommands.ControlSettingsCommand.SetWeight(.1)))
                {
                    IMappingControl mappingControl = Host.GetSharedExportedValue<IMappingControlProvider>().CreateMappingControl(() => new List<string> { AlarmControlModel.Alarm }, AlarmControlViewModelImplementation<TOwner>.MappingControlOptions);
                    WeakEventManager<IMappingControl, SelectedNodesEventArgs>.AddHandler(mappingControl, nameof(mappingControl.SelectedNodesChanged), AlarmNamePropertyChanged);
                    context.Add(AlarmCommands.SetDataSourceCommand, new SingleMappingVisualFactory(mappingControl));

                    // Any value from 0 upward is accepted. A period of 0 passes validation but
                    // starts no blink timer.
                    context.Add(AlarmCommands.BlinkPeriodRateCommand, new NationalInstruments.Design.NumericTextBoxFactory(NITypes.Double, NationalInstruments.Controls.Range.Create(0.0, Double.MaxValue)));
                    context.Add(AlarmCommands.ContentCommand);
                    context.Add(AlarmCommands.AlarmBindContentCommand);
                }

                using (context.AddGroup(ConfigurationPaneCommands.VisualStyleGroupCommand))
                {
                    context.Add(AlarmCommands.AlarmLabelCommand);
                }

                // The boolean true/false content and default value come from the alarm state, so
                // these commands are removed.
                context.Remove(NationalInstruments.Controls.Design.BooleanControlCommands.TrueContentCommand);
                context.Remove(NationalInstruments.Controls.Design.BooleanControlCommands.FalseContentCommand);
                context.Remove(NationalInstruments.Controls.Design.BooleanControlCommands.DefaultValueCommandInstance);
            }
        }

        /// <summary>
        /// Returns a list of ShellCommandInstances used to populate the context menu of this control in the screen
        /// </summary>
        public virtual IEnumerable<ShellCommandInstance> CreateContextMenuCommands()
        {
            return new List<ShellCommandInstance> { new ShellCommandInstance(AlarmCommands.AcknowledgeAlarmCommand) { LabelTitle = "Acknowledge Alarm" }, new ShellCommandInstance(AlarmCommands.UnacknowledgeAlarmCommand) { LabelTitle = "Unacknowledge Alarm" } };
        }
    }
}
