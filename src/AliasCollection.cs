using NationalInstruments;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.XMLReader;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Wraps the Alias collection to provide strongly typed extra methods
    /// </summary>
    public class AliasCollection : IEnumerable<Alias>
    {
        /// <summary>
        /// Underlying list of aliases
        /// </summary>
        private readonly List<Alias> _list;

        /// <summary>
        /// A dictionary mapping the path of the alias to the alias object.
        /// </summary>
        private readonly Dictionary<string, Alias> _aliasPathToAlias;

        /// <summary>
        /// A dictionary mapping the linked node path to the alias that determines it.
        /// </summary>
        private readonly Dictionary<string, ISet<Alias>> _linkedPathToAlias;

        /// <summary>
        /// Initializes a new instance of the <see cref="AliasCollection" /> class.
        /// </summary>
        /// <param name="aliases">The underlying collection of aliases.</param>
        public AliasCollection(Aliases aliases)
        {
            Verifier.VerifyArgumentIsNotNull(aliases, nameof(aliases));

            // ToList builds a new list, so Add changes only this collection and never the Aliases
            // object it was built from.
            _list = aliases.GetAliasesList(true).ToList();
            // ToDictionary throws on a duplicate NodePath, so every alias returned by
            // GetAliasesList must have a distinct path.
            _aliasPathToAlias = _list.ToDictionary(a => a.NodePath);
            // Aliases whose LinkedChannel is null are kept in the list and the path index but
            // never appear in this reverse index.
            _linkedPathToAlias = GetLinkedPathsToAliases(_list);
        }

        /// <summary>
        /// Gets a dictionary from paths to index the aliases by (i.e. where information
        /// about the aliases set is mapped) from linked target to aliased target.
        /// </summary>
        /// <param name="aliases">The aliases to gather mappings for.</param>
        /// <returns>
        /// A dictionary from paths to index the aliases by (i.e. where information
        /// about the aliases set is mapped) from linked target to aliased target.
        /// </returns>
        private Dictionary<string, ISet<Alias>> GetLinkedPathsToAliases(IEnumerable<Alias> aliases)
        {
            Dictionary<string, ISet<Alias>> linkedPathsToAliases = new Dictionary<string, ISet<Alias>>();
            foreach (var alias in aliases)
            {
                // Null-conditional: an alias with no linked channel yields null here and is
                // skipped rather than indexed.
                var linkedChannelPath = alias.LinkedChannel?.NodePath;
                if (linkedChannelPath != null)
                {
                    AddAliasForLinkedChannel(linkedPathsToAliases, linkedChannelPath, alias);
                }
            }

            return linkedPathsToAliases;
        }

        /// <summary>
        /// Adds a new alias to this collection. The new alias must have a unique path.
        /// </summary>
        /// <param name="newAlias">The new alias to add to the collection.</param>
        public void Add(Alias newAlias)
        {
            _aliasPathToAlias[newAlias.NodePath] = newAlias;
            _list.Add(newAlias);
            if (newAlias.LinkedChannel != null)
            {
                AddAliasForLinkedChannel(_linkedPathToAlias, newAlias.LinkedChannel.NodePath, newAlias);
            }
        }

        /// <summary>
        /// Records the alias under the path of the channel it is linked to.
        /// </summary>
        /// <param name="linkedPathsToAliases">The dictionary to add the alias to.</param>
        /// <param name="linkedPath">The path of the linked channel.</param>
        /// <param name="alias">The alias linked to the channel.</param>
        private void AddAliasForLinkedChannel(Dictionary<string, ISet<Alias>> linkedPathsToAliases, string linkedPath, Alias alias)
        {
            // Each set is created and filled in the same call, so no key ever maps to an empty
            // set.
            if (!linkedPathsToAliases.ContainsKey(linkedPath))
            {
                linkedPathsToAliases[linkedPath] = new HashSet<Alias>();
            }

            // HashSet stores an alias linked twice to the same path only once.
            linkedPathsToAliases[linkedPath].Add(alias);
        }

        /// <summary>
        /// Gets the aliases associated with the node (either the node is aliased to a new node, or is linked
        /// to the node in the other direction).
        /// </summary>
        /// <param name="nodePath">The path of the node to check.</param>
        /// <param name="aliases">When this method returns, contains the possibly empty enumerable of aliases associated with the given node.</param>
        /// <returns>True if the node is either aliased to something else or referenced by an alias, otherwise false.</returns>
        public bool TryGetAliases(string nodePath, out IEnumerable<Alias> aliases)
        {
            Alias alias;
            // The alias's own path is checked first, so a path that is both an alias and a link
            // target returns only the alias itself.
            if (_aliasPathToAlias.TryGetValue(nodePath, out alias))
            {
                aliases = alias.ToEnumerable();
                return true;
            }

            ISet<Alias> linkedAliases;
            if (_linkedPathToAlias.TryGetValue(nodePath, out linkedAliases))
            {
                // This is the live set, not a copy; later Add calls for the same linked path show
                // up in it.
                aliases = linkedAliases;
                return true;
            }

            aliases = Enumerable.Empty<Alias>();
            return false;
        }

        /// <summary>
        /// Gets the nodes associated with the node (either the node is aliased to a new node, or is linked
        /// to the node in the other direction).
        /// </summary>
        /// <param name="nodePath">The path of the node to check.</param>
        /// <param name="alternateNodePaths">When this method returns, contains the path of any nodes associated with the given node.</param>
        /// <returns>True if the node is either aliased to something else or referenced by an alias, otherwise false.</returns>
        public bool TryGetAssociatedNodePaths(string nodePath, out IEnumerable<string> alternateNodePaths)
        {
            alternateNodePaths = Enumerable.Empty<string>();

            IEnumerable<Alias> aliases;
            if (TryGetAliases(nodePath, out aliases))
            {
                // First is valid here because a true result always carries at least one alias, and
                // link sets are never empty.
                Alias firstAlias = aliases.First();

                // nodePath is an alias itself, so its link target is returned plus every other
                // alias sharing that target. Example: A and B both link to C; asking for A gives C
                // and then {A, B} without A, so the result is {C, B}.
                if (nodePath == firstAlias.NodePath)
                {
                    var linkedChannelPath = firstAlias.LinkedChannel?.NodePath;
                    if (linkedChannelPath != null)
                    {
                        alternateNodePaths = new[] { linkedChannelPath };
                        IEnumerable<string> linkedChannelAssociatedPaths;
                        if (TryGetAssociatedNodePaths(linkedChannelPath, out linkedChannelAssociatedPaths))
                        {
                            alternateNodePaths = alternateNodePaths.Concat(linkedChannelAssociatedPaths.Where(path => path != nodePath));
                        }
                    }
                }
                else
                {
                    // nodePath is a link target, so the result is the path of each alias pointing
                    // at it. Select is lazy and reads the live set when enumerated.
                    alternateNodePaths = aliases.Select(a => a.NodePath);
                }
            }

            // An alias with no linked channel still makes TryGetAliases succeed, but this returns
            // false because nothing was collected.
            return alternateNodePaths.Any();
        }

        /// <summary>
        /// Gets the enumerator for the inner aliases list.
        /// </summary>
        public IEnumerator<Alias> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
