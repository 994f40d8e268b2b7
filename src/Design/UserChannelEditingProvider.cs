using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.Design;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Composed as push command content for the ProjectOpen keyword, and carries metadata naming
    /// the EditUserChannels feature toggle.
    /// </summary>
    [ExportPushCommandContent]
    [BindsToKeyword("ProjectOpen")]
    [PartMetadata("RequiredFeatureToggle", "VeriStand.FeatureToggle.EditUserChannels")]
    internal class UserChannelCommandContentProvider : PushCommandContent
    {
        #region Methods

        /// <inheritdoc />
        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            // Here be code that subscribes to the SelectionChanged event of SystemDefinitionPaletteControl.
            // For more info, see method documentation below.
            RegisterSystemDiagramPaletteSelectionChangedHandler(context);
        }

        /// <summary>
        /// <para>The system definition file editor's palette control has data templates for each system definition node
        /// type that have some additional functionality. (For example, context menus with features that are unique to that
        /// kind of node.)</para>
        /// 
        /// <para>We need to unsubscribe and resubscribe to the SelectionChanged event of the Palette control, because all the new commands
        /// that we create in the CreateCommandContentForElement method only get added to the UI when the selection changes.
        /// If we didn't do this, users would have to reselect the item to see the new commands.</para>
        /// </summary>
        private void RegisterSystemDiagramPaletteSelectionChangedHandler(ICommandPresentationContext context)
        {
            // Without an open system definition tool window there is no palette to hook, and this
            // method returns without subscribing.
            DocumentEditSite editSite = context.GetEditSite();
            SystemDefinitionPaletteControl paletteControl = GetPaletteControl(editSite);
            if (paletteControl == null)
            {
                return;
            }
            // Removing first keeps exactly one handler attached however often application content
            // is rebuilt; removing a handler that was never added does nothing.
            paletteControl.SelectionChanged -= OnSelectionChanged;
            paletteControl.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Handles the selection change of the palette control.
        /// </summary>
        /// <param name="sender">Palette control involved in the selection change event</param>
        /// <param name="e">Contains the selection change data</param>
        private void OnSelectionChanged(object sender, SystemDefinitionTreeSelectionChangedEventArgs e)
        {
            // Visibility of custom menu items is evaluated based on the SelectionChanged event.
            // In this method, the standard SelectionGroupChanged routed event is raised so that the
            // command bars are updated accordingly.
            var documentEditSite = DocumentEditSite.GetEditSite(sender as SystemDefinitionPaletteControl);
            // Select is deferred, so the palette view models are only created when a consumer of
            // the routed event enumerates the selection.
            var selection = e.SelectedItems.Select(n => n.CreatePaletteConfigurationViewModel(documentEditSite?.Host));

            // Raise routed event, forcing the UI to update command bars.
            var args = new SelectionGroupChangedEventArgs(documentEditSite.ActiveDocumentEditor, selection);
            // With no active document editor, no event is raised and the command bars keep their
            // previous content.
            documentEditSite.ActiveDocumentEditor?.RaiseEvent(args);
        }

        /// <inheritdoc/>
        public override void CreateCommandContentForElement(ICommandPresentationContext context)
        {
            base.CreateCommandContentForElement(context);
            // Only palette element view models count; any other selected items are ignored.
            var selection = ((ICommandVisualFactoryContext)context).Selection.OfType<SystemDefinitionPaletteElementViewModel>();
            if (!selection.Any())
            {
                return;
            }

            // Name and Description appear for every palette selection, but Units and DefaultValue
            // only when at least one selected element's model has a ChannelType node type.
            var first = selection.FirstOrDefault(vm => vm.Model?.BaseNodeType is ChannelType);
            using (context.AddConfigurationPaneHeaderContent())
            {
                context.Add(UserChannelCommands.Name, TextBoxFactory.ForConfigurationPane);
                context.Add(UserChannelCommands.Description, new TextBoxFactory() { Height = 70 });
                if (first != null)
                {
                    context.Add(UserChannelCommands.Units, TextBoxFactory.ForConfigurationPane);
                    context.Add(UserChannelCommands.DefaultValue, TextBoxFactory.ForConfigurationPane);
                }
            }
        }

        /// <inheritdoc/>
        public override void CreateContextMenuContent(ICommandPresentationContext context, PlatformVisual sourceVisual)
        {
            base.CreateContextMenuContent(context, sourceVisual);
            var editSite = DocumentEditSite.GetEditSite(sourceVisual);
            var paletteControl = GetPaletteControl(editSite);
            if (paletteControl == null)
            {
                return;
            }

            // Palette items are resolved back to system definition nodes by ID, and ToList keeps
            // the Count check and the later OfType passes from resolving the IDs again.
            var selectedItems = paletteControl.GetSelectedItems().Select(type => NodeIDUtil.IDToBaseNode(type.ID)).ToList();
            var selectedFolders = selectedItems.OfType<UserChannelsFolder>();
            var selectedChannels = selectedItems.OfType<UserChannel>();
            var singleSelectedCollection = selectedItems.OfType<UserChannels>().FirstOrDefault();
            // The create commands need a single target section, so they are offered only for a
            // one-item selection; Delete below accepts any number.
            if (selectedItems.Count == 1)
            {
                // The collection node wins over a folder, and Create Folder is offered only when
                // the collection or a folder itself is selected.
                var section = singleSelectedCollection?.BaseNodeType ?? selectedFolders.FirstOrDefault()?.BaseNodeType;
                if (section != null)
                {
                    context.Add(UserChannelCommands.CreateFolder.SetParameter(section));
                }

                // For a selected channel, a new channel goes into that channel's parent, whether
                // that is a folder or the collection.
                if (section == null && selectedChannels.Any())
                {
                    selectedChannels.FirstOrDefault().GetParent(out var parent);
                    section = parent.BaseNodeType;
                }

                // For any other node, look for a UserChannels node among the direct (flat)
                // children of the owning target, or of the only target when the selection is at
                // the root.
                if (section == null)
                {
                    var owningTarget = GetOwningOrSingleTarget(selectedItems.Single());
                    section = owningTarget?.BaseNodeType.GetNodeChildren(true, TraversalMode.Flat)
                        .Select(bnt => NodeIDUtil.IDToBaseNode(bnt.ID))
                        .FirstOrDefault(bn => bn is UserChannels)?.BaseNodeType;
                }

                if (section != null)
                {
                    context.Add(UserChannelCommands.CreateUserChannel.SetParameter(section));
                }
            }

            // Folders and channels may be deleted together; the parameter lists all folders first,
            // then all channels.
            if (selectedFolders.Any() || selectedChannels.Any())
            {
                var deletableItems = selectedFolders.Select(f => f.BaseNodeType)
                    .Concat(selectedChannels.Select(c => c.BaseNodeType));
                context.Add(UserChannelCommands.Delete.SetParameter(deletableItems));
            }
        }

        /// <summary>
        /// Returns the palette control found within the current tool collection which owns the document editor view model.  
        /// When there is no view model, this method returns null.
        /// </summary>
        private SystemDefinitionPaletteControl GetPaletteControl(DocumentEditSite editSite) => editSite?.FindToolWindow(VeriStandGlobalConstants.VeriStandSystemDefinitionWindowId).AsFrameworkElement as SystemDefinitionPaletteControl;

        /// <summary>
        /// Gets the given node or an ancestor target node. If no target is found, will try to find a root with one target.
        /// </summary>
        /// <param name="baseNode">Node to start the search from</param>
        /// <returns>Target node if found, otherwise nothing</returns>
        private Target GetOwningOrSingleTarget(BaseNode baseNode)
        {
            // Walks up until a Target or Root is reached, or until a node has no parent, in which
            // case the result is null.
            BaseNode currentNode = baseNode;
            while (!(currentNode is Target) && !(currentNode is Root))
            {
                var hasParent = currentNode.GetParent(out currentNode);
                if (!hasParent)
                {
                    break;
                }
            }

            // From the root, a target is chosen only when exactly one exists; with zero or several
            // targets the result is null.
            if (currentNode is Root root)
            {
                var targets = root.GetTargets().GetTargetList();
                if (targets.Count() == 1)
                {
                    currentNode = targets.Single();
                }
            }

            return currentNode as Target;
        }

        #endregion
    }
}
