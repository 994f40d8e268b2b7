/*
 * Supplies project-item behaviour for files bound to the ".vi" keyword. CreateService hands each
 * caller a new nested service, which opens the file with an external editor, shows a fixed icon,
 * turns off duplication and adds two context menu commands. Run starts the VI at the envoy's file
 * path without waiting for it. The toggle flips the envoy's service flag and resets the command
 * list, so the menu label is rebuilt to match the new flag.
 */
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Envoy for classic VI files within a VeriStand Project
    /// </summary>
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    [BindsToKeyword(".vi")]
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    public sealed class ClassicVIProjectItemInfoFactory : EnvoyServiceFactory
    {
        /// <inheritdoc />
        protected override EnvoyService CreateService()
        {
            return new ClassicVIProjectItemInfo();
        }

        #region ClassicVIProjectItemInfo
        class ClassicVIProjectItemInfo : ProjectItemInfoDefaultService, IProjectItemProvideContextMenuItems
        {
            public override bool CanDuplicate => false;

            /// <inheritdoc />
            public override void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
            {
                ProjectExplorerUtilities.OpenExternalFileForEdit(projectItemViewModel, AssociatedEnvoy.GetFilePath());
            }

            public override PlatformImage Icon => ResourceHelpers.LoadImage(typeof(ClassicVIProjectItemInfo), @"Resources/VIProjectItem_16x16.png");

            private void HandleRun(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
            {
                var filepath = AssociatedEnvoy.GetFilePath();
                // IgnoreAwait lets the handler return at once; the task's outcome is never
                // observed here.
                VeriStandToolCommands.RunClassicVIAndBringToFrontAsync(host, filepath).IgnoreAwait();
            }

            private void HandleToggleService(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
            {
                var wasService = AssociatedEnvoy.GetIsService();
                AssociatedEnvoy.TransactSetIsService(!wasService);
                // The toggle label is read from GetIsService only while the menu items are
                // enumerated, so without this reset the menu would keep showing the label for the
                // old state.
                site.RefreshCommandContent(RefreshCommandOption.ResetCommandList);
            }

            /// <summary>
            /// Items are produced by an iterator, so each enumeration creates new command objects
            /// and reads the current service flag.
            /// </summary>
            IEnumerable<ICommandEx> IProjectItemProvideContextMenuItems.GetContextMenuItems(ProjectItemViewModel projectItemViewModel)
            {
                yield return new ShellRelayCommand(HandleRun)
                {
                    LabelTitle = "Run",
                    UniqueId = "NI.VeriStandCommands:RunClassicVI"
                };
                // For example, when GetIsService is true the label reads "Disable running on
                // Deploy", and after toggling it reads "Run on Deploy".
                yield return new ShellRelayCommand(HandleToggleService)
                {
                    LabelTitle = AssociatedEnvoy.GetIsService() ? "Disable running on Deploy" : "Run on Deploy",
                    UniqueId = "NI.VeriStandCommands:ToggleService"
                };
            }
        }
        #endregion
    }
}
