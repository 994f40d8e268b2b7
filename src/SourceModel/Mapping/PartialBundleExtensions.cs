/*
 * Finds and removes channels that no longer connect through a wire joining mapping diagram node
 * terminals, mainly for bundle terminals. IsPartiallyRemovedBundle combines two checks: the wire
 * must end in exactly one bundle terminal fed by some mapped source, and
 * GetUnmappedAndRemovedChannels must find channel wrappers whose base node is gone or whose
 * mapping no longer matches. CleanupPartialBundle splits the wire's terminals into one output
 * source and its input destinations. It then works out the unmapped channels of each terminal and
 * trims or disconnects them in turn, starting with the source.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using ChannelNodeType = NationalInstruments.VeriStand.SystemStorage.ChannelNodeType;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
   internal static class PartialBundleExtensions
   {
      public static bool IsPartiallyRemovedBundle(this Wire wire)
      {
         return IsValidBundle(wire) && wire.GetUnmappedAndRemovedChannels().Any();
      }

      private static bool IsValidBundle(Wire wire)
      {
         var connectedTerminals = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>();
         var destinationTerminals = wire.InputTerminals.Select(t => t.ConnectedWireableTerminal)
                                        .OfType<MappingDiagramNodeTerminal>();
         // A wire whose input terminals lead to zero node terminals, or to more than one, is not
         // treated as a bundle.
         if (!destinationTerminals.HasExactly(1))
         {
            return false;
         }

         var destinationTerminal = destinationTerminals.First();
         var remainingTerminals = connectedTerminals.Except(destinationTerminals);
         // Besides being a bundle, the destination needs at least one other connected terminal
         // with a base node that already has a data source.
         return destinationTerminal.IsBundle &&
                remainingTerminals.Any(t => t.BaseNodes.Any(bn => bn.GetDataSource() != null));
      }

      public static void CleanupPartialBundle(this Wire wire)
      {

         // Nothing happens when the wire has no output terminal or no input terminal.
         if (TryGetSourceAndDestinationTerminals(wire, out MappingDiagramNodeTerminal sourceTerminal, out var destinationTerminals))
         {
            var existingUnmappedSourceChannels = GetExistingUnmappedSourceChannelsFromDestinations(sourceTerminal, destinationTerminals);
            CleanupTerminal(sourceTerminal, existingUnmappedSourceChannels.ToHashSet());
            // The lazy query over the wire's terminals is copied to a list, so removing a branch
            // inside the loop does not change the sequence being iterated.
            foreach (var destinationTerminal in destinationTerminals.ToList())
            {
                var existingUnmappedChannels = GetExistingUnmappedDestinationChannels(destinationTerminal);
                CleanupTerminal(destinationTerminal, existingUnmappedChannels.ToHashSet());
            }
         }
      }

      private static void CleanupTerminal(MappingDiagramNodeTerminal terminal, HashSet<BaseNode> unmappedChannels)
      {
         // All is also true for a terminal with no base nodes, so such a terminal is disconnected
         // too. A non-bundle terminal that keeps some mapped channels is left unchanged.
         if (terminal.BaseNodes.All(n => unmappedChannels.Contains(n)))
         {
            terminal.RemoveConnectedWireBranch();
         }
         else if (terminal.IsBundle)
         {
            terminal.RemoveBaseNodes(unmappedChannels);
            terminal.RemoveEmptyWrappers();
            if (terminal.HasSingleChannel)
            {
               terminal.SetNameToDefault();
            }
         }
      }

      public static IEnumerable<BaseNodeWrapper> GetUnmappedAndRemovedChannels(this Wire wire)
      {
         var connectedBaseNodes = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>()
                                      .SelectMany(t => t.BaseNodeWrappers)
                                      .ToHashSet();

         // Every base node that some connected channel takes its data from; membership in this set
         // is what counts as still being mapped.
         var allBaseNodeSources = connectedBaseNodes.Select(wrapper => wrapper.BaseNode?.GetDataSource()).WhereNotNull().ToHashSet();
         var removedChannels = connectedBaseNodes.Where(w => w.BaseNode == null);
         // Because && binds tighter than ||, a wrapper is unmapped when it has no DataSource and
         // its base node feeds no connected channel, or when it has a DataSource but its base
         // node's current source is not a connected channel. Example: source channels S1 and S2
         // and one destination fed by S1 give the set {S1}, so an S2 wrapper with no DataSource
         // counts as unmapped.
         var unmappedChannels = connectedBaseNodes.Where(wrapper => wrapper.DataSource == null &&
                                                         !allBaseNodeSources.Contains(wrapper.BaseNode) ||
                                                         wrapper.DataSource != null &&
                                                         !allBaseNodeSources.Contains(wrapper.BaseNode?.GetDataSource()));
         // Union drops a wrapper that is both removed and unmapped, so it appears only once.
         return removedChannels.Union(unmappedChannels);
      }


      private static bool TryGetSourceAndDestinationTerminals(Wire wire,
                                                             out MappingDiagramNodeTerminal source,
                                                             out IEnumerable<MappingDiagramNodeTerminal> destinations)
      {
         var connectedTerminals = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>();
         source = connectedTerminals.FirstOrDefault(t => t.IsOutput());
         if (source == null)
         {
            destinations = Enumerable.Empty<MappingDiagramNodeTerminal>();
            return false;
         }

         destinations = connectedTerminals.Where(t => t.IsInput());
         return destinations.Any();
      }

      private static IEnumerable<BaseNode> GetExistingUnmappedSourceChannelsFromDestinations(MappingDiagramNodeTerminal sourceTerminal,
                                                                                      IEnumerable<MappingDiagramNodeTerminal> destinationTerminals)
      {
         // Source channels that no destination channel uses as its data source.
         return sourceTerminal.BaseNodes.Except(
            destinationTerminals.SelectMany(t => t.BaseNodes.Select(bn => bn.GetDataSource())));
      }

      private static IEnumerable<BaseNode> GetExistingUnmappedDestinationChannels(MappingDiagramNodeTerminal destinationTerminal)
      {
         return destinationTerminal.BaseNodes.Where(bn => bn.GetDataSource() == null);
      }
   }
}
