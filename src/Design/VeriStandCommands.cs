/*
 * Defines a static set of shell commands for mapping diagrams, mapping import and export, new
 * sequence and stimulus profile files, deploy and undeploy, and a gateway status header, each
 * built as a relay command whose execute and can-execute handlers are private static methods
 * below. Most mapping handlers resolve the active document's RootDiagram, act on the selected
 * models or on every node or wire when nothing is selected, and wrap their edits in one
 * transaction that they commit. Deploy runs asynchronously: a license check, a save prompt for a
 * dirty system definition, showing the output window, then the interop deploy call. Extension
 * methods near the end add information, find-in-messages and channel selection groups to a command
 * presentation context, where a selection button and a node path display share one two-column grid
 * group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.LabVIEW.Design.Mapping.CommandUtilities;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.VeriStand.Tools;
namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Provides VeriStand menu command implementations to the LabVIEW shell.
    /// </summary>
    public static class VeriStandCommands
    {
        /// <summary>
        /// Gets the Operate shelf command.
        /// </summary>
        public static readonly ICommandEx OperateMenu = new RelayCommandEx(RelayCommandEx.HandleNoOp)
        {
            UniqueId = "MenuPathCommands.Operate", //Same as MenuPathCommands.Operate in LabVIEW.Designer.
            LabelTitle = "_Operate",
            Weight = 0.55,
        };

        /// <summary>
        /// Gets the command to find all terminals for the selected channels in the system definition palette.
        /// </summary>
        public static readonly ICommandEx ShowInSystemDefinitionPaletteCommand = new ShellRelayCommand(OnShowInSystemDefinitionPalette)
        {
            UniqueId = "NI.VeriStandCommands:ShowInSystemDefinitionPalette",
            LabelTitle = "Show in System Definition",
        };

        /// <summary>
        /// Gets the command that shows all terminals for the selected node.
        /// </summary>
        public static readonly ICommandEx ShowTerminalsCommand = new ShellRelayCommand(OnShowTerminals)
        {
            UniqueId = "NI.VeriStandCommands:ShowAllTerminals",
            LabelTitle = LocalizedStrings.MappingDiagram_ShowTerminals,
        };

        /// <summary>
        /// Gets the command that removes the specified mapping diagram terminal.
        /// </summary>
        public static readonly ICommandEx HideTerminalCommand = new ShellRelayCommand(OnHideTerminal, CanHideTerminal)
        {
            UniqueId = "NI.VeriStandCommands:RemoveTerminal",
            LabelTitle = LocalizedStrings.MappingDiagram_HideTerminal,
            Weight = HideTerminalWeight,
        };

        /// <summary>
        /// Gets a command that renames the specified mapping diagram terminal.
        /// </summary>
        public static readonly ICommandEx RenameTerminalCommand = new ShellRelayCommand(OnRenameTerminal, CanRenameTerminal)
        {
            UniqueId = "NI.VeriStandCommands:RenameTerminal",
            LabelTitle = LocalizedStrings.MappingDiagram_RenameTerminal,
            Weight = RenameTerminalWeight,
        };

        /// <summary>
        /// Gets a command that switches the terminal side on the specified mapping diagram terminal.
        /// </summary>
        public static readonly ICommandEx SwitchTerminalSideCommand = new ShellRelayCommand(OnSwitchTerminalSide)
        {
            UniqueId = "NI.VeriStandCommands:SwitchTerminalSide",
            LabelTitle = "Switch terminal side",
            Weight = SwitchTerminalSideWeight,
        };

        /// <summary>
        /// Gets a command that expands the specified mapping diagram mapping terminal.
        /// </summary>
        public static readonly ICommandEx ExpandTerminalCommand = new ShellRelayCommand(OnExpandTerminal, CanExpandTerminal)
        {
            UniqueId = "NI.VeriStandCommands:ExpandTerminal",
            LabelTitle = LocalizedStrings.MappingDiagram_ExpandBundle,
            Weight = ExpandTerminalWeight,
        };

        /// <summary>
        /// Gets a command that unbundles the specified wires.
        /// </summary>
        public static readonly ICommandEx UnbundleWiresCommand = new ShellRelayCommand(OnUnbundleWires)
        {
            UniqueId = "NI.VeriStandCommands:UnbundleWires",
            LabelTitle = "Unbundle mapping wires",
            PopupMenuParent = MenuPathCommands.RootMenu,
        };

        /// <summary>
        /// Gets a command that bundles the specified wires.
        /// </summary>
        public static readonly ICommandEx BundleWiresCommand = new ShellRelayCommand(OnBundleWires, CanBundleWires)
        {
            UniqueId = "NI.VeriStandCommands:BundleWires",
            LabelTitle = "Bundle mapping wires",
            PopupMenuParent = MenuPathCommands.RootMenu,
        };

        /// <summary>
        /// Gets a command that removes unmapped channels from a bundle.
        /// </summary>
        public static readonly ICommandEx RemoveUnmappedChannelsCommand = new ShellRelayCommand(OnRemoveUnmappedChannels, CanRemoveUnmappedChannels)
        {
            UniqueId = "NI.VeriStandCommands:RemovedUnmappedFromBundle",
            LabelTitle = LocalizedStrings.MappingDiagram_RemoveNumberUnmappedFromBundle,
            PopupMenuParent = MenuPathCommands.RootMenu
        };

        /// <summary>
        /// Gets the command that imports mappings found in a specified file to the active SDF.
        /// </summary>
        public static readonly ICommandEx ImportMappingsCommand = new ShellRelayCommand(OnImportMappings, CanImportMappings)
        {
            UniqueId = "NI.VeriStandCommands:ImportMappings",
            LabelTitle = "Import mappings",
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ImportMappings_16x16.png")
        };

        /// <summary>
        /// Gets the command to export the current mappings in SDF to a specified file.
        /// </summary>
        public static readonly ICommandEx ExportMappingsCommand = new ShellRelayCommand(OnExportMappings, CanExportMappings)
        {
            UniqueId = "NI.VeriStandCommands:ExportMappings",
            LabelTitle = "Export mappings",
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ExportMappings_16x16.png")
        };

        /// <summary>
        /// Gets the command that creates a new real-time sequence and opens it in the RT sequence editor.
        /// </summary>
        public static readonly ICommandEx CreateNewRealTimeSequenceCommand = new ShellRelayCommand(CreateNewRealTimeSequence, DisableCanExecuteForLobby)
        {
            UniqueId = "NI.VeriStandCommands:CreateNewRealTimeSequence",
            LabelTitle = "_Real-Time Sequence",
            MenuParent = MenuPathCommands.FileNewMenu,
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/RealTime_16x16.png")
        };

        /// <summary>
        /// Gets the command that creates a new stimulus profile and opens it in the stimulus profile editor.
        /// </summary>
        public static readonly ICommandEx CreateNewStimulusProfileCommand = new ShellRelayCommand(CreateNewStimulusProfile, DisableCanExecuteForLobby)
        {
            UniqueId = "NI.VeriStandCommands:CreateNewStimulusProfile",
            LabelTitle = "_Stimulus Profile",
            MenuParent = MenuPathCommands.FileNewMenu,
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Stimulus_16x16.png")
        };

        /// <summary>
        /// Gets a command that hides unused terminals on selected mapping diagram nodes or all nodes if none are selected.
        /// </summary>
        public static readonly ICommandEx MinimizeNodesCommand = new ShellRelayCommand(OnMinimizeNodes, CanMinimizeNodes)
        {
            UniqueId = "NI.VeriStandCommands:MinimizeListView",
            LabelTitle = LocalizedStrings.MappingDiagram_HideUnusedTerminals,
        };

        /// <summary>
        /// Gets the command that removes the selected mapping diagram nodes that have broken terminals on the system definition side.
        /// </summary>
        public static readonly ICommandEx RemoveBrokenTerminalCommand = new ShellRelayCommand(OnHideTerminal, CanHideTerminal)
        {
            UniqueId = "NI.VeriStandCommands:RemoveTerminal",
            LabelTitle = LocalizedStrings.MappingDiagram_RemoveBrokenTerminal,
            Weight = RemoveBrokenTerminalWeight,
        };

        /// <summary>
        /// Gets a command that removes all terminals that have broken channel mappings in a mapping diagram.
        /// </summary>
        public static readonly ICommandEx RemoveAllBrokenTerminalsCommand = new ShellRelayCommand(OnRemoveAllBrokenTerminals, CanRemoveAllBrokenTerminals)
        {
            UniqueId = "NI.VeriStandCommands:HideRemovedTerminals",
            LabelTitle = LocalizedStrings.MappingDiagram_RemoveAllBrokenTerminals,
            Weight = RemoveAllBrokenTerminalsWeight,
        };

        /// <summary>
        /// Gets the command to display the gateway status in the mapping editor.
        /// </summary>
        public static readonly ICommandEx GatewayStatusHeaderCommand = new ShellRelayCommand(null, CanExecuteGatewayStatus)
        {
            UniqueId = "NI.VeriStandCommands:GatewayStatus",
            Weight = TopShelfCommandsSeparatorWeight,
        };

        /// <summary>
        /// Gets the command that deploys the current project to the active system definition.
        /// </summary>
        public static readonly ICommandEx DeployCommand = new ShellRelayCommand(OnDeploy, CanDeploy)
        {
            UniqueId = "NI.VeriStandCommands:Deploy",
            LabelTitle = "_Deploy",
            MenuParent = OperateMenu,
            Shortcut = new ShellKeyGesture(Key.F6)
        };

        /// <summary>
        /// Gets the command that undeploys the current project from the active system definition.
        /// </summary>
        public static readonly ICommandEx UndeployCommand = new ShellRelayCommand(
            OnUndeploy, CanUndeploy)
        {
            UniqueId = "NI.VeriStandCommands:Undeploy",
            LabelTitle = "_Undeploy",
            MenuParent = OperateMenu,
            Shortcut = new ShellKeyGesture(Key.F7)
        };

        /// <summary>
        /// Gets the command that edits the system definition mapping diagram.
        /// </summary>
        public static readonly ICommandEx EditMappingDiagramCommand = new ShellRelayCommand(OnEditMappingDiagram)
        {
            UniqueId = "NI.VeriStandCommands:EditMappingDiagram",
            LabelTitle = "Mapping Diagram",
            Weight = ProjectExplorerCommands.OpenWeight + 0.00001, // Just after the regular Open command
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/System-Mappings.png")
        };

        /// <summary>
        /// Gets the command that edits the system definition in the System Explorer.
        /// </summary>
        public static readonly ICommandEx EditSystemDefinitionCommand = new ShellRelayCommand(OnEditSystemDefinition, CanEditSystemDefinition)
        {
            UniqueId = "NI.VeriStandCommands:EditSystemDefinition",
            LabelTitle = "System Explorer",
            MenuParent = MenuPathCommands.ViewMenu,
            Weight = ProjectExplorerCommands.OpenWeight + 0.00001, // Just after the regular Open command
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/SystemExplorer_16.png")
        };

        /// <summary>
        /// Gets the command that removes the information for selected elements in a mapping diagram.
        /// </summary>
        public static readonly ICommandEx RemoveSelectedInformationCommand = new ShellSelectionRelayCommand(OnRemoveSelectedInformation, CanRemoveSelectedInformation)
        {
            UniqueId = "NI.VeriStandCommands:RemoveInformation",
            LabelTitle = "Remove information",
            Weight = RemoveSelectedInformationWeight
        };

        /// <summary>
        /// Gets a command that removes all information from a map diagram.
        /// </summary>
        public static readonly ICommandEx RemoveAllInformationCommand = new ShellRelayCommand(OnRemoveAllInformation, CanRemoveAllInformation)
        {
            UniqueId = "NI.VeriStandCommands:RemoveAllInformation",
            LabelTitle = "Remove all information",
            UIType = "button",
        };

        /// <summary>
        /// Gets a command that locates the source model element in the errors and warnings page.
        /// </summary>
        public static readonly ICommandEx FindInErrorsAndWarningsCommand = new ShellSelectionRelayCommand(OnExecuteFindInErrorsAndWarnings)
        {
            UniqueId = "NI.VeriStandCommands:FindInErrorsAndWarnings",
            LabelTitle = "Find in Errors and Warnings",
            MultipleSelectionBehavior = MultipleSelectionSupport.SelectWhenItemOrAnyItemsInParentSelected,
            Weight = FindInErrorsAndWarningsWeight
        };

        // These weights have precedence over the difference in weights because MenuPathCommands require a different minimum weight difference for picking the best equivalent command
        private const double RemoveSelectedInformationWeight = 0.01;
        private const double RemoveBrokenTerminalWeight = 0.02;
        private const double RemoveAllBrokenTerminalsWeight = 0.03;
        private const double FindInErrorsAndWarningsWeight = 0.04;
        /// <summary>
        /// AddSeparatorForAddedOrRemovedContent also uses this weight, so the separator it adds
        /// lands after the four commands weighted 0.01 to 0.04, in the same slot as the gateway
        /// status header.
        /// </summary>
        private const double TopShelfCommandsSeparatorWeight = 0.05;

        /// <summary>
        /// Terminal commands use their own ladder from 0.01 to 0.04, giving the order expand, hide,
        /// rename, then switch side.
        /// </summary>
        private const double ExpandTerminalWeight = 0.01;
        private const double HideTerminalWeight = 0.02;
        private const double RenameTerminalWeight = 0.03;
        
        private const double SwitchTerminalSideWeight = 0.04;

        /// <summary>
        /// Resolves one system definition node path and selects it in the palette. A selected
        /// terminal wins: its first base node's path is used and the node becomes the terminal's
        /// owner, so if that path is null or empty the owner node's base node path is the fallback.
        /// A plain node selection goes straight to the fallback, and when neither yields a path the
        /// palette is not activated.
        /// </summary>
        private static void OnShowInSystemDefinitionPalette(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var terminal = parameter.QueryService<MappingDiagramNodeTerminal>().FirstOrDefault();
            var node = parameter.QueryService<MappingDiagramNode>().FirstOrDefault();
            // Selection could be from the mapping editor or the grid view.
            string nodePath = null;
            if (terminal != null)
            {
                // grab the first one if multiple chains could be found.
                nodePath = terminal.BaseNodes.FirstOrDefault()?.NodePath;
                // Taking the terminal's owner here lets the fallback below use a node even when no
                // node was selected directly.
                node = terminal.Node;
            }
            if (string.IsNullOrEmpty(nodePath))
            {
                nodePath = node?.BaseNode?.NodePath;
            }

            if (!string.IsNullOrEmpty(nodePath))
            {
                // Activate returns the palette control for the site, and only this one path is
                // selected in it.
                SystemDefinitionPaletteControl.Activate(site).SelectNodes(new[] { nodePath });
            }
        }

        #region Terminal Commands

        /// <summary>
        /// Shows terminals on the selected mapping nodes, or on every node of the root diagram when
        /// the selection holds none; all nodes change inside one transaction that is committed once
        /// at the end.
        /// </summary>
        private static void OnShowTerminals(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
                return;

            var nodes = GetSelectedNodes(site);
            // An empty selection means the command applies to the whole diagram, the same scope
            // rule used by the minimize and broken-terminal commands.
            if (!nodes.Any())
            {
                nodes = GetAllNodes(rootDiagram);
            }

            using (var t = rootDiagram.TransactionManager.BeginTransaction("Show Terminals"))
            {
                foreach (var node in nodes)
                {
                    node.ShowTerminals();
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Returns null when the active document is not a DefinitionDocument or has no definition;
        /// otherwise the first RootDiagram met in breadth-first order from the definition, so the
        /// shallowest one is chosen.
        /// </summary>
        private static RootDiagram GetRootDiagram(DocumentEditSite site)
        {
            var document = site.ActiveDocument as DefinitionDocument;
            if (document == null)
                return null;

            var definition = document.Definition;
            return definition?.GetSelfAndDescendantsBreadthFirst(e => !(e is RootDiagram))
                .OfType<RootDiagram>().FirstOrDefault();
        }

        /// <summary>
        /// Only MappingDiagramNode models in the active selection are returned; the list is
        /// materialized so callers can test it with Any and then replace it.
        /// </summary>
        internal static List<MappingDiagramNode> GetSelectedNodes(DocumentEditSite site)
        {
            return site.ActiveSelection.GetSelectedModels<MappingDiagramNode>().ToList();
        }

        /// <summary>
        /// Collects every MappingDiagramNode beneath the root diagram in breadth-first order.
        /// </summary>
        private static List<MappingDiagramNode> GetAllNodes(RootDiagram rootDiagram)
        {
            return rootDiagram.GetDescendantsBreadthFirst().OfType<MappingDiagramNode>().ToList();
        }

        /// <summary>
        /// Hiding is allowed for a terminal with no connected wire, or for one marked as removed
        /// content even if a wire is still attached; HideTerminal deletes that wire end first in
        /// the second case. Example: a connected terminal that is not removed content gives false.
        /// </summary>
        private static bool CanHideTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var terminal = parameter.QueryService<MappingDiagramNodeTerminal>().First();
            return terminal.ConnectedWire == null || terminal.IsRemovedContent;
        }

        private static void OnHideTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            HideTerminal(parameter.QueryService<MappingDiagramNodeTerminal>().First());
        }

        /// <summary>
        /// Removes the terminal from its node in one transaction. For removed content the connected
        /// wire terminal is deleted before the terminal itself, so both changes are committed
        /// together.
        /// </summary>
        internal static void HideTerminal(MappingDiagramNodeTerminal terminal)
        {
            using (var t = terminal.TransactionManager.BeginTransaction("Hide terminal"))
            {
                if (terminal.IsRemovedContent)
                {
                    terminal.ConnectedWireTerminal?.Delete();
                }
                terminal.Node.RemoveTerminal(terminal);
                t.Commit();
            }
        }

        /// <summary>
        /// Renaming is offered only for terminals not marked as removed content.
        /// </summary>
        private static bool CanRenameTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            MappingDiagramNodeTerminalViewModel terminal = parameter.QueryService<MappingDiagramNodeTerminalViewModel>().First();
            return !terminal.Terminal.IsRemovedContent;
        }

        /// <summary>
        /// Shows the rename dialog modally over the site window; only an accepted dialog leads to a
        /// rename. A rename that the node refuses is reported as an error message through
        /// LogHelper, using the terminal's menu descriptor in both title and text.
        /// </summary>
        private static void OnRenameTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            MappingDiagramNodeTerminalViewModel terminal = parameter.QueryService<MappingDiagramNodeTerminalViewModel>().First();
            TerminalRenameDialog dialog = new TerminalRenameDialog(terminal);
            dialog.ShowModal(site.RootVisual.Window);
            // DialogResult is a nullable bool, so it is compared with true; a dialog closed
            // without accepting gives false or null and skips the rename.
            if (dialog.DialogResult == true && !RenameTerminal(terminal.Terminal, dialog.Text))
            {
                string descriptor = terminal.ParentViewModel.GetTerminalMenuItemDescriptor(terminal);
                LogHelper.LogUserMessage(host, new DebugMessage(descriptor + " name change", DebugMessageSeverity.Error, descriptor + " name change failed"));
            }
        }

        /// <summary>
        /// Returns what the node's RenameTerminal reported. The transaction is committed whether or
        /// not the rename succeeded.
        /// </summary>
        internal static bool RenameTerminal(MappingDiagramNodeTerminal terminal, string newName)
        {
            bool renamed = false;
            using (var t = terminal.TransactionManager.BeginTransaction("Rename terminal"))
            {
                renamed = terminal.Node.RenameTerminal(terminal, newName);
                t.Commit();
            }
            return renamed;
        }

        /// <summary>
        /// Flips the terminal side of the first terminal in the parameter inside a committed
        /// transaction.
        /// </summary>
        private static void OnSwitchTerminalSide(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            MappingDiagramNodeTerminal terminal = parameter.QueryService<MappingDiagramNodeTerminal>().First();
            using(var t = terminal.TransactionManager.BeginTransaction("Set terminal side"))
            {
                terminal.SwitchTerminalSide();
                t.Commit();
            }
        }

        /// <summary>
        /// Expands the terminal in its own committed transaction; CanExpandTerminal gates the
        /// command on the terminal's own CanExpandTerminal flag.
        /// </summary>
        private static void OnExpandTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            MappingDiagramNodeTerminal terminal = parameter.QueryService<MappingDiagramNodeTerminal>().First();
            using (var t = terminal.TransactionManager.BeginTransaction("Expand terminal"))
            {
                terminal.ExpandTerminal();
                t.Commit();
            }
        }

        private static bool CanExpandTerminal(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            MappingDiagramNodeTerminal terminal = parameter.QueryService<MappingDiagramNodeTerminal>().First();
            return terminal.CanExpandTerminal;
        }

        /// <summary>
        /// Finds the root diagram the same way GetRootDiagram does, then unbundles the selected
        /// wires or, with no wire selected, every wire in the diagram.
        /// </summary>
        private static void OnUnbundleWires(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var document = site.ActiveDocument as DefinitionDocument;
            var rootDiagram = document?.Definition.GetSelfAndDescendantsBreadthFirst(e => !(e is RootDiagram))
                .OfType<RootDiagram>().FirstOrDefault();
            if (rootDiagram == null)
                return;

            var wires = site.ActiveSelection.GetSelectedModels<Wire>().ToList();
            if (!wires.Any())
            {
                wires = rootDiagram.GetDescendantsBreadthFirst().OfType<Wire>().ToList();
            }

            // A transaction is begun only when there is at least one wire to change.
            if (wires.Any())
            {
                using (var t = rootDiagram.TransactionManager.BeginTransaction("Unbundle"))
                {
                    wires.ForEach(w => w.UnbundleCable());
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Bundling is offered when WireBundler finds at least one group of bundleable wires in the
        /// selected wires; with nothing selected the list is empty.
        /// </summary>
        private static bool CanBundleWires(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            List<Wire> wires = site.ActiveSelection.GetSelectedModels<Wire>().ToList();
            WireBundler bundler = new WireBundler();
            return bundler.GetBundleableWireGroups(wires).Any();
        }

        /// <summary>
        /// Bundle returns the resulting wires; the first one is used to find its view model with
        /// the given options, and nothing further happens when bundling produced none.
        /// </summary>
        private static void OnBundleWires(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var wire = site.ActiveSelection.GetSelectedModels<Wire>().ToList().Bundle().FirstOrDefault();
            if (wire != null)
            {
                FindViewModelOptions options = new FindViewModelOptions(true, true, false);
                site.FindViewModelForModelElement(wire, options);
            }
        }

        /// <summary>
        /// Offered when every selected wire is a partially removed bundle. LINQ All returns true
        /// for an empty list, so an empty wire selection also yields true.
        /// </summary>
        private static bool CanRemoveUnmappedChannels(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            List<Wire> wires = site.ActiveSelection.GetSelectedModels<Wire>().ToList();
            return wires.All(wire => wire.IsPartiallyRemovedBundle());
        }

        /// <summary>
        /// Cleans each selected wire's partial bundle inside one transaction on the root diagram,
        /// returning early when no root diagram is open.
        /// </summary>
        private static void OnRemoveUnmappedChannels(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            RootDiagram rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
            {
                return;
            }

            List<Wire> wires = site.ActiveSelection.GetSelectedModels<Wire>().ToList();

            using (var t = rootDiagram.TransactionManager.BeginTransaction("Remove unmapped channels from bundle"))
            {
                foreach (Wire wire in wires)
                {
                    wire.CleanupPartialBundle();
                }
                t.Commit();
            }

        }

        /// <summary>
        /// Import and export both depend on GetSystemDefinitionFromEditSite, so they are enabled
        /// only when a system definition can be found from the active document or from the host.
        /// </summary>
        private static bool CanImportMappings(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSystemDefinitionFromEditSite(site) != null;
        }

        /// <summary>
        /// The open dialog requires an existing .txt file; the system definition is looked up again
        /// after the dialog closes.
        /// </summary>
        private static void OnImportMappings(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = "Import Mappings",
                CheckFileExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt"
            };

            if (fileDialog.ShowDialog() == true)
            {
                SystemDefinition systemDefinition = GetSystemDefinitionFromEditSite(site);
                ImportMappings(host, systemDefinition, fileDialog.FileName);
            }
        }

        /// <summary>
        /// Reads mappings from the file into the first target definition, then applies the valid
        /// ones to every target definition of the active project. Results whose source or
        /// destination cannot be resolved go to the invalid list; if any exist the user is asked
        /// whether to continue with the valid ones only, and a refusal returns before Commit, so
        /// the transaction is disposed uncommitted.
        /// </summary>
        internal static void ImportMappings(ICompositionHost host, SystemDefinition systemDefinition, string fileName)
        {
            List<TargetDefinition> targetDefinitions = host.GetActiveProject().FindTargetDefinitionEnvoys().Select(envoy => envoy.ReferenceDefinition as TargetDefinition).ToList();
            // The first target definition owns the transaction and receives the import; First
            // throws when the project has no target definition envoys.
            TargetDefinition targetDefinition = targetDefinitions.First();

            using (var t = targetDefinition.TransactionManager.BeginTransaction("Add imported mappings to SDF"))
            {
                IEnumerable<MappingImportResult> newMappings = systemDefinition.Root.ImportMappingsFromFile(fileName, targetDefinition);

                List<ChannelMappingConverter> validMappings;
                List<MappingImportResult> invalidMappings;
                ProcessImportedMappings(targetDefinitions, newMappings, out validMappings, out invalidMappings);

                if (invalidMappings.Any() && !DisplayImportErrorsAndPromptToImportValidMappingsOnly(invalidMappings.Count, validMappings.Count))
                {
                    return;
                }

                foreach (var target in targetDefinitions)
                {
                    // The results of applying the valid mappings to each target are turned into a
                    // set, so each item is passed once to
                    // UnbundleWiresWithSingleSourceOrDestinationChannel.
                    ChannelMappingConverter.UnbundleWiresWithSingleSourceOrDestinationChannel(ChannelMappingConverter.ApplyMappingsToTargetDefinition(target, validMappings).ToHashSet());
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Splits import results into converters and failures. A result is valid only when both its
        /// source and destination base nodes are set and each maps to a node in one of the target
        /// root diagrams; for example a result with a source but a null destination, or a
        /// destination found on no diagram, is added to invalidMappings unchanged.
        /// </summary>
        private static void ProcessImportedMappings(List<TargetDefinition> targetDefinitions, IEnumerable<MappingImportResult> newMappings, out List<ChannelMappingConverter> validMappings, out List<MappingImportResult> invalidMappings)
        {
            validMappings = new List<ChannelMappingConverter>();
            invalidMappings = new List<MappingImportResult>();
            foreach (MappingImportResult newMapping in newMappings)
            {
                MappingDiagramNode source = null, dest = null;
                if (newMapping.Source != null && newMapping.Destination != null)
                {
                    // Every target's root diagram is searched, and source and destination are
                    // looked up separately, so each may be found on a different target.
                    var diagrams = targetDefinitions.Select(t => t.RootDiagram);
                    source = diagrams.FindNodeForBaseNode(newMapping.Source);
                    dest = diagrams.FindNodeForBaseNode(newMapping.Destination);
                }

                if (source == null || dest == null)
                {
                    invalidMappings.Add(newMapping);
                }
                else
                {
                    // The mapping exists so change channel mapping to new content if needed.
                    var sourceConverter = GetBaseNodeConverterForImport(source, newMapping.Source);
                    var destConverter = GetBaseNodeConverterForImport(dest, newMapping.Destination);

                    validMappings.Add(new ChannelMappingConverter(sourceConverter, destConverter, WireConversionStrategy.SameParent));
                }
            }
        }

        /// <summary>
        /// Each converter is flagged with MarkNewContent before use, for both the source and the
        /// destination side of an imported mapping.
        /// </summary>
        private static BaseNodeConverter GetBaseNodeConverterForImport(MappingDiagramNode owner, BaseNode baseNode)
        {
            var converter = BaseNodeConverter.Create(owner, baseNode);
            converter.MarkNewContent = true;
            return converter;
        }

        /// <summary>
        /// Returns true only when the user chooses to continue. Example: 3 invalid and 5 valid
        /// gives "File contains 3 invalid mapping(s)." followed by "Continue with valid mappings?"
        /// and a confirm button labelled "Map 5"; with 0 valid the user only gets an OK box and the
        /// method returns false.
        /// </summary>
        private static bool DisplayImportErrorsAndPromptToImportValidMappingsOnly(int numberOfInvalidMappings, int numberOfValidMappings)
        {
            string message = string.Format("File contains {0} invalid mapping(s).", numberOfInvalidMappings);

            if (numberOfValidMappings == 0)
            {
                message += "\n\nNo valid mappings are available.";
                NIMessageBox.Show(message, "Import Channel Mappings", NIMessageBoxButton.OK);
                return false;
            }

            message += "\n\nContinue with valid mappings?";
            NIMessageBoxResult confirmation = NIMessageBox.Show(null, message, "Import Channel Mappings", NIMessageBoxButton.OKCancel, string.Empty, string.Empty, "Cancel", string.Format("Map {0}", numberOfValidMappings));
            // Any result except Cancel counts as consent to import the valid mappings.
            if (confirmation != (NIMessageBoxResult)MessageBoxResult.Cancel)
            {
                return true;
            }

            return false;
        }

        private static bool CanExportMappings(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSystemDefinitionFromEditSite(site) != null;
        }

        /// <summary>
        /// The system definition is read before the save dialog opens; a canceled dialog writes
        /// nothing.
        /// </summary>
        private static void OnExportMappings(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            SystemDefinition systemDefinition = GetSystemDefinitionFromEditSite(site);
            SaveFileDialog fileDialog = new SaveFileDialog()
            {
                Title = "Export Mappings",
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = ".txt",
                Filter = "TXT(.txt)|*.txt"
            };

            if (fileDialog.ShowDialog() == true)
            {
                systemDefinition.Root.ExportMappingsToFile(fileDialog.FileName);
            }
        }

        /// <summary>
        /// An active document without an envoy or without a system definition falls through to the
        /// host's active system definition; null means neither exists.
        /// </summary>
        private static SystemDefinition GetSystemDefinitionFromEditSite(DocumentEditSite site)
        {
            //Check the active document's system definition first, then fall back to the active system definition
            return site.ActiveDocument?.Envoy?.GetSystemDefinition() ?? site.Host.GetActiveSystemDefinition();
        }

        /// <summary>
        /// Keeps the new-file commands disabled while the launcher screen is visible.
        /// </summary>
        private static bool DisableCanExecuteForLobby(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return !site.IsLauncherVisible;
        }

        /// <summary>
        /// Invokes the file save dialog and creates a real-time sequence at the specified location.
        /// </summary>
        /// <param name="site">The document edit site for showing the File dialog.</param>
        private static void CreateNewRealTimeSequence(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // BrowseForNewFilePath returns an empty string on cancel, which CreateRealTimeSequence
            // treats as a no-op.
            string path = BrowseForNewFilePath(parameter, host, ".nivsseq", "Real-Time Sequence");
            CreateRealTimeSequence(host, path);
        }

        /// <summary>
        /// Saves a new RealTimeSequence to the path first, so the file exists before AddDocument
        /// registers it with the active project in a committed transaction; the editor is launched
        /// last through the interop run-time service.
        /// </summary>
        internal static void CreateRealTimeSequence(ICompositionHost host, string path)
        {
            if (string.IsNullOrEmpty(path)) { return; }

            RealTimeSequence realTimeSequence = new RealTimeSequence();
            realTimeSequence.SaveSequence(path);
            IDocumentManager documentManager = host.GetSharedExportedValue<IDocumentManager>();
            using (var t = documentManager.ActiveProject.TransactionManager.BeginTransaction("Adding new file"))
            {
                documentManager.AddDocument(path);
                t.Commit();
            }
            host.GetRunTimeService<IVeriStandInteropService>().LaunchStimulusProfileEditor(path);
        }

        /// <summary>
        /// Invokes the file save dialog and creates a stimulus profile at the specified location.
        /// </summary>
        /// <param name="site">The document edit site for showing the File dialog.</param>
        private static void CreateNewStimulusProfile(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            string path = BrowseForNewFilePath(parameter, host, ".nivsstimprof", "Stimulus Profile");
            CreateStimulusProfile(host, path);
        }

        /// <summary>
        /// Follows the same order as CreateRealTimeSequence with a new StimulusProfile: save the
        /// file, add it to the project in a transaction, then launch the editor on the path. Null
        /// or empty paths return at once.
        /// </summary>
        internal static void CreateStimulusProfile(ICompositionHost host, string path)
        {
            if (string.IsNullOrEmpty(path)) { return; }

            StimulusProfile stimulusProfile = new StimulusProfile();
            stimulusProfile.SaveStimulusProfile(path);
            IDocumentManager documentManager = host.GetSharedExportedValue<IDocumentManager>();
            using (var t = documentManager.ActiveProject.TransactionManager.BeginTransaction("Adding new file"))
            {
                documentManager.AddDocument(path);
                t.Commit();
            }
            host.GetRunTimeService<IVeriStandInteropService>().LaunchStimulusProfileEditor(path);
        }

        /// <summary>
        /// Starts in the folder of the project item the command was invoked on, else the directory
        /// of the active project's storage path; CreateDirectory makes sure the start folder
        /// exists. Returns the chosen file name, or an empty string when the dialog is closed
        /// without saving.
        /// </summary>
        private static string BrowseForNewFilePath(ICommandParameter parameter, ICompositionHost host, string extension, string fileTypeName)
        {
            // Set up the initial directory.
            // Priority: Current folder, then the project directory. 
            var initialDirectory = (parameter.Parameter as ProjectItemViewModel)?.FullPath ?? LongPath.GetDirectoryName(host.GetSharedExportedValue<IDocumentManager>().ActiveProjectStoragePath);
            LongPathDirectory.CreateDirectory(initialDirectory);

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = initialDirectory,
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = extension,
                Filter = StringUtilities.MakeFileNameFilter(fileTypeName, extension)
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Enabled when any node in scope, meaning the selected nodes or the whole diagram when
        /// none are selected, has at least one mapping terminal that is not connected. Example: two
        /// selected nodes whose terminals are all connected give false.
        /// </summary>
        private static bool CanMinimizeNodes(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
                return false;

            var nodes = GetSelectedNodes(site);
            if (!nodes.Any())
            {
                nodes = GetAllNodes(rootDiagram);
            }

            return nodes.Any(n => n.MappingTerminals.Any(t => !t.Connected));
        }

        /// <summary>
        /// Hides unused terminals on each node in scope within one transaction, using the same
        /// scope rule as CanMinimizeNodes so it acts on the nodes that enabled it.
        /// </summary>
        private static void OnMinimizeNodes(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
                return;

            var nodes = GetSelectedNodes(site);
            if (!nodes.Any())
            {
                nodes = GetAllNodes(rootDiagram);
            }

            using (var t = rootDiagram.TransactionManager.BeginTransaction("shrink nodes"))
            {
                foreach (var node in nodes)
                {
                    node.HideUnusedTerminals();
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Enabled when any mapping terminal of a node in scope reports
        /// IsRemovedContentOnValidNode; false when no root diagram is open.
        /// </summary>
        private static bool CanRemoveAllBrokenTerminals(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
                return false;

            var nodes = GetSelectedNodes(site);
            if (!nodes.Any())
            {
                nodes = GetAllNodes(rootDiagram);
            }

            return nodes.SelectMany(n => n.MappingTerminals).Any(t => t.IsRemovedContentOnValidNode);
        }

        /// <summary>
        /// Only nodes still connected to the system definition have their removed terminals hidden;
        /// other nodes in scope are skipped, and the transaction commits either way.
        /// </summary>
        private static void OnRemoveAllBrokenTerminals(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
                return;

            var nodes = GetSelectedNodes(site);
            if (!nodes.Any())
            {
                nodes = GetAllNodes(rootDiagram);
            }

            using (var t = rootDiagram.TransactionManager.BeginTransaction("Hide removed terminals"))
            {
                foreach (var node in nodes.Where(n => n.IsConnectedToSystemDefinition))
                {
                    node.HideRemovedTerminals();
                }
                t.Commit();
            }
        }

        #endregion

        #region Toolbar Commands

        /// <summary>
        /// Serves only to restyle the status header: each gateway state listed sets an icon and
        /// label on the parameter, a state not listed keeps the current ones, and a running gateway
        /// with a deploy mismatch overrides both with the error icon and "Deploy Mismatch". It
        /// returns true in every case, so the header stays enabled; its execute handler is null.
        /// </summary>
        private static bool CanExecuteGatewayStatus(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var runtimeServiceProvider = host.VeriStandRunTimeServiceProvider();
            switch(runtimeServiceProvider.GatewayState)
            {
                case GatewayState.ProjectMismatch:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/error_16x16.png");
                    parameter.LabelTitle = "Different project on gateway";
                    break;
                case GatewayState.Error:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/error_16x16.png");
                    parameter.LabelTitle = "Gateway Connection Error";
                    break;
                case GatewayState.Initializing:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Deploying_16x16.png");
                    parameter.LabelTitle = "Initializing";
                    break;
                case GatewayState.Idle:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Idle_16x16.png");
                    parameter.LabelTitle = "Idle";
                    break;
                case GatewayState.Deploying:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Deploying_16x16.png");
                    parameter.LabelTitle = "Deploying";
                    break;
                case GatewayState.Undeploying:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Deploying_16x16.png");
                    parameter.LabelTitle = "Undeploying";
                    break;
                case GatewayState.Connecting:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Deploying_16x16.png");
                    parameter.LabelTitle = "Connecting";
                    break;
                case GatewayState.Active:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Connected_16x16.png");
                    parameter.LabelTitle = "Connected";
                    break;
                case GatewayState.ActiveButDisconnected:
                    parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/Connected_16x16.png");
                    parameter.LabelTitle = "Deployed";
                    break;
            }

            // Checked after the switch so the mismatch label replaces any state label set above,
            // such as Connected.
            if (host.IsGatewayRunning() && runtimeServiceProvider.DeployMismatch)
            {
                parameter.SmallImageSource = VeriStandResourceKey.LoadImage("Resources/error_16x16.png");
                parameter.LabelTitle = "Deploy Mismatch";
            }

            return true;
        }

        /// <summary>
        /// Deploys the VeriStand project to the target. 
        /// </summary>
        private static void OnDeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The deploy task is not awaited; the command returns at once while the license check,
            // save prompt and deploy continue asynchronously.
            AsyncHelpers.IgnoreAwait(DeployWithLicenseCheckAsync(host, site));
        }

        /// <summary>
        /// Waits for gateway initialization before checking CanDeploy, so the gateway state it
        /// reads is the one left after that task completes; the parameter is null, so the keyboard
        /// shortcut rule in CanDeploy does not block this path.
        /// </summary>
        internal static async Task DeployWithLicenseCheckFromCommandLineAsync(ICompositionHost host)
        {
            var site = DocumentEditSite.GuessEditSite(host);
            await host.VeriStandRunTimeServiceProvider().InitializeGatewayTask;
            if (!CanDeploy(null, host, site))
            {
                return;
            }
            await DeployWithLicenseCheckAsync(host, site);
        }

        /// <summary>
        /// ShowErrorIfNotLicensedForDeployAsync returns true when it has blocked the deploy, so a
        /// true result ends here before any save prompt.
        /// </summary>
        private static async Task DeployWithLicenseCheckAsync(ICompositionHost host, DocumentEditSite site)
        {
            var deployResult = await ShowErrorIfNotLicensedForDeployAsync(host);
            if (deployResult)
            {
                return; // No need to deploy/save the document to late if the user doesn't have the license.
            }
            await DeployAsync(site);
        }

        /// <summary>
        /// Returns false, meaning deployment may go ahead, when every target is a local engine or
        /// the host holds the real-time deploy license. Otherwise it switches to the UI thread to
        /// show an error box, logs the missing license and returns true.
        /// </summary>
        internal static async Task<bool> ShowErrorIfNotLicensedForDeployAsync(ICompositionHost host)
        {
            var systemDefinition = host.GetActiveSystemDefinition();
            if (IsLocalDeployment(systemDefinition) || VeriStandLicenseHelpers.LicensedToDeployToRealTimeTarget(host))
            {
                return false; // We are OK to deploy if we are only dealing with local targets or we have the appropriate license to target them.
            }

            // The message box is a window and must be shown on the UI thread, and this method is
            // also reached from the command line deploy path.
            await host.ContinueOnUI("ShowErrorIfNotLicensedForDeployAsync");
            NIMessageBox.Show(LocalizedStrings.VeriStandCommands_DeployCommand_NotLicensed_Message,
                                      LocalizedStrings.VeriStandCommands_DeployCommand_NotLicensed_Caption,
                                      NIMessageBoxButton.OK,
                                      MessageBoxImage.Error);
            LogHelper.LogNoDeploymentLicense();
            return true;
        }

        /// <summary>
        /// A system definition with no targets counts as local, because All over an empty list is
        /// true.
        /// </summary>
        private static bool IsLocalDeployment(SystemDefinition systemDefinition)
        {
            return AllTargetsConfiguredForWindows(systemDefinition.Root.GetTargets().GetTargetList());
        }

        private static bool AllTargetsConfiguredForWindows(IEnumerable<Target> targets)
        {
            return targets.All(t => VeriStandInterop.IsLocalEngine(t));
        }

        /// <summary>
        /// Deploys the project to the VeriStand gateway.
        /// This method will prompt the user to save the SDF if there are pending changes. If the user cancels the save prompt, then
        /// the returned task will complete immediately and the project / system definition will not be deployed.
        /// </summary>
        /// <param name="site">The document edit site of the command launcher.</param>
        public static async Task DeployAsync(DocumentEditSite site)
        {
            // A false result, from no active system definition envoy, a save that was declined or
            // canceled, or a save that returned false, stops the deploy.
            var systemDefinitionSaved = await PromptSaveActiveSystemDefinitionAsync(site);

            if (!systemDefinitionSaved)
            {
                return;
            }

            // The output window is shown with autoscroll on before the deploy call starts.
            ShowOutputWindow(site);
            await VeriStandInterop.DeployAsync(site.Host);
        }

        /// <summary>
        /// Returns false when there is no active system definition envoy and true, with no prompt,
        /// when its document is not dirty. A dirty document shows the save dialog: Save returns the
        /// result of saving to the document's own storage path, Don't Save or Cancel logs the
        /// canceled deploy and returns false, and any other state also returns false.
        /// </summary>
        internal static async Task<bool> PromptSaveActiveSystemDefinitionAsync(DocumentEditSite site)
        {
            var systemDefinitionEnvoy = site.Host.GetActiveProject().GetActiveSystemDefinitionEnvoy();
            if (systemDefinitionEnvoy == null)
            {
                return false;
            }

            var documentManager = site.Host.GetSharedExportedValue<IDocumentManager>();
            var activeSystemDefinitionDocument = documentManager.BindDocument(systemDefinitionEnvoy);
            // Only save the active system defintion document if it has modifications.
            if (!activeSystemDefinitionDocument.IsDirty)
            {
                return true;
            }

            var dialog = await CreateSaveOnDeployDialogAsync(site, documentManager, new[] { activeSystemDefinitionDocument.ReferencedFileService });

            if (dialog.State == SaveDialogState.Save)
            {
                return await documentManager.SaveDocumentAsync(activeSystemDefinitionDocument, activeSystemDefinitionDocument.StoragePath);
            }
            if (dialog.State == SaveDialogState.DontSave || dialog.State == SaveDialogState.Cancel)
            {
                LogHelper.LogDeployCanceledDuringSave();
            }
            return false;
        }

        /// <summary>
        /// Builds the save dialog for the given files and shows it modally through the host
        /// dispatcher with BeginInvoke, so this method returns the task at once; the task completes
        /// with the dialog when the close callback sets the result, and the caller reads State
        /// afterwards.
        /// </summary>
        private static Task<SaveDialog> CreateSaveOnDeployDialogAsync(DocumentEditSite site, IDocumentManager documentManager, IEnumerable<IReferencedFileService> dirtyDocuments)
        {
            var saveOptions = new SaveDialogOptions(
                dirtyDocuments,
                CloseActionType.WindowClose,
                LocalizedStrings.VeriStandCommands_DeployCommand_Deploy,
                LocalizedStrings.VeriStandCommands_DeployCommand_SaveDialogMessage,
                false,
                true,
                true);

            SaveDialog dialog = site.Host.CreateInstance<SaveDialog>();
            dialog.Initialize(documentManager.ActiveProject, saveOptions);

            NITaskCompletionSource<SaveDialog> completionSource = new NITaskCompletionSource<SaveDialog>(nameof(SaveDialog) + "." + nameof(SaveDialog.ShowModal));

            // Dispatch the modal window so the caller is not blocked while it is shown.
            site.Host.Dispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                dialog.ShowModal(System.Windows.Application.Current.MainWindow, (a, b) => { completionSource.TrySetResult(dialog); }, null);
            });

            return completionSource.Task;
        }

        /// <summary>
        /// Shows the VeriStand output window
        /// </summary>
        public static void ShowOutputWindow(DocumentEditSite site)
        {
            // ShowToolWindow returns the window's visual, whose DataContext is cast directly to
            // OutputWindowViewModel; any other data context type throws InvalidCastException.
            var outputViewModel = (OutputWindowViewModel)site.ShowToolWindow(OutputWindowControlType.WindowId).DataContext;
            outputViewModel.AutoScroll = true;
        }

        /// <summary>
        /// Deploy is allowed only when an application object exists, the keyboard shortcut block
        /// does not apply, the gateway is Idle and the host has an active system definition. The
        /// shortcut block needs the feature toggle on, the command line helper reporting shortcuts
        /// disabled and a Trigger source; a null parameter makes CommandSourceType null, so that
        /// rule never blocks the command line path.
        /// </summary>
        internal static bool CanDeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            if (System.Windows.Application.Current == null)
            {
                // In some VERY strange failing tests we found queries calling deploy which would try to use Application.Current
                // even though it wasn't present on-stack (we would never hit this method inside Deploy). Not exactly sure what the failing
                // tests are doing in order to create this situation.
                return false;
            }

            if (VeriStandFeatureToggles.IsDisableKeyboardShortcutsForDeployCommandsEnabled && 
                CommandLineProjectInitializer.GetFrom(host).Helper.AreDeployKeyboardShortcutsDisabled
                && parameter?.CommandSourceType == CommandSourceType.Trigger)
            {
                return false;
            }

            return host.VeriStandRunTimeServiceProvider().GatewayState == GatewayState.Idle && host.GetActiveSystemDefinition() != null;
        }

        private static void OnUndeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The undeploy task is not awaited, matching how OnDeploy starts a deploy.
            AsyncHelpers.IgnoreAwait(VeriStandInterop.UndeployAsync(host));
        }

        private static bool CanUndeploy(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return CanUndeploy(host, parameter);
        }

        /// <summary>
        /// Shares the application and shortcut checks with CanDeploy, then requires a valid gateway
        /// that is either running or in ProjectMismatch. Example: a valid gateway that is not
        /// running but reports ProjectMismatch returns true, so a different project on the gateway
        /// can still be undeployed.
        /// </summary>
        private static bool CanUndeploy(ICompositionHost host, ICommandParameter parameter)
        {
            if (System.Windows.Application.Current == null)
            {
                // In some VERY strange failing tests we found queries calling deploy which would try to use Application.Current
                // even though it wasn't present on-stack (we would never hit this method inside Deploy). 
                return false; 
            }

            if (VeriStandFeatureToggles.IsDisableKeyboardShortcutsForDeployCommandsEnabled &&
                CommandLineProjectInitializer.GetFrom(host).Helper.AreDeployKeyboardShortcutsDisabled
                && parameter?.CommandSourceType == CommandSourceType.Trigger)
            {
                return false;
            }

            var gatewayState = host.VeriStandRunTimeServiceProvider().GatewayState;
            return host.IsGatewayValid() && (host.IsGatewayRunning() || gatewayState == GatewayState.ProjectMismatch);
        }

        /// <summary>
        /// Returns a completed task instead of undeploying when CanUndeploy fails; the null
        /// parameter keeps the keyboard shortcut rule from applying.
        /// </summary>
        internal static Task UndeployFromCommandLineAsync(ICompositionHost host)
        {
            if (!CanUndeploy(host, null))
            {
                return Task.CompletedTask;
            }
            return VeriStandInterop.UndeployAsync(host);
        }

        /// <summary>
        /// Picks the envoy in order: one carried by the command parameter, then the envoy
        /// referencing the active document's envoy, then the active project's active system
        /// definition envoy. Each null result falls through to the next choice.
        /// </summary>
        private static Envoy GetSystemDefinitionEnvoy(ICommandParameter parameter, DocumentEditSite site)
        {
            return parameter.QueryService<Envoy>().FirstOrDefault()
                ?? site.ActiveDocument?.Envoy?.GetEnvoyManager().ReferencingEnvoy
                ?? site.Host.GetSharedExportedValue<IDocumentManager>().ActiveProject.GetActiveSystemDefinitionEnvoy();
        }

        /// <summary>
        /// Opens the envoy for editing as a user request without awaiting; a null envoy does
        /// nothing.
        /// </summary>
        private static void OnEditMappingDiagram(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            Envoy systemDefinitionEnvoy = GetSystemDefinitionEnvoy(parameter, site);
            if (systemDefinitionEnvoy == null)
            {
                return;
            }
            AsyncHelpers.IgnoreAwait(systemDefinitionEnvoy.TryEditAsync(EditDocumentInfo.UserRequested));
        }

        /// <summary>
        /// Also sets the tooltip to the command's label each time the shell queries it, when a
        /// parameter is supplied.
        /// </summary>
        private static bool CanEditSystemDefinition(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            Envoy systemDefinitionEnvoy = GetSystemDefinitionEnvoy(parameter, site);

            if (parameter != null)
            {
                parameter.ToolTip = EditSystemDefinitionCommand.LabelTitle;
            }

            return systemDefinitionEnvoy != null;
        }

        /// <summary>
        /// Hands the envoy to LaunchSystemExplorerAsync without awaiting; CanEditSystemDefinition
        /// requires the same lookup to return a non-null envoy.
        /// </summary>
        private static void OnEditSystemDefinition(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var systemDefinitionEnvoy = GetSystemDefinitionEnvoy(parameter, site);
            AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchSystemExplorerAsync(site, systemDefinitionEnvoy));

        }
        #endregion

        /// <summary>
        /// Adds a seperator if the context contains new content or channel items.
        /// </summary>
        /// <param name="context">The command presentation context.</param>
        public static void AddSeparatorForAddedOrRemovedContent(this ICommandPresentationContext context)
        {
            // Uses TopShelfCommandsSeparatorWeight so the separator falls after the weighted top
            // shelf commands.
            context.AddSeparator(TopShelfCommandsSeparatorWeight);
        }

        /// <summary>
        /// Adds a see new content channel command in the context.
        /// </summary>
        /// <param name="context">The command presentation context.</param>
        public static void AddClearNewContentInformationCommand(this ICommandPresentationContext context)
        {
            // The Remove information command and its separator are added only when some selected
            // model is new content or has changed channels.
            if (context.Selection.SelectionContainsNewContentOrChangedChannels())
            {
                context.Add(RemoveSelectedInformationCommand);
                context.AddSeparatorForAddedOrRemovedContent();
            }
        }

        /// <summary>
        /// Treats the command's label as a format string and fills it with the lowercased
        /// descriptor in the current culture. Example: label "Remove {0}" with descriptor "Channel"
        /// produces "Remove channel".
        /// </summary>
        internal static ShellCommandInstance UpdateLabelTitle(ICommandEx command, string descriptor)
        {
            return command.SetLabelTitle(string.Format(System.Globalization.CultureInfo.CurrentCulture, command.LabelTitle, descriptor.ToLower(System.Globalization.CultureInfo.CurrentCulture)));
        }

        #region RemoveSelected commands

        private static bool CanRemoveSelectedInformation(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            return selection.SelectionContainsNewContentOrChangedChannels();
        }

        /// <summary>
        /// Looks at the models behind the selected view models, ignoring any that are not Element
        /// instances.
        /// </summary>
        private static bool SelectionContainsNewContentOrChangedChannels(this IEnumerable<IViewModel> selection)
        {
            var elements = selection.Select(vm => vm.Model).OfType<Element>();
            return elements.ContainsNewContentOrChangedChannels();
        }

        private static bool ContainsNewContentOrChangedChannels(this IEnumerable<Element> elements)
        {
            return elements.Any(IsNewContentOrHasChangedChannels);
        }

        /// <summary>
        /// The out setting from HasChangedChannels is not used; only the returned flag decides.
        /// </summary>
        private static bool IsNewContentOrHasChangedChannels(Element element)
        {
            ChannelsChangedUserSetting userSetting;
            return element.IsNewContent() || element.HasChangedChannels(out userSetting);
        }

        private static void OnRemoveSelectedInformation(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var elements = selection.Select(vm => vm.Model).OfType<Element>();
            ClearInformationUserSettings(elements);
        }

        /// <summary>
        /// Both user settings are cleared on each element, whichever one made it qualify; an empty
        /// sequence does nothing.
        /// </summary>
        private static void ClearInformationUserSettings(IEnumerable<Element> elements)
        {
            if (elements.Any())
            {
                foreach (Element element in elements)
                {
                    element.ClearNewContentUserSetting();
                    element.ClearChannelsChangedUserSetting();
                }
            }
        }

        #endregion

        #region RemoveAll commands

        private static bool CanRemoveAllInformation(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return NewContentOrChangedChannelExists(site);
        }

        /// <summary>
        /// False when no root diagram is open; otherwise true when any node, or any wire connected
        /// to a node, is new content or has changed channels.
        /// </summary>
        private static bool NewContentOrChangedChannelExists(DocumentEditSite site)
        {
            var rootDiagram = GetRootDiagram(site);
            if (rootDiagram == null)
            {
                return false;
            }

            return GetUserSettingElements(rootDiagram).ContainsNewContentOrChangedChannels();
        }

        private static void OnRemoveAllInformation(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            ClearInformationUserSettings(GetUserSettingElements(GetRootDiagram(site)));
        }

        /// <summary>
        /// Collects every node and then the wires connected to each node, so a wire joined to
        /// several nodes may be listed once per node.
        /// </summary>
        private static List<Element> GetUserSettingElements(RootDiagram rootDiagram)
        {
            var nodes = GetAllNodes(rootDiagram);
            var wires = nodes.SelectMany(n => n.GetConnectedWires());

            List<Element> elements = new List<Element>();
            elements.AddRange(nodes);
            elements.AddRange(wires);
            return elements;
        }

        #endregion

        #region FindInErrorsAndWarnings

        /// <summary>
        /// Uses the first element view model in the selection; a selection without one does
        /// nothing.
        /// </summary>
        private static void OnExecuteFindInErrorsAndWarnings(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            Element element = selection.GetSelectedElement();
            if (element == null)
            {
                return;
            }

            HighlightMessageOnElement(site, element);
        }

        /// <summary>
        /// Populates the <c>SourceFileMessageWindow</c> to highlight the message
        /// with the highest severity on the given element being the element who
        /// receives the command.
        /// </summary>
        /// <param name="site">The document edit site</param>
        /// <param name="element">The element receiving the command</param>
        public static void HighlightMessageOnElement(DocumentEditSite site, Element element)
        {
            // Picks the message with the highest severity, shows the source file message window
            // and highlights it there; an element without messages leaves the window untouched.
            var message = GetHighestSeverityMessage(element.GetMessages());

            if (message != null)
            {
                var viewModel = site?.ShowToolWindow(MessageWindowHelpers.SourceFileMessageWindowId).AsType<NationalInstruments.Restricted.Shell.SourceFileMessageControl>();
                viewModel.HighlightMessage(message);
            }
        }

        private static Element GetSelectedElement(this IEnumerable<IViewModel> selection)
        {
            return selection.OfType<IElementViewModel>().FirstOrDefault()?.Element;
        }

        /// <summary>
        /// Gets the error or warning of the highest severity from a list of error and warning messages.
        /// </summary>
        /// <param name="messages">The list of messages.</param>
        public static IMessage GetHighestSeverityMessage(IEnumerable<IMessage> messages)
        {
            // OrderByDescending is a stable sort, so the first of several equally severe messages
            // is chosen. Example: severities 1, 3, 3 return the first message with 3; an empty
            // list returns null.
            return messages.OrderByDescending(m => m.Severity).FirstOrDefault();
        }


        /// <summary>
        /// Adds a Find in Errors and Warnings command in the context if the one selected object is an element and has a message.
        /// </summary>
        /// <param name="context">The command presentation context.</param>
        public static void AddFindInErrorsAndWarningsCommand(this ICommandPresentationContext context)
        {
            // Offered only when the first element view model in the selection has messages; a null
            // element counts as having none.
            var element = context.Selection.GetSelectedElement();
            if (element?.HasMessages() ?? false)
            {
                context.Add(FindInErrorsAndWarningsCommand);
                context.AddSeparatorForAddedOrRemovedContent();
            }
        }

        #endregion

        /// <summary>
        /// Casts the visual's content to MappingButton and subscribes to its mapping control's
        /// SelectedNodesChanged, passing the root, owner element and setter on to
        /// OnSelectedChannelChanged. A button without a mapping control gets no handler, and each
        /// call adds another subscription.
        /// </summary>
        internal static void AttachToMappingButtonVisual(PlatformVisual visual, BaseNode root, Element forWho, Action<BaseNode> setChannel)
        {
            MappingButton mappingButton = (MappingButton)visual.AsType<ShellContentControl>().Content;
            if (mappingButton.MappingControl != null)
            {
                mappingButton.MappingControl.SelectedNodesChanged +=
                    (object o, SelectedNodesEventArgs e) => OnSelectedChannelChanged(root, forWho, setChannel, e);
            }
        }

        private static void OnSelectedChannelChanged(BaseNode root, Element forWho, Action<BaseNode> setChannel, SelectedNodesEventArgs e)
        {
            // Only the first selected path is read; the mapping control options built for these
            // buttons disallow multiple selections.
            var selectedNodePath = e.SelectedNodes[0];
            BaseNode selectedNode;
            root.FindNodeByPath(selectedNodePath, out selectedNode);
            // With a null owner element the transaction and its commit are both skipped through
            // the null-conditional operators while setChannel still runs; a using statement
            // accepts a null resource.
            using (var transaction = forWho?.TransactionManager.BeginTransaction("Update channel"))
            {
                setChannel(selectedNode);
                transaction?.Commit();
            }
        }

        /// <summary>
        /// Sets the display text for a node path command and returns whether the channel can be
        /// changed, which enables the command. A null path shows the localized unmapped text. When
        /// the visual is a ShellTextBlock too narrow for the text, the full path goes into the
        /// tooltip and the shown text is trimmed with a character ellipsis until it no longer
        /// overflows.
        /// </summary>
        internal static bool UpdateChannelSelectionNodePathText(ICommandParameter parameter, string nodePath, MappingDiagramNode node, ICompositionHost host)
        {
            var commandParameter = (ITextCommandParameter)parameter;
            bool enabled = UpdateChannelSelectionNodePathTextAppearance(commandParameter, nodePath, node, host);
            var unTrimmedText = nodePath ?? LocalizedStrings.Unmapped;
            ShellTextBlock textVisual = parameter.AssociatedVisual as ShellTextBlock;
            if (textVisual == null)
            {
                commandParameter.Text = unTrimmedText;
                return enabled;
            }

            // The tooltip is cleared first so a path that used to overflow but now fits loses its
            // old tooltip.
            textVisual.ToolTip = null;
            if (ChannelPathTextTrimmingConverter.IsOverflowing(unTrimmedText, textVisual))
            {
                // Add a tool tip since the text has been trimmed
                textVisual.ToolTip = unTrimmedText;

                // Trim the text now so that the tools tips and text will get align together in the case the value does not change
                // and the when the customize convert of the editor calls this method.
                unTrimmedText = SMTextTrimming.CharacterEllipsis.TrimText(textVisual.RenderSize, unTrimmedText,
                    (t, _) => ChannelPathTextTrimmingConverter.IsOverflowing(t, textVisual));
            }

            commandParameter.Text = unTrimmedText;
            return enabled;
        }

        /// <summary>
        /// Builds a single-selection channel picker limited to the node's target, to channels with
        /// the Control capability and Double type, with parameters hidden. The command id strips
        /// whitespace from the channel name, so "Gain Value" gives an id ending
        /// "GainValue.Selection". The button reads the current path through getChannelNodePath and
        /// writes a new choice through setChannel.
        /// </summary>
        private static void AddChannelSelectionButton(ICommandPresentationContext context, ICompositionHost host, string channelName, MappingDiagramNode node, Func<string> getChannelNodePath, Action<BaseNode> setChannel)
        {
            BaseNode root = node.GetSystemDefinition()?.Root;
            SystemDefinitionMappingControlOptions options = new SystemDefinitionMappingControlOptions()
            {
                AllowMultipleSelections = false,
                RequiredCapabilities = new ICapability[] { HmiCapabilities.Control },
                HideParameters = true,
                RootFilter = node.Target,//Select only the target that this node is mapped to.
                SupportedTypes = new NIType[] { NITypes.Double },
                Root = root //Required to update the root on the system explorer palette each time the mapping dialog is shown.
            };

            // Only the delegate that receives the visual is set; it passes that visual to
            // AttachToMappingButtonVisual, which connects selection changes to setChannel.
            ShellRelayCommand selectionCommand = new ShellRelayCommand(null, null,
                (v, p, h, s) => AttachToMappingButtonVisual(v, root, node, setChannel))
            {
                UniqueId = "NI.VeriStand:" + StringUtilities.RemoveAllWhiteSpace(channelName) + ".Selection"
            };

            MappingButtonFactory selectionButtonFactory = new MappingButtonFactory()
            {
                MappingControlOptions = options,
                GetSelectedNodesHandler = () => new[] { getChannelNodePath() },
            };

            context.Add(selectionCommand, selectionButtonFactory);
        }

        /// <summary>
        /// Creates a command with no execute handler whose can-execute handler refreshes the path
        /// text and style each time it is queried, reading the current path from
        /// getChannelNodePath.
        /// </summary>
        private static ICommandEx CreateNodePathCommand(string channelDisplayName, MappingDiagramNode node, Func<string> getChannelNodePath)
        {
            return new ShellRelayCommand(null, (p, h, s) => UpdateChannelSelectionNodePathText(p, getChannelNodePath(), node, h))
            {
                UniqueId = "NI.VeriStand:" + StringUtilities.RemoveAllWhiteSpace(channelDisplayName) + ".NodePath"
            };
        }

        /// <summary>
        /// Add a channel selection group to the context.
        /// </summary>
        /// <remarks>This is used to describe a bound channel in a mapping diagram. This method adds a display label, a button to select a channel, and a preview of currently selected channel.</remarks>
        /// <param name="context">The command presentation context.</param>
        /// <param name="channelDisplayName">The name of the channel.</param>
        /// <param name="root">The root of the mapping diagram node. This is used to limit the selection to channels within the scope of the root.</param>
        /// <param name="getChannel">A delegate that returns the selected channel.</param>
        /// <param name="groupCommand">A group command that contains a button to select a channel, and a preview of currently selected channel.</param>
        /// <param name="mappingButtonCommand">A command representing a channel selection button.</param>
        /// <param name="nodePathCommand">A command representing a display for the current channel selection in a mapping diagram.</param>
        /// <param name="host">The current host.</param>
        public static void AddAliasChannelSelection(this ICommandPresentationContext context, string channelDisplayName, BaseNode root, Func<BaseNode> getChannel, ICommandEx groupCommand, ICommandEx mappingButtonCommand, ICommandEx nodePathCommand, ICompositionHost host)
        {
            // A picker is added only when the selection holds at most one item.
            if (context.Selection.HasMoreThan(1))
                return;

            // Disposing the returned group ends it, so the button and node path added inside land
            // in its two grid cells in that order.
            using (AddChannelSelectionGroup(context, groupCommand))
            {
                // Options for the alias picker: single selection, parameters and aliases hidden,
                // and a browser filter showing only channels without aliases.
                SystemDefinitionMappingControlOptions options = new SystemDefinitionMappingControlOptions()
                {
                    AllowMultipleSelections = false,
                    HideParameters = true,
                    HideAliases = true,
                    Root = root, // Use the new root; otherwise stale palette information will cause exceptions
                    CustomConfigurator = browser =>
                    {
                        browser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.ChannelsWithoutAliases, null);
                    }
                };

                var selectionButtonFactory = new MappingButtonFactory()
                {
                    MappingControlOptions = options,
                    GetSelectedNodesHandler = () => new[] { getChannel()?.NodePath },
                };

                context.Add(mappingButtonCommand, selectionButtonFactory);

                AddChannelSelectionNodePath(context, nodePathCommand);
            }
        }

        /// <summary>
        /// Add a writeable channel selection group to the context.
        /// </summary>
        /// <remarks>This is used to describe a primitive input channel in a mapping diagram. This method adds a display label, a button to select a channel, and a preview of currently selected channel.</remarks>
        /// <param name="context">The command presentation context.</param>
        /// <param name="node">The mapping diagram node.</param>
        /// <param name="channelDisplayName">The name of the channel.</param>
        /// <param name="getChannelNodePath">A delegate that returns the channel node path.</param>
        /// <param name="setChannel">A delegate that sets the channel.</param>
        /// <param name="host">The current host.</param>
        public static void AddWritableChannelSelection(this ICommandPresentationContext context, MappingDiagramNode node, string channelDisplayName, Func<string> getChannelNodePath, Action<BaseNode> setChannel, ICompositionHost host)
        {
            // The node path command is built before the group so it can be added after the
            // selection button inside it; the group header's can-execute follows
            // CanChangeChannelSelection for this node.
            if (context.Selection.HasMoreThan(1))
                return;

            var nodePathCommand = CreateNodePathCommand(channelDisplayName, node, getChannelNodePath);

            using (AddChannelSelectionGroup(context, CreateChannelSelectionGroupCommand(channelDisplayName, node, host)))
            {
                AddChannelSelectionButton(context, host, channelDisplayName, node, getChannelNodePath, setChannel);
                AddChannelSelectionNodePath(context, nodePathCommand);
            }
        }

        /// <summary>
        /// Text is italic unless the channel can be changed and a path is set. It is gray when
        /// changeable but unmapped, otherwise the text color when changeable or backdrop gray when
        /// not. Example: changeable with an empty path gives italic gray; not changeable with a
        /// path gives italic backdrop gray.
        /// </summary>
        private static bool UpdateChannelSelectionNodePathTextAppearance(ITextCommandParameter parameter, string channel, MappingDiagramNode node, ICompositionHost host)
        {
            bool canChangeChannelSelection = CanChangeChannelSelection(node, host);

            bool shouldItalicize = canChangeChannelSelection && !string.IsNullOrEmpty(channel);
            parameter.Italicize = !shouldItalicize;

            bool isUnmapped = canChangeChannelSelection && string.IsNullOrEmpty(channel);
            parameter.Brush = isUnmapped ? PlatformBrushes.NIGray : GetDefaultBrushForChannelSelectionText(node, host);

            return canChangeChannelSelection;
        }

        private static PlatformBrush GetDefaultBrushForChannelSelectionText(MappingDiagramNode node, ICompositionHost host)
        {
            if (!CanChangeChannelSelection(node, host))
            {
                return PlatformBrushes.NIBackdropGray;
            }
            return PlatformBrushes.Text;
        }

        /// <summary>
        /// A null node counts as connected and defers to the host's permission to edit the active
        /// system definition, and a null node with a null host gives false. A real node must be
        /// connected to the system definition and allow editing of it.
        /// </summary>
        private static bool CanChangeChannelSelection(MappingDiagramNode node, ICompositionHost host)
        {
            bool isConnected = node?.IsConnectedToSystemDefinition ?? true;
            bool isMappingEnabled = node != null ? node.CanEditSystemDefinition() : host != null && host.CanEditActiveSystemDefinition();
            return isConnected && isMappingEnabled;
        }

        /// <summary>
        /// The group header enables itself by the same rule that sets the node path styling.
        /// Example: label "Gain Value" gives an id ending "GainValue.Header".
        /// </summary>
        private static ICommandEx CreateChannelSelectionGroupCommand(string label, MappingDiagramNode node, ICompositionHost host)
        {
            return new ShellRelayCommand(null, (p, h, s) => CanChangeChannelSelection(node, host))
            {
                LabelTitle = label,
                UniqueId = "NI.VeriStand:" + StringUtilities.RemoveAllWhiteSpace(label) + ".Header"
            };
        }

        /// <summary>
        /// Returns the IDisposable from AddGroup, and callers add children inside a using block.
        /// The grid has one row with an auto-width first column for the selection button and a star
        /// column filling the rest for the node path, a vertical label orientation and 2 units of
        /// top and bottom margin.
        /// </summary>
        private static IDisposable AddChannelSelectionGroup(this ICommandPresentationContext context, ICommandEx channelSelectionGroupCommand)
        {
            //A two column grid with groupbox label and channel description.
            return context.AddGroup(channelSelectionGroupCommand,
                new GridLayoutFactory()
                {
                    CreateLabel = true,
                    LabelOrientation = Orientation.Vertical,
                    NumberOfColumns = 2,
                    NumberOfRows = 1,
                    ColumnDefinitions = new[] { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } },
                    ChildrenDefinition = new[] { new GridLayoutFactoryChild(0, 0), new GridLayoutFactoryChild(0, 1) },
                    Margin = new SMThickness(0, 2, 0, 2)
                });
        }

        /// <summary>
        /// Adds the node path text left-aligned and vertically centered with an 8 unit left margin
        /// and no label; its text comes from the command's can-execute handler,
        /// UpdateChannelSelectionNodePathText.
        /// </summary>
        private static void AddChannelSelectionNodePath(ICommandPresentationContext context, ICommandEx nodePathCommand)
        {
            StaticTextFactory helpTextHeaderFactory = new StaticTextFactory()
            {
                CreateLabel = false,
                Margin = new SMThickness(8, 0, 0, 0),
                TextAlignment = TextAlignment.Left,
                TextVerticalAlignment = VerticalAlignment.Center,
            };

            // How the text is set is handled by the command system
            context.Add(nodePathCommand, helpTextHeaderFactory);
        }
    }
}
