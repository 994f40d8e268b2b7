using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// This class contains custom logic for VeriStand which executes once the project has loaded in a document.
    /// </summary>
    [Foundation.Preserve(AllMembers = true)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportProjectInitialization(order: 0.3f)]
    [Export(typeof(VeriStandProjectInitialization))]
    public class VeriStandProjectInitialization : IProjectInitialization, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Gets the IsProjectLoading. This value indicates if a project is asynchronously loading.
        /// </summary>
        internal bool IsProjectLoading { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="Composition.ICompositionHost"/>.
        /// </summary>
        [Import]
        public Composition.ICompositionHost Host { get; set; }

        /// <summary>
        /// Gets an instance of the <see cref="VeriStandProjectInitialization"/> from the <see cref="Composition.ICompositionHost"/>.
        /// </summary>
        /// <param name="host">The <see cref="Composition.ICompositionHost"/>.</param>
        /// <returns>Returns an instance of the <see cref="VeriStandProjectInitialization"/>.</returns>
        internal static VeriStandProjectInitialization GetFrom(Composition.ICompositionHost host)
        {
            // The part is exported with a shared creation policy, so every caller gets the same
            // instance and the same IsProjectLoading flag.
            return host.GetSharedExportedValue<VeriStandProjectInitialization>();
        }

        /// <summary>
        /// Initializes a new system based on the environment in which the system is created.
        /// </summary>
        /// <param name="project"><see cref="Project"/> to initialize.</param>
        /// <param name="projectCreateInfo"><see cref="ProjectCreateInfo"/> from which the <see cref="Project"/> was created.</param>
        void IProjectInitialization.InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
            // VeriStand does not currently initialize new projects.
        }

        /// <summary>
        /// Initializes a project based on the command line arguments.
        /// </summary>
        /// <param name="project"><see cref="Project"/> to initialize.</param>
        /// <param name="arguments">Command arguments.</param>
        void IProjectInitialization.InitializeFromCommandLine(Project project, Core.CommandLineArguments arguments)
        {
            // VeriStand does not currently initialize projects from the command line.
        }

        /// <summary>
        /// This specifies an activity to execute when a project is parsed but not necessarily loaded.
        /// </summary>
        /// <remarks>
        /// Note that a project can only be accessed read-only at this point in time.
        /// </remarks>
        /// <param name="project"><see cref="Project"/> that has been parsed.</param>
        /// <param name="parsedVersionInfo">Project version information parsed from the project file. May be <c>null</c>.</param>
        void IProjectInitialization.OnProjectParsed(Project project, DynamicProperties.IParsableVersionInformation parsedVersionInfo)
        {
            // The flag stays set from parsing until InitializeVeriStandProjectAsync finishes,
            // whether or not it throws, or until LoadCanceled is called.
            IsProjectLoading = true;
        }

        /// <summary>
        /// Sets <see cref="IsProjectLoading"/> to false.
        /// </summary>
        /// <returns>Returns false.</returns>
        internal bool LoadCanceled()
        {
            // The assignment expression evaluates to false, so callers can return this result
            // directly.
            return IsProjectLoading = false;
        }

        /// <summary>
        /// This specifies a task to execute once a <see cref="Project"/> and all its files are loaded and running in the background.
        /// </summary>
        /// <param name="project"><see cref="Project"/> that has been loaded.</param>
        /// <returns>A task for the operation.</returns>
        async Task IProjectInitialization.OnSourceFileBackgroundLoadCompleteAsync(Project project)
        {
            // Projects being created from a template skip VeriStand initialization entirely.
            if (ProjectCommands.CreatingProjectFromTemplate)
            {
                return;
            }

            // The mapping diagram is opened for editing only when the preserve-opened-state toggle
            // is off. Otherwise the system definition is only loaded and bound.
            var showMappingDiagram = !VeriStandFeatureToggles.IsPreserveSystemDefinitionDocumentOpenedStateEnabled;
            await InitializeVeriStandProjectAsync(project, showMappingDiagram).ConfigureAwait(true);
        }

        /// <summary>
        /// Initializes a VeriStand project.
        /// </summary>
        /// <param name="project"><see cref="Project"/> that has been loaded.</param>
        /// <param name="openMappingDiagram">Indicates if the mapping diagram document should be opened. This is for the scenario where a document (system definition) is already opened which might not be the mapping diagram.</param>
        /// <param name="gateway">The gateway param.</param>
        internal async Task InitializeVeriStandProjectAsync(Project project, bool openMappingDiagram, string gateway = null)
        {
            try
            {
                var host = project.Host;
                // Legacy project initialization is started here and awaited only after the system
                // definition is handled, so both run concurrently.
                var legacyProjectTask = VeriStandInterop.GetLegacyProjectService(host).InitializeProjectAsync(project);

                var projectGateway = gateway;
                // An explicit gateway argument takes precedence. A null or empty one falls back to
                // the address stored in the project.
                if (string.IsNullOrEmpty(projectGateway))
                {
                    projectGateway = project.GetGatewayAddress();
                }

                var helper = host.GetSharedExportedValue<VeriStandHelper>();
                // A helper already set to "testgateway" keeps that value and ignores the project
                // gateway.
                if (helper.Gateway != "testgateway")
                {
                    helper.Gateway = projectGateway;
                }

                var envoy = project.GetActiveSystemDefinitionEnvoy();
                var systemDefinitionPath = envoy?.GetFilePath();
                // The active envoy's file is used first. The project's SDF path reference is only
                // a fallback, and the helper may rewrite it into a valid path.
                if (string.IsNullOrEmpty(systemDefinitionPath))
                {
                    systemDefinitionPath = ((SdfFilePath)project.GetSdfFilePathEnvoy()?.ReferenceDefinition)?.SdfPath;

                    if (!string.IsNullOrEmpty(systemDefinitionPath))
                    {
                        helper.ResolvePathToValidSystemDefinitionPath(project, systemDefinitionPath, out systemDefinitionPath);
                    }
                }

                // A missing or nonexistent system definition file prompts the user to choose one
                // instead of loading.
                if (string.IsNullOrEmpty(systemDefinitionPath) || !LongPathFile.Exists(systemDefinitionPath))
                {
                    await ProjectCommands.ShowFileDialogAndUpdateSystemDefinitionOnProjectAsync(
                        project: project,
                        title: LocalizedStrings.SelectSystemDefinitionWhenMissing_Title).ConfigureAwait(true);
                }
                else
                {
                    await helper.SetAndLoadActiveSystemDefinitionAsync(systemDefinitionPath, project).ConfigureAwait(true);
                }

                // The envoy is read again because the dialog or the load may have changed the
                // active system definition. Null here means none was set, so the project is closed
                // and the load fails.
                envoy = project.GetActiveSystemDefinitionEnvoy();
                if (envoy == null)
                {
                    await Task.Delay(100).ConfigureAwait(true);
                    await project.Host.GetSharedExportedValue<IDocumentManager>().CloseProjectAsync(false).ConfigureAwait(true);
                    throw new InvalidOperationException("Cannot open a project without a system definition.");
                }

                if (openMappingDiagram)
                {
                    // UserRequestedBackground is used when other documents are already open;
                    // UserRequested only when none are.
                    var editSite = (host.GetSharedExportedValue<IDocumentManager>().OpenDocuments.Any())
                        ? EditDocumentInfo.UserRequestedBackground
                        : EditDocumentInfo.UserRequested;
                    await envoy.TryEditAsync(editSite).ConfigureAwait(true);
                }
                else
                {
                    await EnsureDocumentOpenAsync(envoy).ConfigureAwait(true);
                }

                // Ensure the legacy project is initialized
                await legacyProjectTask.ConfigureAwait(true);

                // Check the VeriStand Project file for a reference to a .lvproj. If not present, display a warning message.
                if (string.IsNullOrEmpty(VeriStandLegacyProjectService.GetLegacyProjectPath(project)))
                {
                    ProjectCommands.ShowErrorFromAnyThread(
                        host,
                        LocalizedStrings.LoadWarning_NoLegacyProjectFile_Description,
                        LocalizedStrings.LoadWarning_NoLegacyProjectFile_Title);
                }
            }
            finally
            {
                // Runs on success and on failure, so a thrown error never leaves the project
                // marked as loading.
                IsProjectLoading = false;
            }

            // Reached only when initialization did not throw.
            Core.CommandExtensions.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Creates a default target for a given project. Return null if the target is not supported.
        /// </summary>
        /// <param name="project"><see cref="Project"/> to create the default target for.</param>
        /// <returns>Returns an <see cref="ITargetScopeService"/>, or <c>null</c> if a default target cannot be created.</returns>
        ITargetScopeService IProjectInitialization.CreateDefaultTarget(Project project)
        {
            return null;
        }

        /// <summary>
        /// Host is an import, so the subscription can only be made once imports are satisfied.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            ((System.ComponentModel.INotifyPropertyChanged)Host.GetSharedExportedValue<IDocumentManager>()).PropertyChanged += HandleDocumentManagerPropertyChanged;
        }

        private void HandleDocumentManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var systemDefinitionEnvoy = Host.GetActiveProject().GetActiveSystemDefinitionEnvoy();

            // The && short-circuits, so the cast to OpenCloseDocumentPropertyChangedEventArgs only
            // happens for DocumentClosed notifications. Only closing the active system
            // definition's document triggers a reload.
            if (e.PropertyName == "DocumentClosed"
                && ((OpenCloseDocumentPropertyChangedEventArgs)e).AssociatedEnvoy == systemDefinitionEnvoy)
            {
#pragma warning disable 4014
                // Fire-and-forget: the event handler cannot await, so the task is handed to
                // IgnoreAwait.
                EnsureDocumentOpenAsync(systemDefinitionEnvoy).IgnoreAwait(nameof(HandleDocumentManagerPropertyChanged));
#pragma warning restore 4014
            }
        }

        private async Task EnsureDocumentOpenAsync(Envoy envoy)
        {
            var project = Host.GetActiveProject();

            // If a project is closing we should not attempt to load the envoy since load and unload can race which the notification manager does not handle well
            if (project.IsClosing)
            {
                return;
            }

            // The delegate returns false only on EnvoyLoadException, which is the only outcome
            // treated as a failed attempt. Cancellation counts as success.
            await Host.GetSharedExportedValue<VeriStandHelper>().ExecuteWithBackedOffRetryAsync(async () =>
            {
                var wasSuccessful = true;

                try
                {
                    await envoy.LoadAsync().ConfigureAwait(true);
                    // The document is bound only after the envoy has loaded without throwing.
                    Host.GetSharedExportedValue<IDocumentManager>().BindDocument(envoy);
                }
                catch (OperationCanceledException)
                {
                    wasSuccessful = true;
                }
                catch (EnvoyLoadException)
                {
                    wasSuccessful = false;
                }

                return wasSuccessful;
            }, 30, 1000).ConfigureAwait(false);
        }
    }
}
