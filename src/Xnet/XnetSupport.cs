/*
 * Implements IXnetSupport as a MEF export that looks up the file path registered for a database
 * alias through native methods. The lookup asks the native library for buffer sizes, fills two
 * comma-separated lists of aliases and paths, and pairs them by index into a dictionary. A
 * negative status from either native call gives an empty dictionary, and a missing native DLL
 * makes the lookup return null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using NationalInstruments.Restricted.XnetCSharpDllWrapper;

namespace NationalInstruments.VeriStand.Xnet
{
    [Export(typeof(IXnetSupport))]
    [PartMetadata("ExportIdentifier", Identifier)]
    internal class XnetSupport : IXnetSupport
    {
        public const string Identifier = "{ED102EDF-D160-4DD0-99DF-08B6432F22C8}";
        internal const string XnetDllNotFoundLogMessage = "Failed to find XNET DLL for database path lookup.";
        private const char CommaSeparator = ',';
        private const string LocalIPAddress = "";

        public string GetDatabaseFilePathForAlias(string alias)
        {
            try
            {
                string filePath;
                var availableDatabases = GetAvailableDatabases();
                // TryGetValue leaves filePath null when the alias is not listed, so an unknown
                // alias returns null.
                availableDatabases.TryGetValue(alias, out filePath);
                return filePath;
            }
            catch(System.DllNotFoundException)
            {
                return null;
            }
        }

        private static Dictionary<string, string> GetAvailableDatabases()
        {
            uint returnedAliasNamesCharCount, returnedPathsCharCount;
            var result = NationalInstruments.Restricted.XnetCSharpDllWrapper.NativeMethods.GetDatabaseListSizes(LocalIPAddress, out returnedAliasNamesCharCount, out returnedPathsCharCount);

            if (IsError(result))
            {
                return CreateEmptyDatabaseResult();
            }

            // Buffer capacities come from the character counts reported by the size query, so the
            // list call can fill both buffers.
            var aliasNamesList = new StringBuilder((int)returnedAliasNamesCharCount);
            var pathsList = new StringBuilder((int)returnedPathsCharCount);

            uint returnedDatabaseCount;
            result = NationalInstruments.Restricted.XnetCSharpDllWrapper.NativeMethods.GetDatabaseList(LocalIPAddress, returnedAliasNamesCharCount, aliasNamesList, returnedPathsCharCount, pathsList, 
                out returnedDatabaseCount);

            if (IsError(result))
            {
                return CreateEmptyDatabaseResult();
            }

            var nameValues = aliasNamesList.ToString().Split(CommaSeparator).ToArray();
            var pathValues = pathsList.ToString().Split(CommaSeparator).ToArray();

            var databases = new Dictionary<string, string>();
            // The loop runs to the count reported by the native call, and the name and path lists
            // are paired by position.
            for (var i = 0; i < returnedDatabaseCount; ++i)
            {
                // If there are fewer paths than names, the alias maps to null. For names "A,B",
                // paths "p1,p2" and count 2, the result is A to p1 and B to p2.
                string path = i < pathValues.Length ? pathValues[i] : null;
                // The indexer overwrites, so a repeated alias keeps the path from its later
                // position.
                databases[nameValues[i]] = path;
            }

            return databases;
        }

        /// <summary>
        /// Only negative status codes count as failure; zero and positive codes are treated as
        /// success.
        /// </summary>
        private static bool IsError(int result)
        {
            return result < 0;
        }

        private static Dictionary<string, string> CreateEmptyDatabaseResult()
        {
            return new Dictionary<string, string>();
        }
    }
}
