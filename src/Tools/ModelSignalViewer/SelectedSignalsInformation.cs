/*
 * Groups selected signal paths by their target and model pair. AddSignalInformation puts each path
 * into a set for its pair and creates the set on first use. GetSignalPathsForModelOnTarget reads
 * the set back and never returns null.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Contains information about which models and targets the selected signals are located under.
    /// </summary>
    public class SelectedSignalsInformation
    {
        public void AddSignalInformation(string targetName, string modelName, string signalPath)
        {
            // Tuple compares both names by value, so a new tuple with the same target and model
            // finds the entry that already exists.
            Tuple<string, string> combo = new Tuple<string,string>(targetName, modelName);
            if (_signalsInfo.ContainsKey(combo))
            {
                // The HashSet ignores a path that was already added for the same pair.
                _signalsInfo[combo].Add(signalPath);
            }
            else
            {
                HashSet<string> signalPaths = new HashSet<string>();
                signalPaths.Add(signalPath);
                _signalsInfo.Add(combo, signalPaths);
            }
        }

        public HashSet<string> GetSignalPathsForModelOnTarget(string targetName, string modelName)
        {
            HashSet<string> signalPaths;
            _signalsInfo.TryGetValue(new Tuple<string, string>(targetName, modelName), out signalPaths);
            // An unknown pair gets a new empty set that is not stored in the dictionary, so adding
            // to that set records nothing.
            return signalPaths ?? (new HashSet<string>());
        }

        private Dictionary<Tuple<string, string>, HashSet<string>> _signalsInfo = new Dictionary<Tuple<string, string>, HashSet<string>>();
    }
}
