/*
 * Shows a modal dialog for a logging configuration's log file settings, with the given view model
 * as its data context. The constructor fills the time channel, file conflict and file type boxes
 * with every value of their enums and attaches an info tip to each setting. OK closes the dialog
 * with a true result. Cancel closes it without setting one, so a ShowDialog caller gets false.
 */
using System;
using System.Windows;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using static NationalInstruments.ContextualHelp.InfoTipProvider;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Interaction logic for ConfigureFilePropertiesEditor.xaml
    /// </summary>
    public partial class ConfigureFilePropertiesEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureFilePropertiesEditor"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ConfigureFilePropertiesEditor(LoggingConfigurationViewModel viewModel)
        {
            InitializeComponent();
            // The view model becomes the source for the bindings in the dialog's markup.
            DataContext = viewModel;
            LogTimeChannelTypeComboBox.ItemsSource = Enum.GetValues(typeof (TimeChannelOptions));
            FileConflictComboBox.ItemsSource = Enum.GetValues(typeof (FileConflictOperation));
            LogFileTypeComboBox.ItemsSource = Enum.GetValues(typeof (LoggingConfigurationFileType));
            // Each call pairs a control with a tip title and a help command identifier. The time
            // channel name and segment size tips are attached to text boxes rather than to the
            // combo boxes.
            SetupInfoTipForDialogElement(LogTimeChannelTypeComboBox, "Time Channel", "NI.LoggingCommands:IncludeTimeChannelCommand");
            SetupInfoTipForDialogElement(LogChannelName, "Time Channel Name", "NI.LoggingCommands:TimeChannelNameCommand");
            SetupInfoTipForDialogElement(StreamAtTargetRateCheckBox, "Streaming Rate", "NI.LoggingCommands:StreamAtTargetRateCommand");
            SetupInfoTipForDialogElement(LogFileTypeComboBox, "Log File Type", "NI.LoggingCommands:LogFileTypeCommand");
            SetupInfoTipForDialogElement(DescriptionTextBox, "Description", "NI.LoggingCommands:DescriptionCommand");
            SetupInfoTipForDialogElement(SegmentFileOnSizeCheckBox, "Segment Files", "NI.LoggingCommands:SegmentFilesOnSizeCommand");
            SetupInfoTipForDialogElement(FileSegmentationSizeTextBox, "SegmentSize", "NI.LoggingCommands:SegmentSizeCommand");
            SetupInfoTipForDialogElement(MaxFilesTextBox, "Maximum Number of Files", "NI.LoggingCommands:MaxFilesCommand");
            SetupInfoTipForDialogElement(FileConflictComboBox, "File Conflict Operation", "NI.LoggingCommands:FileConflictOperationCommand");
            SetupInfoTipForDialogElement(SegmentFileOnTriggerBox, "Segment On Trigger", "NI.LoggingCommands:SegmentFilesOnTriggerCommand");
            SetupInfoTipForDialogElement(StopLoggingOnDataLossCheckBox, "Stop Logging on Data Loss", "NI.LoggingCommands:StopLoggingOnDataLossCommand");
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            // This lets the ShowDialog caller tell OK apart from Cancel or the window's close
            // button, both of which leave the result unset.
            DialogResult = true;
            Close();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // No result is set here, so ShowDialog returns false.
            Close();
        }
    }
}
