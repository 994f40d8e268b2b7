/*
 * Turns each target of a system definition into an embedded target definition with a mapping
 * diagram inside the envoy manager's file, then deletes target definitions for targets that no
 * longer exist. The static ConvertAsync builds an instance, switches to the UI thread if it lacks
 * read access, and for each target finds or creates the definition and calls ConvertTarget.
 * ConvertTarget creates nodes through BaseNodeConverter and records every converter in two lookup
 * tables, one by node type and one by node path. Later steps read those tables, so children must
 * be created before wrappers are reconnected, SLSC channels moved or cables built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Linking;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Handles conversions from the SystemDefinition API to the source model.
    /// </summary>
    public class SystemDefinitionConverter
    {
        /// <summary>
        /// Channel mappings read from the system definition when the instance is created;
        /// CreateCables turns them into wires.
        /// </summary>
        private ChannelMappingCollection _channelMappingCollection;
        private IEnumerable<Lazy<ISystemDefinitionContentConverter>> _converters;
        /// <summary>
        /// Converters keyed by base node type; GetAllConvertedNodesOnTarget reads their owning
        /// nodes to collect the converted diagram nodes.
        /// </summary>
        private readonly Dictionary<BaseNodeType, BaseNodeConverter> _baseNodeInfo = new Dictionary<BaseNodeType, BaseNodeConverter>();
        /// <summary>
        /// Converters keyed by base node path, filled by InitializeInfo and rewritten by
        /// RemoveSlscModuleChannelsFromSlscNode; mapping endpoints and orphaned wrappers are looked
        /// up here by path.
        /// </summary>
        private readonly Dictionary<string, BaseNodeConverter> _pathToBaseNodeInfo = new Dictionary<string, BaseNodeConverter>();

        /// <summary>
        /// Prevents a default instance of the <see cref="SystemDefinitionConverter"/> class from being created.
        /// </summary>
        protected SystemDefinitionConverter()
        {
        }

        /// <summary>
        /// Composition host of the envoy manager, so EnvoyManager must be set before this is read.
        /// </summary>
        private ICompositionHost Host
        {
            get
            {
                return EnvoyManager.Host;
            }
        }

        private EnvoyManager EnvoyManager
        {
            get;
            set;
        }

        private Root Root
        {
            get;
            set;
        }

        private IEnumerable<Lazy<ISystemDefinitionContentConverter>> Converters
        {
            // The content converter exports are fetched from the host on first use and then cached
            // for every later base node.
            get { return _converters ?? (_converters = Host.GetExports<ISystemDefinitionContentConverter>()); }
        }

        /// <summary>
        /// Copied into each BaseNodeConverter; ConvertAsync sets it per target, true only when an
        /// envoy for the target already existed, so only content added on a re-conversion is
        /// flagged as new.
        /// </summary>
        private bool MarkNewContent { get; set; }

        /// <summary>
        /// Converts a system definition.
        /// Does not save the system definition or any changes that were made to a file envoy.
        /// </summary>
        /// <returns>The <see cref="TargetDefinition"/>'s for each target that was converted.</returns>
        /// <param name="systemDefinition">The system definition to convert.</param>
        /// <param name="systemDefinitionEnvoyManager">The manager containing the system definition.</param>
        public static Task<IEnumerable<TargetDefinition>> ConvertAsync(SystemDefinition systemDefinition, EnvoyManager systemDefinitionEnvoyManager)
        {
            // A null manager fails here before any state is built; the assertion below rejects a
            // project, which is not the system definition's own manager.
            Verifier.VerifyArgumentIsNotNull(systemDefinitionEnvoyManager, "systemDefinitionEnvoyManager");
            Log.Assert(3102940718, !(systemDefinitionEnvoyManager is NationalInstruments.SourceModel.Envoys.Project), "Should never pass in project");
            LogHelper.LogFunctionCall(Log.Global, "C:\\agent\\w\\1\\s\\Source\\ConfigurationBasedSoftware\\VeriStand\\VeriStand.Configuration\\SourceModel\\Mapping\\SystemDefinitionConverter.cs", "ConvertAsync");
            // The instance carries all per-conversion state, so a fresh one is built for each
            // call.
            SystemDefinitionConverter converter = CreateAndInitialize(systemDefinition, systemDefinitionEnvoyManager);
            return converter.ConvertAsync();
        }

        private static SystemDefinitionConverter CreateAndInitialize(SystemDefinition systemDefinition, EnvoyManager envoyManager)
        {
            // Root, EnvoyManager and the mapping collection are set together because ConvertAsync
            // and every helper read them without checks.
            SystemDefinitionConverter systemDefinitionConverter = new SystemDefinitionConverter
            {
                Root = systemDefinition.Root,
                EnvoyManager = envoyManager,
                _channelMappingCollection = new ChannelMappingCollection(systemDefinition),
            };

            // Runs once, outside any transaction, before any target is converted.
            systemDefinitionConverter.Root.GetAliases().RemoveContentIdentifierNonTransacted();
            return systemDefinitionConverter;
        }

        private async Task<IEnumerable<TargetDefinition>> ConvertAsync()
        {
            // Diagram edits need read access; without it the rest of the method resumes on the UI
            // thread.
            if (!EnvoyManager.TransactionRecruiter.CheckReadAccess())
            {
                await Host.ContinueOnUI("ConvertAsync");
            }

            List<TargetDefinition> targetDefinitions = new List<TargetDefinition>();
            List<Envoy> mappingEnvoys = new List<Envoy>();

            foreach (Target target in Root.GetTargets().GetTargetList())
            {
                // Null means no diagram exists yet for this target, which also turns on full auto
                // layout in ConvertTarget.
                Envoy envoy = FindEnvoyForTarget(target);
                bool newTarget = envoy == null;

                MarkNewContent = envoy != null;

                // An envoy whose reference definition is not a TargetDefinition is handled like a
                // missing one, and a new definition is created.
                TargetDefinition targetDefinition = envoy?.ReferenceDefinition as TargetDefinition;
                // The scope and the embedded definition are created with transaction recording
                // off, so creating them is not recorded as a transaction.
                using (EnvoyManager.TransactionRecruiter.DisableTransactionRecording())
                {
                    if (targetDefinition == null)
                    {
                        // find a target scope in the file, then add an embedded definition.
                        var targetScopeService = EnvoyManager.Components.OfType<ITargetScopeService>().FirstOrDefault();
                        // With no target scope service among the file's components, a name
                        // tracking scope is added that resolves names upward automatically.
                        if (targetScopeService == null)
                        {
                            targetScopeService = EnvoyManager.AddNewNameTrackingScope();
                            targetScopeService.AutomaticallyResolveUp = true;
                        }

                        EnvoyCreateInfo createInfo = EnvoyCreateInfo.CreateForNew(TargetDefinition.TargetDefinitionBindingKeyword, target.Name);
                        envoy = targetScopeService.Envoy.AddNewEmbeddedDefinitionReference(createInfo);
                        targetDefinition = (TargetDefinition)envoy.ReferenceDefinition;
                    }
                }

                // Every target's definition and envoy are collected, whether found or created, so
                // the cleanup below keeps them.
                ConvertTarget(targetDefinition, target, newTarget);
                targetDefinitions.Add(targetDefinition);
                mappingEnvoys.Add(envoy);
            }

            // Once all the targets have been converted, we will delete any stray target definitions.
            List<Envoy> extraMappingEnvoys = EnvoyManager.FindTargetDefinitionEnvoys().ToList().Except(mappingEnvoys).ToList();

            // envoys for only the target system definitions that no longer exist
            if (extraMappingEnvoys.Count > 0)
            {
                // Deletions of definitions whose target is gone are grouped in one transaction
                // that must change the file; when nothing is stale no transaction is opened.
                using (var transaction = EnvoyManager.TransactionManager.BeginTransaction("Delete extra target definition envoys.", TransactionPurpose.FileMustChange))
                {
                    foreach (var mappingEnvoy in extraMappingEnvoys)
                    {
                        mappingEnvoy.Delete();
                    }

                    transaction.Commit();
                }
            }

            // The conversion result is saved through the envoy that references this system
            // definition file.
            SystemDefinitionEnvoy.SaveSystemDefinitionConversion();

            LogHelper.LogSystemDefinitionCeipData(Root); // collect Usage data for CEIP

            return targetDefinitions;
        }

        private Envoy SystemDefinitionEnvoy
        {
            get
            {
                // The envoy manager's file must be a DefinitionBoundary; any other file type makes
                // this cast throw.
                return ((DefinitionBoundary)EnvoyManager.File).ReferencingEnvoy;
            }
        }

        /// <summary>
        /// Looks up the content wrapping the target: if it is a TargetDefinition its referencing
        /// envoy is returned, if it is an envoy that is returned, and anything else gives null.
        /// </summary>
        private Envoy FindEnvoyForTarget(Target target)
        {
            // The lookup is done against this envoy manager, so content in other managers is not
            // matched.
            Content content = BaseNodeToContentTable.GetContentWrapperOwnerOrSelf(target, EnvoyManager);
            if (content is TargetDefinition mappingDefinition)
            {
                return mappingDefinition.ReferencingEnvoy;
            }
            else
            {
                return content as Envoy;
            }
        }

        /// <summary>
        /// Rebuilds one target's mapping diagram from the system definition; autoLayout is true for
        /// a new target, which lays out the whole diagram instead of only the added nodes.
        /// </summary>
        private void ConvertTarget(TargetDefinition targetDefinition, Target target, bool autoLayout)
        {
            // This will give us a list of pre-existing nodes before we start messing with editing the target.
            // This is necessary because wrapper nodes with envoys are removed when changes are made to the target.
            List<MappingDiagramNode> existingNodes = targetDefinition.RootDiagram.Nodes.OfType<MappingDiagramNode>().ToList();
            List<MappingDiagramNode> convertedNodes;
            List<MappingDiagramNode> nodesForLayout;

            // All diagram edits share one transaction, tagged below so the changes are not pushed
            // back into the system definition.
            using (var tx = targetDefinition.TransactionManager.BeginTransaction("edit diagram", TransactionPurpose.FileMustChange))
            {
                targetDefinition.Target = target;
                BaseNodeConverter converter = BaseNodeConverter.Create(target, targetDefinition.RootDiagram);
                converter.MarkNewContent = MarkNewContent;
                targetDefinition.TargetName = target.Name;
                targetDefinition.ReferencingEnvoy.Name = new QualifiedName(target.Name);
                targetDefinition.IPAddress = target.IPAddress;
                targetDefinition.OperatingSystem = target.OperatingSystem;
                // Creates child converters for the target's subtree, each passed through
                // InitializeInfo so it is recorded in both tables.
                converter.CreateChildren(InitializeInfo);

                // Aliases sit under a separate root, so they are converted here under the target
                // converter, keeping only aliases on this target or aliases with no linked
                // channel.
                CreateInfo(Root.GetAliases(), converter).CreateChildren(
                    InitializeInfo,
                    baseNodeConverter => baseNodeConverter.BaseNode.IsNodeOnTarget(target) || IsUnlinkedAlias(baseNodeConverter.BaseNode));

                // Must follow child creation, because it matches orphaned wrappers against
                // converters registered by path.
                ReconnectRemovedContentWrappers(targetDefinition);
                RemoveSlscModuleChannelsFromSlscNode(targetDefinition);
                // Cables run after the SLSC step, so mappings resolve to the module converters
                // that step put in the path table.
                CreateCables(targetDefinition);
                convertedNodes = GetAllConvertedNodesOnTarget(targetDefinition).ToList();
                // Nodes that were not on the diagram before the edit are the ones to flag and lay
                // out; for a new target this is every converted node.
                nodesForLayout = convertedNodes.Except(existingNodes).ToList();

                if (MarkNewContent)
                {
                    nodesForLayout.ForEach(n => n.MarkAsNewContent());
                }

                // clear any values that are copied from system definition.
                var convertedNodes2 = targetDefinition.RootDiagram.Nodes.OfType<MappingDiagramNode>().ToList();
                // Nodes not connected to the system definition lose their new-content setting.
                foreach (var node in convertedNodes2.Where(n => !n.IsConnectedToSystemDefinition))
                {
                    node.ClearNewContentUserSetting();
                }

                // Terminals that are removed content, or that sit on unconnected nodes, lose the
                // setting too, and so does the wire attached to them.
                foreach (var terminal in convertedNodes2.SelectMany(n => n.MappingTerminals).Where(t => t.IsRemovedContent || !t.Node.IsConnectedToSystemDefinition))
                {
                    terminal.ClearNewContentUserSetting();
                    var wire = terminal.ConnectedWire;
                    if (wire != null)
                    {
                        wire.ClearNewContentUserSetting();
                    }
                }

                // Runs after cables exist, since a terminal's direction is only set from its base
                // nodes when no wire is attached.
                UpdateTerminals(convertedNodes);
                tx.AddTag(new SystemDefinitionTag { DoNotApplyChangesToSystemDefinition = true });
                // This tag records the target definition and its converted nodes with the
                // committed transaction.
                tx.AddTag(new ConvertTargetTag(targetDefinition, convertedNodes));
                tx.Commit();
            }

            // Layout runs after the edit transaction commits, each step in its own transaction.
            if (autoLayout)
            {
                EnsureMinimumNodeWidth(targetDefinition, convertedNodes);
                DoLayout(targetDefinition, Enumerable.Empty<NationalInstruments.SourceModel.Content>());
            }
            else if (nodesForLayout.Count > 0)
            {
                EnsureMinimumNodeWidth(targetDefinition, nodesForLayout);
                // Existing nodes keep their places; added nodes are moved right of the diagram and
                // only they are passed to auto layout.
                ShiftNodesRight(targetDefinition, convertedNodes, nodesForLayout);
                DoLayout(targetDefinition, nodesForLayout);
            }

            // Runs last, after every layout transaction has committed.
            targetDefinition.TransactionManager.DiscardAllTransactions();
        }

        /// <summary>
        /// True only for an Alias with no linked channel; every other base node type, including a
        /// null node, gives false.
        /// </summary>
        private bool IsUnlinkedAlias(BaseNode baseNode)
        {
            Alias alias = baseNode as Alias;
            if (alias != null)
            {
                return alias.LinkedChannel == null;
            }

            return false;
        }

        /// <summary>
        /// Extra terminals may be created on an SC node. We remove those terminals and move the children
        /// to their SLSC module node counter parts.
        /// </summary>
        private void RemoveSlscModuleChannelsFromSlscNode(TargetDefinition targetDefinition)
        {
            // Only top-level diagram nodes are searched; the first SLSC node found is the only one
            // processed.
            IEnumerable<MappingDiagramNode> mappingDiagramNodes = targetDefinition.RootDiagram.Nodes.OfType<MappingDiagramNode>();
            SlscMappingNode slscNode = mappingDiagramNodes.OfType<SlscMappingNode>().FirstOrDefault();
            IEnumerable<SlscModuleCustomDevice> slscModules = mappingDiagramNodes.OfType<SlscModuleCustomDevice>();
            if (slscNode == null || slscModules.HasExactly(0))
            {
                return;
            }

            // Keyed by node path; two connected modules with the same path would make ToDictionary
            // throw.
            Dictionary<string, SlscModuleCustomDevice> slscModulesByBaseNodePath = slscModules.Where(m => m.IsConnectedToSystemDefinition).ToDictionary(m => m.BaseNode.NodePath);

            // Both the terminal list and each terminal's base node list are copied, because moving
            // base nodes and removing terminals change them during the loop.
            foreach (MappingDiagramNodeTerminal slscTerminal in slscNode.MappingTerminals.ToList())
            {
                // the list will be changed when we move the base nodes to their appropriate module / terminals
                foreach (var baseNode in slscTerminal.BaseNodes.ToList())
                {
                    string baseNodePath = baseNode.NodePath;
                    // A prefix match picks the module: a channel whose path starts with a module's
                    // path belongs to it, and the first match in dictionary order wins.
                    var module = slscModulesByBaseNodePath.FirstOrDefault(n => baseNodePath.StartsWith(n.Key)).Value;
                    if (module != null)
                    {
                        // The wire branch is removed before the base node leaves the terminal, and
                        // the path entry is replaced so cables later attach to the module instead
                        // of the SLSC node.
                        slscTerminal.RemoveConnectedWireBranch();
                        slscTerminal.RemoveBaseNode(baseNode);
                        _pathToBaseNodeInfo[baseNodePath] = BaseNodeConverter.Create(module, baseNode);
                    }
                }

                // A terminal left with no channels is dropped, and one left with a single channel
                // takes its default name.
                if (slscTerminal.BaseNodes.HasExactly(0))
                {
                    slscNode.RemoveTerminal(slscTerminal);
                }
                else if (slscTerminal.BaseNodes.HasExactly(1))
                {
                    slscTerminal.SetNameToDefault();
                }
            }
        }

        /// <summary>
        /// Reattaches base nodes to wrappers that lost them while the target was edited, matching
        /// them by node path.
        /// </summary>
        private void ReconnectRemovedContentWrappers(TargetDefinition targetDefinition)
        {
            IEnumerable<BaseNodeWrapper> allWrappers = targetDefinition.GetDescendantsBreadthFirst().OfType<BaseNodeWrapper>();

            // Paths already bound elsewhere are excluded, so a base node is never attached to two
            // wrappers.
            HashSet<string> alreadyConnectedPaths = allWrappers.Where(w => w.BaseNode != null).Select(w => w.NodePath).ToHashSet();

            // Only wrappers with a non-empty path whose grandparent is a node connected to the
            // system definition are candidates.
            IEnumerable<BaseNodeWrapper> wrappersWithMissingBaseNode = allWrappers.Where(w => w.BaseNode == null &&
                !string.IsNullOrEmpty(w.NodePath) &&
                !alreadyConnectedPaths.Contains(w.NodePath) &&
                (w.Owner?.Owner as MappingDiagramNode)?.IsConnectedToSystemDefinition == true);

            Dictionary<string, BaseNodeWrapper> nodePathToWrapper = new Dictionary<string, BaseNodeWrapper>();
            foreach (var shell in wrappersWithMissingBaseNode)
            {
                // If several orphaned wrappers share a path, the last one found is the one
                // reconnected.
                nodePathToWrapper[shell.NodePath] = shell;
            }

            foreach (BaseNodeConverter info in _pathToBaseNodeInfo.Values)
            {
                BaseNode baseNode = info.BaseNode;
                // Calculated channels are skipped here, because CreateCables refreshes their
                // connections separately.
                if (baseNode is SystemDefinitionAPI.CalculatedChannel)
                {
                    continue;
                }

                // The base node must also be on this target, so a converter recorded for another
                // target cannot take its wrapper.
                if (nodePathToWrapper.TryGetValue(baseNode.NodePath, out var wrapper) && baseNode.IsNodeOnTarget(targetDefinition.Target))
                {
                    wrapper.BaseNode = baseNode;
                    // The base node is assigned before the data source is restored.
                    wrapper.RestoreDataSource();
                }
            }
        }

        /// <summary>
        /// Removed-content terminals and calculated channel nodes keep their direction and name,
        /// but every terminal refreshes its data type.
        /// </summary>
        private void UpdateTerminals(IEnumerable<MappingDiagramNode> nodes)
        {
            foreach (MappingDiagramNode node in nodes)
            {
                foreach (MappingDiagramNodeTerminal terminal in node.MappingTerminals)
                {
                    if (!terminal.IsRemovedContent && !(node is CalculatedChannel))
                    {
                        if (terminal.ConnectedWire == null)
                        {
                            // Direction is guessed from the base nodes only when no wire is
                            // attached; a wired terminal keeps its current direction.
                            terminal.Direction = terminal.BaseNodes.GetDirectionHint();
                        }

                        if (terminal.HasSingleChannel)
                        {
                            terminal.SetNameToDefault();
                        }
                    }

                    terminal.UpdateDataType();
                }
            }
        }

        private void Delete(IEnumerable<NationalInstruments.SourceModel.Element> wiresOrNodes)
        {
            foreach (Element node in wiresOrNodes)
            {
                node.Delete();
            }
        }

        /// <summary>
        /// A terminal with no base nodes is removed from its node; calculated channel nodes are
        /// skipped, and the list is copied because removal changes it.
        /// </summary>
        private void RemoveTerminalsForDeletedChannels(IEnumerable<MappingDiagramNode> nodes)
        {
            foreach (MappingDiagramNode node in nodes.Where(n => !(n is CalculatedChannel)))
            {
                foreach (MappingDiagramNodeTerminal terminal in node.MappingTerminals.ToList())
                {
                    if (!terminal.BaseNodes.Any())
                    {
                        // Terminal wasn't mapped to any BaseNodes - the channel must have been deleted in the system def.
                        node.RemoveTerminal(terminal);
                    }
                }
            }
        }

        /// <summary>
        /// Asks each terminal of every given node to remove its empty wrappers.
        /// </summary>
        private void RemoveExtraBaseNodeWrappers(IEnumerable<MappingDiagramNode> nodes)
        {
            foreach (var node in nodes)
            {
                foreach (MappingDiagramNodeTerminal terminal in node.MappingTerminals)
                {
                    terminal.RemoveEmptyWrappers();
                }
            }
        }

        private IEnumerable<MappingDiagramNode> GetAllConvertedNodesOnTarget(TargetDefinition targetDefinition)
        {
            // Owning nodes are de-duplicated and limited to this definition, because the converter
            // table keeps entries from targets converted earlier.
            return _baseNodeInfo.Values.Select(i => i.OwningNode).WhereNotNull().Distinct().Where(node => node.Definition.Equals(targetDefinition));
        }

        /// <summary>
        /// Widens narrower nodes to 300 while leaving wider ones alone, so a width of 250 becomes
        /// 300 and a width of 400 stays 400.
        /// </summary>
        private void EnsureMinimumNodeWidth(TargetDefinition targetDefinition, IEnumerable<MappingDiagramNode> nodesToUpdate)
        {
            using (var tx = targetDefinition.TransactionManager.BeginTransaction("Ensure minimum node width", TransactionPurpose.FileMustChange))
            {
                foreach (MappingDiagramNode node in nodesToUpdate)
                {
                    Node sourceModelNode = (Node)node;
                    sourceModelNode.Width = Math.Max(sourceModelNode.Width, 300f);
                }

                tx.Commit();
            }
        }

        // Must be called before auto layout
        private void ShiftNodesRight(TargetDefinition targetDefinition, IEnumerable<MappingDiagramNode> allNodesOnTarget, IEnumerable<MappingDiagramNode> nodesToUpdate)
        {
            // The new column starts 20 past the rightmost edge; with right edges 120 and 450 every
            // added node moves to X 470, keeping its Y. The caller passes a non-empty set, so Max
            // always has values.
            float maxX = allNodesOnTarget.Max(node => ((Node)node).Bounds.Right) + 20f;
            using (var tx = targetDefinition.TransactionManager.BeginTransaction("Shift nodes right", TransactionPurpose.FileMustChange))
            {
                foreach (MappingDiagramNode node in nodesToUpdate)
                {
                    Node sourceModelNode = (Node)node;
                    SMRect bounds = sourceModelNode.Bounds;
                    bounds.X = maxX;
                    sourceModelNode.Bounds = bounds;
                }

                tx.Commit();
            }
        }

        private void DoLayout(TargetDefinition targetDefinition, IEnumerable<NationalInstruments.SourceModel.Content> nodesForLayout)
        {
            using (var tx = targetDefinition.TransactionManager.BeginTransaction("auto layout", TransactionPurpose.FileMustChange))
            {
                // An empty node collection, as passed for a new target, lets the default context
                // lay out the whole root diagram.
                AutoLayoutManager autoLayoutManager = Host.GetSharedExportedValue<AutoLayoutManager>();
                SourceModelDiagramAutoLayoutContext autoLayoutContext = autoLayoutManager.CreateDefaultAutoLayoutContext(targetDefinition.RootDiagram, nodesForLayout);
                autoLayoutManager.DoLayoutNonTransacted(targetDefinition.RootDiagram, autoLayoutContext);

                tx.Commit();
            }
        }

        /// <summary>
        /// Creates a converter for a base node under an owner and registers it at once, so later
        /// lookups by type or path find it.
        /// </summary>
        private BaseNodeConverter CreateInfo(BaseNode baseNode, BaseNodeConverter owner)
        {
            var parallelProduct = BaseNodeConverter.Create(baseNode, owner);
            InitializeInfo(parallelProduct);
            return parallelProduct;
        }

        private void InitializeInfo(BaseNodeConverter converter)
        {
            converter.MarkNewContent = MarkNewContent;
            // Finds existing source model content for the base node or creates it through the
            // exported content converters.
            converter.FindOrCreateSourceModel(Converters);
            // A later converter of the same type or path replaces the earlier entry.
            _baseNodeInfo[converter.BaseNode.BaseNodeType] = converter;
            _pathToBaseNodeInfo[converter.BaseNode.NodePath] = converter;
        }

        private void CreateCables(TargetDefinition targetDefinition)
        {
            ChannelMappingDiagram rootDiagram = targetDefinition.RootDiagram;
            List<ChannelMappingConverter> conversionList = new List<ChannelMappingConverter>();

            // Above 1000 mappings the SameNode strategy is used, so 1500 mappings use SameNode
            // while exactly 1000 still use SameParent.
            WireConversionStrategy wireConversionStrategy = WireConversionStrategy.SameParent;
            if (_channelMappingCollection.Count > 1000)
            {
                wireConversionStrategy = WireConversionStrategy.SameNode;
            }

            foreach (ChannelMapping mapping in _channelMappingCollection)
            {
                BaseNodeConverter sourceNode, destinationNode;
                // A mapping is converted only when both its source and destination paths have
                // converters; any other mapping makes no wire.
                if (_pathToBaseNodeInfo.TryGetValue(mapping.Source, out sourceNode)
                    && _pathToBaseNodeInfo.TryGetValue(mapping.Destination, out destinationNode))
                {
                    // If both ends of a mapping cannot be found, we can skip its conversion alltogether
                    conversionList.Add(new ChannelMappingConverter(sourceNode, destinationNode, wireConversionStrategy));
                }
            }

            // Its more computationally optimal to add all wires allready in the Definition.
            // Excessive communication between different halfs of Wire could affect performance.
            // There are cases when both halfs of a wire will not pass the Definition check.
            // This, however, requiered current code structure of defferentioting diagram from wire things.
            HashSet<Wire> wiresCreated = new HashSet<Wire>();
            // The first pass runs with the legacy table lookup turned off.
            using (BaseNodeToContentTable.DisableLegacyTableLookup())
            {
                wiresCreated.AddRange(ChannelMappingConverter.ApplyMappingsToTargetDefinition(targetDefinition, conversionList));
            }

            foreach (var node in rootDiagram.Nodes.OfType<CalculatedChannel>().ToArray())
            {
                // Calculated channels build their own wires after the first pass, and those wires
                // join the set.
                IEnumerable<Wire> wiresCreatedInRefreshConnections = node.RefreshConnections(MarkNewContent);
                wiresCreated.AddRange(wiresCreatedInRefreshConnections);
            }

            // The mappings are applied a second time after the calculated channels are refreshed,
            // and the new wires are added to the same set.
            wiresCreated.AddRange(ChannelMappingConverter.ApplyMappingsToTargetDefinition(targetDefinition, conversionList));
            // Wires carrying a single source or destination channel are unbundled, across every
            // wire from the passes above.
            ChannelMappingConverter.UnbundleWiresWithSingleSourceOrDestinationChannel(wiresCreated);

            foreach (var node in rootDiagram.Nodes)
            {
                // Each node on the root diagram gets a view before conversion ends, including
                // nodes that were not converted here.
                node.EnsureView();
            }
        }
    }
}
