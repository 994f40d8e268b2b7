/*
 * Makes calculated-channel nodes in the first ChannelMappingDiagram one terminal height taller and
 * shifts their input terminals down by the same amount. MutateForward looks up each direct child
 * of the diagram by qualified name in the chunk-count table. For each known type, it writes
 * VerticalChunkCount, grows Bounds, and moves Hotspot on each input MappingDiagramNodeTerminal.
 * The result is true if any node was changed.
 */
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    public class SplitCalculatedChannelTerminalChunksMutation : ForwardMutation
    {
        private static readonly XName _channelMappingDiagramElementName = XName.Get("ChannelMappingDiagram", "http://www.ni.com/VeriStand");
        private static readonly XName _mappingDiagramNodeTerminalElementName = XName.Get("MappingDiagramNodeTerminal", "http://www.ni.com/VeriStand");
        /// <summary>
        /// A single offset used both to grow the node's height and to lower each input terminal,
        /// which keeps the two in step.
        /// </summary>
        private const int TerminalHeight = 15;
        /// <summary>
        /// Maps each calculated-channel element type, by its qualified name in the VeriStand
        /// namespace, to the VerticalChunkCount it receives. Unlisted types are left untouched.
        /// </summary>
        private static readonly Dictionary<XName, int> _calculatedChannelElementNamesToChunkCount =
            new Dictionary<XName, int>(new Tuple<XName, int>[] {
                new Tuple<XName, int>(XName.Get("Acceleration", "http://www.ni.com/VeriStand"), 2),
                new Tuple<XName, int>(XName.Get("Average", "http://www.ni.com/VeriStand"), 2),
                new Tuple<XName, int>(XName.Get("Conditional", "http://www.ni.com/VeriStand"), 5),
                new Tuple<XName, int>(XName.Get("LowpassFilter", "http://www.ni.com/VeriStand"), 2),
                new Tuple<XName, int>(XName.Get("Maximum", "http://www.ni.com/VeriStand"), 3),
                new Tuple<XName, int>(XName.Get("Minimum", "http://www.ni.com/VeriStand"), 3),
                new Tuple<XName, int>(XName.Get("PeakAndValley", "http://www.ni.com/VeriStand"), 2) }
                .ToDictionary(p => p.Item1, p => p.Item2));

        public SplitCalculatedChannelTerminalChunksMutation(string version, DateTime dateAdded)
            : base(version, dateAdded)
        {}

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool mutated = false;
            // Only the first ChannelMappingDiagram anywhere under the root is processed. With
            // none, the method returns false without changing anything.
            var mappingDiagram = rootElement.Descendants(_channelMappingDiagramElementName).FirstOrDefault();
            if (mappingDiagram == null)
            {
                return mutated;
            }

            // Direct children only; nested elements are not looked up in the table.
            foreach (var calculatedChannelElement in mappingDiagram.Elements())
            {
                int verticalChunkCount;
                if (_calculatedChannelElementNamesToChunkCount.TryGetValue(calculatedChannelElement.Name, out verticalChunkCount))
                {
                    // For example, a Conditional element receives VerticalChunkCount="5".
                    calculatedChannelElement.SetAttributeValue("VerticalChunkCount", verticalChunkCount);
                    GrowBounds(calculatedChannelElement);
                    MoveInputTerminalsDown(calculatedChannelElement);
                    mutated = true;
                }
            }
            return mutated;
        }

        private void MoveInputTerminalsDown(XElement calculatedChannelElement)
        {
            // Every terminal under the node must carry a Direction attribute. Only terminals whose
            // value is exactly "Input" are moved; the others keep their Hotspot.
            var inputTerminalElements = calculatedChannelElement.Descendants(_mappingDiagramNodeTerminalElementName)
                .Where(te => te.Attribute("Direction").Value == "Input");
            foreach (var terminalElement in inputTerminalElements)
            {
                var hotspotAttribute = terminalElement.Attribute("Hotspot");
                var hotspot = SMPoint.Parse(hotspotAttribute.Value);
                // For example, a Hotspot with Y = 10 becomes Y = 25; X is unchanged.
                hotspot.Y += TerminalHeight;
                hotspotAttribute.Value = hotspot.ToXmlString();
            }
        }

        private void GrowBounds(XElement calculatedChannelElement)
        {
            var boundsAttribute = calculatedChannelElement.Attribute("Bounds");
            // The element must carry a Bounds attribute that SMRect.Parse can read.
            SMRect bounds = SMRect.Parse(boundsAttribute.Value);
            // For example, a Bounds height of 40 becomes 55. Left, Top and Width are unchanged.
            float newHeight = bounds.Height + TerminalHeight;
            boundsAttribute.Value = new SMRect(bounds.Left, bounds.Top, bounds.Width, newHeight).ToXmlString();
        }
    }
}
