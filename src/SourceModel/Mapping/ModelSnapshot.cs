using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Instances are created only through TakeSnapshot.
    /// </summary>
    public class ModelSnapshot
    {
        private ModelSnapshot()
        {
        }

        public IEnumerable<string> Channels { get; private set; }
        public IEnumerable<string> TerminalChannels { get; private set; }

        public static ModelSnapshot TakeSnapshot(MappingDiagramNode node)
        {
            // Wrapper state is captured before the paths are collected. ToArray makes both lists
            // fixed copies, so later changes to the node do not alter them.
            SnapshotBaseNodeWrapperState(node);
            return new ModelSnapshot()
            {
                Channels = node
                .GetDescendantChannels()
                .Select(bnt => node.FindRelativePath(bnt)).ToArray(),

                TerminalChannels = node.MappingTerminals
                .SelectMany(t => t.BaseNodes)
                .Select(c => node.FindRelativePath(c)).ToArray()
            };
        }

        /// <summary>
        /// When a BaseNode has been disconnected, it's descendants and properties are cleared out.
        /// This causes a problem while restoring to a snapshot as the node properties cannot be restored.
        /// This method takes a snapshot of the state for the BaseNodeWrappers prior to its disconnection 
        /// so that the state can be restored upon undo operation.
        /// </summary>
        /// <param name="node">The mapping diagram node whose wrappers are snapshotted.</param>
        private static void SnapshotBaseNodeWrapperState(MappingDiagramNode node)
        {
            // Wrappers without a base node have nothing to capture and are skipped.
            foreach (var wrapper in node
                .GetDescendantsBreadthFirst()
                .OfType<BaseNodeWrapper>()
                .Where(w => w.BaseNode != null))
            {
                wrapper.SnapshotState();
            }
        }

        public static IDictionary<string, bool> SnapshotTerminalsRemovedContentState(MappingDiagramNode node)
        {
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (var mappingTerminal in node.MappingTerminals)
            {
                // The key is the terminal name. If two terminals share a name, the later one
                // overwrites the earlier without error. A node with no terminals yields an empty
                // dictionary.
                dictionary[mappingTerminal.Name] = mappingTerminal.IsRemovedContent; 
            }

            return dictionary;
        }
    }
}
