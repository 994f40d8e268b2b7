/*
 * Lets a user pick a VeriStand system definition file while creating a project from the lobby.
 * After the template is applied, the control looks up its text and browse-button parts. If the
 * bound view model says no system definition is needed, it collapses the fourth row of the root
 * grid. The browse command opens a single-file dialog filtered to .nivssdf, starting in the view
 * model's project save directory. The chosen path is written to the view model, and keyboard focus
 * then returns to the project name box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using NationalInstruments.Core;
using NationalInstruments.Shell.Launcher.View;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Provides an open control for creating projects in the lobby.
    /// </summary>
    public class CreateVeriStandLobbyLeafOpenControl : CreateLauncherLeafOpenControl
    {

        /// <summary>
        /// Part names the control template must define; GetTemplateChild with an "as" cast yields
        /// null if a part is missing or has a different type.
        /// </summary>
        private const string SystemDefinitionTextBoxTemplateName = "PART_SysDefTextBox";
        private const string SystemDefinitionBrowseButtonTemplateName = "PART_SysDefBrowseButton";
        private TextBlock SystemDefinitionTextBox { get; set; }
        private Button SystemDefinitionBrowseButton { get; set; }

        /// <summary>
        /// Gets or sets the open command for launching the system definition browse dialog
        /// </summary>
        public ICommand OpenSystemDefinitionBrowseDialogCommand { get; protected set; }

        /// <summary>
        /// Gets view model.
        /// </summary>
        public VeriStandTemplateLeafViewModel ViewModel => DataContext as VeriStandTemplateLeafViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateVeriStandLobbyLeafOpenControl"/> class.
        /// </summary>
        public CreateVeriStandLobbyLeafOpenControl()
        {
            // Makes WPF resolve the style keyed to this derived type instead of the base control's
            // style.
            DefaultStyleKey = typeof(CreateVeriStandLobbyLeafOpenControl);

            if (OpenSystemDefinitionBrowseDialogCommand == null)
            {
                OpenSystemDefinitionBrowseDialogCommand = new RelayCommand(OnSystemDefinitionBrowseDialog);
            }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            SystemDefinitionTextBox = GetTemplateChild(SystemDefinitionTextBoxTemplateName) as TextBlock;
            SystemDefinitionBrowseButton = GetTemplateChild(SystemDefinitionBrowseButtonTemplateName) as Button;

            // SelectSystemDefinition is true only for the "Default Project" title, so every other
            // template hides the system definition row.
            if (!ViewModel.SelectSystemDefinition)
            {
                var grid = GetTemplateChild("PART_RootGrid") as Grid;
                Verifier.VerifyValueIsNotNull(grid, nameof(grid));
                // Row index 3 below requires the fourth row to exist; the assertion checks for
                // exactly four rows.
                Log.AssertAreEqual(0x9DE1B24C, 4, grid.RowDefinitions.Count, "Expecting template to have 4 rows");
                // A zero height collapses the row while the other rows keep their layout.
                grid.RowDefinitions[3].Height = new GridLength(0);
            }
        }

        private void OnSystemDefinitionBrowseDialog(object parameter)
        {
            // The command parameter is expected to be a TextBlock; any other value makes the
            // command do nothing.
            var textBox = parameter as TextBlock;

            if (textBox != null && ViewModel != null)
            {
                using (var projectFolderBrowser = new CommonOpenFileDialog())
                {
                    projectFolderBrowser.Title = "System Definition File";
                    projectFolderBrowser.IsFolderPicker = false;
                    projectFolderBrowser.Multiselect = false;
                    projectFolderBrowser.NavigateToShortcut = true;
                    projectFolderBrowser.Filters.Add(new CommonFileDialogFilter("VeriStand System Definition", ".nivssdf"));
                    projectFolderBrowser.EnsureValidNames = true;
                    projectFolderBrowser.EnsurePathExists = true;
                    projectFolderBrowser.EnsureFileExists = true;
                    projectFolderBrowser.DefaultExtension = "*.nivssdf";
                    projectFolderBrowser.InitialDirectory = ViewModel.ProjectSaveDirectory;

                    // Cancelling leaves SystemDefinitionPath unchanged.
                    if (projectFolderBrowser.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        ViewModel.SystemDefinitionPath = projectFolderBrowser.FileName;
                    }
                }

                // Runs whether or not a file was chosen, so focus returns to the name box after
                // the dialog closes.
                FocusProjectName();
            }
        }

        private void FocusProjectName()
        {
            if (ProjectNameTextBox != null)
            {
                ProjectNameTextBox.Focus();
                Keyboard.Focus(ProjectNameTextBox);
            }
        }
    }
}
