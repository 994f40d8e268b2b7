/*
 * Provides the shell commands of the system definition palette. Each public static ICommandEx
 * pairs an execute handler with an optional can-execute handler. These handlers read the selection
 * either from the palette control found for the DocumentEditSite or from a node sequence supplied
 * through the command parameter's query service. Most handlers convert the selected palette items
 * to BaseNode objects and filter them against the type lists declared below. They then act
 * directly (expand, collapse, filter, delete, import, export, locate) or open a configuration pane
 * or browser for the user. Edits made directly here are grouped into one transaction from the
 * active envoy manager or system definition element. Static fields initialize in textual order, so
 * CreateNew must stay above the commands that name it as PopupMenuParent, and the two parent type
 * lists must stay above AllowedNodeTypesForFolderParent.
 */
using NationalInstruments.CBSCommon.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.VeriStand.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Shell commands available for use in the VeriStand system definition palette.
    /// </summary>
    public static class SystemDefinitionPaletteCommands
    {
        /// <summary>
        /// Dialog filter shared by import and export, written as display text and pattern pairs
        /// separated by '|'. It offers text files, tab-separated files and all files.
        /// </summary>
        private const string AliasFileFilter = "txt files (*.txt)|*.txt|tsv files (*.tsv)|*.tsv|All files (*.*)|*.*";

        /// <summary>
        /// Expands all the system definition tree nodes.
        /// </summary>
        public static readonly ICommandEx ExpandAll =
            new ShellRelayCommand(OnExpandAll)
            {
                LabelTitle = "Expand all",
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:ExpandAll",
                LargeImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/ExpandAll_32x32.png"),
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/ExpandAll_16x16.png"),
            };

        /// <summary>
        /// Expands every node in the palette's channel browser. The busy scope returned by SetBusy
        /// is disposed when the using block ends, even if ExpandAll throws.
        /// </summary>
        private static void OnExpandAll(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            using (site.SetBusy())
            {
                paletteControl.SystemDefinitionChannelBrowser.ExpandAll();
            }
        }

        /// <summary>
        /// Command to collapse all the system definition tree nodes.
        /// </summary>
        public static readonly ICommandEx CollapseAll =
            new ShellRelayCommand(OnCollapseAll)
            {
                LabelTitle = "Collapse all",
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CollapseAll",
                LargeImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/CollapseAll_32x32.png"),
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/CollapseAll_16x16.png"),
            };

        /// <summary>
        /// Counterpart of OnExpandAll that collapses the channel browser tree under the same kind
        /// of busy scope.
        /// </summary>
        private static void OnCollapseAll(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            using (site.SetBusy())
            {
                paletteControl.SystemDefinitionChannelBrowser.CollapseAll();
            }
        }

        /// <summary>
        /// Command to delete the selected folders and channels.
        /// </summary>
        public static readonly ICommandEx Delete =
            new ShellRelayCommand(OnDelete, CanDelete)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_Delete,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:Delete",
                LargeImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/Delete_32x32.png"),
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/Delete_16x16.png"),
            };

        /// <summary>
        /// Command to delete the unlinked aliases, which are not mapped to any channel.
        /// </summary>
        public static readonly ICommandEx DeleteUnlinkedAliases =
            new ShellRelayCommand(OnDeleteUnlinkedAliases, CanDeleteUnlinkedAliases)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_DeleteUnlinkedAliases,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:DeleteUnlinkedAliases",
            };

        /// <summary>
        /// Command to generate aliases for the selected node contents parented underneath the node from the storage root;
        /// only Aliases and AliasFolders can be selected using this command.
        /// </summary>
        public static readonly ICommandEx CreateAliasesFromSelection =
            new ShellRelayCommand(OnCreateAliasesFromSelection, CanCreateAliasesFromSelection)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_CreateAliasesFromSelection,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateAliasesFromSelection",
            };

        /// <summary>
        /// Command to display the folder/user channel/alias creation node.
        /// </summary>
        public static readonly ICommandEx CreateNew =
            new ShellRelayCommand
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_NewContent,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateNew",
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/AddPullDown_16x16.png"),
            };

        /// <summary>
        /// Command to show folder creation menu
        /// </summary>
        public static readonly ICommandEx CreateFolder =
            new ShellRelayCommand(OnCreateFolder, CanCreateFolder)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_NewFolder,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateFolder",
                PopupMenuParent = CreateNew,
            };

        /// <summary>
        /// Command to filter channel list by computer location
        /// </summary>
        public static readonly ICommandEx Filter =
            new ShellRelayCommand(OnFilter, CanFilter)
            {
                LabelTitle = "Toggle filter",
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:Filter",
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/Filter_16x16.png"),
            };

        /// <summary>
        /// Command to show dialog to change properties of a selected channel or folder
        /// </summary>
        public static readonly ICommandEx Properties =
            new ShellRelayCommand(OnChangeProperties, CanExecuteProperties)
            {
                LabelTitle = LocalizedStrings.Properties,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:Properties",
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/Properties_16x16.png"),
            };

        /// <summary>
        /// Command to create a new user channel under the selected user channel folder, or in the root of the user channels in none are selected.
        /// </summary>
        public static readonly ICommandEx CreateUserChannel =
            new ShellRelayCommand(OnCreateUserChannel, CanCreateUserChannel)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_NewUserChannel,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateChannel",
                PopupMenuParent = CreateNew,
            };

        /// <summary>
        /// Command to create multiple user channels under the selected user channel folder, or in the root of the user channels in none are selected.
        /// </summary>
        public static readonly ICommandEx CreateMultipleUserChannels =
            new ShellRelayCommand(OnCreateMultipleUserChannels, CanCreateUserChannel)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_MultipleNewUserChannels,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateNewUserChannels",
                PopupMenuParent = CreateNew,
            };

        /// <summary>
        /// Command to create an alias under the selected alias folder.
        /// </summary>
        public static readonly ICommandEx CreateAlias =
            new ShellRelayCommand(OnCreateAlias, CanCreateAlias)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_NewAlias,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:CreateAlias",
                PopupMenuParent = CreateNew,
            };

        /// <summary>
        /// Command to import aliases from a file.
        /// </summary>
        public static readonly ICommandEx ImportAliases =
            new ShellRelayCommand(OnImportAliases)
            {
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:ImportAliases",
                LabelTitle = LocalizedStrings.SystemDefinitionCommands_ImportAliasesMenuLabel,
                SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ImportMappings_16x16.png"),
            };

        /// <summary>
        /// Command to export aliases to a file.
        /// </summary>
        public static readonly ICommandEx ExportAliases =
            new ShellRelayCommand(OnExportAliases, CanExportAliases)
            {
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:ExportAliases",
                LabelTitle = LocalizedStrings.SystemDefinitionCommands_ExportAliasesMenuLabel,
                SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ExportMappings_16x16.png"),
            };

        /// <summary>
        /// Shows the selected tree node in the system explorer. To activate this command only one tree node of type
        /// BaseNodeType and its descendants can be selected.
        /// </summary>
        public static readonly ICommandEx LocateNodeInSystemExplorer =
            new ShellRelayCommand(OnLocateNodeInSystemExplorer, CanLocateNodeInSystemExplorer)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionPalette_ContextMenu_LocateInSystemExplorer,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:LocateNodeInSystemExplorer",
                SmallImageSource = (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "ProjectExplorer/Images/FindInFileExplorer_16x16.png"),
            };

        /// <summary>
        /// Command to show the selected palette node in the VeriStand project mapping diagram. This will select and scroll
        /// to the corresponding node in the diagram and zoom to fit.
        /// </summary>
        public static readonly ICommandEx ShowInMappingDiagram =
            new ShellRelayCommand(ExecuteShowInMappingDiagram, CanShowInMappingDiagram)
            {
                LabelTitle = LocalizedStrings.SystemDefinitionCommands_ShowInMappingDiagramMenuLabel,
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:ShowInMappingDiagram",
            };

        /// <summary>
        /// Command to set a static filter type for the palette tree.
        /// </summary>
        public static readonly ICommandEx SetFilter =
            new ShellRelayCommand(OnSetFilter, CanSetFilter)
            {
                UniqueId = "http://www.vendor.example/VeriStand.SystemDefinitionPalette:SetFilter",
            };

        /// <summary>
        /// Node types the Delete command acts on. Selected nodes of any other type are dropped by
        /// the filter, and Delete is disabled when none of these remain.
        /// </summary>
        internal static IEnumerable<Type> AllowedNodeTypesForDelete { get; } = new[]
        {
            typeof(UserChannelsFolder),
            typeof(UserChannel),
            typeof(AliasFolder),
            typeof(Alias),
        };

        internal static IEnumerable<Type> AllowedNodeTypesForDeleteUnlinkedAliases { get; } = new[]
        {
            typeof(Aliases),
            typeof(AliasFolder),
        };

        /// <summary>
        /// Types excluded from Create Aliases from Selection: the root, target and targets nodes,
        /// even when they contain channels.
        /// </summary>
        internal static IEnumerable<Type> DisallowedNodeTypesForCreateAliasFromSelection { get; } = new[]
        {
            typeof(Root),
            typeof(Target),
            typeof(SystemDefinitionAPI.Targets),
        };

        /// <summary>
        /// Nodes under which a new alias can be created: the alias section itself or one of its
        /// folders.
        /// </summary>
        internal static IEnumerable<Type> AllowedNodeTypesForAliasParent { get; } = new[]
        {
            typeof(AliasFolder),
            typeof(Aliases),
        };

        /// <summary>
        /// Nodes under which a new user channel can be created: the user channels section or one of
        /// its folders.
        /// </summary>
        internal static IEnumerable<Type> AllowedNodeTypesForUserChannelParent { get; } = new[]
        {
            typeof(UserChannelsFolder),
            typeof(UserChannels),
        };

        /// <summary>
        /// Concat reads both lists at initialization, so they must be declared above this one. If
        /// this line moved above them, the static initializer would see null and Concat would
        /// throw.
        /// </summary>
        internal static IEnumerable<Type> AllowedNodeTypesForFolderParent { get; } =
            AllowedNodeTypesForAliasParent.Concat(AllowedNodeTypesForUserChannelParent);

        /// <summary>
        /// Enabled when at least one selected node is of a deletable type. A mixed selection still
        /// enables the command, and only the matching nodes are deleted.
        /// </summary>
        private static bool CanDelete(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSelectedNodesOfTypes(site, AllowedNodeTypesForDelete).Count > 0;
        }

        /// <summary>
        /// Materializes the filtered selection into a list, so callers can count it and call Single
        /// on it without re-reading the palette.
        /// </summary>
        private static IList<BaseNode> GetSelectedNodesOfTypes(DocumentEditSite site, IEnumerable<Type> types)
        {
            return GetSelectedBaseNodesFromPalette(site).Where(n => n.BaseNodeIsType(types)).ToList();
        }

        /// <summary>
        /// Converts every selected palette item to a BaseNode. When no palette control is found for
        /// the site, the result is an empty sequence rather than null.
        /// </summary>
        private static IEnumerable<BaseNode> GetSelectedBaseNodesFromPalette(DocumentEditSite site)
        {
            var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            return paletteControl?.GetSelectedItems().Select(VeriStandInterop.ToBaseNode) ?? Enumerable.Empty<BaseNode>();
        }

        /// <summary>
        /// Deletes only the selected nodes of the allowed types, together with the mapping diagram
        /// terminals of their channels.
        /// </summary>
        private static void OnDelete(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            DeleteFoldersAndChannelsTransacted(GetSelectedNodesOfTypes(site, AllowedNodeTypesForDelete), host);
        }

        /// <summary>
        /// Enabled when the node set supplied through the command parameter contains at least one
        /// alias whose reference resolves to nothing. Single requires exactly one node sequence to
        /// be supplied and throws otherwise.
        /// </summary>
        private static bool CanDeleteUnlinkedAliases(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetUnlinkedDescendantAliasesOrSelf(parameter.QueryService<IEnumerable<BaseNode>>().Single()).Any();
        }

        /// <summary>
        /// Deletes just the unlinked aliases found in the supplied nodes, not the nodes themselves,
        /// by passing those aliases to the transacted delete as its selection.
        /// </summary>
        private static void OnDeleteUnlinkedAliases(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var nodes = GetUnlinkedDescendantAliasesOrSelf(parameter.QueryService<IEnumerable<BaseNode>>().Single());
            DeleteFoldersAndChannelsTransacted(nodes, host);
        }

        /// <summary>
        /// Removes the given nodes in one transaction. First, each descendant channel of each node,
        /// plus any unlinked alias among them, is detached from the target mapping diagram that
        /// holds a terminal for it. Then each node is enlisted for removal from its parent.
        /// Distinct ensures a channel reached twice, such as through a folder and through itself,
        /// is cleaned up once. The method returns without changes when there is no active project
        /// or envoy manager.
        /// </summary>
        internal static void DeleteFoldersAndChannelsTransacted(IEnumerable<BaseNode> selectedFoldersAndChannels, ICompositionHost host)
        {
            var project = host.GetActiveProject();
            var systemDefinitionEnvoyManager = project?.GetActiveSystemDefinitionEnvoyManager();
            if (systemDefinitionEnvoyManager == null)
            {
                return;
            }

            // get the mapping diagrams and all descendant channels.
            var parentToChannelAndFolders = selectedFoldersAndChannels
                .SelectMany(n => n.GetDescendantChannels())
                .Concat(GetUnlinkedDescendantAliasesOrSelf(selectedFoldersAndChannels))
                .Distinct();

            // This is a lazy query, so it is re-evaluated for every channel in the loop below.
            // Each evaluation yields the root diagram of each target definition envoy.
            var mappingDiagrams = systemDefinitionEnvoyManager.FindTargetDefinitionEnvoys()
                .Select(e => (e.ReferenceDefinition as TargetDefinition)?.RootDiagram);

            using (var trans = systemDefinitionEnvoyManager.TransactionManager.BeginTransaction("Delete selected nodes"))
            {
                foreach (var channel in parentToChannelAndFolders)
                {
                    // Takes the first terminal found across all target diagrams, and OfType skips
                    // other kinds of content. A channel without a terminal leaves diagram null, so
                    // nothing is removed for it.
                    var diagram = mappingDiagrams.Select(d => d.FindChannelDiagramContentForBaseNode(channel)).OfType<MappingDiagramNodeTerminal>().FirstOrDefault();
                    diagram?.RemoveBaseNodeAndCleanup(channel);
                }

                // ToList snapshots the selection before any removal is enlisted, so a lazily
                // evaluated selection is not re-read while the tree is being changed.
                foreach (var node in selectedFoldersAndChannels.ToList())
                {
                    systemDefinitionEnvoyManager.EnlistBaseNodeRemove(node.GetParent(), node);
                }

                // Without this Commit, the using block disposes the transaction uncommitted.
                trans.Commit();
            }
        }

        /// <summary>
        /// Returns all aliases not pointing to any other channel.
        /// </summary>
        /// <param name="baseNodes">The base nodes containing all aliases and which may have any descendant aliases.</param>
        /// <returns>An enumeration of all aliases in the <paramref name="baseNodes"/> which are not pointing to any other channel.</returns>
        private static IEnumerable<Alias> GetUnlinkedDescendantAliasesOrSelf(IEnumerable<BaseNode> baseNodes)
        {
            // A set, so an alias reached through several supplied nodes, for instance a folder and
            // the alias itself, is returned once.
            HashSet<AliasType> unlinkedAliases = new HashSet<AliasType>();
            foreach (BaseNode node in baseNodes)
            {
                var nodeType = node.BaseNodeType;
                // Examines the node's own type together with the nodes returned by
                // GetNodeChildren, keeping only AliasType entries.
                var aliasTypeNodes = nodeType.GetNodeChildren().Concat(new[] { nodeType }).OfType<AliasType>();
                // An alias counts as unlinked when ResolveAliasReference is null.
                unlinkedAliases.AddRange(aliasTypeNodes.Where(alias => alias.ResolveAliasReference == null));
            }

            // Converts each entry back to a BaseNode. The Cast assumes every AliasType converts to
            // an Alias.
            return unlinkedAliases.Select(aliasType => aliasType.ToBaseNode()).Cast<Alias>();
        }

        /// <summary>
        /// Filters the specified <paramref name="selection"/> to include only <see cref="BaseNode"/>s
        /// on which <see cref="OnCreateAliasesFromSelection(ICommandParameter, ICompositionHost, DocumentEditSite)"/>
        /// can be executed.
        /// </summary>
        /// <param name="selection">The selection to filter.</param>
        /// <returns>A filtered selection, only including <see cref="BaseNode"/> objects which passed the filter.</returns>
        internal static IEnumerable<BaseNode> FilterSelectionForValidCreateAliasesFromSelection(IEnumerable<BaseNode> selection)
        {
            // Keeps a node when it has at least one descendant channel that is not itself an
            // alias, and its type is not root, target or targets. For example, a user channels
            // folder holding two user channels passes, while an alias folder holding only aliases
            // fails.
            return selection.Where(
                n => n.GetDescendantChannels(c => !(c is Alias)).Any()
                && !n.BaseNodeIsType(DisallowedNodeTypesForCreateAliasFromSelection));
        }

        private static bool CanCreateAliasesFromSelection(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Only nodes that point to channels that are not already aliased can have aliases created for them. This means for instance that
            // a user channels folder can be selected when there is at least one user channel descendant without an alias to it.

            var selection = FilterSelectionForValidCreateAliasesFromSelection(GetSelectedBaseNodesFromPalette(site)).ToList();

            // change the label title based on how many nodes are selected 
            parameter.LabelTitle = selection.HasExactly(1) && selection.Single() is IChannel
                ? LocalizedStrings.SystemDefinitionPalette_ContextMenu_CreateAliasFromSelection
                : LocalizedStrings.SystemDefinitionPalette_ContextMenu_CreateAliasesFromSelection;

            // Aliases are found through the document root of the first filtered node. An empty
            // filtered selection gives null here and disables the command.
            var documentRoot = selection.FirstOrDefault()?.GetDocumentRoot();
            var aliases = documentRoot?.GetAliases();
            if (aliases == null)
            {
                return false;
            }

            // Indexes the existing aliases so each candidate channel can be checked by node path.
            AliasCollection collection = new AliasCollection(aliases);

            // Enabled only if some candidate channel has no alias yet. A selection whose channels
            // are all aliased leaves the command disabled.
            return selection.SelectMany(n => GetBaseNodesThatCanHaveAlias(n, collection)).Any();
        }

        /// <summary>
        /// Returns the non-alias descendant channels of the node whose NodePath has no entry in the
        /// collection. The out value is discarded, and only the found flag decides.
        /// </summary>
        private static IEnumerable<BaseNode> GetBaseNodesThatCanHaveAlias(BaseNode baseNode, AliasCollection collection)
        {
#pragma warning disable SA1008 // Opening parenthesis should not be preceded by a space
            return baseNode.GetDescendantChannels(c => !(c is Alias)).Where(n => !collection.TryGetAliases(n.NodePath, out var aliases));
#pragma warning restore SA1008 // Opening parenthesis should not be preceded by a space
        }

        /// <summary>
        /// Captures the filtered selection before the modal browser opens and asks the user for an
        /// alias parent. After OK, it creates the aliases and then selects the new ones in the
        /// palette.
        /// </summary>
        private static void OnCreateAliasesFromSelection(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var selectedBaseNodes = GetSelectedBaseNodesFromPalette(site);
            var selectedItems = FilterSelectionForValidCreateAliasesFromSelection(selectedBaseNodes).ToList();

            // The browser is rooted at the Aliases section of the active system definition, so the
            // user picks where the new aliases go.
            var browser = new StorageChannelAndAliasBrowser
            {
                Width = 400,
                Height = 300,
                AliasView = false,
                StartNode = (BaseNodeType)host.GetActiveSystemDefinition().Root.GetAliases().BaseNodeType,
            };

            // Shows only nodes matching the two identifiers given to TravNdMatchGUIDFilter.
            browser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.ShowMatchingNodes, new TravNdMatchGUIDFilter(new[] { "e11f4519-09e6-4fb0-99df-2967c4313d67", "A579F6FF-5680-1F22-249C-2C499E16CDB8" }));
            // The initial selection is queued on the browser's dispatcher instead of being set at
            // once, so it runs after the current call has returned.
            browser.Dispatcher.BeginInvoke(new Action(() => browser.SetCurrentSelection(browser.StartNode)));

            host.ConfigurationDialogManager().ShowConfigurationWindow(
                ConfigurationDialogMode.Modal,
                browser,
                LocalizedStrings.SystemDefinitionPalette_CreateAliasesFromSelection_SelectParentTitle,
                null,
                () =>
                {
                    // OKed out
                    var baseNode = browser.GetCurrentSelection(true)?.ToBaseNode();
                    // Nothing is created when the browser has no current selection at OK.
                    if (baseNode != null)
                    {
                        // The returned list holds only the nodes created directly under the chosen
                        // parent. The palette therefore selects those folders and aliases, not the
                        // aliases nested inside new folders.
                        var aliases = CreateAliasesFromSelectionTransacted(selectedItems, baseNode, host);
                        var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
                        // Selecting the new nodes is deferred through host.BeginInvoke, so it runs
                        // after this OK callback has finished.
                        host.BeginInvoke(
                            () => paletteControl.SelectNodes(aliases.Select(a => a.NodePath)),
                            nameof(OnCreateAliasesFromSelection));
                    }
                },
                () =>
                {
                    // cancelled
                },
                (p, h, s) =>
                {
                    // always allow OK
                    return true;
                });
        }

        /// <summary>
        /// Transacted implementation of the Add Aliases from Selection complex command.
        /// </summary>
        /// <param name="selectedItems">The items selected in the target (tag or system def editor) where the control and indicator alias folder will be created.</param>
        /// <param name="aliasParent">The alias folder node to use as the root for the new alias hierarchy. Will be created if null.</param>
        /// <param name="host">The composition host the system definition is under.</param>
        /// <returns>Aliases created.</returns>
        public static IEnumerable<BaseNode> CreateAliasesFromSelectionTransacted(IEnumerable<BaseNode> selectedItems, BaseNode aliasParent, ICompositionHost host)
        {
            // The collection covers the whole Aliases section, reached from aliasParent or from
            // its nearest Aliases ancestor. A channel already aliased anywhere in that section is
            // therefore not aliased again.
            var collection = new AliasCollection(aliasParent as Aliases ?? aliasParent.GetFirstAncestorOfType<Aliases>());
            var createdNodes = new List<BaseNode>();

            // Additions are enlisted on the active system definition element and grouped in one
            // transaction labelled with the command's title.
            var toEnlist = host.GetActiveSystemDefinitionElement();

            using (var trans = toEnlist.TransactionManager.BeginTransaction(CreateAliasesFromSelection.LabelTitle))
            {
                // The helper builds its result list eagerly, so every addition is enlisted before
                // Commit.
                createdNodes.AddRange(DoCreateAliasesFromSelection(selectedItems, aliasParent, collection, toEnlist));
                trans.Commit();
            }

            return createdNodes;
        }

        /// <summary>
        /// Recursive worker that processes each item with at least one channel still lacking an
        /// alias. A section node gets a new AliasFolder and the worker recurses into its children;
        /// any other node gets an Alias pointing at its NodePath. Each new alias is added to the
        /// collection at once, which stops later items from aliasing the same channel twice.
        /// </summary>
        private static IEnumerable<BaseNode> DoCreateAliasesFromSelection(IEnumerable<BaseNode> selectedItems, BaseNode aliasParent, AliasCollection collection, Element toEnlist)
        {
            var createdNodes = new List<BaseNode>();

            // Ensure the folders are processed before the children (e.g. "processor/global" comes before "processor/global/foo")
            var potentialFolders = selectedItems.Where(n => n.BaseNodeType is SectionType).OrderBy(n => n.NodePath.Length).ToList();

            // Make sure the selected items are processed first so that any created folders get filled before we clone descendant channels and folders
            foreach (BaseNode node in potentialFolders.Concat(selectedItems.Except(potentialFolders)).ToList())
            {
                // For example, selecting folder 'A' and its channel 'A/x' processes 'A' first,
                // creating alias folder A with alias x and recording x. When 'A/x' comes up, it
                // has no unaliased channel left and is skipped. Except also drops duplicate items.
                if (GetBaseNodesThatCanHaveAlias(node, collection).Any())
                {
                    // The name is made unique among the existing children of aliasParent, starting
                    // from the source node's name.
                    var name = VeriStand.ServiceModel.VeriStandHelper.FindUniqueNameForChild(aliasParent.BaseNodeType, node.Name, false);
                    BaseNode createdNode = null;
                    if (node.BaseNodeType is SectionType)
                    {
                        createdNode = new AliasFolder(name, node.Description);
                        toEnlist.EnlistBaseNodeAdd(aliasParent, createdNode);
                        // The recursion's created nodes are not added to createdNodes, so only
                        // this level's nodes are returned.
                        DoCreateAliasesFromSelection(node.GetChildren(), createdNode, collection, toEnlist);
                    }
                    else
                    {
                        createdNode = new Alias(name, node.Description, node.NodePath);
                        toEnlist.EnlistBaseNodeAdd(aliasParent, createdNode);
                        // Recording the alias immediately keeps GetBaseNodesThatCanHaveAlias
                        // accurate for the remaining items.
                        collection.Add((Alias)createdNode);
                    }

                    createdNodes.Add(createdNode);
                }
            }

            return createdNodes;
        }

        /// <summary>
        /// Requires exactly one alias or user channel container in the selection. Selected nodes of
        /// other types do not count toward or against it.
        /// </summary>
        private static bool CanCreateFolder(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSelectedNodesOfTypes(site, AllowedNodeTypesForFolderParent).HasExactly(1);
        }

        /// <summary>
        /// Opens a configuration pane for a new folder under the single eligible parent, using the
        /// view model chosen by CreateNewFolderViewModel.
        /// </summary>
        private static void OnCreateFolder(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var configurationPane = new SystemDefinitionPaletteConfigurationControl(
                CreateNewFolderViewModel(GetSelectedNodesOfTypes(site, AllowedNodeTypesForFolderParent).Single(), host), site);
            configurationPane.ShowWindow(LocalizedStrings.SystemDefinitionPalette_Configuration_NewFolder_Title);
        }

        /// <summary>
        /// Chooses the folder view model from the parent's class. User channel containers get a
        /// UserChannelsFolder model and alias containers get an AliasFolder model, each given null
        /// as its first argument. Any other parent throws NotSupportedException.
        /// </summary>
        internal static SystemDefinitionPaletteElementViewModel CreateNewFolderViewModel(
            BaseNode parentBaseNode, ICompositionHost host)
        {
            if (parentBaseNode is UserChannels || parentBaseNode is UserChannelsFolder)
            {
                return new UserChannelsFolderPaletteViewModel(null, parentBaseNode, host);
            }
            else if (parentBaseNode is Aliases || parentBaseNode is AliasFolder)
            {
                return new AliasFolderPaletteViewModel(null, parentBaseNode, host);
            }
            else
            {
                throw new NotSupportedException("Cannot create a folder for the specified parent.");
            }
        }

        /// <summary>
        /// Reports the current filter state through the checkable parameter so the toggle appears
        /// checked or unchecked. The cast requires the parameter to be a CheckableCommandParameter,
        /// and the command is disabled when no palette is found.
        /// </summary>
        private static bool CanFilter(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var systemDefinitionPaletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            if (systemDefinitionPaletteControl == null)
            {
                return false;
            }

            ((CheckableCommandParameter)parameter).IsChecked = systemDefinitionPaletteControl.EnablePaletteFilter;
            return true;
        }

        /// <summary>
        /// Flips EnablePaletteFilter on the palette found for the site.
        /// </summary>
        private static void OnFilter(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var systemDefinitionPaletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            systemDefinitionPaletteControl.EnablePaletteFilter = !systemDefinitionPaletteControl.EnablePaletteFilter;
        }

        /// <summary>
        /// Enabled only when the selection is non-empty and uniform. Every node must be an
        /// AliasFolder, or every node a UserChannelsFolder, CalculatedChannelFolder, UserChannel or
        /// Alias. For example, two aliases give true, while an alias with an alias folder gives
        /// false. The lazy node sequence is rebuilt on each Any and All test.
        /// </summary>
        private static bool CanExecuteProperties(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var systemDefinitionPaletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            var nodes = systemDefinitionPaletteControl?.GetSelectedItems().Select(SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode);
            if (nodes?.Any() == true)
            {
                if (!nodes.All(node => node is AliasFolder))
                {
                    if (!nodes.All(node => node is UserChannelsFolder))
                    {
                        if (!nodes.All(node => node is CalculatedChannelFolder))
                        {
                            if (!nodes.All(node => node is UserChannel))
                            {
                                return nodes.All(node => node is Alias);
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The pane is built from the site alone, with no view model passed here.
        /// </summary>
        private static void OnChangeProperties(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var configurationPane = new SystemDefinitionPaletteConfigurationControl(site);
            configurationPane.ShowWindow(LocalizedStrings.Properties);
        }

        /// <summary>
        /// Shared by the single and multiple user channel commands: exactly one selected user
        /// channel container is required.
        /// </summary>
        private static bool CanCreateUserChannel(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSelectedNodesOfTypes(site, AllowedNodeTypesForUserChannelParent).HasExactly(1);
        }

        private static void OnCreateUserChannel(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The parent is the one eligible node that CanCreateUserChannel checked for.
            var selectedNode = GetSelectedNodesOfTypes(site, AllowedNodeTypesForUserChannelParent).Single();
            var configurationPane = new SystemDefinitionPaletteConfigurationControl(
                new UserChannelPaletteViewModel(null, selectedNode, host), site);
            configurationPane.ShowWindow(LocalizedStrings.SystemDefinitionPalette_Configuration_NewUserChannel_Title);
        }

        /// <summary>
        /// Same parent rule as OnCreateUserChannel, but with a view model for creating several
        /// channels at once.
        /// </summary>
        private static void OnCreateMultipleUserChannels(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var configurationPane = new SystemDefinitionPaletteConfigurationControl(
                new MultipleUserChannelsPaletteViewModel(GetSelectedNodesOfTypes(site, AllowedNodeTypesForUserChannelParent).Single(), host), site);
            configurationPane.ShowWindow(LocalizedStrings.SystemDefinitionPalette_Configuration_MultipleNewUserChannels_Title);
        }

        /// <summary>
        /// Exactly one selected alias container enables the command.
        /// </summary>
        private static bool CanCreateAlias(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSelectedNodesOfTypes(site, AllowedNodeTypesForAliasParent).HasExactly(1);
        }

        /// <summary>
        /// Opens the new alias pane under the single eligible alias container.
        /// </summary>
        private static void OnCreateAlias(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var selectedNode = GetSelectedNodesOfTypes(site, AllowedNodeTypesForAliasParent).Single();
            var configurationPane = new SystemDefinitionPaletteConfigurationControl(new AliasPaletteViewModel(null, selectedNode, host), site);
            configurationPane.ShowWindow(LocalizedStrings.SystemDefinitionPalette_Configuration_NewAlias_Title);
        }

        /// <summary>
        /// Imports aliases from the chosen file inside one transaction and commits only when the
        /// import reports success. On failure, the transaction is disposed without Commit and an
        /// error box is shown.
        /// </summary>
        private static void OnImportAliases(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Null when no node sequence is supplied. SingleOrDefault still throws when more than
            // one sequence is supplied.
            IEnumerable<BaseNode> nodes = parameter.QueryService<IEnumerable<BaseNode>>().SingleOrDefault();
            
            var dialog = new LongPathOpenFileDialog
            {
                Title = LocalizedStrings.SystemDefinitionCommands_ImportAliasesTitle,
                Filter = AliasFileFilter,
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() == true)
            {
                bool success;
                VeriStandHelper sdHelper = host.GetSharedExportedValue<VeriStandHelper>();
                EnvoyManager projectEnvoy = host.GetActiveProject().GetActiveSystemDefinitionEnvoyManager();

                using (var transaction = projectEnvoy.TransactionManager.BeginTransaction("Import aliases"))
                {
                    success = sdHelper.ActiveSystemDefinition.ImportAliasesFromFile(
                        dialog.FileName,
                        projectEnvoy,
                        nodes);

                    if (success)
                    {
                        transaction.Commit();
                    }
                }

                if (!success)
                {
                    NIMessageBox.Show(
                        LocalizedStrings.SystemDefinitionCommands_ImportAliasesErrorMessage,
                        LocalizedStrings.SystemDefinitionCommands_ImportAliasesTitle,
                        NIMessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Enabled when there is at least one alias to export, taken from the supplied nodes or
        /// else from the whole Aliases section.
        /// </summary>
        private static bool CanExportAliases(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetSelectedAliasesOrAll(parameter, host).Any();
        }

        /// <summary>
        /// The alias list is collected before the save dialog opens. Errors from the dialog or the
        /// export that pass ExceptionHelper.ShouldExceptionBeCaught become an error box, and other
        /// errors propagate.
        /// </summary>
        private static void OnExportAliases(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var aliasesToExport = GetSelectedAliasesOrAll(parameter, host);

            try
            {
                var dialog = new LongPathSaveFileDialog
                {
                    Title = LocalizedStrings.SystemDefinitionCommands_ExportAliasesTitle,
                    Filter = AliasFileFilter,
                };
                if (dialog.ShowDialog() == true)
                {
                    host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.ExportAliasesToFile(dialog.FileName, aliasesToExport);
                }
            }
            catch (Exception error) when (ExceptionHelper.ShouldExceptionBeCaught(error))
            {
                NIMessageBox.Show(LocalizedStrings.SystemDefinitionCommands_ExportAliasesErrorMessage,
                       LocalizedStrings.SystemDefinitionCommands_ExportAliasesTitle,
                       NIMessageBoxButton.OK,
                       MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Sources are tried in order: the node sequence from the command parameter, then the root
        /// Aliases node of the active system definition, then an empty sequence. Distinct drops
        /// aliases reached twice, such as when both a folder and its parent are supplied.
        /// </summary>
        private static IEnumerable<Alias> GetSelectedAliasesOrAll(ICommandParameter parameter, ICompositionHost host)
        {
            var nodes = parameter.QueryService<IEnumerable<BaseNode>>().SingleOrDefault()
                ?? host.GetActiveSystemDefinition()?.Root.GetAliases().ToEnumerable()
                ?? Enumerable.Empty<BaseNode>();

            return nodes.SelectMany(n => n.GetDescendantChannels()).OfType<Alias>().Distinct();
        }

        /// <summary>
        /// Reads the palette selection directly rather than the command parameter.
        /// </summary>
        private static bool CanLocateNodeInSystemExplorer(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            IEnumerable<BaseNode> selectedBaseNodes = GetSelectedBaseNodesFromPalette(site);

            // make sure one node is selected and it is not a ParameterType type since this can only be located under the root in the SD
            return selectedBaseNodes.HasExactly(1) && !(selectedBaseNodes.Single().BaseNodeType is ParameterType);
        }

        /// <summary>
        /// Launches the system explorer at the node's path and returns without waiting, because
        /// IgnoreAwait discards the task.
        /// </summary>
        private static void OnLocateNodeInSystemExplorer(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            BaseNode selectedBaseNode = GetSelectedBaseNodesFromPalette(site).Single();
            Envoy envoy = site.Host.GetActiveProject().GetActiveSystemDefinitionEnvoy();
            VeriStandInterop.LaunchSystemExplorerAsync(site, envoy, selectedBaseNode.NodePath).IgnoreAwait();
        }


        /// <summary>
        /// Only channel nodes (IChannel) can be shown, and only one at a time.
        /// </summary>
        private static bool CanShowInMappingDiagram(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var selectedBaseNodes = GetSelectedBaseNodesFromPalette(site);

            // make sure one node is selected and it is of a selectable type
            return selectedBaseNodes.HasExactly(1) && selectedBaseNodes.Single() is IChannel;
        }

        /// <summary>
        /// Finds the diagram content for the selected channel and asks the system definition
        /// document to locate it. When that content is a terminal with a connected wire, the wire
        /// is located instead. Nothing happens when no content or document is found.
        /// </summary>
        private static void ExecuteShowInMappingDiagram(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            BaseNode selectedBaseNode = GetSelectedBaseNodesFromPalette(site).Single();
            var systemDefinitionElement = host.GetActiveSystemDefinitionElement();
            Content diagramNode = GetRelatedDiagramContentForSelection(systemDefinitionElement, selectedBaseNode);
            if (diagramNode != null)
            {
                SystemDefinitionDocument systemDefinitionDocument = GetSystemDefinitionDocument(host);
                if (systemDefinitionDocument != null)
                {
                    var desiredContentToFind = (diagramNode as MappingDiagramNodeTerminal)?.ConnectedWire ?? diagramNode;
                    FindViewModelOptions options = new FindViewModelOptions(true, true, true);
                    systemDefinitionDocument.FindViewModelForModelElement(desiredContentToFind, options, null);
                }
            }
        }

        /// <summary>
        /// Starts from the content found on the system definition element. If that content is an
        /// AliasMappingNode, the result is replaced by the node found for the same base node among
        /// the channel mapping diagrams.
        /// </summary>
        private static Content GetRelatedDiagramContentForSelection(Element systemDefinitionElement, BaseNode selectedBaseNode)
        {
            Content diagramNode = systemDefinitionElement?.FindChannelDiagramContentForBaseNode(selectedBaseNode);

            // only diagram nodes for base nodes that are not aliases are linked to alias mapping diagram nodes. To find a matching 
            // alias mapping diagram node for this base node, the other mapping diagrams need to be searched for a matching diagram.
            if (diagramNode is AliasMappingNode)
            {
                // Walks the system definition envoy breadth first, with a predicate excluding
                // Diagram elements, and keeps the ChannelMappingDiagram results.
                var channelMappingDiagrams =
                    systemDefinitionElement.GetSystemDefinitionEnvoy()
                        .GetDescendantsBreadthFirst(e => !(e is Diagram))
                        .OfType<ChannelMappingDiagram>().ToList();
                diagramNode = channelMappingDiagrams.FindNodeForBaseNode(selectedBaseNode);
            }

            return diagramNode;
        }

        /// <summary>
        /// Returns null when the envoy has no reference definition. Otherwise, Edit is called on
        /// the envoy before the document is bound, and the bound document is cast to
        /// SystemDefinitionDocument.
        /// </summary>
        private static SystemDefinitionDocument GetSystemDefinitionDocument(ICompositionHost host)
        {
            var systemDefinitionEnvoy = host.GetActiveProject().GetActiveSystemDefinitionEnvoy();
            if (systemDefinitionEnvoy.ReferenceDefinition != null)
            {
                systemDefinitionEnvoy.Edit();
                return (SystemDefinitionDocument)host.GetSharedExportedValue<IDocumentManager>()
                    .BindDocument(systemDefinitionEnvoy);
            }
            return null;
        }

        /// <summary>
        /// One command serves every filter choice: parameter.Parameter carries this menu entry's
        /// PaletteFilter value. The entry is checked when that value equals the palette's current
        /// filter, so only the entry for the active filter appears checked.
        /// </summary>
        private static bool CanSetFilter(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            if (paletteControl == null)
            {
                return false;
            }

            var filter = (SystemDefinitionPaletteControl.PaletteFilter)parameter.Parameter;
            ((CheckableCommandParameter)parameter).IsChecked = filter == paletteControl.SelectedPaletteFilter;
            return true;
        }

        /// <summary>
        /// Applies the filter value carried by this entry's parameter to the palette.
        /// </summary>
        private static void OnSetFilter(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(site);
            var filter = (SystemDefinitionPaletteControl.PaletteFilter)parameter.Parameter;
            paletteControl.SetPaletteFilter(filter);
        }
    }
}
