/*
 * Supplies the system definition palette's toolbar and right-click menu commands, and disables
 * commands that change the system definition while it cannot be edited. CreateApplicationContent
 * builds the toolbar only when the updated-toolbar feature toggle is on. CreateContextMenuContent
 * acts only when the clicked visual belongs to a selected palette item. It converts the selection
 * to BaseNodes, and a chain of Add* helpers then filters those nodes by type and adds weighted
 * commands between section separators. CanExecuteCommand checks each command's id against a static
 * set of ids that is built on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Controls;
using NationalInstruments.Design;
using NationalInstruments.Restricted;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.Tools.SystemDefinitionPalette;

namespace NationalInstruments.VeriStand.Design
{
    [ExportPushCommandContent, BindsToKeyword("ProjectOpen")]
    internal class SystemDefinitionPaletteCommandContentProvider : PushCommandContent
    {
        /// <summary>
        /// Weights order the context-menu entries. Each section separator takes a tenths value (.3,
        /// .4, .5, .6, .8), and that section's items follow in hundredths: Import .31 and Export
        /// .32 sit after the .3 separator. The New entries (.1 to .15) lead the menu and have no
        /// separator of their own.
        /// </summary>
        private const double WeightOfNewCommand = .1;
        private const double WeightOfNewAlias = .11;
        private const double WeightOfNewUserChannel = .12;
        private const double WeightOfNewUserChannels = .13;
        private const double WeightOfNewFolder = .15;
        private const double WeightOfImportExportSection = .3;
        private const double WeightOfImportAliases = .31;
        private const double WeightOfExportAliases = .32;
        private const double WeightOfLocateSection = .4;
        private const double WeightOfLocateInSystemExplorer = .41;
        private const double WeightOfShowInMappingDiagram = .42;
        private const double WeightOfCreateSection = .5;
        private const double WeightOfCreateAliases = .51;
        private const double WeightOfDeleteSection = .6;
        private const double WeightOfDelete = .61;
        private const double WeightOfDeleteUnlinked = .62;
        private const double WeightOfPropertiesSection = .8;
        private const double WeightOfProperties = .81;

        /// <summary>
        /// Static, so every provider instance shares one set. It stays null until the
        /// CommandsToDisableWhenSystemDefinitionIsLockedForEditing getter first runs.
        /// </summary>
        private static HashSet<string> _commandsToDisableWhenSystemDefinitionIsLockedForEditing;

        [Import]
        public ICompositionHost Host { get; set; }

        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            // The base content is added before the toggle check, so the inherited application
            // content stays even when the palette toolbar is off.
            base.CreateApplicationContent(context);

            // With the toggle off, the method returns here and adds no palette toolbar items.
            if (!Restricted.FeatureToggles.VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled)
            {
                return;
            }

            // Everything added inside this using block goes into the toolbar scope that the helper
            // opens. Disposing the scope ends it.
            using (SystemDefinitionPaletteToolBarContentBuilderHelper.AddSystemDefinitionToolBarContent(context))
            {
                // The left group holds expand/collapse, the Create New drop-down, and then import,
                // export, locate and delete.
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    context.Add(SystemDefinitionPaletteCommands.ExpandAll);
                    context.Add(SystemDefinitionPaletteCommands.CollapseAll);

                    // Separators split the Create New drop-down into plain creation, creation from
                    // the current selection, and folder creation.
                    using (context.AddGroup(SystemDefinitionPaletteCommands.CreateNew, DropDownButtonLayoutFactory.ForToolBar))
                    {
                        context.Add(SystemDefinitionPaletteCommands.CreateAlias);
                        context.Add(SystemDefinitionPaletteCommands.CreateUserChannel);
                        context.Add(SystemDefinitionPaletteCommands.CreateMultipleUserChannels);
                        context.Add(CommandHelpers.SeparatorItem);
                        context.Add(SystemDefinitionPaletteCommands.CreateAliasesFromSelection);
                        context.Add(CommandHelpers.SeparatorItem);
                        context.Add(SystemDefinitionPaletteCommands.CreateFolder);
                    }

                    // These toolbar entries are added without a parameter. The context-menu
                    // versions below attach the filtered selected nodes instead.
                    context.Add(SystemDefinitionPaletteCommands.ImportAliases);
                    context.Add(SystemDefinitionPaletteCommands.ExportAliases);
                    context.Add(SystemDefinitionPaletteCommands.LocateNodeInSystemExplorer);
                    context.Add(SystemDefinitionPaletteCommands.Delete);
                }

                using (context.AddGroup(ShellToolBar.RightGroupCommand))
                {
                    context.Add(SystemDefinitionPaletteCommands.Properties);
                    // Every filter entry reuses the one SetFilter command and differs only in its
                    // fixed English label and its PaletteFilter parameter. Separators set apart
                    // None, then All items, then the per-category filters.
                    using (context.AddGroup(SystemDefinitionPaletteCommands.Filter, SplitToggleButtonLayoutFactory.ForToolBar))
                    {
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("None")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.None));
                        context.Add(CommandHelpers.SeparatorItem);
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("All items")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.AllItems));
                        context.Add(CommandHelpers.SeparatorItem);
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("Aliases")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.Aliases));
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("Calculated channels")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.CalculatedChannels));
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("Model channels")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.ModelChannels));
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("Model parameters")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.ModelParameters));
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("System channels")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.SystemChannels));
                        context.Add(SystemDefinitionPaletteCommands.SetFilter
                                         .SetLabelTitle("User channels")
                                         .SetParameter(SystemDefinitionPaletteControl.PaletteFilter.UserChannels));
                    }
                }
            }
        }

        /// <summary>
        /// For an id in the lock set, the command is reported as disabled and marked handled
        /// whenever the host says the active system definition cannot be edited, and base is not
        /// consulted. Because of the short-circuiting &amp;&amp;, CanEditActiveSystemDefinition is
        /// called only for listed ids. All other commands, and listed ones while editing is
        /// allowed, fall through to base.
        /// </summary>
        public override bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            if (CommandsToDisableWhenSystemDefinitionIsLockedForEditing.Contains(command.UniqueId)
                && !editSite.Host.CanEditActiveSystemDefinition())
            {
                handled = true;
                return false;
            }

            return base.CanExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }

        /// <summary>
        /// The set lists the create, delete, import and mapping-focus commands. Export, locate,
        /// properties, expand/collapse and filter are not in it, so this override never disables
        /// them when editing is locked.
        /// </summary>
        private HashSet<string> CommandsToDisableWhenSystemDefinitionIsLockedForEditing
        {
            get
            {
                if (_commandsToDisableWhenSystemDefinitionIsLockedForEditing == null)
                {
                    _commandsToDisableWhenSystemDefinitionIsLockedForEditing = new HashSet<string>()
                    {
                        SystemDefinitionPaletteCommands.Delete.UniqueId,
                        SystemDefinitionPaletteCommands.DeleteUnlinkedAliases.UniqueId,
                        SystemDefinitionPaletteCommands.CreateAliasesFromSelection.UniqueId,
                        SystemDefinitionPaletteCommands.CreateFolder.UniqueId,
                        SystemDefinitionPaletteCommands.CreateUserChannel.UniqueId,
                        SystemDefinitionPaletteCommands.CreateMultipleUserChannels.UniqueId,
                        SystemDefinitionPaletteCommands.CreateAlias.UniqueId,
                        SystemDefinitionPaletteCommands.ImportAliases.UniqueId,
                        MappingFocusManager.FocusCommand.UniqueId,
                        MappingFocusManager.SwitchFocusCommand.UniqueId,
                        MappingFocusManager.RemoveFocusCommand.UniqueId,
                    };
                }

                return _commandsToDisableWhenSystemDefinitionIsLockedForEditing;
            }
        }

        public override void CreateContextMenuContent(ICommandPresentationContext context, PlatformVisual sourceVisual)
        {
            base.CreateContextMenuContent(context, sourceVisual);
            // FindPaletteControl can yield null. Then paletteControl?.IsVisualForSelectedItem
            // gives null, which is not true, so the method returns. It also returns when the click
            // was on a visual that is not a selected item.
            SystemDefinitionPaletteControl paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(context.GetEditSite());
            if (paletteControl?.IsVisualForSelectedItem(sourceVisual) != true)
            {
                return;
            }

            // Select is deferred, so each helper that enumerates selectedBaseNodes runs
            // CreateBaseNodeFromSystemStorageNode over the selection again.
            var selectedBaseNodes = paletteControl.GetSelectedItems().Select(Utilities.CreateBaseNodeFromSystemStorageNode);
            // Each of these two helpers adds items only when exactly one node is selected and it
            // has that helper's container type (alias containers or user-channel containers).
            AddNewAliasContentCommands(context, selectedBaseNodes);
            AddNewUserChannelContentCommands(context, selectedBaseNodes);

            // The section separators are added unconditionally, even when the helpers that follow
            // add nothing.
            VeriStandToolCommands.AddSeparator(context, WeightOfImportExportSection);
            AddImportExportAliasCommands(context, selectedBaseNodes);

            VeriStandToolCommands.AddSeparator(context, WeightOfLocateSection);

            AddLocateCommands(context, selectedBaseNodes);

            VeriStandToolCommands.AddSeparator(context, WeightOfCreateSection);
            AddCreateAliasesFromSelectionCommand(context, selectedBaseNodes);

            VeriStandToolCommands.AddSeparator(context, WeightOfDeleteSection);
            AddDeleteCommand(context, selectedBaseNodes);
            AddDeleteUnlinkedAliasesCommand(context, selectedBaseNodes);

            VeriStandToolCommands.AddSeparator(context, WeightOfPropertiesSection);
            AddPropertiesCommand(context, selectedBaseNodes);
        }

        private void AddDeleteCommand(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Delete receives only the selected nodes whose type is allowed for delete. If none
            // qualify, the command is left out entirely.
            var nodesThatCanBeDeleted = selectedBaseNodes.Where(n => n.BaseNodeIsType(SystemDefinitionPaletteCommands.AllowedNodeTypesForDelete)).ToList();
            if (nodesThatCanBeDeleted.Count > 0)
            {
                context.Add(SystemDefinitionPaletteCommands.Delete
                    .SetParameter(nodesThatCanBeDeleted)
                    .SetWeight(WeightOfDelete));
            }
        }

        private void AddDeleteUnlinkedAliasesCommand(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            var nodesThatCanHaveUnlinkedAliasesDeleted = selectedBaseNodes
                .Where(n => n.BaseNodeIsType(SystemDefinitionPaletteCommands.AllowedNodeTypesForDeleteUnlinkedAliases)).ToList();
            if (nodesThatCanHaveUnlinkedAliasesDeleted.Count > 0)
            {
                // The parameter joins the qualifying nodes with every selected Alias. Example: a
                // qualifying node F plus aliases A1 and A2 gives [F, A1, A2]. If no selected node
                // qualifies, the command is not added at all, even when aliases are selected.
                var selectedNodesAndAliases = nodesThatCanHaveUnlinkedAliasesDeleted.Concat(selectedBaseNodes.OfType<Alias>());
                context.Add(SystemDefinitionPaletteCommands.DeleteUnlinkedAliases
                    .SetParameter(selectedNodesAndAliases)
                    .SetWeight(WeightOfDeleteUnlinked));
            }
        }

        private void AddCreateAliasesFromSelectionCommand(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Which nodes are valid is decided by SystemDefinitionPaletteCommands. The label,
            // however, is tested on the full selection, not on validNodes. One IChannel alone gets
            // the singular label, while one channel plus an invalid node gets the plural label
            // even if only one node is valid.
            var validNodes = SystemDefinitionPaletteCommands.FilterSelectionForValidCreateAliasesFromSelection(selectedBaseNodes).ToList();
            if (validNodes.Count > 0)
            {
                string label = selectedBaseNodes.HasExactly(1) && selectedBaseNodes.Single() is IChannel ?
                               LocalizedStrings.SystemDefinitionPalette_ContextMenu_CreateAliasFromSelection :
                               LocalizedStrings.SystemDefinitionPalette_ContextMenu_CreateAliasesFromSelection;
                context.Add(SystemDefinitionPaletteCommands.CreateAliasesFromSelection
                    .SetParameter(validNodes)
                    .SetLabelTitle(label)
                    .SetWeight(WeightOfCreateAliases));
            }
        }

        private void AddNewAliasContentCommands(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Zero or several selected nodes add nothing, because creating an alias needs one
            // parent container.
            if (!selectedBaseNodes.HasExactly(1))
            {
                return;
            }

            Type[] validImportParents = { typeof(AliasFolder), typeof(Aliases) };
            var selectedNode = selectedBaseNodes.Single();
            if (selectedNode.BaseNodeIsType(validImportParents))
            {
                // CreateNew at weight .1 heads the entries, followed by alias (.11) and, through
                // AddCreateFolderCommand, the folder (.15).
                context.Add(SystemDefinitionPaletteCommands.CreateNew.SetWeight(WeightOfNewCommand));
                context.Add(SystemDefinitionPaletteCommands.CreateAlias.SetParameter(selectedNode).SetWeight(WeightOfNewAlias));
                AddCreateFolderCommand(context, selectedNode);
            }
        }

        private void AddImportExportAliasCommands(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Import needs an alias container as its target. Export below also accepts individual
            // Alias nodes.
            Type[] validImportParents = { typeof(AliasFolder), typeof(Aliases) };
            var validImportSelection = selectedBaseNodes.Where(n => n.BaseNodeIsType(validImportParents)).ToList();
            if (validImportSelection.Count > 0)
            {
                context.Add(SystemDefinitionPaletteCommands.ImportAliases.SetParameter(validImportSelection).SetWeight(WeightOfImportAliases));
            }

            // Append returns a new sequence and leaves validImportParents unchanged. The result is
            // three accepted types.
            var validExportTypes = validImportParents.Append(typeof(Alias));
            var validExportSelection = selectedBaseNodes.Where(n => n.BaseNodeIsType(validExportTypes)).ToList();
            if (validExportSelection.Count > 0)
            {
                // The singular label is used only when the export selection is exactly one Alias.
                // A single folder or the Aliases root still gets the plural label.
                string label = validExportSelection.HasExactly(1) && validExportSelection.Single() is Alias ?
                               LocalizedStrings.SystemDefinitionCommands_ExportAliasMenuLabel :
                               LocalizedStrings.SystemDefinitionCommands_ExportAliasesMenuLabel;
                context.Add(SystemDefinitionPaletteCommands.ExportAliases
                    .SetParameter(validExportSelection)
                    .SetLabelTitle(label)
                    .SetWeight(WeightOfExportAliases));
            }
        }

        private void AddNewUserChannelContentCommands(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // As with aliases, user-channel creation is offered only for a single selected
            // container.
            if (!selectedBaseNodes.HasExactly(1))
            {
                return;
            }

            // These are the user-channel container types. The same CreateNew header weight (.1) is
            // reused, followed by .12, .13 and the folder at .15.
            Type[] validImportParents = { typeof(UserChannelsFolder), typeof(UserChannels) };
            var selectedNode = selectedBaseNodes.Single();
            if (selectedNode.BaseNodeIsType(validImportParents))
            {
                context.Add(SystemDefinitionPaletteCommands.CreateNew.SetWeight(WeightOfNewCommand));
                context.Add(SystemDefinitionPaletteCommands.CreateUserChannel.SetParameter(selectedNode).SetWeight(WeightOfNewUserChannel));
                context.Add(SystemDefinitionPaletteCommands.CreateMultipleUserChannels.SetParameter(selectedNode).SetWeight(WeightOfNewUserChannels));
                AddCreateFolderCommand(context, selectedNode);
            }
        }

        private void AddPropertiesCommand(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Properties is added on every palette context menu, and selectedBaseNodes is not read
            // here.
            context.Add(SystemDefinitionPaletteCommands.Properties.SetWeight(WeightOfProperties));
        }

        private void AddCreateFolderCommand(ICommandPresentationContext context, BaseNode parentBaseNode)
        {
            var createFolderCommand = SystemDefinitionPaletteCommands.CreateFolder
                .SetParameter(parentBaseNode)
                .SetWeight(WeightOfNewFolder);

            // A separator tied to the folder command is added just before it. This sets folder
            // creation apart from the other New entries that share the .1x weights.
            context.Add(createFolderCommand.CreateAdjacentSeparator(false));
            context.Add(createFolderCommand);
        }

        private void AddLocateCommands(ICommandPresentationContext context, IEnumerable<BaseNode> selectedBaseNodes)
        {
            // Locate applies to one node only, so multiple selections skip this section's items
            // while its separator remains.
            if (!selectedBaseNodes.HasExactly(1))
            {
                return;
            }

            var selectedNode = selectedBaseNodes.Single();
            context.Add(SystemDefinitionPaletteCommands.LocateNodeInSystemExplorer.SetParameter(selectedNode).SetWeight(WeightOfLocateInSystemExplorer));
            // Show in mapping diagram is offered only for channel nodes, and it is added without a
            // parameter, unlike Locate.
            if (selectedNode is IChannel)
            {
                context.Add(SystemDefinitionPaletteCommands.ShowInMappingDiagram.SetWeight(WeightOfShowInMappingDiagram));
            }
        }
    }
}
