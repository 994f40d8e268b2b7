/*
 * Acts as the view model for one target's channel mapping document. It presents a split editor
 * with the mapping diagram in the first row and the channel table in the second. It answers and
 * runs document commands: editing the target name, IP address and operating system, restarting the
 * engine, renaming the owning system definition, and removing broken items and information in one
 * transaction. A static set of command IDs is disabled whenever the definition reports that the
 * system definition cannot be edited. Engine connection callbacks are forwarded to the diagram
 * edit control on the dispatcher. The channel table's collapsed flag is persisted on the envoy and
 * kept in step with the table row's height through a property listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp.View;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Internal;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Design;
using static NationalInstruments.Design.WiringTool;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PlatformFramework;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

using LocalizedStrings = NationalInstruments.VeriStand.Resources.LocalizedStrings;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// A ViewModel for the TargetDefinition element, representing a full target mapping.
    /// </summary>
    public class TargetDefinitionDocument : DefinitionDocument, IDataEngineStateChangeObserver, IProvideOverlayHelp
    {
        /// <summary>
        /// Also serves as the collapsed marker: the row-height handler treats a table row whose
        /// height equals this value exactly as collapsed, and collapsing sets the row to it.
        /// </summary>
        internal const double MinimumChannelTableHeight = 22.0; // Just enough room for the table headers
        /// <summary>
        /// Because it equals the minimum, the table row starts at the height that the row-height
        /// handler reads as collapsed.
        /// </summary>
        internal const double DefaultChannelTableHeight = 22.0; // Just enough room for the table headers
        /// <summary>
        /// Used only as the starting value of the saved height, so expanding the table before it
        /// was ever collapsed gives it 250 units.
        /// </summary>
        internal const double DefaultExpandedChannelTableHeight = 250.0;

        /// <summary>
        /// Restored by RestoreChannelTable and overwritten by each CollapseChannelTable. For
        /// example, a 300-unit row that is collapsed stores 300 here and drops to 22; expanding it
        /// sets it back to 300.
        /// </summary>
        private double _savedChannelTableHeight = DefaultExpandedChannelTableHeight;
        /// <summary>
        /// Created on the first read of IsChannelTableCollapsed that finds a table row, and
        /// subscribed to HandleRowHeightChanged at that time.
        /// </summary>
        private DependencyPropertyListener _listener;
        /// <summary>
        /// Static, so one set is shared by every target document; it is filled on first access by
        /// the property below.
        /// </summary>
        private static HashSet<string> _commandsToDisableWhenSystemDefinitionIsLockedForEditing;

        /// <inheritdoc />
        protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
        {
            // Diagram and table infos are hidden from the selector and are yielded both as
            // children of the split and on their own.
            var diagramInfo = new TargetDefinitionDocumentEditorInfo(this)
            {
                ShowInSelector = false
            };

            var tableInfo = new ChannelMappingTableEditorInfo(this)
            {
                ShowInSelector = false
            };

            var splitInfo = new SplitEditControlInfo(
                "NI.VeriStand:ChannelMappingSplitView",
                this,
                null,
                null,
                diagramInfo,
                tableInfo)
            {
                ShowOrientationSelector = false,
                ShowInSelector = false,
                ShowActiveCue = false
            };

            // Row 1 holds tableInfo, the second child after diagramInfo, so the table row is never
            // smaller than its header height.
            splitInfo.SetMinimumRowHeight(1, MinimumChannelTableHeight);
            splitInfo.SetInitialRowHeight(1, DefaultChannelTableHeight);

            // The split is yielded before its two parts; all three stay out of the editor
            // selector.
            yield return splitInfo;
            yield return diagramInfo;
            yield return tableInfo;
        }

        /// <summary>
        /// Gets the Definition that holds information for this document.
        /// </summary>
        public new TargetDefinition Definition => (TargetDefinition) base.Definition;

        /// <summary>
        /// Set from outside this class and may be null; callers guard it with ?. or a null check
        /// before using it.
        /// </summary>
        internal SystemDefinitionDocument SystemDefinitionDocument { get; set; }

        /// <inheritdoc />
        public override void InitializeToEnvoy(Envoy envoy)
        {
            base.InitializeToEnvoy(envoy);
            // Registers this document for engine status callbacks, so the On*Async methods below
            // are invoked; the base initialization runs first.
            Host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);
        }

        /// <inheritdoc />
        public override string DocumentName => Definition.TargetName;

        /// <summary>
        ///     Determines whether the document can be duplicated as tab.
        /// </summary>
        /// <returns>
        ///    <c>true</c> if the document can be duplicated as tab; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanDuplicateTab()
        {
            return false;
        }

        /// <summary>
        /// The <see cref="TargetDefinitionDocumentEditControl" /> assigned to the DataContext of this ViewModel.
        /// </summary>
        public TargetDefinitionDocumentEditControl TargetEditControl => 
            Editors.OfType<TargetDefinitionDocumentEditControl>().FirstOrDefault();

        /// <inheritdoc />
        protected override void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
            base.CreateCommandContentForDocument(context);
            // Adds the owning system definition's toolbar content, skipped when no system
            // definition document is attached.
            SystemDefinitionDocument?.CreateToolBarContent(context);
            using (context.AddConfigurationPaneContent())
            {
                // The operating system, IP address and restart commands appear together in the
                // configuration pane's behavior group.
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    context.Add(OperatingSystemCommand);
                    context.Add(IPAddressCommand);
                    context.Add(RestartVeriStandEngineCommand);
                }
            }
        }

        /// <summary>
        /// Gets the commands to disable when the System Definition is locked for editing.
        /// The set is created lazily on first use.
        /// </summary>
        private HashSet<string> CommandsToDisableWhenSystemDefinitionIsLockedForEditing => _commandsToDisableWhenSystemDefinitionIsLockedForEditing ?? 
                                                                                      (_commandsToDisableWhenSystemDefinitionIsLockedForEditing = 
                                                                                          new HashSet<string>
                                                                                          {
                                                                                              DocumentCommands.EditDocumentNameCommand.UniqueId,
                                                                                              DocumentCommands.ShowSelectionPropertiesCommand.UniqueId,
                                                                                              MappingDiagramNodeViewModel.TerminalLayoutStrategyGroupCommand.UniqueId,
                                                                                              MappingDiagramNodeViewModel.AutoMapCommand.UniqueId,
                                                                                              SimulationViewModel.ReloadModelCommand.UniqueId,
                                                                                              SimulationViewModel.ReplaceModelCommand.UniqueId,
                                                                                              SystemDefinitionDocument.RemoveBrokenItemsAndInformationCommandUniqueId,
                                                                                              OperatingSystemCommand.UniqueId,
                                                                                              IPAddressCommand.UniqueId,
                                                                                              VeriStandCommands.ShowTerminalsCommand.UniqueId,
                                                                                              VeriStandCommands.HideTerminalCommand.UniqueId,
                                                                                              VeriStandCommands.RenameTerminalCommand.UniqueId,
                                                                                              VeriStandCommands.SwitchTerminalSideCommand.UniqueId,
                                                                                              VeriStandCommands.ExpandTerminalCommand.UniqueId,
                                                                                              VeriStandCommands.ImportMappingsCommand.UniqueId,
                                                                                              VeriStandCommands.MinimizeNodesCommand.UniqueId,
                                                                                              VeriStandCommands.RemoveAllBrokenTerminalsCommand.UniqueId,
                                                                                              VeriStandCommands.RemoveBrokenTerminalCommand.UniqueId,
                                                                                              RemoveBrokenWiresCommand.UniqueId
                                                                                          });

        /// <inheritdoc />
        public override bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter,
            DocumentEditSite editSite, ref bool handled)
        {
            // Fills the name box with the target name but does not return, so the lock check below
            // can still disable the command.
            if (CommandHelpers.AreEqual(command, DocumentCommands.EditDocumentNameCommand))
            {
                handled = true;
                TextCommandParameter.SetText((ICommandParameter)commandParameter, DocumentName);
            }

            // For a node no longer connected to the system definition, the label text shows its
            // instance name while the command reports that it cannot run; connected nodes fall
            // through.
            if (CommandHelpers.AreEqual(command, NodeCommands.EditLabelNameCommand))
            {
                var mappingDiagramNode = ShellCommandHelpers.GetSelectedModels<MappingDiagramNode>(editSite.ActiveSelection)
                    .FirstOrDefault();
                
                if (mappingDiagramNode != null && !mappingDiagramNode.IsConnectedToSystemDefinition)
                {
                    handled = true;
                    TextCommandParameter.SetText((ICommandParameter)commandParameter, mappingDiagramNode.Documentation.InstanceName);
                    return false;
                }
            }

            // Replaces the type name shown for a selection of only wires or only wire comments
            // with the mapping-specific localized name.
            if (CommandHelpers.AreEqual(command, ElementViewModel.TypeNameCommand))
            {
                var typeToUpdatedDisplayType = new Dictionary<Type, string>
                {
                    { typeof(MappingDiagramWireViewModel), LocalizedStrings.MappingWire_Name },
                    { typeof(MappingDiagramWireCommentViewModel), LocalizedStrings.MappingWireComment_Name }
                };

                // Marked handled only when a replacement applies; otherwise the base class
                // produces the type name.
                handled = UpdateDisplayTypeIfNeeded(editSite.ActiveSelection, (ITextCommandParameter)commandParameter, typeToUpdatedDisplayType);
            }

            // Renaming acts on the owning system definition document and only when the feature
            // toggle is on.
            if (CommandHelpers.AreEqual(command, ShellCommands.DocumentRename) &&
                VeriStandFeatureToggles.IsRenameSystemDefinitionEnabled)
            {
                handled = true;
                return CanRenameDocument((ICommandParameter)commandParameter, editSite);
            }

            // Every ID in the lock set is disabled while the system definition cannot be edited.
            // This runs after the cases above, so a command that already set handled, such as the
            // name edit, still ends up disabled here.
            if (CommandsToDisableWhenSystemDefinitionIsLockedForEditing.Contains(command.UniqueId) && !Definition.CanEditSystemDefinition())
            {
                return false;
            }

            return base.CanExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }

        private bool UpdateDisplayTypeIfNeeded(IEnumerable<IViewModel> selection, ITextCommandParameter parameter, Dictionary<Type, string> typeToUpdatedDisplayType)
        {
            // Collects the distinct runtime types of the selected element view models. Two wires
            // give one type and get the wire name, not italicized. A wire plus a wire comment give
            // two types and return false.
            var selectedTypes = selection.OfType<ElementViewModel>().Select(v => v.GetType()).Distinct();
            if (selectedTypes.HasExactly(1) && typeToUpdatedDisplayType.TryGetValue(selectedTypes.Single(), out string updatedDisplayType))
            {
                parameter.Italicize = false;
                parameter.Text = updatedDisplayType;
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override void ExecuteCommand(ICommandEx command, object sender, object commandParameter,
            DocumentEditSite editSite, ref bool handled)
        {
            if (CommandHelpers.AreEqual(command, DocumentCommands.EditDocumentNameCommand))
            {
                // A name that is empty or only whitespace is ignored, and the command falls
                // through to the base class with handled unchanged.
                var name = TextCommandParameter.GetText((ICommandParameter)commandParameter);
                if (!string.IsNullOrEmpty(name.Trim()))
                {
                    handled = true;
                    // The rename is recorded as a single user transaction on the definition.
                    Definition.TransactionManager.TransactUser(
                        "Change target name",
                        () => { Definition.TargetName = name; });
                    return;
                }
            }

            if (CommandHelpers.AreEqual(command, ShellCommands.DocumentRename) &&
                VeriStandFeatureToggles.IsRenameSystemDefinitionEnabled)
            {
                handled = true;
                RenameDocument((ICommandParameter)commandParameter, editSite);
                return;
            }

            // Both the remove-broken-wires command and the system definition's remove-broken-items
            // command run the same cleanup.
            if (IsRemoveBrokenItemsAndInformationCommand(command))
            {
                handled = true;
                RemoveBrokenItemsAndInformation();
                return;
            }

            base.ExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }

        private static bool CanRenameDocument(ICommandParameter parameter, DocumentEditSite site)
        {
            // Resolves the document from the active edit site, not this instance. No target
            // document, or one without a system definition, makes rename unavailable.
            var systemDefinitionDocument = (site.ActiveDocument as TargetDefinitionDocument)?.SystemDefinitionDocument;
            if (systemDefinitionDocument == null)
            {
                return false;
            }

            // The menu label names the system definition, with underscores formatted for a menu
            // item.
            parameter.LabelTitle = string.Format(CultureInfo.CurrentCulture,
                PlatformFramework.Resources.LocalizedStrings.DocumentCommands_Rename,
                DocumentCommands.FormatUnderscoreStringForMenuItem(systemDefinitionDocument.DocumentName));
            var projectItemViewModel = systemDefinitionDocument.Envoy.GetProjectItemViewModel(site);

            // Enabled only when the project item view model exists and allows renaming.
            return projectItemViewModel != null && projectItemViewModel.CanRename;
        }

        private static void RenameDocument(ICommandParameter parameter, DocumentEditSite site)
        {
            // Relies on CanRenameDocument having returned true: the active document is cast
            // directly and its system definition is used without a null check.
            var systemDefinitionDocument = ((TargetDefinitionDocument)site.ActiveDocument).SystemDefinitionDocument;
            var originalName = systemDefinitionDocument.DocumentName;
            // The dialog is pre-filled with the current name; the name without its extension is
            // passed as the last argument.
            var dialog = new TwoButtonTextBoxDialog(string.Format(CultureInfo.CurrentCulture,
                    PlatformFramework.Resources.LocalizedStrings.DocumentRenameDialog_Title, originalName), PlatformFramework.Resources.LocalizedStrings.ShellCommands_DocumentRename_DocumentName, originalName,
                LongPath.GetFileNameWithoutExtension(originalName));
            // Only a confirmed dialog whose text differs ordinally from the old name triggers a
            // rename, so a case-only change counts. The async rename is started and not awaited.
            if (dialog.ShowDialog() == true && !StringComparer.Ordinal.Equals(dialog.Text, originalName))
                systemDefinitionDocument.Envoy.GetProjectItemViewModel(site).AskUserToConfirmAndPerformRenameOperationAsync(dialog.Text).IgnoreAwait();
        }

        private bool IsRemoveBrokenItemsAndInformationCommand(ICommandEx command)
        {
            // The first command is matched by command equality, the second by its unique ID alone.
            return CommandHelpers.AreEqual(command, RemoveBrokenWiresCommand) ||
                   command.UniqueId == SystemDefinitionDocument.RemoveBrokenItemsAndInformationCommandUniqueId;
        }

        private void RemoveBrokenItemsAndInformation()
        {
            // Every cleanup step runs inside one user transaction, committed only after the last
            // step.
            using (var transaction = Definition.TransactionManager.BeginTransaction(
                "Remove broken items and information", TransactionPurpose.User))
            {
                //Order matters: remove mapping nodes/terminals first
                var mappingGroups = Definition.RootDiagram.GetDescendantsBreadthFirst().OfType<MappingDiagramNode>().ToList();
                foreach (var node in mappingGroups)
                {
                    // A node no longer in the system definition is deleted whole. Otherwise each
                    // of its terminals is checked: removed terminals are dropped, and unwired
                    // bundles lose their removed channels.
                    if (!RemoveDeletedNode(node))
                    {
                        // Copied, because removing a terminal changes the node's terminal list
                        // during iteration.
                        var terminals = node.MappingTerminals.ToList();
                        foreach (var terminal in terminals)
                        {
                            if (!RemoveDeletedTerminal(terminal))
                            {
                                RemoveDeletedChannelsFromUnwiredBundledTerminal(terminal);
                            }
                        }
                    }
                }

                //Depends on nodes/terminals being up to date
                DisconnectNonWritableDestinationChannels();

                //Depends on DisconnectNonWritableDestinationChannels being completed
                CleanupPartiallyRemovedBundles();

                //Depends on nodes/nodeTerminals being up to date
                RemoveBrokenWiresAndRefreshConnections();

                //Clear out static information messages
                ClearAllInformationMessages();

                transaction.Commit();
            }
        }

        private bool RemoveDeletedNode(MappingDiagramNode node)
        {
            // Connected nodes are left alone and return false, so the caller goes on to inspect
            // their terminals.
            if (!node.IsConnectedToSystemDefinition)
            {
                foreach (MappingDiagramNodeTerminal terminal in node.MappingTerminals)
                {
                    // Each terminal's wire end is deleted before the node itself is deleted.
                    terminal.ConnectedWireTerminal?.Delete();
                }

                node.Delete();
                return true;
            }

            return false;
        }

        private bool RemoveDeletedTerminal(MappingDiagramNodeTerminal terminal)
        {
            if (terminal.IsRemovedContent)
            {
                //We can't remove an instance of a terminal from a node's ViewModel.TerminalViewModels list.
                //Deleting the terminal's connected wire (if any) will cause the terminal to
                //remove itself from the node's SourceModel.MappingDiagramNodeTerminals list, updating TerminalViewModels.
                terminal.ConnectedWireTerminal?.Delete();
                // Runs after the wire end is gone; returning true tells the caller not to prune
                // channels from this terminal.
                terminal.Node.RemoveTerminal(terminal);
                return true;
            }

            return false;
        }

        private void RemoveDeletedChannelsFromUnwiredBundledTerminal(MappingDiagramNodeTerminal terminal)
        {
            //Bundled terminals that are disconnected will not be removed above because some channels still exist,
            //however the individual channels that are removed messages still need to be removed.
            if (terminal.HasRemovedContent && terminal.ConnectedWire == null)
            {
                // For example, a bundle of three channels with one removed loses that channel's
                // wrapper. If only one channel remains, the terminal's name is reset to the
                // default.
                terminal.RemoveEmptyWrappers();

                var singleChannel = terminal.HasSingleChannel;
                if (singleChannel)
                {
                    terminal.SetNameToDefault();
                }
            }
        }

        private void RemoveBrokenWiresAndRefreshConnections()
        {
            // A wire counts as broken when it or any terminal it touches carries a message more
            // severe than Info.
            var brokenWires = Definition.RootDiagram.GetDescendantsBreadthFirst()
                .OfType<Wire>()
                .Where(HasWarningOrErrorOnWireOrTerminal)
                .ToList();

            // get all nodes on these wires
            var nodes = brokenWires.SelectMany(w => w.ConnectedWireables).ToHashSet().OfType<MappingDiagramNode>();

            // remove broken or dangling wires (corresponding to removed channels)
            foreach (var wire in brokenWires)
            {
                wire.Delete();
            }

            // Deleting broken wires can leave other wires with no output or with loose segments,
            // so those are tidied afterwards.
            RemoveDanglingWires();

            // refresh the node connections
            foreach (var node in nodes)
            {
                // Each node touched by a removed wire refreshes its connections once.
                node.RefreshConnections(false);
            }
        }

        private void RemoveDanglingWires()
        {
            foreach (var wire in Definition.RootDiagram.GetDescendantsBreadthFirst().OfType<Wire>())
            {
                // A wire that still reaches an output keeps its path and loses only dangling
                // segments; a wire with no output is deleted.
                if (wire.OutputTerminals.Any())
                {
                    wire.RemoveDanglingSegments();
                }
                else
                {
                    wire.Delete();
                }
            }
        }

        //Only wires (not their segments) have broken/warning messages; this method checks terminals too.
        private bool HasWarningOrErrorOnWireOrTerminal(Wire wire)
        {
            // Info messages never make a wire broken; any other severity on the wire or on a
            // connected terminal does.
            return wire.GetMessages()
                .Concat(wire.ConnectedWireableTerminals.SelectMany(t => t.GetMessages()))
                .Any(m => m.Severity != MessageSeverity.Info);
        }

        private void CleanupPartiallyRemovedBundles()
        {
            foreach (var wire in Definition.RootDiagram.GetDescendantsBreadthFirst().OfType<Wire>())
            {
                // If the wire was connected to a bundled node and not all of its channels were removed, clean up the terminal yield.
                if (wire.IsPartiallyRemovedBundle())
                {
                    wire.CleanupPartialBundle();
                }
            }
        }

        private void DisconnectNonWritableDestinationChannels()
        {
            foreach (var wire in Definition.RootDiagram.GetDescendantsBreadthFirst().OfType<Wire>())
            {
                // Pairs of channel and terminal for each destination channel on this wire that
                // cannot be written.
                var nonWritableChannels = WireChecker.GetNonWritableDestinationChannelsWithTerminals(wire).ToList();
                // The non-writable channels that are base nodes, gathered across the whole wire.
                var nonWritableNodes = nonWritableChannels.Select(r => r.channel).OfType<BaseNode>().ToHashSet();

                // Loop through each terminal because dragging a non-writable onto a writable should still map the writable.
                var nodeTerminals = nonWritableChannels.Select(r => r.term).ToHashSet();
                foreach (var nodeTerminal in nodeTerminals)
                {
                    // A single-channel terminal loses its wire branch. A bundle loses its branch
                    // when its base-node count equals the number of non-writable nodes found on
                    // the wire. Otherwise only those nodes are removed; for example, one of three
                    // leaves a two-channel bundle.
                    if (nodeTerminal.IsBundle)
                    {
                        // Lazily evaluated, so the filter runs when RemoveBaseNodes consumes it.
                        var nonWritableTerminalBaseNodes = nodeTerminal.BaseNodes.Where(b => nonWritableNodes.Contains(b));

                        if (nodeTerminal.BaseNodes.HasExactly(nonWritableNodes.Count))
                        {
                            nodeTerminal.RemoveConnectedWireBranch();
                        }
                        else
                        {
                            nodeTerminal.RemoveBaseNodes(nonWritableTerminalBaseNodes);
                            // A bundle reduced to one channel gets its default name back, as in
                            // the unwired-bundle cleanup.
                            if (nodeTerminal.HasSingleChannel)
                            {
                                nodeTerminal.SetNameToDefault();
                            }
                        }
                    }
                    else
                    {
                        nodeTerminal.RemoveConnectedWireBranch();
                    }
                }
            }
        }

        private void ClearAllInformationMessages()
        {
            // Runs last in the cleanup transaction, after all wires and terminals are settled.
            Definition.ClearAllInformationSettings();
        }

        private static bool CanExecuteRestartVeriStandEngineCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Available only when the active document is a target document whose target allows a
            // restart for this host.
            if (!(site.ActiveDocument is TargetDefinitionDocument targetDefinitionDocument))
            {
                return false;
            }

            var target = targetDefinitionDocument.Definition.Target;
            return target.CanRestartVeriStandEngine(host);
        }

        private static void ExecuteRestartVeriStandEngineCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Relies on the can-execute check: the active document is cast without a type test.
            var target = ((TargetDefinitionDocument)site.ActiveDocument).Definition.Target;
            target.RestartVeriStandEngine(host, site);
        }

        private static void ExecuteIPAddressCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Stores the text box contents as the IP address in a user transaction; the value is
            // not validated here.
            var target = (TargetDefinitionDocument) site.ActiveDocument;
            target.Definition.TransactionManager.TransactUser(
                "Change IP Address",
                () =>
                {
                    target.Definition.IPAddress = TextCommandParameter.GetText(parameter);
                });
        }

        private static bool CanExecuteIPAddressCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            if (!(site.ActiveDocument is TargetDefinitionDocument targetDefinitionDocument))
            {
                return false;
            }

            // Also pushes the current IP address into the text box. Editing is allowed only when
            // the target is not the local engine.
            TextCommandParameter.SetText(parameter, targetDefinitionDocument.Definition.IPAddress);
            return !VeriStandInterop.IsLocalEngine(targetDefinitionDocument.Definition.Target);
        }

        private static void ExecuteOSCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var target = (TargetDefinitionDocument)site.ActiveDocument;
            // The chosen value is the enum member placed in the choice by GenerateChoices.
            var os = (TargetOperatingSystem)((ChoiceCommandParameter)parameter).Chosen;

            target.Definition.TransactionManager.TransactUser("Change OS type", () =>
            {
                target.Definition.OperatingSystem = os.ToString();

                // Choosing Windows also sets the IP address to localhost within the same
                // transaction.
                if (os == TargetOperatingSystem.Windows)
                {
                    target.Definition.IPAddress = "localhost";
                }
            });
        }

        private static bool CanExecuteOSCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            if (!(site.ActiveDocument is TargetDefinitionDocument targetDefinitionDocument))
            {
                return false;
            }

            var parameter2 = (IChoiceCommandParameter) parameter;
            var targetOperatingSystem = targetDefinitionDocument.Definition.OperatingSystem;
            // VxWorks is offered only when the target already uses it. For example, a Linux
            // target's list omits VxWorks, so it cannot be switched to VxWorks.
            if (targetOperatingSystem == TargetOperatingSystem.VxWorks.ToString())
            {
                parameter2.Choices = GenerateChoices<TargetOperatingSystem>();
            }
            else
            {
                parameter2.Choices = GenerateChoices<TargetOperatingSystem>().Where(choice => (TargetOperatingSystem) choice.Value != TargetOperatingSystem.VxWorks);
            }
            // The stored string is parsed back into the enum, matching the ToString form written
            // by ExecuteOSCommand. A string that matches no member makes Enum.Parse throw.
            parameter2.Chosen = Enum.Parse(typeof(TargetOperatingSystem), targetOperatingSystem);
            return true;
        }

        private static ChoiceCommandParameterChoice[] GenerateChoices<T>()
        {
            // One choice per enum value in Enum.GetValues order, each with no image and a
            // localized label.
            return Enum.GetValues(typeof(T))
                .Cast<T>()
                .Select(choice => new ChoiceCommandParameterChoice(choice, PlatformImage.NullImage, choice.GetLocalizedEnumString()))
                .ToArray();
        }

        /// <inheritdoc />
        /// <remarks>
        /// This method is called by a background thread and should not access Host.DocumentEditSite or its related properties.
        /// Any UI operations should be marshaled back to the main thread.
        /// </remarks>
        public Task OnConnectingAsync() => Task.CompletedTask;

        /// <inheritdoc />
        public Task OnConnectedAsync()
        {
            // The callback may arrive off the UI thread, so the edit control is notified through
            // the dispatcher. The returned task completes without waiting for that update.
            Host.Dispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                TargetEditControl?.OnConnected();
            }, nameof(OnConnectedAsync));

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnDisconnectingAsync() => Task.CompletedTask;

        /// <inheritdoc />
        public Task OnDisconnectedAsync()
        {
            // Mirrors the connect path; a document without a diagram edit control does nothing.
            Host.Dispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                TargetEditControl?.OnDisconnected();
            }, nameof(OnDisconnectedAsync));

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnStartAsync() => Task.CompletedTask;

        /// <inheritdoc />
        public Task OnShutdownAsync() => Task.CompletedTask;

        /// <inheritdoc/>
        public IEnumerable<DocumentOverlayHelpContent> GetOverlayHelpContent()
        {
            // A single overlay help entry that targets the document host.
            return new List<DocumentOverlayHelpContent>
            {
                new DocumentOverlayHelpContent(OverlayHelpProviderVisualId.DocumentHost,
                    "NI.OverlayHelp:ChannelMappingDocument", LocalizedStrings.OverlayHelpTargetDefinitionDocument_DescriptionTitle)
            };
        }

        /// <inheritdoc />
        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            // A target name change refreshes command parameters, so the name shown by the name
            // commands is current.
            if (propertyName == nameof(TargetDefinition.TargetName))
            {
                EditSite?.RefreshCommandContent(RefreshCommandOption.ParameterModified);
            }
        }

        /// <summary>
        /// The command instances are static and shared; their handlers find the document through
        /// the edit site's active document.
        /// </summary>
        public static readonly ICommandEx RestartVeriStandEngineCommand = new ShellRelayCommand(ExecuteRestartVeriStandEngineCommand, CanExecuteRestartVeriStandEngineCommand)
        {
            LabelTitle = LocalizedStrings.TargetCommands_RestartEngine_CommandLabel,
            UniqueId = "http://www.ni.com/VeriStand.Target:RestartEngine",
            UIType = "button"
        };

        /// <summary>
        /// Shown as a text box; its can-execute handler fills it with the current address.
        /// </summary>
        public static readonly ICommandEx IPAddressCommand = new ShellRelayCommand(ExecuteIPAddressCommand, CanExecuteIPAddressCommand)
        {
            LabelTitle = "IP address",
            UniqueId = "http://www.ni.com/VeriStand.Target:IPAddress",
            UIType = "textBox"
        };

        /// <summary>
        /// Shown as a combo box whose choices are rebuilt by CanExecuteOSCommand.
        /// </summary>
        public static readonly ICommandEx OperatingSystemCommand = new ShellRelayCommand(ExecuteOSCommand, CanExecuteOSCommand)
        {
            LabelTitle = "Operating system",
            UniqueId = "http://www.ni.com/VeriStand.Target:OperatingSystem",
            UIType = "comboBox"
        };

        /// <summary>
        /// The <see cref="SplitEditControl"/> assigned to the DataContext of this ViewModel.
        /// </summary>
        public SplitEditControl SplitEditControl => Editors.OfType<SplitEditControl>().FirstOrDefault();

        /// <summary>
        /// Determines if the channel mapping table should be collapsed.
        /// </summary>
        public bool IsChannelTableCollapsed
        {
            get
            {
                // The persisted flag is read from the envoy on every access. The getter also
                // attaches the height listener once and forces the row back to the minimum height
                // while the flag says collapsed.
                bool isCollapsed = Envoy.GetChannelMappingTableCollapsedSetting();
                RowDefinition row = GetChannelTableRowDefinition();

                if (row != null)
                {
                    // The listener is attached only once per document, on the first read that
                    // finds a table row.
                    if (_listener == null)
                    {
                        _listener = new DependencyPropertyListener(row, RowDefinition.HeightProperty);
                        _listener.Changed += HandleRowHeightChanged;
                    }

                    // Keep the row height up to date if the channel table row is collapsed.
                    // We need to keep this row in the target document sized correctly because it is stored in the split edit control.
                    if (isCollapsed && (row.Height.Value != MinimumChannelTableHeight))
                    {
                        row.Height = new GridLength(MinimumChannelTableHeight);
                    }
                }

                return isCollapsed;
            }

            set
            {
                // Compared through the getter, so the setter does nothing and raises no
                // notification when the value is unchanged.
                if (IsChannelTableCollapsed != value)
                {
                    // Persisting first means the height handler, which reads the stored flag,
                    // already agrees with the row height set next.
                    Envoy.SetChannelMappingTableCollapsedSetting(value);

                    if (value)
                    {
                        CollapseChannelTable();
                    }
                    else
                    {
                        RestoreChannelTable();
                    }

                    NotifyPropertyChanged(nameof(IsChannelTableCollapsed));
                }
            }
        }

        /// <summary>
        /// Keeps the flag in step when the user drags the splitter. A row of exactly 22 units is
        /// collapsed, while 23 is expanded. The saved height is not updated here, so a later expand
        /// through the property restores the height stored at the last collapse.
        /// </summary>
        private void HandleRowHeightChanged(object sender, DependencyPropertyListenerChangedEventArgs e)
        {
            RowDefinition row = GetChannelTableRowDefinition();

            if (row != null)
            {
                bool isCollapsed = row.Height.Value == MinimumChannelTableHeight;

                if (IsChannelTableCollapsed != isCollapsed)
                {
                    Envoy.SetChannelMappingTableCollapsedSetting(isCollapsed);
                    NotifyPropertyChanged(nameof(IsChannelTableCollapsed)); 
                }
            }
        }

        private void CollapseChannelTable()
        {
            RowDefinition row = GetChannelTableRowDefinition();

            if (row != null)
            {
                // Remembers the expanded height before shrinking, so RestoreChannelTable can
                // return to it.
                _savedChannelTableHeight = row.Height.Value;
                row.Height = new GridLength(MinimumChannelTableHeight); //Minimum for mouse hover interaction.
            }
        }

        private void RestoreChannelTable()
        {
            RowDefinition row = GetChannelTableRowDefinition();

            if (row != null)
            {
                // Without a prior collapse this is the 250-unit default.
                row.Height = new GridLength(_savedChannelTableHeight);
            }
        }

        internal RowDefinition GetChannelTableRowDefinition()
        {
            // We know that the ChannelMappingSplitView contains its grid as its content, and the rows are defined in the proper order.
            // However, if the ChannelMappingSplitView gets changed in the future to include the layout/grid, this code will need to change.
            var grid = (Grid)SplitEditControl?.Content;
            // The table is the last grid row; null when the split control or its grid is absent,
            // and every caller skips its work in that case.
            return grid?.RowDefinitions.LastOrDefault();
        }
    }
}
