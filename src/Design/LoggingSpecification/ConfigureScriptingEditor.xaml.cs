/*
 * Shows a modal dialog for a logging configuration's post-processing settings, with the given view
 * model as its data context. Its post-processing action, report option and data plugin boxes list
 * every value of their enums. Each setting gets an info tip carrying a help command identifier. OK
 * closes the dialog with a true result, and Cancel closes it with none.
 */
using System;
using System.Windows;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using static NationalInstruments.ContextualHelp.InfoTipProvider;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Interaction logic for ConfigureScriptingEditor.xaml
    /// </summary>
    public partial class ConfigureScriptingEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureScriptingEditor"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ConfigureScriptingEditor(LoggingConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Because every enum value is offered, a value added to one of these enums becomes
            // selectable here with no change to this class.
            PostProcessingActionComboBox.ItemsSource = Enum.GetValues(typeof (PostProcessingAction));
            ReportGenerationOptionsComboBox.ItemsSource = Enum.GetValues(typeof (DiademReportOption));
            DiademDataPluginComboBox.ItemsSource = Enum.GetValues(typeof (DiademDataPlugin));
            // The tip titles the user sees are the strings passed here, so renaming a label in the
            // markup does not change them.
            SetupInfoTipForDialogElement(PostProcessingActionComboBox, "Post-Processing Action", "NI.LoggingCommands:ScriptingActionCommand");
            SetupInfoTipForDialogElement(CommandLineScriptTextBox, "Command Line Script", "NI.LoggingCommands:CommandLineScriptCommand");
            SetupInfoTipForDialogElement(RunVbScriptCheckBox, "Run DIAdem Script", "NI.LoggingCommands:RunDiademScriptCommand");
            SetupInfoTipForDialogElement(VbScriptPathTextBox, "DIAdem Script Path", "NI.LoggingCommands:DiademScriptPathCommand");
            SetupInfoTipForDialogElement(ReportGenerationOptionsComboBox, "Generate Report", "NI.LoggingCommands:ReportGenerationOptionsCommand");
            SetupInfoTipForDialogElement(ReportTemplatePathTextBox, "Report Template Path", "NI.LoggingCommands:DiademReportTemplatePathCommand");
            SetupInfoTipForDialogElement(ReportExportPathTextBox, "Report Export Path", "NI.LoggingCommands:DiademReportExportPathCommand");
            SetupInfoTipForDialogElement(SaveDiademResultsCheckBox, "Save DIAdem Results", "NI.LoggingCommands:SaveDiademResultsToFileCommand");
            SetupInfoTipForDialogElement(DiademDataPluginComboBox, "Data Plugin", "NI.LoggingCommands:DiademDataPluginCommand");
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            // A true result is the only signal a ShowDialog caller gets that the user confirmed
            // the settings.
            this.DialogResult = true;
            Close();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // No result is set, so ShowDialog returns false.
            Close();
        }
    }
}
