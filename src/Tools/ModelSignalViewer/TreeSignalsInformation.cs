/*
 * Maps tree item node IDs to the target and model names they sit under. AddTreeSignalItemsInfo
 * stores one name pair for each ID. The two lookups each return one half of that pair, or an empty
 * string when the ID is unknown.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Contains information about which models and targets the tree signals are located under.
    /// </summary>
    public class TreeSignalsInformation
    {
        public void AddTreeSignalItemsInfo(ulong treeItemId, string targetName, string modelName)
        {
            // Dictionary.Add throws ArgumentException if the same ID is added twice, so each node
            // ID can be recorded only once per instance.
            _treeSignalsInfo.Add(treeItemId, new Tuple<string, string>(targetName, modelName));
        }

        public string TryGetTargetNameForSignalWithId(ulong nodeId)
        {
            Tuple<string, string> treeTargetToModel;
             // The bool from TryGetValue is ignored; a missing key leaves the out value null, and
             // the check below turns that into an empty string.
             _treeSignalsInfo.TryGetValue(nodeId, out treeTargetToModel);
            if (treeTargetToModel == null)
            {
                return String.Empty;
            }
            else
            {
                // Item1 holds the target name and Item2 the model name, in the order
                // AddTreeSignalItemsInfo builds the tuple.
                return treeTargetToModel.Item1;
            }
        }

        public string TryGetModelNameForSignalWithId(ulong nodeId)
        {
             Tuple<string, string> treeTargetToModel;
             _treeSignalsInfo.TryGetValue(nodeId, out treeTargetToModel);
            if (treeTargetToModel == null)
            {
                return String.Empty;
            }
            else
            {
                return treeTargetToModel.Item2;
            }
        }

        private Dictionary<ulong, Tuple<string, string>> _treeSignalsInfo = new Dictionary<ulong, Tuple<string, string>>();
    }
}
