/*
 * Defines the shell commands for a logging specification document: a configuration group, Start,
 * Stop, and four commands that open editors for trigger mappings, TDMS properties, scripting and
 * file properties. Each handler reads the active document from the DocumentEditSite it is given
 * and does nothing if that document is not a LoggingSpecificationDocument. Editors open modally
 * inside a model transaction through LaunchTransactedDialog, which keeps the edits only when the
 * dialog returns true. Starting logs first prompts once for any TDMS properties marked
 * PromptOnRun, and then sets each log's state to Started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.Design.RelayCommands;
using NationalInstruments.Design.ToolWindows;
using NationalInstruments.Shell;


namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    public static class LoggingConfigurationCommands
    {
        

        /// <summary>
        /// Start is enabled only when three things hold: the active document is a logging
        /// specification, its log is not already Started, and host.IsConnectedToRunningGateway()
        /// returns true.
        /// </summary>
        private static bool CanStartLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var document = site.ActiveDocument as LoggingSpecificationDocument;
            return document != null
                && document.LoggingSpecificationModel.LoggingConfigurationModel.LogState != LoggingConfigurationState.Started
                && host.IsConnectedToRunningGateway();
        }

        private static void ExecuteStartLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var document = site.ActiveDocument as LoggingSpecificationDocument;
            if (document != null)
            {
                // The document's single log is wrapped in an array so that it goes through the
                // same path as a multi-log start.
                StartLoggingModels(new[] { document.LoggingSpecificationModel.LoggingConfigurationModel });
            }
        }

        /// <summary>
        /// The TDMS prompt is shown at most once for the whole list, before any state changes. The
        /// logs are marked Started whether that dialog is confirmed or cancelled; cancelling only
        /// drops the property edits.
        /// </summary>
        public static void StartLoggingModels(IList<LoggingConfigurationModel> logsToStart)
        {
            // The prompt appears only if at least one log has a TDMS property with PromptOnRun
            // set.
            if (logsToStart.Any(log => log.TdmsProperties.Count > 0 && log.TdmsProperties.Any(prop => prop.PromptOnRun)))
            {
                ShowTdmsPropertiesDialog(logsToStart);
            }

            foreach (var log in logsToStart)
            {
                // This runs only after the modal dialog has closed, because ShowModal blocks until
                // then.
                log.LogState = LoggingConfigurationState.Started;
            }
        }

        internal static void ShowTdmsPropertiesDialog(IList<LoggingConfigurationModel> logsToStart)
        {
            IEnumerable<WrappedTdmsProperty> allProperties = new List<WrappedTdmsProperty>();
            // Joins the TDMS properties of every log into one sequence and keeps the ones with
            // PromptOnRun. For example, two logs with three and two properties, of which one and
            // two prompt, give a dialog that lists three. The query is evaluated lazily, when the
            // ObservableCollection is built inside the dialog factory.
            allProperties = logsToStart.Aggregate(allProperties, (current, log) => current.Concat(log.TdmsProperties)).Where(prop => prop.PromptOnRun);

            // Use the first log to launch the dialog on
            var firstModel = logsToStart.FirstOrDefault();
            // The list is never empty when this is called from StartLoggingModels, because the
            // prompt check needs at least one log. If editSite stays null, the dialog is shown
            // with no owner.
            DocumentEditSite editSite = null;
            if (firstModel != null)
            {
                editSite = DocumentEditSite.GuessEditSite(firstModel.Host);
            }

            // The transaction is opened on the first log's model, so commit or cancel is decided
            // there for the whole combined dialog.
            LaunchTransactedDialog(firstModel,
                m => new ConfigureTdmsPropertiesRunTimeDialog(new ObservableCollection<WrappedTdmsProperty>(allProperties)) { Title = "TDMS Properties" },
                editSite);
        }

        private static bool CanStopLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var document = site.ActiveDocument as LoggingSpecificationDocument;
            // Unlike Start, Stop does not check the gateway connection. It is enabled whenever the
            // log is not Stopped.
            return document != null && document.LoggingSpecificationModel.LoggingConfigurationModel.LogState != LoggingConfigurationState.Stopped;
        }

        private static void ExecuteStopLogging(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var document = site.ActiveDocument as LoggingSpecificationDocument;
            if (document != null)
            {
                var model = document.LoggingSpecificationModel.LoggingConfigurationModel;
                // The state change goes through the model's transaction manager and is committed
                // at once under the name "stop log".
                using (var transaction = model.TransactionManager.BeginTransaction("stop log"))
                {
                    model.LogState = LoggingConfigurationState.Stopped;
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Chooses which editor window LaunchLoggingDialog builds.
        /// </summary>
        enum LogConfigurationDialogType
        {
            FileProperties,
            TdmsProperties,
            Scripting,
            TriggerMappings
        }

        private static void LaunchLoggingDialog(ICompositionHost host, DocumentEditSite site, LogConfigurationDialogType dialogType)
        {
            var document = site.ActiveDocument as LoggingSpecificationDocument;
            if (document != null)
            {
                // Every editor is built from this view model of the log configuration, which is
                // looked up through the active designer control.
                var logViewModel = (LoggingConfigurationViewModel)DesignerEditControl.GetActiveDesignerControl(host).ViewModel.TryGetViewModelForModel(document.LoggingSpecificationModel.LoggingConfigurationModel);

                // We want to make this method pretty generic, so that we can have the ViewModel pulled out of any host that is passed in
                // and we just launch the ShowModal with the right Dialog to show.  However, we have a problem, because most of the LaunchXXXDialog
                // methods are different.  Some have a custom return value, some do Notifications and not dialogs, etc.  Luckily, we can get
                // around this.  We will create a lambda method for each VeriStand Dialog or Window that we need to return a Window.  This Window will
                // be set to ShowModal and we will take the values when it is done.
                Func<LoggingSpecificationModel, BaseWindow> createDialog = null;
                // Each factory ignores its model argument and captures logViewModel instead. The
                // transaction below wraps the whole LoggingSpecificationModel, not only the log
                // configuration.
                switch (dialogType)
                {
                    case LogConfigurationDialogType.FileProperties:
                        createDialog = m => new ConfigureFilePropertiesEditor(logViewModel) { Title = "File Properties" };
                        break;
                    case LogConfigurationDialogType.Scripting:
                        createDialog = m => new ConfigureScriptingEditor(logViewModel) { Title = "Scripting" };
                        break;
                    case LogConfigurationDialogType.TdmsProperties:
                        createDialog = m => new ConfigureTdmsPropertiesEditor(logViewModel) { Title = "TDMS Properties" };
                        break;
                    case LogConfigurationDialogType.TriggerMappings:
                        createDialog = m => new ConfigureTriggerMappingsEditor(logViewModel) { Title = "Logging Triggers" };
                        break;
                    default:
                        // Any enum value without a case throws here, before any window or
                        // transaction is created.
                        throw new InvalidStateException("Unknown dialog type");
                }

                LaunchTransactedDialog(document.LoggingSpecificationModel, createDialog, site);
            }
        }

        /// <summary>
        /// This and the three handlers that follow only forward to LaunchLoggingDialog with their
        /// dialog type.
        /// </summary>
        private static void LaunchSetupTriggerMappings(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            LaunchLoggingDialog(host, site, LogConfigurationDialogType.TriggerMappings);
        }

        private static void LaunchSetupTdmsProperties(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            LaunchLoggingDialog(host, site, LogConfigurationDialogType.TdmsProperties);
        }

        private static void LaunchSetupScripting(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            LaunchLoggingDialog(host, site, LogConfigurationDialogType.Scripting);
        }

        private static void LaunchSetupFileProperties(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            LaunchLoggingDialog(host, site, LogConfigurationDialogType.FileProperties);
        }

        /// <summary>
        /// At run time TModel must be an Element, because the cast to Element is what supplies the
        /// transaction manager. Any other type throws InvalidCastException.
        /// </summary>
        public static void LaunchTransactedDialog<TModel>(TModel model, Func<TModel, BaseWindow> createDialog, DocumentEditSite editSite)
        {
            using (var transaction = ((Element)(object)model).TransactionManager.BeginTransaction("modify settings"))
            {
                // The window is created after the transaction begins, so changes made while the
                // dialog is built or shown are part of that transaction.
                var window = createDialog(model);
                // The dialog is owned by the edit site's root visual when there is one.
                window.ShowModal(editSite != null ? (DependencyObject)editSite.RootVisual : null);

                // GetValueOrDefault treats a null DialogResult, for example a dialog closed
                // without a result, as false, so those edits are cancelled.
                if (window.DialogResult.GetValueOrDefault())
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Cancel();
                }
            }
        }

        /// <summary>
        /// This command has no execute handler; it only carries a label, an id and a weight.
        /// </summary>
        public static readonly ICommandEx ConfigurationGroupCommand = new ShellRelayCommand
        {
            LabelTitle = "Configuration",
            UniqueId = "NI.LoggingCommands:ConfigurationGroupCommand",
            Weight = 2.0
        };

        /// <summary>
        /// Start and Stop are toggles whose enabled state comes from CanStartLogging and
        /// CanStopLogging.
        /// </summary>
        public static readonly ShellRelayCommand StartLoggingCommand = new ShellRelayCommand(ExecuteStartLogging, CanStartLogging)
        {
            LabelTitle = "Start",
            UniqueId = "NI.LoggingCommands:StartLoggingCommand",
            SmallImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/RunIdle_16x16.png"),
            LargeImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/RunIdle_32x32.png"),
            UIType = "toggle"
        };

        /// <summary>
        /// The small image comes from VeriStandResourceKey.Abort16, while the large one is loaded
        /// from the assembly's resources.
        /// </summary>
        public static readonly ShellRelayCommand StopLoggingCommand = new ShellRelayCommand(ExecuteStopLogging, CanStopLogging)
        {
            LabelTitle = "Stop",
            UniqueId = "NI.LoggingCommands:StopLoggingCommand",
            SmallImageSource = VeriStandResourceKey.Abort16,
            LargeImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/Abort_32x32.png"),
            UIType = "toggle"
        };

        /// <summary>
        /// The setup commands pass only an execute delegate and no enablement check.
        /// </summary>
        public static readonly ShellRelayCommand SetupTriggerMappingsCommand = new ShellRelayCommand(LaunchSetupTriggerMappings)
        {
            LabelTitle = "Trigger Mappings",
            UniqueId = "NI.LoggingCommands:SetupTriggerMappingsCommand",
            LargeImageSource =  ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupTriggerMapping_32x32.png"),
            SmallImageSource =  ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupTriggerMapping_16x16.png"),
            UIType = "button"
        };

        public static readonly ShellRelayCommand SetupTdmsPropertiesCommand = new ShellRelayCommand(LaunchSetupTdmsProperties)
        {
            LabelTitle = "TDMS Properties",
            UniqueId = "NI.LoggingCommands:SetupTDMSPropertiesCommand",
            LargeImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupTDMSProperties_32x32.png"),
            SmallImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupTDMSProperties_16x16.png"),
            UIType = "button"
        };

        public static readonly ShellRelayCommand SetupScriptingCommand = new ShellRelayCommand(LaunchSetupScripting)
        {
            LabelTitle = "Scripting",
            UniqueId = "NI.LoggingCommands:SetupScriptingCommand",
            LargeImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupScripting_32x32.png"),
            SmallImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupScripting_16x16.png"),
            UIType = "button"
        };

        public static readonly ShellRelayCommand SetupFilePropertiesCommand = new ShellRelayCommand(LaunchSetupFileProperties)
        {
            LabelTitle = "File Properties",
            UniqueId = "NI.LoggingCommands:SetupFilePropertiesCommand",
            LargeImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupFileProperties_32x32.png"),
            SmallImageSource = ResourceHelpers.LoadImage(typeof(LoggingConfigurationCommands), "Resources/SetupFileProperties_16x16.png"),
            UIType = "button"
        };
    }
}
