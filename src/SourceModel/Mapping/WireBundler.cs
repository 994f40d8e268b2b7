/*
 * Merges groups of wires that run between the same source node and the same destination node into
 * a single wire per group. GetBundleableWireGroups filters the input to point-to-point wires with
 * one node at each end, groups them by source and then by destination, drops wires that
 * CanBundleWire rejects, and keeps only groups with more than one wire. Bundle runs inside one
 * transaction. For each group it keeps the first wire, folds that wire's branches together, and
 * moves the base nodes of every other wire onto the kept wire's two terminals. It then deletes the
 * other wires and their terminals, records the replacement in a ReplaceMultipleTag, and returns
 * the kept wires.
 */
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A utility class to allow for the bundling or dismantling of mapped wires.
    /// </summary>
    public class WireBundler
    {
        /// <summary>
        /// Bundles the provided list of wires into a new wire and removes the old wires.
        /// </summary>
        /// <param name="wires">The wires which should become one.</param>
        public IEnumerable<Wire> Bundle(IEnumerable<Wire> wires)
        {
            var cables = new List<Wire>();
            // First() throws on an empty sequence, and every later edit is made through the root
            // diagram of this first wire.
            var rootDiagram = wires.First().OwningDiagram.FindRootDiagram();

            using (var transaction = rootDiagram.TransactionManager.BeginTransaction("cable wires"))
            {
                rootDiagram.AddSystemDefinitionModificationTag();
                // The tag accumulates, per resulting cable, the wires that cable stands in for.
                var replaceMultipleTag = ReplaceMultipleTag.FindOrCreate(rootDiagram);

                foreach (var wireGroup in GetBundleableWireGroups(wires))
                {
                    // A set, because MergeBranches may return the very wire already added, and the
                    // same wire must not be recorded twice.
                    var wiresToBeRecorded = new HashSet<Wire>();
                    var cable = wireGroup.First();

                    wiresToBeRecorded.Add(cable);
                    // The kept wire may be swapped for the wire MergeBranches returns, so the
                    // terminals below are read only after merging.
                    cable = MergeBranches(cable);
                    wiresToBeRecorded.Add(cable);

                    var sourceDiagramNodeTerminal = (MappingDiagramNodeTerminal)cable.SourceTerminal.ConnectedWireableTerminal;
                    var destinationMappingDiagramNodeTerminal = (MappingDiagramNodeTerminal)cable.OutputTerminals.First().ConnectedTerminal;

                    foreach (var wireToBeCombined in wireGroup.Skip(1))
                    {
                        var wireSourceMappingDiagramNodeTerminal = (MappingDiagramNodeTerminal)wireToBeCombined.SourceTerminal.ConnectedWireableTerminal;

                        // A combined wire may end in several terminals on its single destination
                        // node; all of them are gathered so their base nodes are moved and each
                        // terminal is removed.
                        var wireDestinationMappingDiagramNodeTerminals = wireToBeCombined.OutputTerminals.Select(
                            ot => (MappingDiagramNodeTerminal)ot.ConnectedTerminal).ToList();

                        sourceDiagramNodeTerminal.AddBaseNodes(wireSourceMappingDiagramNodeTerminal.BaseNodes);
                        destinationMappingDiagramNodeTerminal.AddBaseNodes(wireDestinationMappingDiagramNodeTerminals.SelectMany(t => t.BaseNodes));

                        // Save existing wire, and delete it
                        wiresToBeRecorded.Add(wireToBeCombined);
                        // The wire is removed before its terminals, so the terminals are no longer
                        // connected when they are deleted.
                        rootDiagram.RemoveWire(wireToBeCombined);

                        // Remove the old terminals
                        wireSourceMappingDiagramNodeTerminal.Node.RemoveTerminal(wireSourceMappingDiagramNodeTerminal);
                        foreach (var wireDestinationMappingDiagramNodeTerminal in wireDestinationMappingDiagramNodeTerminals)
                        {
                            wireDestinationMappingDiagramNodeTerminal.Node.RemoveTerminal(wireDestinationMappingDiagramNodeTerminal);
                        }
                    }

                    // The surviving terminals now carry base nodes from several wires, so their
                    // names are reset to the default.
                    sourceDiagramNodeTerminal.SetNameToDefault();
                    destinationMappingDiagramNodeTerminal.SetNameToDefault();
                    cables.Add(cable);

                    // The cable itself is excluded, so only the wires it absorbed are registered
                    // as replaced.
                    replaceMultipleTag.RegisterReplacement(cable, wiresToBeRecorded.Where(c => c != cable));
                }
                transaction.Commit();
            }

            return cables;
        }

        /// <summary>
        /// Merges the destinations of wires that are connected into the provided wire.
        /// </summary>
        private Wire MergeBranches(Wire wire)
        {
            var wireToMerge = wire;

            // Each pass copies the second output terminal's base nodes into the first, removes the
            // second terminal's wire branch, and continues with the wire that the removal returns,
            // until at most one output terminal is left.
            while (wireToMerge.OutputTerminals.HasMoreThan(1))
            {
                var destinationMappingDiagramNodeTerminal = (MappingDiagramNodeTerminal)wireToMerge.OutputTerminals.First().ConnectedTerminal;
                var nextDestinationMappingDiagramNodeTerminal = (MappingDiagramNodeTerminal)wireToMerge.OutputTerminals.ElementAt(1).ConnectedTerminal;

                destinationMappingDiagramNodeTerminal.AddBaseNodes(nextDestinationMappingDiagramNodeTerminal.BaseNodes);
                wireToMerge = nextDestinationMappingDiagramNodeTerminal.RemoveConnectedWireBranch().First();
                nextDestinationMappingDiagramNodeTerminal.Node.RemoveTerminal(nextDestinationMappingDiagramNodeTerminal);
            }

            return wireToMerge;
        }

        /// <summary>
        /// Gets the groups of wires that can be bundled together based on which wires share a source and destination.
        /// </summary>
        /// <param name="wires">The wires from which to look for groups.</param>
        public IEnumerable<IEnumerable<Wire>> GetBundleableWireGroups(IEnumerable<Wire> wires)
        {
            // Materialized once, because the grouping below enumerates the filtered sequence
            // again.
            wires = wires.Where(IsValidForBundling).ToList();

            var validGroups = new List<IEnumerable<Wire>>();

            foreach (var sourceGroup in GetWiresGroupedBySourceNode(wires))
            {
                foreach (var destinationGroup in GetWiresGroupedByDestinationNode(sourceGroup))
                {
                    var validWires = new List<Wire>();

                    foreach (var wire in destinationGroup)
                    {
                        if (CanBundleWire(wire))
                        {
                            validWires.Add(wire);
                        }
                    }
                    validGroups.Add(validWires);
                }
            }

            // For example, three wires from X to Y where one touches a CalculatedChannel still
            // yield a group of two, while a pair where one is rejected yields nothing.
            return validGroups.Where(wiresInGroup => wiresInGroup.Count() > 1);
        }

        private static bool IsValidForBundling(Wire w)
        {
            // Several terminals on the same node count as one node, so a wire fanning out to two
            // terminals of one destination still qualifies.
            return w.Connectivity == WireConnectivity.PointToPoint &&
                GetConnectedNodes(w.InputTerminals).HasExactly(1) &&
                GetConnectedNodes(w.OutputTerminals).HasExactly(1);
        }

        private static IEnumerable<MappingDiagramNode> GetConnectedNodes(IEnumerable<WireTerminal> wireTerminals)
        {

            // The hard cast throws InvalidCastException if a wire end is attached to anything
            // other than a MappingDiagramNodeTerminal.
            return wireTerminals.Select(t => ((MappingDiagramNodeTerminal)t.ConnectedWireableTerminal).Node).Distinct();
        }

        private IEnumerable<IGrouping<Wireable, Wire>> GetWiresGroupedBySourceNode(IEnumerable<Wire> wires)
        {
            // Wires are keyed by the wireable that owns their source terminal.
            return wires.GroupBy(w => w.SourceTerminal.ConnectedWireableTerminal.Wireable);
        }

        private IEnumerable<IGrouping<Element, Wire>> GetWiresGroupedByDestinationNode(IEnumerable<Wire> wires)
        {
            // Only the first output terminal decides the destination key; IsValidForBundling has
            // already ensured that every output terminal is on one node.
            return wires.GroupBy(w => w.OutputTerminals.First().ConnectedTerminal.Owner);
        }

        // CalculatedChannel does not support WireBundling
        private bool CanBundleWire(Wire wire)
        {
            // Don't remove/bundle partially removed wires - PAR 691957.
            if (wire.IsPartiallyRemovedBundle())
            {
                // A wire that IsPartiallyRemovedBundle reports on is left untouched.
                return false;
            }

            // The wire is also skipped if any terminal it connects to is marked as removed
            // content.
            if (wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().Any(term => term.IsRemovedContent))
            {
                return false;
            }

            var sourceNodeContent = wire.SourceTerminal.ConnectedWireableTerminal as MappingDiagramNodeTerminal;
            var destNodeContent = wire.OutputTerminals.First().ConnectedTerminal as MappingDiagramNodeTerminal;

            // The as-casts give null for other terminal kinds, and such wires are not bundled.
            if (sourceNodeContent == null || destNodeContent == null)
            {
                return false;
            }

            var sourceWireable = sourceNodeContent.Wireable;
            var destWireable = destNodeContent.Wireable;

            //Verify that the process of bundling will not un-makeEditable a calculated channel attribute
            if (sourceWireable is CalculatedChannel || destWireable is CalculatedChannel)
            {
                return false;
            }
            return true;
        }
    }
}
