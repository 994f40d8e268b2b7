/*
 * Extends the lobby's create-project leaf with a system definition path that is passed to project
 * creation. The path is held in a static field, and its setter raises change notification for the
 * display name. A clear command is enabled only while a path is set. CreateNewProjectAsync marks
 * the edit site busy and waits its turn with command-line project initialization. It then creates
 * the project, advances the suggested project name and empties the path for the next creation.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Shell;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// This view model extends <see cref="CreateLauncherLeafViewModel"/> to add support for adding a System Definition path when create a project from a template.
    /// </summary>
    public class VeriStandTemplateLeafViewModel : CreateLauncherLeafViewModel
    {
        /// <summary>
        /// Static, so every instance of this view model reads and writes one shared path;
        /// notification is raised only on the instance whose setter ran.
        /// </summary>
        private static string _systemDefinitionPath;

        /// <inheritdoc/>
        public override bool CanCreateUnsavedProject
        {
            // Projects from these templates must be created with a save location.
            get { return false; }
        }

        /// <summary>
        /// Gets a bool indicating whether a system definition should be selected.
        /// </summary>
        public bool SelectSystemDefinition
        {
            // Example: a leaf titled "Default Project" returns true; any other title returns
            // false.
            get { return this.Title == "Default Project"; }
        }

        /// <summary>
        /// Gets or sets the Project System Definition file path.
        /// </summary>
        public string SystemDefinitionPath
        {
            get
            {
                return _systemDefinitionPath;
            }

            set
            {
                if (_systemDefinitionPath != value)
                {
                    _systemDefinitionPath = value;
                    // Only SystemDefinitionName is notified, because the view binds to the display
                    // name.
                    NotifyPropertyChanged(nameof(SystemDefinitionName));
                }
            }
        }

        /// <summary>
        /// Gets the name to display for the System Definition file path.
        /// </summary>
        public string SystemDefinitionName
        {
            get
            {
                if (string.IsNullOrEmpty(SystemDefinitionPath))
                {
                    // A null or empty path shows the localized "no directory chosen" label.
                    return PlatformFramework.Resources.LocalizedStrings.LobbyControl_NoSaveDirectoryChosenLabel;
                }

                // Example: "C:\Defs\Rig.nivssdf" displays as "Rig.nivssdf".
                return LongPath.GetFileName(SystemDefinitionPath);
            }
        }

        /// <summary>
        /// Gets the command to clear the System Definition file path.
        /// </summary>
        public ICommand ClearSystemDefinitionCommand { get; }

        /// <inheritdoc/>
        public VeriStandTemplateLeafViewModel(ILauncherLeafModel model, ICompositionHost host)
            : base(model, host, false)
        {
            // CanClearSystemDefinition disables the command while the path is null or empty.
            ClearSystemDefinitionCommand = new RelayCommand(OnClearSystemDefinition, CanClearSystemDefinition);
        }

        /// <inheritdoc/>
        protected override void OnOpenLeaf(object parameter)
        {
            base.OnOpenLeaf(parameter);

            // Titles not in the known template list are logged as "Other".
            var projectTitle = VeriStandApplicationFeatureSet.TemplateProjectTitles.Contains(Title)
                ? Title : "Other";

            LogHelper.LogTemplateProjectUsage(projectTitle);
        }

        /// <inheritdoc/>
        protected override Task CreateProjectAsync()
        {
            return CreateNewProjectAsync();
        }

        internal async Task<Project> CreateNewProjectAsync()
        {
            // The busy state ends when the using block ends. Holding the turn prevents this
            // creation from overlapping command-line project initialization.
            using (DocumentEditSite.GuessEditSite(Host)?.SetBusy())
            using (await CommandLineProjectInitializer.GetFrom(Host).WaitForTurnAsync())
            {
                var project = await ProjectCommands.CreateProjectAsync(Host, FilePath, ProjectSavePath, SystemDefinitionPath, "");

                // Recomputed after creation so the next suggested name does not collide with the
                // project just made.
                var incrementedName = CalculateIncrementedProjectName();

                if (ProjectName != incrementedName)
                {
                    ProjectName = incrementedName;
                    // Marks the new name as generated rather than typed by the user.
                    IsProjectNameUserDefined = false;
                }

                // Reached only if creation did not throw; resets the shared path so the next
                // project starts without a system definition.
                SystemDefinitionPath = string.Empty;

                return project;
            }
        }

        private void OnClearSystemDefinition(object parameter)
        {
            // Re-checked because Execute can be invoked without a prior CanExecute query.
            if (CanClearSystemDefinition(parameter))
            {
                SystemDefinitionPath = string.Empty;
            }
        }

        private bool CanClearSystemDefinition(object parameter)
        {
            return !string.IsNullOrEmpty(SystemDefinitionPath);
        }
    }
}
