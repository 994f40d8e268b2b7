using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// A factory that produces EnvoyService objects for the project to provide information about the System Definition.
    /// </summary>
    [BindsToModelDefinitionType("SystemDefinition", "http://www.ni.com/VeriStand")]
    [Weight(1.0)]
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [ProvidedInterface(typeof(IProjectDragDropSupport))]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    public sealed class SystemDefinitionProjectItemInfoFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            // Each call returns a new service, so per-envoy state such as the event subscription
            // belongs to one instance.
            return new SystemDefinitionProjectItemInfo();
        }

        private class SystemDefinitionProjectItemInfo : ProjectItemInfoSourceFileReferenceDefaultService, IProjectItemProvideContextMenuItems, IProjectDragDropSupport
        {
            /// <summary>
            /// The context menu offers this command only for a definition that is not active.
            /// CanDeploy decides whether it is enabled.
            /// </summary>
            private static readonly ICommandEx _makeActiveCommand = new ShellRelayCommand(MakeActiveSystemDefinition, VeriStandCommands.CanDeploy)
            {
                UniqueId = "NI.VeriStandCommands:MakeActiveSystemDefinition",
                LabelTitle = "Make Active",
            };

            /// <summary>
            /// Rename needs the feature toggle and no operator mode. The active definition also
            /// cannot be renamed while a gateway is running it or being updated.
            /// </summary>
            public override bool CanRename => VeriStandFeatureToggles.IsRenameSystemDefinitionEnabled
                                              && (!IsActive
                                                  || !(Host.IsConnectedToRunningGateway()
                                                       || Host.IsUpdatingGateway()))
                                              && !Host.IsProductInOperatorMode();

            public override bool CanDuplicate => VeriStandFeatureToggles.IsDuplicateSystemDefinitionEnabled
                                                 && !Host.IsProductInOperatorMode();

            /// <summary>
            /// The active definition can be neither deleted nor removed from the project.
            /// </summary>
            public override bool CanDelete => !IsActive;

            public override bool CanRemoveFromProject => !IsActive;

            public bool IsActive => AssociatedEnvoy.IsActiveSystemDefinitionEnvoy();

            /// <summary>
            /// Recomputed when SystemDefinitionPath changes; see HandlePropertyChanged.
            /// </summary>
            public override FontWeight? ProjectItemFontWeight => IsActive
                ? FontWeights.Bold
                : FontWeights.Normal;

            public override bool CanAddChildren => false;

            private static void MakeActiveSystemDefinition(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
            {
                // Fire-and-forget. First throws if the parameter provides no envoy.
                AsyncHelpers.IgnoreAwait(parameter.QueryService<Envoy>().First().MakeActiveSystemDefinitionAsync());
            }

            /// <summary>
            /// Gets a context menu item for the associated context
            /// </summary>
            /// <param name="projectItemViewModel">The item view model being displayed.</param>
            /// <returns>The context menu items for the AssociatedContext, or an empty enumeration if no context menu items are appropriate.</returns>
            IEnumerable<ICommandEx> IProjectItemProvideContextMenuItems.GetContextMenuItems(ProjectItemViewModel projectItemViewModel)
            {
                if (VeriStandFeatureToggles.IsNextGenSystemDefinitionEnabled)
                {
                    yield return new ShellCommandInstance(VeriStandCommands.EditSystemDefinitionCommand, AssociatedEnvoy)
                    {
                        LabelTitle = LocalizedStrings.VeriStandCommands_ConfigureInSystemExplorer
                    };
                }
                else
                {
                    yield return new ShellCommandInstance(VeriStandCommands.EditMappingDiagramCommand, AssociatedEnvoy);
                }
                
                if (!IsActive)
                {
                    yield return new ShellCommandInstance(_makeActiveCommand, AssociatedEnvoy);
                }
            }

            public override async Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name)
            {
                // Host, project, envoy and IsActive are captured before any await, so the later
                // steps use the values from before the rename changes the file.
                var host = Host;
                var project = Project;
                var systemDefinitionEnvoy = AssociatedEnvoy;
                var isActiveSystemDefinition = IsActive;

                // Cancelling the prompt leaves the file, the project and the undo history
                // unchanged.
                if (!PromptToConfirmSaveOnRename())
                {
                    return;
                }

                try
                {
                    using (DocumentEditSite.GuessEditSite(host)?.SetBusy())
                    {
                        // We need to call EnsureProjectEnvoysAreLoadedAsync here, but it causes an unwanted PropertyChanged Notification on the SystemDefinition Displayname, that causes a second rename
                        if (!systemDefinitionEnvoy.IsReferencedFileLoaded())
                        {
                            await systemDefinitionEnvoy.LoadAsync();
                        }
                        var service = SystemDefinitionReferencedFileService.FromEnvoy(systemDefinitionEnvoy);
                        var systemDefinitionWrapper = service?.SystemDefinitionWrapper;

                        // Disable OnRefresh when we change the file path to prevent unnecessary operations that can cause a second Rename
                        using (systemDefinitionWrapper?.DisableRefresh())
                        {
                            await base.RenameAsync(projectItemViewModel, name);

                            // Read after the base rename, so this is the new path.
                            var filePath = systemDefinitionEnvoy.GetFilePath();
                            systemDefinitionWrapper?.SystemDefinition?.UpdateFilePath(filePath);

                            // Only the active definition is recorded in the project file and the
                            // legacy project, so only then do they need the new path.
                            if (isActiveSystemDefinition)
                            {
                                await UpdateProjectForActiveSystemDefinitionRenameAsync(project, filePath);
                            }

                            // The project is saved before the system definition is saved and its
                            // undo history discarded.
                            await host.GetActiveProject().SaveAsync();

                            await SaveSystemDefinitionAndDiscardTransactionsAsync(systemDefinitionEnvoy);
                        }
                    }
                }
                catch (Exception ex) when (ex.ShouldExceptionBeCaught())
                {
                    // Failures are logged and not rethrown. Steps that already completed are not
                    // reverted.
                    Log.ReportErrorInternal(0, "Failure while renaming the system definition.");
                }
            }

            private static bool PromptToConfirmSaveOnRename()
            {
                var result = NIMessageBox.Show(LocalizedStrings.RenameSystemDefinitionDialog_MessageText,
                                               LocalizedStrings.RenameSystemDefinitionDialog_Title,
                                               NIMessageBoxButton.OKCancel);
                return result == NIMessageBoxResult.OK;
            }

            private static async Task UpdateProjectForActiveSystemDefinitionRenameAsync(Project project, string newFilePath)
            {
                var host = project.Host;
                host.GetSharedExportedValue<VeriStandHelper>().UpdateActiveSystemDefinitionInProjectFile(project, newFilePath);
                // The legacy project is updated only when its service can be reached. Otherwise
                // only the project file changes.
                if (VeriStandInterop.CanConnectToLegacyProjectService(host))
                {
                    await VeriStandInterop.GetLegacyProjectService(host).ReplaceSystemDefinitionInLegacyProjectAsync(newFilePath);
                }
            }

            // The task call is wrapped so that we clear the ViewModel Transaction cache
            // If we do not do this, we hit the single transaction state bug
            // When the system definition is saved to a non-default location, any undos/redos are discarded to prevent data-loss in a previous file version.
            private static async Task SaveSystemDefinitionAndDiscardTransactionsAsync(Envoy systemDefinitionEnvoy)
            {
                await systemDefinitionEnvoy.SaveAsync();
                systemDefinitionEnvoy.GetReferencedEnvoyManager().TransactionManager.DiscardAllTransactions();
            }

            protected override Task OnProjectCloseAsync(Envoy associatedEnvoy)
            {
                // Usage data is logged only when a system definition is loaded for this envoy.
                var systemDefinition = (associatedEnvoy.ReferenceDefinition as SystemDefinitionDefinition)?.GetSystemDefinition()?.Root;
                if (systemDefinition is not null)
                {
                    LogHelper.LogSystemDefinitionCeipData(systemDefinition);
                }

                return base.OnProjectCloseAsync(associatedEnvoy);
            }

            /// <summary>
            /// Handles putting the project item in bold when the associated system definition is the active System Definition.
            /// </summary>
            /// <param name="associatedEnvoy">The envoy.</param>
            protected override void OnAttached(Envoy associatedEnvoy)
            {
                base.OnAttached(associatedEnvoy);

                // Paired with the removal in OnDetach, so a detached item no longer reacts to
                // changes of the active path.
                Host.GetSharedExportedValue<VeriStandHelper>().PropertyChanged
                    += HandlePropertyChanged;
            }

            protected override void OnDetach(Envoy associatedEnvoy)
            {
                Host.GetSharedExportedValue<VeriStandHelper>().PropertyChanged
                    -= HandlePropertyChanged;

                base.OnDetach(associatedEnvoy);
            }

            private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A change of the active path can change which item is active, so the bold weight
                // is re-evaluated.
                if (e.PropertyName == nameof(VeriStandHelper.SystemDefinitionPath))
                {
                    OnPropertyChanged($"{nameof(ProjectItemFontWeight)}");
                }
            }

            public override void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
            {
                // For next gen system definitions, we want to be able to double click to open it in VeriStand without launching the old System Explorer
                if (VeriStandFeatureToggles.IsNextGenSystemDefinitionEnabled)
                {
                    base.EditDocument(projectItemViewModel, info);
                    return;
                }

                // Without the toggle, double-click launches System Explorer fire-and-forget
                // instead of the default editor.
                AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchSystemExplorerAsync(projectItemViewModel.ProjectExplorerViewModel.EditSite, AssociatedEnvoy));
            }

            /// <summary>
            /// Because dragging is always refused, the drag and drop members below are not expected
            /// to be reached, and they throw NotSupportedException.
            /// </summary>
            public bool CanDrag()
            {
                //Don't allow a user to move a System Definition Project Item
                return false;
            }

            public void OnDrag(System.Windows.IDataObject dragData)
            {
                throw new NotSupportedException();
            }

            public bool CanBeDropped(ProjectItemViewModel projectItemViewModel, ProjectItemViewModel targetItemViewModel, bool copyItem)
            {
                throw new NotSupportedException();
            }

            public bool CanDrop(ProjectItemViewModel projectItemViewModel, System.Windows.IDataObject dropItemData)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Does not apply.  Envoy model is read-only.
            /// </summary>
            /// <param name="projectItemViewModel">The item being dragged.</param>
            /// <param name="dropItemData">The data being dropped.</param>
            /// <param name="copyItem">Describes the drop or paste action.</param>
            public Task OnDropAsync(ProjectItemViewModel projectItemViewModel, System.Windows.IDataObject dropItemData, bool copyItem)
            {
                throw new NotSupportedException();
            }
        }
    }
}
