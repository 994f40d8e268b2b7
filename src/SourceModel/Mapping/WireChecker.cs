using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IMessage = NationalInstruments.SourceModel.IMessage;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Performs semantic checking on mapping diagram node data. Will not create messages if the message represented by that check already exist.
    /// </summary>
    internal class WireChecker
    {
        /// <summary>Collection of the diagram's wires.</summary>
        private IEnumerable<Wire> _wires;

        /// <summary>The message descriptor reference.</summary>
        private readonly static MessageDescriptor WireLooseEnds = CreateMessageDescriptor("WireLooseEnds");

        /// <summary>
        /// This string is the Resource Dictionary name, used internally by this class to
        /// lookup LocalizedStrings at runtime.
        /// </summary>
        private const string ResourceDictionaryName = "unused_right_now";

        /// <summary>
        /// Constructs a new instance based on the specified target definition.
        /// This caches the wires of the specified target definition.
        /// </summary>
        /// <param name="definition">Definition of the target.</param>
        public WireChecker(TargetDefinition definition)
        {
            // ToList takes a snapshot, so ReportMessages only checks wires that existed when this
            // instance was built. Wires added later need a new checker.
            _wires = definition.GetDescendantsBreadthFirst().OfType<Wire>().ToList();
        }

        /// <summary>
        /// Detects semantic mapping diagram errors and reports messages. Should be called everytime the diagram
        /// is modified in any significant way.
        /// </summary>
        public void ReportMessages()
        {
            // Every check runs for every wire, so one wire can receive several messages in one
            // pass.
            foreach (Wire wire in _wires)
            {
                ReportLooseEndsMessage(wire);
                ReportNoSourceMessage(wire);
                ReportMultipleSourceMessage(wire);
                ReportRemovedOrAddedMappingMessage(wire);
                ReportDataTypeMismatchMessage(wire);
                ReportPartiallyRemovedBundleMessage(wire);
            }
        }

        /// <summary>
        /// Creates and reports the loose end message.
        /// </summary>
        /// <param name="wire">The wire to report on.</param>
        private void ReportLooseEndsMessage(Wire wire)
        {
            if (wire.Connectivity == WireConnectivity.None)
            {
                wire.ReportError(MappingDiagramMessageService.MappingDiagramMessageCategory, null, WireLooseEnds, LocalizedStrings.MappingDiagram_LooseEnds);
            }
        }
        
        /// <summary>
        /// Creates and reports the no source message.
        /// </summary>
        /// <param name="wire">The wire to report on.</param>
        private void ReportNoSourceMessage(Wire wire)
        {
            // A wire with no source terminal gets this warning, and the mismatch check below skips
            // it.
            if (wire.SourceTerminal == null)
            {
                IMessage message = MappingDiagramMessageService.CreateMessage(wire, null, MessageSeverity.Warning, LocalizedStrings.MappingDiagram_NoDataSource);
                wire.ReportMessage(message);
            }
        }

        /// <summary>
        /// Creates and reports the multiple source message.
        /// </summary>
        /// <param name="wire">The wire to report on.</param>
        private void ReportMultipleSourceMessage(Wire wire)
        {
            // Inputs tied to removed content are ignored, so only two or more live sources raise
            // the warning.
            if (wire.InputTerminals.Where(t => t.ConnectedTerminal is MappingDiagramNodeTerminal terminal && !terminal.IsRemovedContent).HasMoreThan(1))
            {
                IMessage message = MappingDiagramMessageService.CreateMessage(wire, null, MessageSeverity.Warning, LocalizedStrings.MappingDiagram_MultipleSources);
                wire.ReportMessage(message);
            }
        }

        /// <summary>
        /// Reports errors when a Wire is dropped, while informing about added mapping - that does not have data source yet.
        /// </summary>
        /// <param name="wire">The wire to validate.</param>
        private void ReportRemovedOrAddedMappingMessage(Wire wire)
        {
            var unconnectedMappings = GetDisconnectedDestinationChannels(wire);
            var unwritableMappings = GetNonWritableDestinationChannels(wire);
            // These queries are lazy, so Any, Count and the formatter below each evaluate the
            // channel lookups again.
            var removedMappings = unconnectedMappings.Concat(unwritableMappings);

            if (removedMappings.Any())
            {
                var destinationChannels = GetDestinationChannels(wire);

                // When every destination channel on the wire is removed or unwritable, a generic
                // warning is raised. Otherwise an error lists only the affected paths. For
                // example, 1 of 3 removed gives an error naming that one path, and 3 of 3 gives
                // the warning.
                var removedMappingsMessage = removedMappings.Count() == destinationChannels.Count()
                    ? MappingDiagramMessageService.CreateMessage(wire, null, MessageSeverity.Warning, LocalizedStrings.MappingDiagram_MappingRemovedOrInvalid)
                    : MappingDiagramMessageService.CreateMessage(wire, null, MessageSeverity.Error, FormatMappingsRemovedOrInvalidError(removedMappings));

                wire.ReportMessage(removedMappingsMessage);
            }
            else if (wire.IsNewContent())
            {
                if (wire.OutputTerminals.Any(t => t.ConnectedTerminal is MappingDiagramNodeTerminal terminal && !terminal.IsRemovedContent))
                {
                    var addedMappingMessage = MappingDiagramMessageService.CreateMessage(wire, null, NationalInstruments.CommonModel.MessageSeverity.Information, LocalizedStrings.MappingDiagram_MappingAdded);
                    wire.ReportMessage(addedMappingMessage);
                }
            }
        }

        /// <summary>
        /// Creates and reports the partial bundle message if the wire is connected to a partial bundle terminal.
        /// </summary>
        /// <param name="wire">The wire to report on.</param>
        private void ReportPartiallyRemovedBundleMessage(Wire wire)
        {
            if (wire.IsPartiallyRemovedBundle())
            {
                // The count picks between the single-channel and multiple-channel wording.
                int removed = wire.GetUnmappedAndRemovedChannels().Count();
                IMessage message = MappingDiagramMessageService.CreateMessage(wire, null, NationalInstruments.CommonModel.MessageSeverity.Error, FormatPartiallyRemovedBundleWarning(removed));
                wire.ReportMessage(message);
            }
        }

        /// <summary>
        /// Creates and reports the data type mismatch message.
        /// </summary>
        /// <param name="wire">The wire to report on.</param>
        private void ReportDataTypeMismatchMessage(Wire wire)
        {
            MappingDiagramNodeTerminal sourceTerminal = wire.SourceTerminal?.ConnectedTerminal as MappingDiagramNodeTerminal;
            // The source is excluded so that only the destination ends are compared against it.
            IEnumerable<MappingDiagramNodeTerminal> destinationTerminals = wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().Except(sourceTerminal.ToEnumerable());

            // Only single-node source terminals are compared, so bundle sources never get this
            // warning. All is true on an empty sequence, so a wire with no destination terminals
            // is not flagged.
            if (sourceTerminal != null && sourceTerminal.BaseNodes.HasExactly(1) && !destinationTerminals.All(t => TerminalDataTypesMatch(sourceTerminal, t)))
            {
                IMessage message = MappingDiagramMessageService.CreateMessage(wire, null, MessageSeverity.Warning,
                    LocalizedStrings.MappingDiagram_MappingDimensionMismatch);
                wire.ReportMessage(message);

            }
        }

        /// <summary>
        /// A check of the terminal info dimension data for whether a source and destination terminal dimension information matches
        /// </summary>
        /// <param name="source">The source node terminal</param>
        /// <param name="destination">The destination node terminal</param>
        /// <returns> Whether the row and column dimensions</returns>
        private bool TerminalDataTypesMatch(MappingDiagramNodeTerminal source, MappingDiagramNodeTerminal destination)
        {
            // A terminal without a base node, or whose first base node is not an IChannel, is
            // treated as 1x1. For example, a 2x3 source against such a destination reports a
            // mismatch.
            IChannel sourceChannel = source?.BaseNodes.FirstOrDefault() as IChannel;
            int sourceColumnDimension = sourceChannel?.ColumnDimensions ?? 1;
            int sourceRowDimension = sourceChannel?.RowDimensions ?? 1;
            
            IChannel destinationChannel = destination?.BaseNodes.FirstOrDefault() as IChannel;
            int destinationColumnDimension = destinationChannel?.ColumnDimensions ?? 1;
            int destinationRowDimension = destinationChannel?.RowDimensions ?? 1;

            return (sourceColumnDimension == destinationColumnDimension && sourceRowDimension == destinationRowDimension);
        }
        
        /// <summary>
        /// Format a message for removed mappings.
        /// </summary>
        internal static string FormatMappingsRemovedOrInvalidError(IEnumerable<IChannel> removedMappings)
        {
            return MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_MultipleMappingsRemovedOrInvalid,
                string.Join(Environment.NewLine, removedMappings.Select(c => ((BaseNode)c).NodePath)));
        }

        /// <summary>
        /// Format a warning message for partially removed bundles.
        /// </summary>
        internal static string FormatPartiallyRemovedBundleWarning(int removed)
        {
            // Exactly one removed channel uses the singular text. Any other count, including zero,
            // uses the plural text with the number formatted in the current culture.
            if (removed == 1)
            {
                return LocalizedStrings.MappingDiagram_PartiallyRemovedBundle_SingleChannel;
            }
            else
            {
                return MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_PartiallyRemovedBundle_MultipleChannels,
                removed.ToString(CultureInfo.CurrentCulture));
            }
        }


        /// <summary>
        /// Gets the wire's destination channels where neither the source and destination terminals are connected.
        /// </summary>
        /// <param name="wire">The wire do get unconnected destination channels.</param>
        /// <returns>The list of non-null channels</returns>
        internal static IEnumerable<IChannel> GetDisconnectedDestinationChannels(Wire wire)
        {
            var destinationChannels = GetDestinationChannels(wire);
            var terminals = GetNodeTerminals(wire);

            var allChannels = terminals.SelectMany(t => t.BaseNodes).ToHashSet();

            // A destination is disconnected when its DataSource is not among the base nodes of any
            // node terminal on this wire, at either end.
            return destinationChannels.Where(c => !allChannels.Contains(c.DataSource));
        }

        /// <summary>
        /// Returns whether any of the destination channels are disconnected
        /// (the data source and destinations both unmapped) or if there are
        /// any unconnected channels.
        /// </summary>
        /// <param name="wire">The wire to test</param>
        internal static bool HasDisconnectedDestinationTerminals(Wire wire)
        {
            // Calculated channel inputs are checked separately, because their source comes from
            // the input terminal rather than from a DataSource.
            return GetDisconnectedDestinationChannels(wire).Any()
                || GetDisconnectedCalculatedChannelInputTerminals(wire).Any();
        }

        /// <summary>
        /// Gets the wire's terminals where the terminal belongs to a calculated channel
        /// and the terminal is no longer connected to the source channel.
        /// </summary>
        /// <param name="wire">The wire do get disconnected calculated channel input terminals of.</param>
        /// <returns>The list of disconnected terminals.</returns>
        internal static IEnumerable<MappingDiagramNodeTerminal> GetDisconnectedCalculatedChannelInputTerminals(Wire wire)
        {
            var terminals = wire.OutputTerminals.Select(t => t.ConnectedWireableTerminal).OfType<MappingDiagramNodeTerminal>();
            foreach (var terminal in terminals)
            {
                if (IsDisconnectedCalculatedChannelInputTerminal(wire, terminal))
                {
                    yield return terminal;
                }
            }
        }

        /// <summary>
        /// Checks whether the given terminal is a disconnected calculated channel input terminal.
        /// </summary>
        /// <param name="wire">The wire to which the terminal belongs.</param>
        /// <param name="terminal">The terminal to check.</param>
        /// <returns>True if the terminal is a disconnected calculated channel input terminal.</returns>
        internal static bool IsDisconnectedCalculatedChannelInputTerminal(Wire wire, MappingDiagramNodeTerminal terminal)
        {
            // Only input terminals of calculated channels are tested. Every other terminal returns
            // false.
            if (terminal.Node is CalculatedChannel calculatedChannel && terminal.Direction == Direction.Input)
            {
                var sourceChannels = GetSourceChannels(wire);
                var inputSourceBaseNode = calculatedChannel.GetSourceBaseNodeForInputTerminal(terminal);
                // OfType drops nulls from the source channels. A base node that is not an IChannel
                // becomes null here, never matches, and so counts as disconnected.
                if (!sourceChannels.Contains(inputSourceBaseNode as IChannel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the source channels for the wire that are on disconnected paths. These channels only have channels
        /// configured due to default paths.
        /// </summary>
        /// <param name="wire">The wire do get disconnected source channels from.</param>
        /// <returns>The set of disconnected source channels</returns>
        internal static IEnumerable<IChannel> GetDisconnectedSourceChannels(Wire wire)
        {
            var terminals = GetNodeTerminals(wire);
            var connectedChannelSources = new HashSet<BaseNode>();

            foreach (var terminal in terminals)
            {
                if (terminal.Node is CalculatedChannel calc && terminal.IsInput())
                {
                    // An input of a calculated channel contributes the base node it reads from.
                    // All other terminals contribute the DataSource of each of their channels.
                    connectedChannelSources.Add(calc.GetSourceBaseNodeForInputTerminal(terminal));
                }
                else
                {
                    connectedChannelSources.AddRange(terminal.BaseNodes.OfType<IChannel>().Select(c => c.DataSource));
                }
            }

            var sourceChannels = GetSourceChannels(wire);

            // The cast throws if a source channel is not a BaseNode.
            return sourceChannels.Where(c => !connectedChannelSources.Contains((BaseNode)c));
        }

        /// <summary>
        /// Get the destination channels that are not writable.
        /// </summary>
        /// <param name="wire">The wire to get non-writable destination channels from.</param>
        /// <returns>The list of non-writable destination channels</returns>
        internal static IEnumerable<IChannel> GetNonWritableDestinationChannels(Wire wire)
        {
            return GetNonWritableDestinationChannelsWithTerminals(wire).Select(result => result.Item1);
        }

        /// <summary>
        /// Get the destination channels that are not writable with the input terminal that show the error.
        /// </summary>
        /// <param name="wire">The wire to get non-writable destination channels from.</param>
        /// <returns>The list of tuples of non-writable destination channels and its corresponding terminal</returns>
        internal static IEnumerable<(IChannel channel, MappingDiagramNodeTerminal term)> GetNonWritableDestinationChannelsWithTerminals(Wire wire)
        {
            return from destination in GetDestinationChannelsWithTerminals(wire)
                   where destination.Item1.DataSource != null && !destination.Item1.IsWritable
                   select destination;
        }

        /// <summary>
        /// Get the destination channels for the wire.
        /// </summary>
        /// <param name="wire">The wire to get destination channels from.</param>
        /// <returns>The list of destination channels</returns>
        private static IEnumerable<IChannel> GetDestinationChannels(Wire wire)
        {
            return GetDestinationChannelsWithTerminals(wire).Select(result => result.Item1);
        }

        /// <summary>
        /// Gets all the destination channels for the wire.
        /// </summary>
        /// <param name="wire">The wire to retrieve all the destination channels from</param>
        /// <returns>all the destination channels for the wire</returns>
        private static IEnumerable<(IChannel, MappingDiagramNodeTerminal)> GetDestinationChannelsWithTerminals(Wire wire)
        {
            // Only output terminals connected to mapping node terminals count as destinations.
            // Other terminal kinds are skipped.
            var terminals = from outputTerminal in wire.OutputTerminals
                            let target = outputTerminal.ConnectedWireableTerminal
                            where target is MappingDiagramNodeTerminal
                            select target as MappingDiagramNodeTerminal;

            foreach (var terminal in terminals)
            {
                // A terminal carrying several channels yields one tuple per channel, each paired
                // with the same terminal.
                foreach (var destinationChannel in terminal.BaseNodes.OfType<IChannel>())
                {
                    yield return (destinationChannel, terminal);
                }
            }
        }

        /// <summary>
        /// Gets all the source channels for the wire.
        /// </summary>
        /// <param name="wire">The wire to retrieve all the source channels from</param>
        /// <returns>all the source channels for the wire</returns>
        private static IEnumerable<IChannel> GetSourceChannels(Wire wire)
        {
            // Only the input side of the wire is read, so these are the channels feeding the wire.
            return from inputTerminal in wire.InputTerminals
                   let source = inputTerminal.ConnectedWireableTerminal
                   where source is MappingDiagramNodeTerminal
                   select source as MappingDiagramNodeTerminal into terminal
                   from sourceChannel in terminal.BaseNodes.OfType<IChannel>()
                   select sourceChannel;
        }

        private static IEnumerable<MappingDiagramNodeTerminal> GetNodeTerminals(Wire wire)
        {
            // Both ends of the wire are included, unlike the source and destination queries.
            return from wireableTerminal in wire.ConnectedWireableTerminals
                   where wireableTerminal is MappingDiagramNodeTerminal
                   select wireableTerminal as MappingDiagramNodeTerminal;
        }

        /// <summary>
        /// Creates a <see cref="MessageDescriptor"/> that associates the <see cref="MessageService"/> with the <see cref="LocalizedStrings"/> resource for doing string lookups.
        /// </summary>
        /// <param name="messageKey">The key in the resource dictionary.</param>
        private static MessageDescriptor CreateMessageDescriptor(string messageKey)
        {
            // All descriptors made here share the one resource dictionary name and differ only by
            // key.
            return new MessageDescriptor(ResourceDictionaryName, messageKey);
        }
    }
}
