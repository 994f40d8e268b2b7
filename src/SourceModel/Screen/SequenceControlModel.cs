using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Contains logic behind the Sequence Control
    /// </summary>
    public class SequenceControlModel : ScreenSurfaceCanvasModel, IDataEngineStateChangeObserver, ICommonConfigurationPaneControl, ISequenceParameterOwnerModel, IUIModelContext
    {
        #region Data Members
        /// <summary>
        /// Element name for XML; the namespace literal used with it must match at 500, 506 and 514.
        /// </summary>
        private const string SequenceControlName = "SequenceControl";

        // Backing fields for properties
        public static readonly PropertySymbol SequencePathSymbol = ExposePropertySymbol<SequenceControlModel>(SequencePathName, string.Empty);
        /// <summary>
        /// These symbols refer to name constants declared below. Constants are compile-time values,
        /// so declaration order does not matter here.
        /// </summary>
        public static readonly PropertySymbol TargetSymbol = ExposePropertySymbol<SequenceControlModel>(TargetName, string.Empty);
        public static readonly PropertySymbol SessionGuidSymbol = ExposePropertySymbol<SequenceControlModel>(SessionGuidName, string.Empty);
        /// <summary>
        /// Label binding defaults to true, so a new control's label follows its sequence path.
        /// </summary>
        public static readonly PropertySymbol IsLabelBoundToSequenceSymbol = ExposePropertySymbol<SequenceControlModel>(IsLabelBoundToSequenceName, true);
        public const string SequenceStateName = "SequenceState";
        public const string SequenceTimeName = "SequenceTime";
        public const string SequencePathName = "SequencePath";
        public const string TargetName = "Target";
        public const string SessionGuidName = "SessionGUID";
        public const string IsLabelBoundToSequenceName = "IsLabelBoundToSequence";

        /// <summary>
        /// Boolean to check if the sequence name label should be the same as the model name.
        /// We do not set the model name directly because:
        /// We set default model names to ensure unique names in a context. After setting a label override,
        /// a unique name does not need to be set, and may overwrite the unique name that was set upon model creation
        /// </summary>
        public bool IsLabelBoundToSequence
        {
            get
            {
                return ImmediateValueOrDefault<bool>(IsLabelBoundToSequenceSymbol);
            }
            set
            {
                // Writes only on an actual change; setting the same value touches neither the
                // model nor the label.
                var currentValue = IsLabelBoundToSequence;
                if (currentValue != value)
                {
                    SetOrReplaceImmediateValue(IsLabelBoundToSequenceSymbol, value);
                    // Turning binding on refreshes the label from the current path. Turning it off
                    // leaves the label as it is. A path that converts to an empty label also
                    // leaves it unchanged.
                    if (value && !string.IsNullOrEmpty(SequencePath))
                    {
                        string label = GetSequenceLabel();
                        if (!string.IsNullOrEmpty(label))
                        {
                            (this as UIModel).ToPanelControl().Label.Text = label;
                        }
                    }
                }
            }
        }

        internal string GetSequenceLabel()
        {
            // Uses the SequencePath getter, so the label comes from the absolute path.
            return ActionUtilities.ConvertActionToLabel(SequencePath);
        }

        private class SequenceControlXamlHelper : CanvasXamlHelper
        {
            public SequenceControlXamlHelper(SequenceControlModel sequenceModel) : base(sequenceModel)
            {
            }

            public override Type ControlType
            {
                // Generated XAML uses a plain Canvas as the control type.
                get { return typeof(System.Windows.Controls.Canvas); }
            }
        }

        public override XamlGenerationHelper XamlGenerationHelper
        {
            get
            {
                // A new helper is built on every access.
                return new SequenceControlXamlHelper(this);
            }
        }

        /// <summary>
        /// Hosts the command result of the sequence that is run.
        /// </summary>
        public ComposableStringControlModel ResultControlModel { get; protected set; }

        /// <summary>
        /// Hosts the time of the sequence that is run.
        /// </summary>
        public ComposableStringControlModel TimeControlModel { get; protected set; }

        /// <summary>
        /// Hosts the state of the sequence that is run.
        /// </summary>
        public ComposableStringControlModel StatusControlModel { get; protected set; }

        /// <summary>
        /// The button model that starts the sequence when clicked on.
        /// </summary>
        public ComposableBooleanButtonModel StartButtonModel { get; protected set; }

        /// <summary>
        /// The button model that pauses the sequence when clicked on.
        /// </summary>
        public ComposableBooleanButtonModel PauseButtonModel { get; protected set; }

        /// <summary>
        /// The button model that stops the sequence when clicked on.
        /// </summary>
        public ComposableBooleanButtonModel StopButtonModel { get; protected set; }

        public override XName XmlElementName => XName.Get(SequenceControlName, "http://www.ni.com/VeriStand");

        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                return base.ParsableNamespaceVersionCompatibility.Concat(new[] {
                        new ParsableNamespaceVersionCompatibility("http://www.ni.com/VeriStand", NamespaceSchema.VersionZero)
                    });
            }
        }
        #endregion Core

        #region Parse / Create
        [XmlParserFactoryMethod(SequenceControlName, "http://www.ni.com/VeriStand")]
        public static SequenceControlModel Create(IElementCreateInfo info)
        {
            var obj = new SequenceControlModel();
            obj.Initialize(info);
            return obj;
        }

        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);
            // Only during parsing are the parts wired through a post-parse fixup, which runs once
            // the element's children have been parsed. The lambda uses this instead of its element
            // argument.
            if (info.ForParse)
            {
                info.FixupRegistrar.RegisterPostParseFixup(this, (element, services) => SetupSequenceControlModel(this));
            }
        }

        /// <summary>
        /// Hides the default label of every child that supports it, then binds children to the
        /// typed part properties by PartName. A missing part leaves its property null. A part of
        /// the wrong type also becomes null through the as cast. Every setter that uses these parts
        /// checks for null.
        /// </summary>
        protected static void SetupSequenceControlModel(SequenceControlModel model)
        {
            foreach (Element childElement in model.Components)
            {
                IControlLabelVisibility visibilityControl = childElement as IControlLabelVisibility;
                if (visibilityControl != null)
                {
                    visibilityControl.DefaultLabelVisibility = false;
                }

                IComposableControlModel component = childElement as IComposableControlModel;
                if (component != null)
                {
                    if (component.PartName == "PART_ResultControl")
                    {
                        model.ResultControlModel = component as ComposableStringControlModel;
                    }
                    else if (component.PartName == "PART_StatusControl")
                    {
                        model.StatusControlModel = component as ComposableStringControlModel;
                    }
                    else if (component.PartName == "PART_TimeControl")
                    {
                        model.TimeControlModel = component as ComposableStringControlModel;
                    }
                    else if (component.PartName == "PART_StartButton")
                    {
                        model.StartButtonModel = component as ComposableBooleanButtonModel;
                    }
                    else if (component.PartName == "PART_PauseButton")
                    {
                        model.PauseButtonModel = component as ComposableBooleanButtonModel;
                    }
                    else if (component.PartName == "PART_StopButton")
                    {
                        model.StopButtonModel = component as ComposableBooleanButtonModel;
                    }
                }
            }
            model.SetDefaultTarget();
        }

        internal void SetDefaultTarget()
        {
            // Check if there is a valid host.
            if (string.IsNullOrEmpty(Target) && Host != null && Host.GetSharedExportedValue<VeriStandHelper>().IsSystemDefinitionValid)
            {
                // Find targets attached to a system and set the first target as its default.
                var keys = Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root.FindChildrenByGUID("775504BB-1485-13A6-56755DBF2C326980");
                // With no match the target stays empty; with several, the first one wins.
                if (keys.Any())
                {
                    Target = keys.First().Name;
                }
            }
        }
        #endregion Parse / Create

        #region Dynamic Properties
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            string identifierName = identifier.Name;
            // These three properties are strings that default to empty.
            if (identifierName == SequencePathName || identifierName == TargetName || identifierName == SessionGuidName)
            {
                return typeof(string);
            }
            return base.GetPropertyType(identifier);
        }

        public override object DefaultValue(PropertySymbol identifier)
        {
            string identifierName = identifier.Name;
            if (identifierName == SequencePathName || identifierName == TargetName || identifierName == SessionGuidName)
            {
                return string.Empty;
            }
            return base.DefaultValue(identifier);
        }
        #endregion Dynamic Properties

        #region Properties
        /// <summary>
        /// The state of the sequence.
        /// </summary>
        public SequenceControlState SequenceControlState
        {
            get
            {
                // A missing status control or empty status text reads as Idle.
                if (string.IsNullOrEmpty(StatusControlModel?.TextValue))
                {
                    return SequenceControlState.Idle;
                }
                // The text must be the name of a SequenceControlState member, as written by
                // value.ToString() in the setter; any other text makes Enum.Parse throw.
                return (SequenceControlState)Enum.Parse(typeof(SequenceControlState), StatusControlModel.TextValue);
            }

            set
            {
                if (ModelValid && StatusControlModel != null)
                {
                    // The write is deferred to the dispatcher, so a read straight after setting
                    // can still return the old state. When detached or without a status control
                    // the set does nothing.
                    Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                    {
                        if (SequenceControlState != value)
                        {
                            StatusControlModel.TextValue = value.ToString();
                        }
                    }, nameof(SequenceControlState));
                }
            }
        }

        /// <summary>
        /// The time of the sequence. This is used for updating the time in the model.
        /// </summary>
        public double SequenceTime
        {
            get
            {
                double time = 0;
                // The literal text "Time" is treated like empty and reads as 0. Other text must
                // parse as a double in invariant culture, matching what the setter writes, for
                // example "12.5".
                if (!string.IsNullOrEmpty(TimeControlModel?.TextValue) && TimeControlModel.TextValue != "Time")
                {
                    time = Convert.ToDouble(TimeControlModel.TextValue, CultureInfo.InvariantCulture);
                }
                return time;
            }

            set
            {
                if (ModelValid && TimeControlModel != null)
                {
                    // Uses the repeating-update priority, since the timer writes this roughly once
                    // a second.
                    Host.BeginInvoke(PriorityGroups.RepeatingScreenUpdatePriority, () =>
                    { TimeControlModel.TextValue = value.ToString(CultureInfo.InvariantCulture); }, nameof(SequenceTime));
                }
            }
        }

        /// <summary>
        /// The sequence name
        /// </summary>
        /// Obtains SequencePath by creating absolute path.
        public string SequencePath
        {
            get
            {
                // A stored path is resolved to an absolute path. Without a host, the stored value
                // is returned as it is.
                if (Host != null && !string.IsNullOrEmpty(ImmediateValueOrDefault<string>(SequencePathSymbol)))
                {
                    return PathHelper.GetAbsolutePathFromPath(Host, ImmediateValueOrDefault<string>(SequencePathSymbol));
                }

                return ImmediateValueOrDefault<string>(SequencePathSymbol);
            }
            set
            {
                // Replacing project path.
                string path = PathHelper.GetRelativePathIfChildOfProject(Host, value);

                SetOrReplaceImmediateValue(SequencePathSymbol, path);
                // The label is built from the value as given, not from the stored relative form.
                if (IsLabelBoundToSequence && this.ToPanelControl().Label != null && !string.IsNullOrEmpty(value))
                {
                    string label = ActionUtilities.ConvertActionToLabel(value);
                    if (!string.IsNullOrEmpty(label))
                    {
                        this.ToPanelControl().Label.Text = label;
                    }
                }

                // Parameters are rebuilt on every set, even when the path has not changed.
                this.UpdateParametersFromPathChange();
            }
        }

        /// <summary>
        /// Parameters are simply the child components of that type, in component order.
        /// </summary>
        public IEnumerable<SequenceParameterModel> Parameters => Components.OfType<SequenceParameterModel>();

        public void ComponentsAddRange(IEnumerable<UIModel> componentsToAdd)
        {
            ComponentsForModify.AddRange(componentsToAdd);
        }

        public void RemoveComponentsWhere(Func<object, bool> removeDelegate)
        {
            ComponentsForModify.RemoveWhere(removeDelegate);
        }

        public void ResetSequenceParameters()
        {
            this.UpdateParametersFromPathChange();
        }

        public bool CheckParameters(bool update)
        {
            return SequenceExtensions.CheckParameters(this, update);
        }

        /// <summary>
        /// The target which will be simulating the sequence. This is a system name.
        /// </summary>
        public string Target
        {
            get { return ImmediateValueOrDefault<string>(TargetSymbol); }
            set { SetOrReplaceImmediateValue(TargetSymbol, value); }
        }

        /// <summary>
        /// Used when the sequence is finished running.
        /// </summary>
        public string ReturnValue
        {
            // Reads empty when there is no result control.
            get { return ResultControlModel?.TextValue ?? string.Empty; }
            set
            {
                // Deferred like the other part setters; ignored when detached or when the part is
                // missing.
                if (ModelValid && ResultControlModel != null)
                {
                    Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                    { ResultControlModel.TextValue = value; }, nameof(ReturnValue));
                }
            }
        }

        /// <summary>
        /// The unique identifier for the execution of the sequence.
        /// </summary>
        public string SessionGuid
        {
            get
            {
                // First read of an empty id generates and stores a new GUID, so this getter can
                // change the model.
                if (string.IsNullOrEmpty(ImmediateValueOrDefault<string>(SessionGuidSymbol)))
                {
                    SessionGuid = Guid.NewGuid().ToString();
                }
                return ImmediateValueOrDefault<string>(SessionGuidSymbol);
            }

            private set
            {
                SetOrReplaceImmediateValue(SessionGuidSymbol, value);
            }
        }
        #endregion Properties

        #region Events

        // The timer tick time.
        private PlatformDispatcherTimer _updateTimeTimer;

        /// <summary>
        /// Stops and disposes the update timer.
        /// </summary>
        private void DeletePlatformDispatcherTimer()
        {
            // Does nothing when there is no timer, so repeated cleanup is harmless.
            if (_updateTimeTimer != null)
            {
                _updateTimeTimer.Stop();
                _updateTimeTimer.Dispose();
                _updateTimeTimer = null;
            }
        }

        /// <summary>
        /// Creates the update timer if needed and starts it.
        /// </summary>
        private void CreateUpdateTimer()
        {
            if (ModelValid)
            {
                Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    // The timer is created lazily, and only when the UI is attached; without it
                    // there is no timer and no start. Ticks come every 1000 ms at background
                    // priority.
                    if (_updateTimeTimer == null && Definition.UIAttached)
                    {
                        _updateTimeTimer = new PlatformDispatcherTimer(TimeSpan.FromMilliseconds(1000), PlatformDispatcher.UIDispatcher, PlatformDispatcherPriority.Background, UpdateTimeTimerFired);
                    }
                    _updateTimeTimer?.Start();
                }, nameof(CreateUpdateTimer));
            }
        }

        /// <summary>
        /// This method is called when the Start Button is clicked. Runs a sequence asynchronously.
        /// </summary>
        public void StartSequence()
        {
            // Connection messages from the previous run are cleared asynchronously, ahead of the
            // new run.
            Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
            {
                MessageScope?.AllMessages.ClearMessageByCategoryAndReportingElement(MessageType.VeriStandConnection, this);
            }, nameof(StartSequence));

            // Update timer model
            CreateUpdateTimer();

            // Update button model
            SequenceControlState = SequenceControlState.Starting;

            // Clear out the old results
            ReturnValue = string.Empty;

            // Build the sequence parameter assignments
            var sequenceParameterInfos = this.ConstructSequenceParameterInfos();
            // Null means the parameter assignments could not be built. The mismatch is reported,
            // the state goes back to Idle and the timer just started is stopped, without
            // contacting the service.
            if (sequenceParameterInfos == null)
            {
                Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                {
                    this.ReportError(MessageType.SequenceParameterException, null, MessageDescriptor.Empty, new[] { LocalizedStrings.SequenceParametersMismatch });
                }, nameof(StartSequence));
                SequenceControlState = SequenceControlState.Idle;
                Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    _updateTimeTimer?.Stop();
                }, nameof(StartSequence));
                return;
            }

            // Start the sequence
            RunSequenceAsync(sequenceParameterInfos).IgnoreAwait();
            
            // Reset sequence parameter exceptions
            this.ClearParameterExceptions();
        }

        private async Task RunSequenceAsync(SequenceParameterAssignmentInfo[] sequenceParameterInfos)
        {
            try
            {
                // The session id identifies this run; pause, stop, time queries and disconnect use
                // the same id. Completion and state changes come back through the two callbacks.
                await Host.GetRunTimeService<ISequenceService>().RunSequenceAsync(SequencePath, Target,
                    SessionGuid, sequenceParameterInfos, SequenceCompleteCallback, SequenceStateChangeCallback);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                SequenceActionFailure(ex);
            }
        }

        /// <summary>
        /// Event handler for the timer updates. Triggers the message processor so it updates the sequence time.
        /// </summary>
        private void UpdateTimeTimerFired(object sender, EventArgs e)
        {
            // Timer handlers cannot await, so the async work is started and not awaited.
            UpdateTimerFiredAsync().IgnoreAwait();
        }

        /// <summary>
        /// This method will be called when the update timer is fired.
        /// It gets the Sequence Time from the sequence service and sets the Sequence Time to the result.
        /// </summary>
        private async Task UpdateTimerFiredAsync()
        {
            if (ModelValid)
            {
                try
                {
                    var sequenceService = Host.GetRunTimeService<ISequenceService>();
                    if (sequenceService != null)
                    {
                        // The setter defers the write to the dispatcher, so the displayed time
                        // changes after this returns.
                        SequenceTime = await sequenceService.GetSequenceTimeAsync(SessionGuid);
                    }
                } 
                catch (CodedException ex)
                {
                    SequenceActionFailure(ex);
                }
            }
            else
            {
                // Once the model is no longer valid, the next tick stops the timer and drops it,
                // so no further time queries are made.
                _updateTimeTimer.Stop();
                _updateTimeTimer = null;
            }
        }

        /// <summary>
        /// Acquires a model read lock.
        /// </summary>
        protected IDisposable AcquireReadLock()
        {
            return AcquireModelReadLock();
        }

        /// <summary>
        /// Handles message generation.
        /// </summary>
        /// <param name="error">The exception parameter contains the specific exception information.</param>
        private void SequenceActionFailure(Exception error)
        {
            // Update Button Model
            SequenceControlState = SequenceControlState.Idle;

            // Update Messages
            using (AcquireReadLock())
            {
                // The validity check runs under the read lock. The report itself is queued, so it
                // runs after the lock is released.
                if (error != null && ModelValid)
                {
                    Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                    {
                        // Clearing first keeps only the latest connection error on this control.
                        MessageScope?.AllMessages.ClearMessageByCategoryAndReportingElement(MessageType.VeriStandConnection, this);
                        this.ReportError(MessageType.VeriStandConnection, null, MessageDescriptor.Empty, error);
                    }, nameof(SequenceActionFailure));
                }
            }
        }

        /// <summary>
        /// Converts a SequenceState to the matching SequenceControlState.
        /// </summary>
        /// <param name="sequenceState">SequenceState</param>
        public static SequenceControlState ConvertSequenceStateToSequenceControlState(SequenceState sequenceState)
        {
            // States without a counterpart map to Idle; SingleStep maps to SingleStepping.
            switch (sequenceState)
            {
                case SequenceState.Idle:
                    return SequenceControlState.Idle;
                case SequenceState.Running:
                    return SequenceControlState.Running;
                case SequenceState.Stopped:
                    return SequenceControlState.Stopped;
                case SequenceState.SingleStep:
                    return SequenceControlState.SingleStepping;
                case SequenceState.Paused:
                    return SequenceControlState.Paused;
                default:
                    return SequenceControlState.Idle;
            }
        }

        /// <summary>
        /// Gets called when the sequence control model has been detached.
        /// </summary>
        /// <param name="contentServices">IElementServices</param>
        protected override void OnDetached(IElementServices contentServices)
        {
            if (ModelValid && !string.IsNullOrEmpty(ImmediateValueOrDefault<string>(SessionGuidSymbol)))
            {
                Host.GetRunTimeService<ISequenceService>()?.DisconnectFromSequenceAsync(SessionGuid, SequenceCompleteCallback, SequenceStateChangeCallback).IgnoreAwait();
            }
            base.OnDetached(contentServices);
        }

        /// <summary>
        /// Whether the model is attached and has a host.
        /// </summary>
        private bool ModelValid
        {
            get
            {
                if (!this.IsDetached() && Host != null)
                {
                    return true;
                }
                return false;
            }
        }

        public SequenceControlModel()
        {
        }

        #region Sequence Control Handlers
        /// <summary>
        /// Called whenever the state of the sequence has been changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Occurring event.</param>
        private void SequenceStateChangeCallback(object sender, SequenceStateChangeEventArgs e)
        {
            // Callbacks that arrive after the model is detached or has lost its host are ignored.
            if (ModelValid)
            {
                SequenceControlState = ConvertSequenceStateToSequenceControlState(e.state);
                // Any active state (paused, running or single-step) makes sure the time timer
                // exists and runs, for example after reconnecting to a sequence already in
                // progress.
                if ((e.state == SequenceState.Paused) || (e.state == SequenceState.Running) || (e.state == SequenceState.SingleStep))
                {
                    Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                    {
                        if (_updateTimeTimer == null)
                        {
                            _updateTimeTimer = new PlatformDispatcherTimer(TimeSpan.FromMilliseconds(1000), PlatformDispatcher.UIDispatcher, PlatformDispatcherPriority.Background, UpdateTimeTimerFired);
                        }
                        _updateTimeTimer.Start();
                    }, nameof(SequenceStateChangeCallback));
                }
            }
        }

        /// <summary>
        /// Called whenever the sequence has been complete.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Occurring event.</param>
        private void SequenceCompleteCallback(object sender, SequenceCompleteEventArgs e)
        {
            // Both setters do nothing when the model is detached, so these are no-ops then.
            SequenceControlState = SequenceControlState.Idle;
            ReturnValue = e.ReturnValue.ToString();

            if (ModelValid)
            {
                // Completion ends this session, so both callbacks are detached from the service.
                Host.GetRunTimeService<ISequenceService>()?.DisconnectFromSequenceAsync(SessionGuid, SequenceCompleteCallback, SequenceStateChangeCallback).IgnoreAwait();
            }
        }

        /// <summary>
        /// Pauses a running sequence asynchronously.
        /// </summary>
        public async Task PauseSequenceAsync()
        {
            // Shows Pausing at once. The actual state arrives through the state callback, and a
            // failure resets the state to Idle.
            SequenceControlState = SequenceControlState.Pausing;
            try
            {
                await Host.GetRunTimeService<ISequenceService>().PauseSequenceAsync(SessionGuid);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                SequenceActionFailure(ex);
            }
        }

        /// <summary>
        /// Stops a running sequence asynchronously.
        /// </summary>
        public async Task StopSequenceAsync()
        {
            SequenceControlState = SequenceControlState.Stopping;
            try
            {
                await Host.GetRunTimeService<ISequenceService>().StopSequenceAsync(SessionGuid);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                SequenceActionFailure(ex);
            }

            // The timer is stopped after a stop request whether or not the request succeeded.
            if (_updateTimeTimer != null)
            {
                Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    _updateTimeTimer?.Stop();
                }, nameof(StopSequenceAsync));
            }
        }

        /// <summary>
        /// This hook is invoked after a sequence control has been placed.
        /// </summary>
        public new void Placed()
        {
            SequenceControlState = SequenceControlState.Idle;
            // Always replaces the session id with a new GUID. The change is made in an atomic
            // transaction because it modifies the model.
            using (var transaction = TransactionManager.BeginTransaction("Set GUID", TransactionPurpose.AtomicUpdate))
            {
                SessionGuid = Guid.NewGuid().ToString();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Resets the state, deletes the update timer and disconnects from the sequence.
        /// </summary>
        private Task DisconnectCleanUpAsync()
        {
            // Resets the state and removes the timer synchronously, before any disconnect is
            // requested.
            SequenceControlState = SequenceControlState.Idle;

            // stop the update timer of the sequence control
            DeletePlatformDispatcherTimer();

            // Stop the event listeners after calling Disconnect
            if (!string.IsNullOrEmpty(ImmediateValueOrDefault<string>(SequencePathSymbol)) && ModelValid)
            {
                Host.GetRunTimeService<ISequenceService>()?.DisconnectFromSequenceAsync(SessionGuid, SequenceCompleteCallback, SequenceStateChangeCallback).IgnoreAwait();
            }
            // The work completes synchronously; the returned task is already finished.
            return Task.CompletedTask;
        }

        /// <summary>
        /// This callback method is invoked by a session coordinator immediately after connecting to a data engine, before starting the session listening for events.
        /// </summary>
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This callback method is invoked by a session coordinator after connecting to a data engine and starting the session.
        /// </summary>
        public Task OnConnectedAsync()
        {
            if (ModelValid)
            {
                Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    // Reconnect and timer start are skipped while the active designer's placement
                    // tool is doing a copy-paste.
                    bool isCopyPaste = false;
                    if (DesignerEditControl.GetActiveDesigner(Host) != null)
                    {
                        PlacementViewModel tool = PlacementViewModel.GetPlacementTool(DesignerEditControl.GetActiveDesigner(Host));
                        if (tool != null)
                        {
                            isCopyPaste = tool.IsCopyPaste;
                        }
                    }

                    if (!string.IsNullOrEmpty(ImmediateValueOrDefault<string>(SequencePathSymbol)) && !isCopyPaste)
                    {
                        // Reconnect is started first; the timer's ticks then only query time for
                        // this session id.
                        GetSequenceStateAndReconnectAsync().IgnoreAwait();
                        CreateUpdateTimer();
                    }
                }, nameof(OnConnectedAsync));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// This hook is invoked before the sequence control is deleted.
        /// </summary>
        protected override void OnDeleting()
        {
            // Messages reported by this control are cleared before cleanup, so none outlive the
            // deleted element.
            MessageScope?.AllMessages.ClearByReportingElement(this.CreateModelReferenceIdentifier());
            DisconnectCleanUpAsync().IgnoreAwait();
            base.OnDeleting();
        }

        /// <summary>
        /// This callback method is invoked by a session coordinator during disconnect procedure, before deactivating and disconnecting from a data engine.
        /// </summary>
        public async Task OnDisconnectingAsync()
        {
            await DisconnectCleanUpAsync();
        }

        /// <summary>
        ///  This callback method is invoked by a session coordinator after disconnecting from a data engine.
        /// </summary>
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This callback method is invoked by an engine client after starting it.
        /// </summary>
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        ///  This callback method is invoked by an engine client before shuting it down.
        /// </summary>
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates the sequence state, and attempts to reconnect using the existing session id if there is an ongoing sequence action and the sequence is not already running.
        /// </summary>
        private async Task GetSequenceStateAndReconnectAsync()
        {
            try
            {
                await Host.GetRunTimeService<ISequenceService>().GetSequenceStateAndReconnectIfNecessaryAsync(this.SessionGuid, SequenceCompleteCallback, SequenceStateChangeCallback);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                SequenceActionFailure(ex);
            }
        }

        #endregion Sequence Control Handlers

        #endregion Events

        #region SearchText
        public bool HasTextContent
        {
            get
            {
                // The control offers no text content of its own; its sequence path is searchable
                // through QueryService instead.
                return false;
            }
        }
        #endregion SearchText

        #region Model Cleanup
        protected override void AddParsedComponent(Element component)
        {
            AddComponent(component);
        }

        #endregion

        #region Search and Replace
        public override QueryResult<T> QueryService<T>()
        {
            if (typeof(T) == typeof(ISearchable))
            {
                // create a searchable service if it does not exist
                ISearchable searchable = base.QueryService<ISearchable>().FirstOrDefault() ?? new DefaultSearchableService(this);
                searchable.Searchable = true;
                // add a searchable property for the sequence path
                searchable.SearchableProperties = searchable.SearchableProperties.Concat(new List<SearchableProperty>() { new SearchableProperty(SequencePath) });

                searchable.ReplaceFunction = replaceInfo =>
                {
                    string sequencePath = SequencePath;
                    if (!string.IsNullOrEmpty(sequencePath))
                    {
                        // Written back through the SequencePath setter, which stores the path
                        // relative again, updates a bound label and rebuilds the parameters.
                        sequencePath = SearchableHelper.ReplaceTextInField(sequencePath, replaceInfo.OldText, replaceInfo.NewText);
                        SequencePath = sequencePath;
                    }
                    
                    // A bound label follows the path, so the name is replaced directly only when
                    // the label is not bound.
                    if (!IsLabelBoundToSequence)
                    {
                        string name = ((INameable)this).GetName();
                        if (!string.IsNullOrEmpty(name))
                        {
                            name = SearchableHelper.ReplaceTextInField(name, replaceInfo.OldText, replaceInfo.NewText);
                            ((INameable)this).SetName(name);
                        }
                    }
                };
                return new QueryResult<T>(searchable as T);
            }

            return base.QueryService<T>();
        }
        #endregion

        #region IUIModelContext

        public void AddToContext(IEnumerable<UIModel> addedModels)
        {
        }

        public void RemoveFromContext(IEnumerable<Tuple<UIModel, IUIModelContext>> removedContent)
        {
        }

        public string CreateUniqueName(string desiredName, UIModel modelToAdd)
        {
            // No uniqueness is enforced in this context; the desired name is returned unchanged.
            return desiredName;
        }

        #endregion
    }
}
