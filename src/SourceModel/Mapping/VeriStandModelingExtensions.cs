using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.Interfaces;
using NationalInstruments.VeriStand.SystemStorage.Utilities;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Helpers that link mapping-diagram wires and terminals to the channel mappings (data sources)
    /// in the system definition.
    /// </summary>
    public static class VeriStandModelingExtensions
    {
        /// <summary>
        /// Returns true if the wire is a cable, false if it is a simple wire
        /// </summary>
        public static bool IsCable(this Wire wire)
        {
            // A wire counts as a cable as soon as any one of its endpoints is a bundle terminal.
            return wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().Any(t => t.IsBundle);
        }

        /// <summary>
        /// If a cable is encountered, unbundle it, expanding it into individual wires.
        /// </summary>
        /// <param name="wire">The wire that may or may not be a cable.</param>
        /// <returns>The new wires that replace the cable.</returns>
        public static IEnumerable<Wire> UnbundleCable(this Wire wire)
        {
            // The endpoints are collected before the wire is deleted below, so they are still
            // known when the terminals are expanded.
            List<MappingDiagramNodeTerminal> terminals = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().ToList();
            if (!terminals.Any(t => t.CanExpandTerminal))
            {
                // If no endpoint can expand, the wire is kept and returned on its own.
                return new[] { wire };
            }
            // The tag is obtained before deletion and later records the deleted wire against all
            // the wires that replace it.
            var tag = ReplaceMultipleTag.FindOrCreate(wire);
            // The transaction is marked so these wire edits are not written back to the system
            // definition as new mappings.
            wire.AddSystemDefinitionModificationTag();
            wire.Delete();
            var expanded = terminals.SelectMany(t => t.Node.ExpandTerminalImplementation(t)).ToArray();
            var replacements = new HashSet<Wire>();
            // Grouping by node means each node refreshes its connections once, even if several of
            // its terminals expanded. The HashSet drops wires returned twice.
            foreach (var expandedTerminalsForNode in expanded.ToLookup(t => t.Node))
            {
                replacements.AddRange(expandedTerminalsForNode.Key.RefreshConnections(false));
            }

            tag.RegisterReplacement(wire, replacements);
            return replacements;
        }

        /// <summary>
        /// Given a collection of wires, perform bundling logic and return the resulting wire collection
        /// </summary>
        /// <param name="wires">A collection of wires that might be cables</param>
        public static IEnumerable<Wire> Bundle(this IEnumerable<Wire> wires)
        {
            var bundler = new WireBundler();
            return bundler.Bundle(wires);
        }

        /// <summary>
        /// Maps the specified source terminal to destination terminal, when user connects a wire directly.
        /// </summary>
        /// <param name="sourceTerminal">The source terminal.</param>
        /// <param name="destinationTerminal">The destination terminal.</param>
        public static IEnumerable<KeyValuePair<BaseNode, BaseNode>> MapFromWireCreation(this MappingDiagramNodeTerminal sourceTerminal,
            MappingDiagramNodeTerminal destinationTerminal)
        {
            var changes = MapFromWireCreationImplementation(sourceTerminal, destinationTerminal).ToList();
            // An empty result is reported as an error on the destination terminal, and the empty
            // list is still returned.
            if (!changes.Any())
            {
                TransactionErrorTag.ReportError(destinationTerminal,
                    "No channels found with matching names. AutoMapping only works when names match.",
                    "Error creating mapping");
            }
            return changes;
        }

        /// <summary>
        /// Finds the name matches between the writable, unmapped channels of two nodes.
        /// </summary>
        /// <param name="first">The first set of nodes to use while matching channels together.</param>
        /// <param name="second">The second set of nodes to use while matching channels together.</param>
        public static IEnumerable<KeyValuePair<BaseNode, BaseNode>> FindAutoMapMatchesWithUnknownDirection(this MappingDiagramNode first, MappingDiagramNode second)
        {
            // Both sides are filtered as destinations (writable and unmapped) because it is not
            // known which side will drive the other.
            var firstDestinations = GetPotentialAutoMapDestinations(first, Utilities.DefaultAutoMapRecursionFilter);
            var secondDestinations = GetPotentialAutoMapDestinations(second, Utilities.DefaultAutoMapRecursionFilter);

            return Utilities.FindNameMatches(firstDestinations.Cast<IChannel>(), secondDestinations.Cast<IChannel>())
                .Select(match => new KeyValuePair<BaseNode, BaseNode>((BaseNode)match.Key, (BaseNode)match.Value));
        }

        public static IEnumerable<KeyValuePair<BaseNode, BaseNode>> TransactAutoMapNodes(
            this MappingDiagramNode source, MappingDiagramNode destination, bool mapUnknownDirection)
        {
            IEnumerable<KeyValuePair<BaseNode, BaseNode>> changes = null;
            // The mapping and the rerouting are two sub-transactions inside one "AutoMap"
            // transaction, so they undo as a single step.
            using (var transaction = source.TransactionManager.BeginTransaction("AutoMap"))
            {
                // Grab the wires before the change so we can find new wires later
                var startingWires = source.OwningDiagram.Wires.ToList();

                using (var subTransaction = source.TransactionManager.BeginTransaction(null, TransactionPurpose.SystemChange))
                {
                    changes = AutoMapNodes(source, destination, mapUnknownDirection);
                    subTransaction.Commit();
                }

                // Find only the newly created wires and re-route them all together
                // so they look less messy
                var newWires = source.OwningDiagram.Wires.Except(startingWires).ToList();
                using (var subTransaction = source.TransactionManager.BeginTransaction(null, TransactionPurpose.SystemChange))
                {
                    AutoLayoutHelpers.RerouteWires(newWires);
                    subTransaction.Commit();
                }

                transaction.Commit();
            }
            return changes;
        }

        /// <summary>
        /// Maps all the <see cref="Channel"/>s from the source <see cref="MappingDiagramNode"/> to the destination <see cref="MappingDiagramNode"/>
        /// and applies the mappings to the <see cref="TargetDefinition"/>.
        /// </summary>
        /// <param name="source">The source <see cref="MappingDiagramNode"/> containing the range objects to be mapped as the source.</param>
        /// <param name="destination">The destination <see cref="MappingDiagramNode"/> containing the range objects to be mapped as the destination.</param>
        /// <param name="mapUnknownDirection">true if matches should be mapped when one of the channels being matched is reverse-data typed (because direction is unknown).</param>
        /// <returns>A collection containing all of the changes that were made as a result of the automapping.</returns>
        public static IEnumerable<KeyValuePair<BaseNode, BaseNode>> AutoMapNodes(MappingDiagramNode source, MappingDiagramNode destination, bool mapUnknownDirection)
        {
            // Runs the source-to-destination pass and then the reverse pass.
            return AutoMapNodes(source, destination, true, mapUnknownDirection, Utilities.DefaultAutoMapRecursionFilter);
        }

        internal static IEnumerable<KeyValuePair<BaseNode, BaseNode>> AutoMapNodes(MappingDiagramNode source,
            MappingDiagramNode destination, bool mapUnknownDirection,
            Predicate<BaseNode> recursePredicate)
        {
            return AutoMapNodes(source, destination, true, mapUnknownDirection, recursePredicate);
        }

        private static IEnumerable<KeyValuePair<BaseNode, BaseNode>> AutoMapNodes(MappingDiagramNode source, MappingDiagramNode destination, bool repeatForInverse, bool mapUnknownDirection, Predicate<BaseNode> recursePredicate)
        {
            // Ensure that we are hooked up to the mapping model energy (so that we'll recompute once setting the data sources)
            source.Host.GetSharedExportedValue<VeriStand.ServiceModel.VeriStandHelper>();
            var sourceChannels = GetPotentialAutoMapSources(source, recursePredicate);
            var destinationChannels = GetPotentialAutoMapDestinations(destination, recursePredicate);

            var matches = AutoMap(source, sourceChannels, destinationChannels, mapUnknownDirection);
            // Only the reverse pass returns early when nothing matched. The first pass always
            // continues so that the reverse pass still runs.
            if (!matches.Any() && !repeatForInverse) return matches;

            source.AddSystemDefinitionModificationTag();
            var mappings = matches.Select(m =>
                new ChannelMappingConverter(BaseNodeConverter.Create(source, m.Key), BaseNodeConverter.Create(destination, m.Value), WireConversionStrategy.SameParent));
            // The system definition changes are built from the matches and applied to the owning
            // TargetDefinition.
            ChannelMappingConverter.ApplyMappingsToTargetDefinition(source.Definition as TargetDefinition, mappings);
            if (repeatForInverse)
            {
                // The reverse pass swaps the nodes and passes repeatForInverse as false, so
                // recursion stops after one reverse pass. The result holds both passes' matches.
                return matches.Concat(AutoMapNodes(destination, source, false, mapUnknownDirection, recursePredicate));
            }
            return matches;
        }

        private static List<BaseNode> GetPotentialAutoMapSources(MappingDiagramNode source, Predicate<BaseNode> recursePredicate)
        {
            var baseNodeTypeRecursePredicate = GetBaseNodeTypeRecursePredicate(recursePredicate);

            return source.GetDescendantChannels(baseNodeTypeRecursePredicate)
                .Select(Utilities.CreateBaseNodeFromSystemStorageNode)
                .Where(b => b is IChannel sourceChannel && sourceChannel.DataSource == null)
                .ToList();
        }

        private static List<BaseNode> GetPotentialAutoMapDestinations(MappingDiagramNode destination, Predicate<BaseNode> recursePredicate)
        {
            var baseNodeTypeRecursePredicate = GetBaseNodeTypeRecursePredicate(recursePredicate);
            // Collect a list of all base nodes that have at least one output terminal that is connected to a wire.
            var alreadyMappedNodes = destination.MappingTerminals
                .Where(t => t.IsOutput() && t.ConnectedWire != null)
                .SelectMany(t => t.BaseNodes);

            // Destinations must be writable and have no data source, and they must not already be
            // reached through a wired output terminal.
            return destination.GetDescendantChannels(baseNodeTypeRecursePredicate)
                .Select(Utilities.CreateBaseNodeFromSystemStorageNode)
                .Where(b => b is IChannel destChannel && destChannel.IsWritable && destChannel.DataSource == null)
                .Except(alreadyMappedNodes)
                .ToList();
        }

        private static Predicate<BaseNodeType> GetBaseNodeTypeRecursePredicate(Predicate<BaseNode> recursePredicate)
        {
            Predicate<BaseNodeType> baseNodeTypeRecursePredicate = null;
            // A null predicate stays null and is passed through to GetDescendantChannels
            // unchanged.
            if (recursePredicate != null)
            {
                baseNodeTypeRecursePredicate = (bnt) => recursePredicate(Utilities.CreateBaseNodeFromSystemStorageNode(bnt));
            }

            return baseNodeTypeRecursePredicate;
        }

        private static IEnumerable<KeyValuePair<BaseNode, BaseNode>> MapFromWireCreationImplementation(MappingDiagramNodeTerminal sourceTerminal,
            MappingDiagramNodeTerminal destinationTerminal)
        {
            // Wiring a terminal to itself maps nothing. The caller then reports the no-match
            // error.
            if (sourceTerminal == destinationTerminal)
            {
                return Enumerable.Empty<KeyValuePair<BaseNode, BaseNode>>();
            }

            // Ensure that we are hooked up to the mapping model energy (so that we'll recompute once setting the data sources)
            sourceTerminal.Host.GetSharedExportedValue<VeriStand.ServiceModel.VeriStandHelper>();
            var sourceChannels = sourceTerminal.BaseNodes
                .SelectMany(b => b.GetDescendantChannels(c => (c.DataSource == null))).ToList();
            var destinationChannels = destinationTerminal.BaseNodes
                .GetDescendantChannels(c => (c.IsWritable && c.DataSource == null)).ToList();

            // Direct wiring always maps unknown-direction (writable) sources, unlike AutoMapNodes
            // where the caller chooses.
            var changes = AutoMap(sourceTerminal.Node, sourceChannels, destinationChannels, true);

            if (!changes.Any()) return changes;

            sourceTerminal.AddSystemDefinitionModificationTag();
            return changes;
        }

        private static IReadOnlyCollection<KeyValuePair<BaseNode, BaseNode>> AutoMap(Element forWho,
            List<BaseNode> sourceLeafNodes,
            List<BaseNode> destinationLeafNodes,
            bool mapUnknownDirection = false)
        {
            sourceLeafNodes = sourceLeafNodes ?? new List<BaseNode>();
            destinationLeafNodes = destinationLeafNodes ?? new List<BaseNode>();
            var changes = new List<KeyValuePair<BaseNode, BaseNode>>();

            // Handle the special case of a single source and a single destination, which are mapped to each other directly.
            if (sourceLeafNodes.Count == 1 && destinationLeafNodes.Count == 1)
            {
                if (destinationLeafNodes[0] is IChannel channel && destinationLeafNodes[0].SetDataSource(sourceLeafNodes[0], forWho))
                {
                    // The key is read back from channel.DataSource after the set, not taken from
                    // the source list.
                    changes.Add(new KeyValuePair<BaseNode, BaseNode>(channel.DataSource, destinationLeafNodes[0]));
                }
                return changes;
            }

            // Calculate the set of channel mappings that we want to create.
            var mappings =
                Utilities.FindNameMatches(sourceLeafNodes.Cast<IChannel>(), destinationLeafNodes.Cast<IChannel>());

            // Create the mappings (if we still can)
            foreach (var mapping in mappings)
            {
                // A writable source channel has an unknown direction. It is skipped unless
                // mapUnknownDirection is true.
                if (mapping.Key.IsWritable && !mapUnknownDirection) continue;
                // Only mappings whose SetDataSource succeeds are reported as changes.
                if (mapping.Value.SetDataSource((BaseNode)mapping.Key, forWho))
                    changes.Add(new KeyValuePair<BaseNode, BaseNode>((BaseNode)mapping.Key, (BaseNode)mapping.Value));
            }
            return changes;
        }

        internal static void ReflectWireToSystemDefinition(this Wire wire, MappingDiagramNodeTerminal sourceHint)
        {
            wire.AddSystemDefinitionModificationTag();

            var endpoints = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().ToList();
            // Null when the wire has no terminal currently acting as its source.
            var existingSource = (MappingDiagramNodeTerminal)wire.SourceTerminal?.ConnectedTerminal;

            // Make direction explicit on the wire to ensure reconnection directions don't change as a result of recompile.
            foreach (MappingDiagramNodeTerminal terminal in endpoints.Where(t => t.Direction == Direction.Unknown).ToList())
            {
                // At most one unknown terminal becomes the output: the hint, and only when no
                // source exists yet. Every other unknown terminal becomes an input.
                if (existingSource == null && terminal == sourceHint)
                {
                    terminal.Direction = Direction.Output;
                    existingSource = terminal;
                }
                else
                {
                    terminal.Direction = Direction.Input;
                }
            }

            var connectedTerminals = wire.InputTerminals.Select(t => t.ConnectedWireableTerminal).OfType<MappingDiagramNodeTerminal>();
            var destinationTerminals = wire.OutputTerminals.Select(t => t.ConnectedWireableTerminal).OfType<MappingDiagramNodeTerminal>();
            // Destinations are registered only when the wire has exactly one connected source
            // terminal.
            if (existingSource != null && connectedTerminals.HasExactly(1))
            {
                // The existing source is already a mapping endpoint, so just register this as a matched source to all destinations
                foreach (MappingDiagramNodeTerminal destination in destinationTerminals)
                {
                    MappingDiagramNode destinationNode = destination.Node;
                    if (destinationNode.IsConnectedToSystemDefinition)
                    {
                        destinationNode.ReflectConnectionInSystemDefinition(existingSource, destination);
                    }
                }
            }

            // This runs whether or not mappings were registered above, so destinations left
            // without a source always lose their data source.
            DisconnectDestinationsWithoutConnectedSource(wire);
        }

        private static void DisconnectDestinationsWithoutConnectedSource(Wire wire)
        {
            // Modify the set of data sources for all mapped channels to reflect the new wiring.
            // Channels that don't have any source drivers and which are being destinations will be disconnected.
            foreach (IChannel channel in WireChecker.GetDisconnectedDestinationChannels(wire))
            {
                channel.SetDataSource(null, wire);
            }
            foreach (MappingDiagramNodeTerminal inputCalculatedTerminal in WireChecker.GetDisconnectedCalculatedChannelInputTerminals(wire))
            {
                inputCalculatedTerminal.HandleDisconnect();
            }
        }

        internal static void AddSystemDefinitionModificationTag(this Element element)
        {
            // Without an element, a transaction manager or an active composite transaction,
            // nothing is tagged. The tag is added at most once per transaction.
            var info = element?.TransactionManager?.ActiveCompositeTransaction;
            if (info != null && !info.HasTag(typeof(SystemDefinitionTag)))
            {
                info.AddTag(new SystemDefinitionTag { DoNotApplyChangesToSystemDefinition = true });
            }
        }

        /// <summary>
        /// A screen edit counts only for committed, undone or redone user changes at default scope
        /// that contain at least one non-tag item.
        /// </summary>
        internal static bool PotentiallyModifiedScreen(this TransactionEventArgs args)
        {
            // No need to track undo/redo transactions as those should use the serialization tracking
            // mechanisms to determine what is actually being serialized to the file.
            return args.Scope == default(TransactionScope) && args.IsFinishedTransaction() && args.IsUserTransaction() &&
                   args.Transactions.Any(t => !(t is TagTransactionItem));
        }

        /// <summary>
        /// Unlike screen edits, non-user transactions also count when they carry a
        /// SystemDefinitionTag.
        /// </summary>
        internal static bool PotentiallyModifiedSystemDefinition(this TransactionEventArgs args)
        {
            return args.Scope == default(TransactionScope) && args.IsFinishedTransaction() && (args.IsUserTransaction() || args.HasSystemDefinitionTag());
        }

        internal static bool IsFinishedTransaction(this TransactionEventArgs args)
        {
            // Undo and redo count as finished, alongside commit.
            return args.Reason == TransactionChangeReason.Commit || args.Reason == TransactionChangeReason.Undo ||
                   args.Reason == TransactionChangeReason.Redo;
        }

        private static bool IsUserTransaction(this TransactionEventArgs args)
        {
            return args.TransactionInfo.Purpose == TransactionPurpose.UserChange;
        }

        internal static bool HasSystemDefinitionTag(this TransactionEventArgs args)
        {
            return args.TransactionInfo.HasTag(typeof(SystemDefinitionTag));
        }

        public static void CleanUpConnectedWire(this MappingDiagramNodeTerminal terminal)
        {
            var wire = terminal.ConnectedWire;
            // A terminal with no connected wire has nothing to clean up.
            if (wire != null) wire.GetWiringBehavior().CleanUpWire(wire);
        }

        /// <summary>
        /// Checks to see if the <see cref="BaseNode"/> is belonging to the a <see cref="Target"/>
        /// </summary>
        /// <param name="baseNode">The <see cref="BaseNode"/> to be checked</param>
        /// <param name="target">The <see cref="Target"/> that should be the parent of the node</param>
        /// <returns>true if the node is belonging to the target, false otherwise</returns>
        public static bool IsNodeOnTarget(BaseNode baseNode, Target target)
        {
            var channelType = baseNode.BaseNodeType.ResolveToAChannel();
            // Returns false if the node's type does not resolve to a channel. The owning target is
            // compared by its BaseNodeType.
            return channelType != null && channelType.GetOwningTarget() == target.BaseNodeType;
        }
    }
}
