using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using NationalInstruments.Restricted;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Generates sequential names for items given a set of names to consider which identify used names.
    /// </summary>
    public sealed class UniqueNameProvider
    {
        private readonly HashSet<string> _usedNames = new HashSet<string>();

        /// <summary>
        /// Adds a set of names to the list of used names
        /// </summary>
        /// <param name="names">Specifies names to add to the set of used names.</param>
        public void AddNames(IEnumerable<string> names)
        {
            // Null names are dropped, and duplicates collapse into one entry in the set.
            _usedNames.UnionWith(names.WhereNotNull());
        }

        /// <summary>
        /// Gets the first sequential unique name when prefixing it with the given prefix.
        /// The sequence is "Prefix1", "Prefix2", etc. or "Alarm Group 1", "Alarm Group 2", etc., for example
        /// </summary>
        /// <param name="prefix">The prefix to use</param>
        /// <param name="ignore">Names to ignore</param>
        /// <returns>Returns a name that is not used and not contained in ignore.</returns>
        public string GetName(string prefix, IEnumerable<string> ignore)
        {
            // The sequence is lazy, so First stops at the first free candidate. With "Item1" and
            // "Item2" used, prefix "Item" gives "Item3". Matching is ordinal and case-sensitive.
            return Enumerable.Range(1, Int32.MaxValue).Select(i => prefix + i.ToString(CultureInfo.InvariantCulture))
                .Except(_usedNames).Except(ignore).First();
        }

        /// <summary>
        /// Removes a given name from the list of used names.
        /// </summary>
        /// <param name="name">The name to remove.</param>
        public void RemoveName(string name)
        {
            if (name != null)
                _usedNames.Remove(name);
        }

        /// <summary>
        /// Clears the list of used names.
        /// </summary>
        public void Clear()
        {
            _usedNames.Clear();
        }
    }
}
