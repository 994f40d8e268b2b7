/*
 * A start/stop logging button pair, with the configuration to control supplied through the
 * LogModel dependency property. The constructor gives each button an icon and wires it to a relay
 * command. Each command's can-execute check reads LogModel and the host's gateway connection.
 * Starting collects the logging configuration models of every item selected in the enclosing shell
 * ListView, adds this control's own model, and passes the whole list to one shared start routine.
 * Stopping walks the same selection and then the own model, moving each one that is not yet
 * Stopped to Stopped.
 */
using System;
using System.Linq;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Shell button pair for Start/Stop log.
    /// </summary>
    public partial class ExecutionControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backs LogModel with a default of null, so a binding can supply the configuration this
        /// pair acts on; while it stays null, neither command can execute.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LogModelProperty = System.Windows.DependencyProperty.Register("LogModel",
            typeof(LoggingConfigurationModel), typeof(ExecutionControl), new System.Windows.FrameworkPropertyMetadata(null));

        /// <summary>
        /// Constructor for initializing GUI and commands.
        /// </summary>
        public ExecutionControl()
        {
            InitializeComponent();

            StopButton.Content = new System.Windows.Controls.Image
            {
                Source = VeriStandResourceKey.Abort16
            };
            RunButton.Content = new System.Windows.Controls.Image
            {
                Source = NationalInstruments.ResourceHelpers.LoadImage(typeof(NationalInstruments.VeriStand.Design.LoggingSpecification.LoggingConfigurationCommands), "Resources/RunIdle_16x16.png")
            };

            // The commands are built after InitializeComponent so that the named buttons they are
            // assigned to below already exist.
            StartLoggingCommand = new Controls.Shell.ShellRelayCommand(ExecuteStartLogging, CanStartLogging);
            StopLoggingCommand = new Controls.Shell.ShellRelayCommand(ExecuteStopLogging, CanStopLogging);

            RunButton.Command = StartLoggingCommand;
            StopButton.Command = StopLoggingCommand;
        }

        public LoggingConfigurationModel LogModel
        {
            get { return (LoggingConfigurationModel) GetValue(LogModelProperty); }
            set { SetValue(LogModelProperty, value); }
        }

        public Controls.Shell.ShellRelayCommand StartLoggingCommand { get; set; }
        public Controls.Shell.ShellRelayCommand StopLoggingCommand { get; set; }

        #region Start Logging Commands

        /// <summary>
        /// Start is allowed for a model in any state other than Started, not only Stopped, and only
        /// while the host reports a connection to a running gateway.
        /// </summary>
        internal bool CanStartLogging(Core.ICommandParameter parameter, Composition.ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            return LogModel != null &&
                   host != null &&
                   LogModel.LogState != LoggingConfigurationState.Started &&
                   host.IsConnectedToRunningGateway();
        }

        /// <summary>
        /// The mirror of the start check: any state other than Stopped, including Started, allows a
        /// stop.
        /// </summary>
        internal bool CanStopLogging(Core.ICommandParameter parameter, Composition.ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            return LogModel != null && 
                   host != null &&
                   LogModel.LogState != LoggingConfigurationState.Stopped &&
                   host.IsConnectedToRunningGateway();
        }

        internal void ExecuteStartLogging(Core.ICommandParameter parameter, Composition.ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            // Each selected item of the nearest ancestor ListView is cast to a logging
            // specification document, so that list must hold only such documents when the command
            // runs.
            var logModels = Core.VisualTreeWalker.FindAncestorOfType<Controls.Shell.ListView>(this).SelectedItems.Cast<object>().Select(item => ((Design.LoggingSpecification.LoggingSpecificationDocument) item).LoggingSpecificationModel.LoggingConfigurationModel).ToList();

            // The own model is appended only when the selection does not already hold it, so no
            // model is started twice; a selection {A, B} with own model B gives [A, B], and with
            // own model C gives [A, B, C].
            if (LogModel != null && !logModels.Contains(LogModel))
                logModels.Add(LogModel);

            Design.LoggingSpecification.LoggingConfigurationCommands.StartLoggingModels(logModels);
        }

        internal void ExecuteStopLogging(Core.ICommandParameter parameter, Composition.ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            foreach (var item in Core.VisualTreeWalker.FindAncestorOfType<Controls.Shell.ListView>(this).SelectedItems)
            {
                var logModel = ((Design.LoggingSpecification.LoggingSpecificationDocument)item).LoggingSpecificationModel.LoggingConfigurationModel;

                if (logModel != null && logModel.LogState != LoggingConfigurationState.Stopped)
                {
                    // Each stop runs in its own user-initiated transaction on that model's
                    // transaction manager and is committed at once.
                    using (var transaction = logModel.TransactionManager.BeginTransaction("stop log", NationalInstruments.SourceModel.TransactionPurpose.UserInitiated))
                    {
                        logModel.LogState = LoggingConfigurationState.Stopped;
                        transaction.Commit();
                    }
                }
            }

            // The own model is handled after the selection; if it was also selected, it is already
            // Stopped here and this block is skipped.
            if (LogModel != null && LogModel.LogState != LoggingConfigurationState.Stopped)
            {
                using (var transaction = this.LogModel.TransactionManager.BeginTransaction("stop log", NationalInstruments.SourceModel.TransactionPurpose.UserInitiated))
                {
                    LogModel.LogState = LoggingConfigurationState.Stopped;
                    transaction.Commit();
                }
            }
        }

        #endregion
    }
}
