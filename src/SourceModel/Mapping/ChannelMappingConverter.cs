/*
 * Turns channel mappings into wires on a target's root diagram, then splits bundled wires that
 * carry a single channel. Each converter pairs a source and a destination BaseNodeConverter with a
 * WireConversionStrategy, and ReuseComparer groups converters so that later mappings can share
 * terminals that earlier ones created. ApplyMappingsToTargetDefinition creates or reuses
 * terminals, wires them, and returns the wires it touched.
 * UnbundleWiresWithSingleSourceOrDestinationChannel is meant to take that result and repeatedly
 * unbundle cables until no more splitting applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.PlatformFramework.Modeling;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.Restricted;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    internal class ChannelMappingConverter
    {
        public ChannelMappingConverter(BaseNodeConverter source, BaseNodeConverter destination, WireConversionStrategy strategy = WireConversionStrategy.SameParent)
        {
            Source = source;
            Destination = destination;
            ConversionStrategy = strategy;
        }

        public BaseNodeConverter Source { get; set; }
        public BaseNodeConverter Destination { get; set; }
        public WireConversionStrategy ConversionStrategy { get; set; }

        /// <summary>
        /// Two converters are equal when their ReuseChecks sequences match element by element, so
        /// under SameParent two mappings match only if both owning nodes and both base-node parents
        /// are the same.
        /// </summary>
        public class ReuseComparer : IEqualityComparer<ChannelMappingConverter>
        {
            public bool Equals(ChannelMappingConverter x, ChannelMappingConverter y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                // A NoBundles converter yields a fresh object on every call, so it is never equal
                // to any converter, even itself, and never finds a reuse candidate.
                return x.ReuseChecks().SequenceEqual(y.ReuseChecks());
            }

            public int GetHashCode(ChannelMappingConverter obj)
            {
                // Hashes the same sequence that Equals compares, so converters that are equal also
                // get equal hash codes.
                return HashCodeHelper.CombineHashCodes(default(int?), obj.ReuseChecks());
            }
        }

        /// <summary>
        /// Yields the values that decide whether two converters may share terminals; the strategy
        /// controls how strict the match is.
        /// </summary>
        private IEnumerable<object> ReuseChecks()
        {
            if (ConversionStrategy == WireConversionStrategy.NoBundles)
            {
                yield return new object();
                yield break;
            }
            yield return Source.OwningNode;
            yield return Destination.OwningNode;
            // Under SameParent the parents of both base nodes must also match; any other strategy
            // besides NoBundles compares only the owning nodes.
            if (ConversionStrategy == WireConversionStrategy.SameParent)
            {
                yield return Source.BaseNode.GetParent();
                yield return Destination.BaseNode.GetParent();
            }
        }

        /// <summary>
        /// Processes the mappings in order, so a converter can only reuse terminals made by an
        /// earlier one; returns each wire produced by WireBetween.
        /// </summary>
        internal static IEnumerable<Wire> ApplyMappingsToTargetDefinition(TargetDefinition targetDefinition, IEnumerable<ChannelMappingConverter> mappings)
        {
            var root = targetDefinition.RootDiagram;
            var target = targetDefinition.Target;
            // Both maps are keyed by ReuseComparer, so a lookup finds the first registered
            // converter with matching owning nodes (and parents), not one with the same terminal.
            var sourceReuseMap = new Dictionary<ChannelMappingConverter, ChannelMappingConverter>(new ReuseComparer());
            var destinationReuseMap = new Dictionary<ChannelMappingConverter, ChannelMappingConverter>(new ReuseComparer());
            var wiresToHandle = new HashSet<Wire>();
            var nodeTerminalsWithBaseNodeAdded = new HashSet<MappingDiagramNodeTerminal>();
            var siblingNodesToAvoidReuse = new HashSet<BaseNode>();

            // Base nodes that feed an input terminal of a calculated channel are gathered here;
            // mappings touching them always get their own terminals.
            foreach (var calculatedChannel in
                   root.Nodes.OfType<CalculatedChannel>())
            {
                siblingNodesToAvoidReuse.AddRange(calculatedChannel
                                                        .MappingTerminals.Where(t => t.IsInput())
                                                        .Select(terminal => calculatedChannel.GetSourceBaseNodeForInputTerminal(terminal))
                                                        .WhereNotNull());
            }

            foreach (ChannelMappingConverter mapping in mappings)
            {
                var source = mapping.Source;
                var destination = mapping.Destination;
                // Skips a mapping if either side has no owning node or its base node is not on
                // this target.
                if (source.OwningNode == null ||
                    destination.OwningNode == null ||
                    !source.BaseNode.IsNodeOnTarget(target) ||
                    !destination.BaseNode.IsNodeOnTarget(target))
                {
                    continue;
                }

                var forceNoReuse = siblingNodesToAvoidReuse.Contains(source.BaseNode) ||
                    siblingNodesToAvoidReuse.Contains(destination.BaseNode);

                var sourceTerminal = source.FindTerminal();
                var destinationTerminal = destination.FindTerminal();
                // When the source terminal is missing, it either joins a matching earlier
                // converter's source terminal by adding this base node to it, or creates a new
                // output terminal.
                if (sourceTerminal == null)
                {
                    ChannelMappingConverter reuseCandidate;
                    // check if there is another converter that has the same source as this one
                    if (sourceReuseMap.TryGetValue(mapping, out reuseCandidate) &&
                        !forceNoReuse &&
                        (destinationTerminal == null || destinationTerminal == reuseCandidate.Destination.FindTerminal()))
                    {
                        // if the converter we found already has the destination terminal created, we can't reuse it
                        // otherwise, check if the one we found has the same source as this one. if so, update the source terminal so that both mappings will have the same source.
                        sourceTerminal = reuseCandidate.Source.FindTerminal();
                        sourceTerminal.AddBaseNode(source.BaseNode);
                        nodeTerminalsWithBaseNodeAdded.Add(sourceTerminal);
                    }
                    else
                    {
                        // create a new source terminal to be a part of wirable sources
                        sourceTerminal = source.CreateTerminal(Direction.Output);
                        // Registers this converter so later matching converters can reuse the
                        // terminal just created.
                        sourceReuseMap[mapping] = mapping;
                    }
                }

                if (destinationTerminal == null)
                {
                    // Stops before creating a destination terminal when source equals destination,
                    // so no self-mapping is wired.
                    if (source == destination)
                    {
                        continue;
                    }

                    // A destination is shared only when this mapping's source terminal is the same
                    // as the candidate's, so both channels then travel over one wire between
                    // shared terminals.
                    ChannelMappingConverter reuseCandidate;
                    // check if there is another converter that has the same destination terminal as this one does
                    if (destinationReuseMap.TryGetValue(mapping, out reuseCandidate) &&
                        !forceNoReuse &&
                        sourceTerminal == reuseCandidate.Source.FindTerminal())
                    {
                        // if so, update the destination terminal so that both mappings will have the same destination.
                        destinationTerminal = reuseCandidate.Destination.FindTerminal();
                        destinationTerminal.AddBaseNode(destination.BaseNode);
                        nodeTerminalsWithBaseNodeAdded.Add(destinationTerminal);
                    }
                    else
                    {
                        // create a new destination terminal
                        destinationTerminal = destination.CreateTerminal(Direction.Input);
                        // Registers this converter for later destination reuse.
                        destinationReuseMap[mapping] = mapping;
                    }
                }

                // make sure we're not accidentally wiring something to itself
                if (destinationTerminal.GetImmediateSourceTerminal() == sourceTerminal ||
                    destinationTerminal == sourceTerminal)
                {
                    // Skips the pair if it is already wired this way or both ends are the same
                    // terminal.
                    continue;
                }

                var wiringResult = root.WireBetween(sourceTerminal, destinationTerminal);
                // if one of the children is input only and the other is output only, update the wire to reflect that
                if (destinationTerminal.Direction != Direction.Input && destinationTerminal.BaseNodes.GetDirectionHint() == Direction.Input)
                {
                    // If the destination's base nodes hint at Input while the terminal says
                    // otherwise, the terminal is set to Input.
                    destinationTerminal.Direction = Direction.Input;
                }
                wiresToHandle.AddRange(wiringResult.SingleResults.Select(singleResult => singleResult.Wire));

                // A new-content flag on either side marks the wire that now feeds the destination
                // terminal.
                if (source.MarkNewContent || destination.MarkNewContent)
                {
                    destinationTerminal.ConnectedWire.MarkAsNewContent();
                }
            }
            // Terminals that received extra base nodes have their names reset to the default once
            // all mappings are applied.
            foreach (var nodeTerminal in nodeTerminalsWithBaseNodeAdded)
            {
                nodeTerminal.SetNameToDefault();
            }
            return wiresToHandle;
        }

        /// <summary>
        /// Works through the wires with a stack; a wire that yields new wires stays on the stack
        /// under them and is checked again after them.
        /// </summary>
        internal static void UnbundleWiresWithSingleSourceOrDestinationChannel(IEnumerable<Wire> wires)
        {
            var wiresToCheck = new Stack<Wire>(wires);
            while (wiresToCheck.Count > 0)
            {
                var newWires = new HashSet<Wire>();
                var wire = wiresToCheck.Peek();
                // Wires that are no longer rooted or are not cables need no work and are dropped.
                if (!wire.Rooted || !wire.IsCable())
                {
                    wiresToCheck.Pop();
                    continue;
                }

                // Only non-bundle mapping terminals count; if none are connected, the wire is left
                // as it is.
                var connectedTerminals = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().Where(terminal => !terminal.IsBundle).ToList();
                if (!connectedTerminals.Any())
                {
                    wiresToCheck.Pop();
                    continue;
                }

                // Read before unbundling so that the new-content mark can be copied onto the wires
                // that replace this one.
                var newContent = wire.IsNewContent();

                // if any wirable are a source, unwrap all the dependent channels that the parent represents
                if (connectedTerminals.Any(t => t.IsOutput()))
                {
                    // When any such terminal is an output, the whole cable is split into its
                    // channel wires.
                    newWires.AddRange(wire.UnbundleCable());
                }
                else
                {
                    // some of them must be FromParent, unbundle if the input FromParent only wires to one child
                    var sinkMappingTerminal = connectedTerminals.First();
                    // With no output terminal, the first terminal's first base node is pulled out
                    // and rewired separately.
                    newWires.AddRange(sinkMappingTerminal.ExtractBaseNodeAndRewire(sinkMappingTerminal.BaseNodeWrappers.First()));
                }

                if (newContent)
                {
                    newWires.ForEach(newWire => newWire.MarkAsNewContent());
                }

                newWires.ForEach(newWire => wiresToCheck.Push(newWire));
                // If nothing new was produced, an error is logged and the wire is popped, which
                // ends the loop for a cable that cannot be split.
                if (!newWires.Any())
                {
                    Log.ReportErrorInternal(1609474956, "failed to unbundle a bundled wire.");
                    wiresToCheck.Pop();
                }
            }
        }
    }
}
