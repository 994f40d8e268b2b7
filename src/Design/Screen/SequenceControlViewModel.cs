using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using NationalInstruments.Composition;
using NationalInstruments.ConfigurationFramework;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataValues;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.Hmi.Core.Controls.Models;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// An element that provides Sequence controls.
    /// </summary>
    public class SequenceControlViewModel : ScreenSurfaceCanvasViewModel, IStartPauseStopViewModel, IParameterProvider, ICreateChildViewModels, IDataEngineStateChangeObserver
    {
        private readonly List<PlatformVisual> _themedSubControls;
        private FileSystemWatcher _watcher;
        private readonly ViewModelComponentCollectionManager<SequenceParameterModel, SequenceParameterViewModel> _parameterManager;
        #region constructor and startup

        /// <summary>
        /// Creates a new instance of SequenceControlViewModel.
        /// </summary>
        /// <param name="model">The model.</param>
        public SequenceControlViewModel(Element model) : base(model)
        {
            _themedSubControls = new List<PlatformVisual>();
            ICompositionHost host = model.Host;

            //Register to listen to provider state changes - if the provider becomes connected/disconnected, this control needs to update its button's IsEnabled property.
            //Find the run-time host and register it there instead of hosting on the design time host (which is the model.Host).
            if (host != null)
            {
                // Status is registered with the run-time provider, not the design-time host. If no
                // provider exists at construction, this control never receives connect or
                // disconnect callbacks.
                IRunTimeServiceProvider provider = host.ActiveRunTimeServiceProvider();
                if (provider != null)
                {
                    //Subscribe to state changes.
                    provider.RegisterStatusListener(this);
                }
            }

            if (SequenceControlModel.StatusControlModel != null)
            {
                //Subscribe to status change events
                WeakEventManager<ComposableStringControlModel, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(SequenceControlModel.StatusControlModel, "TextChanged", StatusChangedHandler);
            }

            if (Model != null && Model.ToPanelControl() != null && Model.ToPanelControl().Label != null)
            {
                // Observing the label routes its Text changes into ModelPropertyChanged, where the
                // label binding rule is applied.
                Model.ToPanelControl().Label.AddObserver(this);
            }

            _parameterManager = new ViewModelComponentCollectionManager<SequenceParameterModel, SequenceParameterViewModel>(this);
        }

        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a completed connect and the start of a disconnect change gateway availability as
        /// seen by the buttons. The other lifecycle callbacks do nothing.
        /// </summary>
        public Task OnConnectedAsync()
        {
            NotifyProviderStateChange();
            return Task.CompletedTask;
        }

        public Task OnDisconnectingAsync()
        {
            NotifyProviderStateChange();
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

        //This function is called to notify listeners of the change to CanStart/CanStop/CanPause - they need to listen for these.

        private void NotifyProviderStateChange()
        {
            NotifyPropertyChanged("CanStart");
            NotifyPropertyChanged("CanStop");
            NotifyPropertyChanged("CanPause");
        }

        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);


            // Any property change on the control model can change the sequence state, so all three
            // button states are re-raised. A new SequencePath also moves the file watcher to the
            // new file.
            if (modelElement is SequenceControlModel) //update the selctable stuff on these properties changes
            {
                NotifyPropertyChanged("CanStart");
                NotifyPropertyChanged("CanStop");
                NotifyPropertyChanged("CanPause");

                if (propertyName == nameof(SequenceControlModel.SequencePath))
                {
                    UpdateFileWatcher();
                }
            }

            if (propertyName == nameof(LabelModel.Text))
            {
                //if the Text of the Label changes to something other than the sequences label text, we must mark the label as independent so we don't try to update its Text but can still apply its other attributes
                if (modelElement is LabelModel label && label.Text != SequenceControlModel.GetSequenceLabel())
                {
                    // The unbinding is done in its own transaction when possible, because this
                    // runs inside a model change notification.
                    TransactionManager.TransactWhenPossibleAndRecommitIfNecessary("change label binding",
                    TransactionPurpose.User, () =>
                    {
                        SequenceControlModel.IsLabelBoundToSequence = false;
                    });
                }
            }
        }

        /// <summary>
        /// Check if has sequence path.
        /// </summary>
        public bool HasSequencePath
        {
            get
            {
                return !string.IsNullOrEmpty(SequenceControlModel.SequencePath);
            }
        }

        /// <summary>
        /// Status text changed handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void StatusChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("CanStart");
            NotifyPropertyChanged("CanStop");
            NotifyPropertyChanged("CanPause");
        }

        /// <summary>
        /// Returns whether the specified reparenting operation is allowed on the given view-model element.
        /// </summary>
        /// <param name="infos">Objects describing the parameters involved in the potential add-component operation.</param>
        /// <returns>True if children can be added. False if they can't be.</returns>        
        public override bool CanAddChildren(IEnumerable<ReparentingInformation> infos)
        {
            // The child controls are fixed parts of this control, so nothing can be dropped in.
            return false;
        }

        /// <summary>
        /// Returns whether the specified reparenting operation is allowed on the given view-model element
        /// for the source of the remove operation.
        /// </summary>
        /// <param name="infos">Objects describing the parameters involved in the potential remove-component operation.</param>
        /// <returns>True if children can be removed. False if they can't be.</returns>        
        public override bool CanRemoveChildren(IEnumerable<ReparentingInformation> infos)
        {
            // The child controls are fixed parts of this control, so they cannot be dragged out.
            return false;
        }

        #endregion constructor and startup

        #region Methods
        /// <summary>
        /// Determines where the view model will be placed when dropped from the toolbox.
        /// </summary>
        public override PlacementPosition PlacementPosition { get; } = PlacementPosition.TopLeftSnapToLeft | PlacementPosition.BottomRightSnapToRight;

        #endregion Methods

        #region Properties

        /// <summary>
        /// Returns the model as a SequenceControlModel.
        /// </summary>
        protected SequenceControlModel SequenceControlModel
        {
            get
            {
                return (SequenceControlModel)Model;
            }
        }
        #endregion Properties

        #region UIViewModelBase abstract implementations

        /// <summary>
        /// Creates the visual representation of this element. 
        /// </summary>
        /// <returns>The visual representation of the Inspection instance.</returns>
        /// <remarks>This method is called when the element appears for the first time. 
        /// The base implementation returns a Canvas.</remarks>
        public override object CreateView()
        {
            Canvas canvas = new Canvas();
            // A weak handler on Loaded lets the canvas be collected without this view model
            // keeping it alive.
            WeakEventManager<Canvas, RoutedEventArgs>.AddHandler(canvas, "Loaded", ViewLoadedActions);

            return canvas;
        }


        /// <summary>
        /// Required for any actions that need to be done when the view is loaded.
        /// </summary>
        /// <param name="sender">The object whose event was handled.</param>
        /// <param name="e">The event that was handled.</param>
        private void ViewLoadedActions(object sender, RoutedEventArgs e)
        {
            if ((Host != null) && (DesignerEditControl.GetActiveDesigner(Host) != null))
            {
                // The active designer is looked up again for each child. A child whose view model
                // does not exist yet is skipped, and the cast throws if the view model is not a
                // ComposableBooleanButtonViewModel.
                IElementViewModel startButtonViewModel = DesignerEditControl.GetActiveDesigner(Host).TryGetViewModelForModel(SequenceControlModel.StartButtonModel);
                if (startButtonViewModel != null)
                {
                    var startButtonVM = (ComposableBooleanButtonViewModel)startButtonViewModel;
                    startButtonVM.IsCopyable = false; //cannot copy the child
                    startButtonVM.IsMovable = true; //can move the child
                    startButtonVM.ResizeSetting = ResizeDirections.Height | ResizeDirections.Width; //can resize the child
                    // A weak handler lets this control react to the child's View changes without
                    // keeping the child view model alive.
                    WeakEventManager<INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(startButtonViewModel, "PropertyChanged", ChildViewModelPropertyChanged);
                }

                IElementViewModel stopButtonViewModel = DesignerEditControl.GetActiveDesigner(Host).TryGetViewModelForModel(SequenceControlModel.StopButtonModel);
                if (stopButtonViewModel != null)
                {
                    var stopButtonVM = (ComposableBooleanButtonViewModel)stopButtonViewModel;
                    stopButtonVM.IsCopyable = false; //cannot copy the child
                    stopButtonVM.IsMovable = true; //can move the child
                    stopButtonVM.ResizeSetting = ResizeDirections.Height | ResizeDirections.Width; //can resize the child
                    WeakEventManager<INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(stopButtonViewModel, "PropertyChanged", ChildViewModelPropertyChanged);
                }

                IElementViewModel pauseButtonViewModel = DesignerEditControl.GetActiveDesigner(Host).TryGetViewModelForModel(SequenceControlModel.PauseButtonModel);
                if (pauseButtonViewModel != null)
                {
                    var pauseButtonVM = (ComposableBooleanButtonViewModel)pauseButtonViewModel;
                    pauseButtonVM.IsCopyable = false; //cannot copy the child
                    pauseButtonVM.IsMovable = true; //can move the child
                    pauseButtonVM.ResizeSetting = ResizeDirections.Height | ResizeDirections.Width; //can resize the child
                    WeakEventManager<INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(pauseButtonViewModel, "PropertyChanged", ChildViewModelPropertyChanged);
                }

                //This should be at the end since we are subscribed to the view_changed event above and it is not helpful to rerun this immediately if this is successful.
                ViewLoadedActionsHelper();
            }

            // The watcher is refreshed whether or not a designer is active. Parameters are checked
            // only when a sequence path is set.
            UpdateFileWatcher();
            if (!string.IsNullOrEmpty(SequenceControlModel.SequencePath))
            {
                SequenceControlModel.CheckParameters(false);
            }
        }

        private FileSystemWatcher Watcher
        {
            get
            {
                if (DocumentEditor == null)
                {
                    return null;
                }

                // The watcher is created once per view model by the screen document and cached in
                // _watcher. Its change and rename callbacks go straight to the model. The property
                // returns null while there is no DocumentEditor, so every caller must check for
                // null before use. ModelDetached clears the cache so that a later access registers
                // a new watcher.
                return _watcher
                       ?? (_watcher =
                               ((ScreenDocument)DocumentEditor.Document).GetFileSystemWatcher(this,
                                                                                              (sender, e) => SequenceControlModel.OnChanged(sender, e),
                                                                                              (sender, e) => SequenceControlModel.OnRenamed(sender, e)));
            }
        }

        /// <summary>
        /// Set up file watcher with the new path.
        /// </summary>
        private void UpdateFileWatcher()
        {
            if (Watcher != null)
            {
                string sequencePath = SequenceControlModel.SequencePath;
                // The watcher only follows a path that exists when this runs. Path is set to the
                // folder and Filter to the bare file name, so only events for that one file reach
                // the model. For "C:\Seq\a.nivsseq" this gives Path "C:\Seq" and Filter
                // "a.nivsseq". An empty or missing path turns events off but keeps the watcher for
                // reuse.
                if (LongPathFile.Exists(sequencePath))
                {
                    Watcher.Path = LongPath.GetDirectoryName(sequencePath);
                    Watcher.Filter = LongPath.GetFileName(sequencePath);
                    Watcher.EnableRaisingEvents = true;
                }
                else
                {
                    Watcher.EnableRaisingEvents = false;
                }
            }
        }

        public override bool ModelDetached(Element modelElement)
        {
            if (modelElement is SequenceControlModel)
            {
                ((ScreenDocument)DocumentEditor.Document).RemoveFileSystemWatcher(this);
                _watcher = null;
            }

            return base.ModelDetached(modelElement);
        }

        /// <summary>
        /// Helper method to recolor buttons and controls when the screen control is brought in and when the view model
        /// is clicked on.
        /// </summary>
        private void ViewLoadedActionsHelper()
        {
            if (ProxiedElement is Canvas canvas)
            {
                // This helper runs again each time a child button view model raises a "View"
                // change. Clearing first keeps the list from holding duplicates or visuals that
                // have been replaced.
                _themedSubControls.Clear();
                var startButton = canvas.FindVisualChildren<BooleanButton>().FirstOrDefault(c => c.Name == "PART_StartButton");
                if (startButton != null)
                {
                    // Commands and IsEnabled bindings are attached to the visuals found at this
                    // moment. Any replaced visual needs this helper to run again, which
                    // ChildViewModelPropertyChanged does.
                    startButton.Command =
                        new ShellRelayCommand(ExecuteStartSequence, CanExecuteStartSequence);
                    // IsEnabled follows CanStart on this view model. It only updates when
                    // "CanStart" is raised, because the property is computed and has no backing
                    // field.
                    var binding = new Binding("CanStart") { Source = this, Mode = BindingMode.OneWay };
                    startButton.SetBinding(UIElement.IsEnabledProperty, binding);
                    _themedSubControls.Add(startButton);
                }

                var pauseButton = canvas.FindVisualChildren<BooleanButton>().FirstOrDefault(c => c.Name == "PART_PauseButton");
                if (pauseButton != null)
                {
                    pauseButton.Command =
                        new ShellRelayCommand(ExecutePauseSequence, CanExecutePauseSequence);
                    var binding = new Binding("CanPause") { Source = this};
                    pauseButton.SetBinding(UIElement.IsEnabledProperty, binding);
                    _themedSubControls.Add(pauseButton);
                }

                var stopButton = canvas.FindVisualChildren<BooleanButton>().FirstOrDefault(c => c.Name == "PART_StopButton");
                if (stopButton != null)
                {
                    stopButton.Command =
                        new ShellRelayCommand(ExecuteStopSequence, CanExecuteStopSequence);
                    var binding = new Binding("CanStop") { Source = this};
                    stopButton.SetBinding(UIElement.IsEnabledProperty, binding);
                    _themedSubControls.Add(stopButton);
                }

                var statusControl = canvas.FindVisualChildren<StringControl>().FirstOrDefault(c => c.Name == "PART_StatusControl");
                if (statusControl != null)
                {
                    _themedSubControls.Add(statusControl);
                }

                var timeControl = canvas.FindVisualChildren<StringControl>().FirstOrDefault(c => c.Name == "PART_TimeControl");
                if (timeControl != null)
                {
                    _themedSubControls.Add(timeControl);
                }

                var resultControl = canvas.FindVisualChildren<StringControl>().FirstOrDefault(c => c.Name == "PART_ResultControl");
                if (resultControl != null)
                {
                    _themedSubControls.Add(resultControl);
                }
            }
        }

        /// <summary>
        /// Event handler for when the child model changes.
        /// </summary>
        /// <param name="sender">The object whose event was handled.</param>
        /// <param name="e">The event that was handled.</param>
        private void ChildViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A "View" change on a child means its visual was rebuilt. The new visual has no
            // command, binding or theme entry until the helper runs again.
            if (e.PropertyName == "View")
            {
                ViewLoadedActionsHelper();
            }
        }

        /// <summary>
        /// Populates a command context with commands.
        /// </summary>
        /// <param name="context">The command context.</param>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            //Gotta call this first to populate the base commands
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(ConfigurationPaneCommands.VisualStyleGroupCommand))
                using (context.AddGroup(LabelCommands.LabelSubgroupCommand))
                {
                    context.Add(SequenceCommands.SequenceLabelCommand);
                }

                using (context.AddGroup(SequenceCommands.SequenceConfigGroupCommand))
                {
                    // The path picker offers files with the nivsseq and csv extensions.
                    var filters = EnumerableHelper.ToEnumerable(new FileDialogFilter("Sequence Filter", "nivsseq", "csv"));
                    var pickerFactory = (PathSelectorFactory)PathSelectorFactory.ForConfigurationPane;
                    pickerFactory.Filters = filters;
                    context.Add(SequenceCommands.SequencePathCommand, pickerFactory);

                    using (context.AddGroup(SequenceCommands.SequenceTargetCommand, ComboBoxLayoutFactory.ForConfigurationPane))
                    {
                        foreach (var command in SequenceCommands.GetTargetCommands(Host))
                        {
                            context.Add(command, ComboBoxItemFactory.ForConfigurationPane);
                        }
                    }
                    context.Add(SequenceCommands.LaunchConfigureParametersCommand);
                }
            }
        }

        /// <summary>
        /// Called when pause sequence menu button is called.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        private bool CanExecutePauseSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return CanPause;
        }

        /// <summary>
        /// The execute pause sequence.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        internal void ExecutePauseSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The pause task is not awaited here, so this handler returns before the pause
            // completes.
            SequenceControlModel.PauseSequenceAsync().IgnoreAwait();
        }

        /// <summary>
        /// Called when stopping sequence menu button is called.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        private bool CanExecuteStopSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return CanStop;
        }

        /// <summary>
        /// The execute stop sequence.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        internal void ExecuteStopSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The stop task is not awaited here, so this handler returns before the stop
            // completes.
            SequenceControlModel.StopSequenceAsync().IgnoreAwait();
        }

        /// <summary>
        /// Called when starting sequence menu button is called.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        private bool CanExecuteStartSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return CanStart;
        }

        /// <summary>
        /// The execute start sequence.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        internal void ExecuteStartSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            SequenceControlModel.StartSequence();
        }

        /// <summary>
        /// Determines the allowable resizing character of the view model representation.
        /// </summary>
        /// <value>The resize directions, which state whether the view model can be resized vertically, horizontally, or both..</value>
        public override ResizeDirections ResizeDirections
        {
            get
            {
                return (ResizeDirections.Width | ResizeDirections.Height);
            }
        }

        /// <summary>
        /// Performs the property change notification for a given Model value.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="UIViewModelBase.NotifyPropertyChanged( string )"/> on the
        /// corresponding property of the View's UserControl.DataContext object for the
        /// specified property.
        /// </remarks>
        /// <param name="identifier">The PropertySymbol that identifies the Model property value.</param>
        /// <param name="value">The (unconverted) value to be copied from the Model to the View property.</param>
        protected override void SetProperty(NationalInstruments.DynamicProperties.PropertySymbol identifier, object value)
        {
            // This cast relies on CreateView always returning a Canvas.
            Canvas canvas = (Canvas)ProxiedElement;

            switch (identifier.Name)
            {
                case "ControlDesignInfo":
                    // This is a hack to make sure the controls are loaded before the theme attributes are set.
                    // It is possible for ThemePropertyChanged to occur before the controls are loaded, resulting in
                    // "Control not found" errors in the setters for theme attributes.
                    if (canvas.Children.Count == 0)
                    {
                        _themeColorName = value;
                        WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(canvas, "Loaded", ControlReadyForTheme);
                        break;
                    }
                    SetColorTheme(value);
                    break;
                default:
                    base.SetProperty(identifier, value);
                    break;
            }
        }

        private void ControlReadyForTheme(object sender, RoutedEventArgs e)
        {
            // The handler removes itself first, so the deferred theme is applied once. A later
            // Loaded will not reapply a stored value that may be out of date.
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler((FrameworkElement)ProxiedElement, "Loaded", ControlReadyForTheme);
            SetColorTheme(_themeColorName);
        }

        private void SetColorTheme(object value)
        {
            // Only controls collected by ViewLoadedActionsHelper are themed. If that helper has
            // not run yet, or found no PART_ controls, nothing is recolored. The value must be a
            // ControlDesignPair, or the cast throws.
            foreach (var visual in ThemedSubControls)
            {
                if (visual != null)
                {
                    ControlColorTable.SetThemeColorPaletteAsync(visual, (ControlDesignPair)value, Model, Host).IgnoreAwait();
                }
            }
        }

        private object _themeColorName;

        public override void Placed(PlacementReleaseEventArgs args)
        {
            base.Placed(args);
            // The model is told about placement only after the base placement logic has run.
            SequenceControlModel.Placed();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Determines whether the Start button should be enabled.
        /// </summary>
        /// <returns>True if pressing the start button should be allowed.</returns>
        public bool CanStart
        {
            // Start is refused while the sequence is already starting, running or single-stepping.
            // It also needs a running gateway and a non-empty SequencePath. The value is
            // recomputed on every read, so callers must raise "CanStart" whenever any of these
            // inputs changes.
            get => (SequenceControlModel.SequenceControlState != SequenceControlState.Running &&
                SequenceControlModel.SequenceControlState != SequenceControlState.SingleStepping &&
                SequenceControlModel.SequenceControlState != SequenceControlState.Starting &&
                Host.IsConnectedToRunningGateway() &&
                HasSequencePath);
        }

        /// <summary>
        /// Determines whether the pause button should be enabled.
        /// </summary>
        /// <returns>True if pressing the pause button should be allowed.</returns>
        public bool CanPause
        {
            // Pause is only offered while running or single-stepping, and only with a running
            // gateway.
            get => ((SequenceControlModel.SequenceControlState == SequenceControlState.Running ||
                SequenceControlModel.SequenceControlState == SequenceControlState.SingleStepping) &&
                Host.IsConnectedToRunningGateway());
        }

        /// <summary>
        /// Determines whether the stop button should be enabled.
        /// </summary>
        /// <returns>True if pressing the stop button should be allowed.</returns>
        public bool CanStop
        {
            // Stop covers every active state: Starting, Running, SingleStepping, Pausing and
            // Paused. This lets a sequence that is paused or still starting be stopped.
            get => ((SequenceControlModel.SequenceControlState == SequenceControlState.Running ||
                SequenceControlModel.SequenceControlState == SequenceControlState.SingleStepping ||
                SequenceControlModel.SequenceControlState == SequenceControlState.Starting ||
                SequenceControlModel.SequenceControlState == SequenceControlState.Pausing ||
                SequenceControlModel.SequenceControlState == SequenceControlState.Paused) &&
                Host.IsConnectedToRunningGateway());
        }

        public IEnumerable<PlatformVisual> ThemedSubControls
        {
            get { return _themedSubControls; }
        }

        #endregion

        #region Sequence Parameter Methods
        /// <summary>
        /// The sequence parameter view model collection
        /// </summary>
        public ObservableCollection<SequenceParameterViewModel> SequenceParameters
        {
            get
            {
                return _parameterManager.ComponentViewModels;
            }
        }

        /// <summary>
        /// The ResetSequenceParameters method resets the sequence path in the SequenceControlModel, which
        /// sets the sequence parameters accordingly. The rebind is then called, causing RefreshParameters
        /// to be called.
        /// </summary>
        public void ResetSequenceParameters()
        {
            // The null-conditional Commit covers the case where no new transaction is returned.
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("Update model", TransactionPurpose.Annotation))
            {
                SequenceControlModel.ResetSequenceParameters();
                transaction?.Commit();
            }
        }

        /// <summary>
        /// The RefreshSequenceParameters method calls the CheckParameters() method in the SequenceControlModel, which causes
        /// the SequenceParameters to be initialized.
        /// </summary>
        public void RefreshSequenceParameters()
        {
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("Refresh parameters", TransactionPurpose.Annotation))
            {
                SequenceControlModel.CheckParameters(true);
                transaction?.Commit();
            }
        }

        public override void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
            // The parameter view model is created before the base handler runs.
            AddNewComponentViewModel(newComponent);
            base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);
        }

        /// <summary>
        /// If the ScreenControlModel is rebound, the parameter view models are cleared.
        /// </summary>
        /// <param name="oldElement">The unbound element.</param>
        /// <param name="newElement">The new element.</param>
        protected override void Rebind(Element oldElement, Element newElement)
        {
            base.Rebind(oldElement, newElement);

            // Parameter view models belong to the old model, so they are cleared after rebinding.
            _parameterManager.ClearParameters();
        }

        public override void AddComponent(IUIViewModel componentViewModel)
        {
            // We need to skip LabelViewModel to avoid losing its property changed event handler, which is needed for name update.
            if (componentViewModel is IViewElementViewModel)
            {
                base.AddComponent(componentViewModel);
            }
        }

        public override void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
            base.ComponentRemoved(owner, oldComponent, transactionItem);

            // The parameter manager drops the view model of the removed component after the base
            // has handled the removal.
            _parameterManager.ComponentRemoved(oldComponent);
        }

        protected virtual void AddNewComponentViewModel(Element newComponent)
        {
            _parameterManager.AddNewComponentViewModel(newComponent);
        }

        #endregion

        #region Internal Interface

        internal ObservableCollection<SequenceParameterViewModel> SequenceParametersForTesting
        {
            get
            {
                return _parameterManager.ComponentViewModelsForTesting;
            }
        }
        #endregion

        #region ICreateChildViewModels

        public IElementViewModel FindOrCreateChildViewModelForElement(Element modelElement)
        {
            return FindOrCreateChildViewModel(modelElement);
        }

        /// <summary>
        /// Creates the context help services.
        /// </summary>
        /// <remarks>
        /// This method creates context help services for the element.
        /// </remarks>
        public override void CreateContextHelpServices()
        {
            base.CreateContextHelpServices();

            SetService<IContextHelpInfoService>(new ElementContextHelpInfoService(this, true));
        }

        #endregion
    }
}
