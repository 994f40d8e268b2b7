/*
 * Registers a project-explorer service factory bound to the ".nivscf" keyword; it builds a nested
 * item-info service for calibration entries. That service fixes the display name and icon, and
 * turns off rename, duplicate and delete. Opening the item starts the channel calibration tool
 * without waiting for it. The context menu offers one "Replace" command: it asks the legacy
 * project service for a new calibration path and, if a path comes back, writes it to the envoy's
 * storage path inside a transaction. Dragging is reported as unavailable, and the other drag/drop
 * members throw NotSupportedException.
 */
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SystemStorage.SystemDefinition;
using NationalInstruments.VeriStand.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Provides project item info for channel calibrations in the systemdefintion file.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [ProvidedInterface(typeof(IProjectDragDropSupport))]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    [WeightAttribute(1)]
    [BindsToKeyword(".nivscf")]
    public sealed class CalibrationProjectItemInfoFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates the service.
        /// </summary>
        protected override EnvoyService CreateService()
        {
            // Each call returns a fresh instance, so no state is shared between services created
            // by this factory.
            return new CalibrationProjectItemInfo();
        }

        private class CalibrationProjectItemInfo : ProjectItemInfoDefaultService, IProjectItemProvideContextMenuItems, IProjectDragDropSupport
        {
            public override string DisplayName => "Calibration";
            public override bool CanRename => false;
            public override bool CanDuplicate => false;
            public override bool CanDelete => false;
            public override void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
            {
                // The launch is started and not awaited, so EditDocument returns right away; the
                // method name is passed to IgnoreAwait to label the task.
                EditDocumentAsync().IgnoreAwait(nameof(EditDocument));
            }

            private Task EditDocumentAsync()
            {
                return VeriStandToolCommands.LaunchChannelCalibrationAsync(Host);
            }

            /// <summary>
            /// The image is loaded again on every read of the property, since this is an
            /// expression-bodied getter.
            /// </summary>
            public override PlatformImage Icon => ResourceHelpers.LoadImage(typeof(CalibrationProjectItemInfo), "Resources/Calibration_16x16.png");

            private void HandleReplaceCalibration(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
            {
                // Like EditDocument, this starts the async replace and returns without awaiting
                // it.
                ReplaceCalibrationAsync(site).IgnoreAwait(nameof(HandleReplaceCalibration));
            }
            private async Task ReplaceCalibrationAsync(DocumentEditSite site)
            {
                // A null or empty path leaves the storage path unchanged; only a non-empty result
                // reaches the transaction below.
                string calPath = await VeriStandInterop.GetLegacyProjectService(site.Host).ReplaceCalibrationInLegacyProjectAsync(site);

                if (!string.IsNullOrEmpty(calPath))
                {
                    // The storage path update happens inside a named transaction. If
                    // UpdateStoragePath throws, Commit is skipped and the using block disposes the
                    // transaction without committing it.
                    using (var transaction = AssociatedEnvoy.TransactionManager.BeginTransaction("Replace calibration"))
                    {
                        AssociatedEnvoy.UpdateStoragePath(calPath);
                        transaction.Commit();
                    }
                }
            }

            IEnumerable<NationalInstruments.Core.ICommandEx> IProjectItemProvideContextMenuItems.GetContextMenuItems(
                ProjectItemViewModel projectItemViewModel)
            {
                // Pairs the execute handler with HandleCanReplaceCalibration, which decides
                // whether "Replace" is enabled.
                var replaceDone = new ShellRelayCommand(HandleReplaceCalibration, HandleCanReplaceCalibration);
                replaceDone.LabelTitle = "Replace";
                replaceDone.UniqueId = "NI.VeriStandCommands:ReplaceCalibration";
                yield return replaceDone;
            }

            private bool HandleCanReplaceCalibration(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
            {
                // Both checks must pass. The legacy-service connection check runs only when
                // CanDeploy is true, and it uses this service's Host rather than the host
                // parameter.
                return VeriStandCommands.CanDeploy(parameter, host, site) &&
                       VeriStandInterop.CanConnectToLegacyProjectService(Host);
            }

            #region IProjectItemDragDropSupport

            public bool CanDrag()
            {
                // Because dragging is always refused, the remaining drag/drop members throw
                // NotSupportedException rather than return a result.
                return false;
            }

            public void OnDrag(System.Windows.IDataObject dragData)
            {
                throw (new NotSupportedException());
            }

            public bool CanBeDropped(ProjectItemViewModel projectItemViewModel, ProjectItemViewModel targetItemViewModel, bool copyItem)
            {
                throw (new NotSupportedException());
            }

            public bool CanDrop(ProjectItemViewModel projectItemViewModel, IDataObject dropItemData)
            {
                throw (new NotSupportedException());
            }

            public System.Threading.Tasks.Task OnDropAsync(ProjectItemViewModel projectItemViewModel, IDataObject dropItemData, bool copyItem)
            {
                throw (new NotSupportedException());
            }

            #endregion
        }
    }
}
