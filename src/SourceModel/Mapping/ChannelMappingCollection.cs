using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A collection of channel mappings based on a System Definition.
    /// </summary>
    public class ChannelMappingCollection : IReadOnlyList<ChannelMapping>
    {
        /// <summary>
        /// Creates an instance of the ChannelMappingCollection based on the mappings defined in the history of the SD.
        /// </summary>
        public ChannelMappingCollection(SystemDefinition systemDefinition)
            : this(systemDefinition, nodePathFilter: null)
        {
        }

        private readonly List<ChannelMapping> _mappings = new List<ChannelMapping>();
        private readonly Dictionary<string, string> _destinationToSourceMappings = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _sourceToDestinationMappings = new Dictionary<string, List<string>>();

        /// <summary>
        /// Creates an instance of the ChannelMappingCollection based on the mappings defined in the history of the SD.
        /// Filters out mappings which do not have a source or destination which is a child of the provided node path. Alias sources will be resolved before
        /// being filtered.
        /// </summary>
        public ChannelMappingCollection(SystemDefinition systemDefinition, string nodePathFilter)
        {
            PopulateMappings(systemDefinition, nodePathFilter);
        }

        /// <summary>
        /// The number of mappings in the collection
        /// </summary>
        public int Count { get { return _mappings.Count; } }

        /// <summary>
        /// Gets the mapping at the defined index position
        /// </summary>
        public ChannelMapping this[int index]
        {
            get { return _mappings[index]; }
        }

        /// <summary>
        /// Creates all channel mappings based on the mappings in SD's history.
        /// </summary>
        private void PopulateMappings(SystemDefinition systemDefinition, string nodePathFilter)
        {
            systemDefinition.Root.GetChannelMappings(out string[] sourceNodePaths, out string[] destinationNodePaths);

            // Zip the arrays together as destination/source pairs.
            EnumerableHelper.AddRange(_destinationToSourceMappings, EnumerableHelper.Zip(destinationNodePaths, sourceNodePaths));

            for (int i = 0; i < sourceNodePaths.Length; i++)
            {
                var source = sourceNodePaths[i];
                var destination = destinationNodePaths[i];

                if (ShouldFilterOut(systemDefinition, source, destination, nodePathFilter))
                {
                    continue;
                }

                List<string> sourceToDestinationMappings;

                if (!_sourceToDestinationMappings.TryGetValue(source, out sourceToDestinationMappings))
                {
                    sourceToDestinationMappings = new List<string>();
                    _sourceToDestinationMappings[source] = sourceToDestinationMappings;
                }

                sourceToDestinationMappings.Add(destination);
                _mappings.Add(new ChannelMapping(source, destination));
            }
        }

        private static bool ShouldFilterOut(SystemDefinition systemDefinition, string source, string destination, string nodePathFilter)
        {
            if (string.IsNullOrEmpty(nodePathFilter) ||
                string.IsNullOrEmpty(source) ||
                string.IsNullOrEmpty(destination))
            {
                return false; //Don't actually filter and do unnecessary resolving.
            }

            source = ResolveNodePath(systemDefinition, source);
            destination = ResolveNodePath(systemDefinition, destination);

            if (source.StartsWith(nodePathFilter) || destination.StartsWith(nodePathFilter))
            {
                return false;
            }

            return true;
        }

        private static string ResolveNodePath(SystemDefinition systemDefinition, string nodePath)
        {
            if (nodePath.StartsWith("Aliases") &&
                systemDefinition.Root.FindNodeByPath(nodePath, out BaseNode baseNode) &&
                baseNode is Alias alias)
            {
                nodePath = alias.LinkedChannel?.NodePath ?? string.Empty;
            }

            return nodePath;
        }

        /// <summary>
        /// Given the node path of a destination, finds the source.
        /// </summary>
        public bool TryGetSourceFromDestination(string nodePath, out string source)
        {
            return _destinationToSourceMappings.TryGetValue(nodePath, out source);
        }

        /// <summary>
        /// Given the node path of a source, finds all destinations.
        /// </summary>
        public bool TryGetDestinationsFromSource(string nodePath, out IReadOnlyList<string> destinations)
        {
            List<string> foundDestinations = null;
            if (_sourceToDestinationMappings.TryGetValue(nodePath, out foundDestinations))
            {
                destinations = foundDestinations.AsReadOnly();
                return true;
            }

            destinations = new List<string>().AsReadOnly();
            return false;
        }

        /// <summary>
        /// Gets the iterator of the collection
        /// </summary>
        public IEnumerator<ChannelMapping> GetEnumerator()
        {
            return _mappings.GetEnumerator();
        }

        /// <summary>
        /// Gets a component that can iterate over the collection
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns true if the provided node path is a key or value in any of the source/destination mappings
        /// </summary>
        public bool IsMapped(string nodePath)
        {
            return
                TryGetDestinationsFromSource(nodePath, out IReadOnlyList<string> destinations) ||
                TryGetSourceFromDestination(nodePath, out string source);
        }
    }
}
