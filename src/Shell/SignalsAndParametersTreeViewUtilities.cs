using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Utilities that especially deal with the Signals and Parameters tree views.
    /// </summary>
    internal static class SignalsAndParametersTreeViewUtilities
    {
        /// <summary>
        /// Finds parameters or signals in the channel mapping
        /// </summary>
        /// <param name="model">The system definition API model</param>
        /// <param name="type">Whether we want parameters or signals</param>
        /// <param name="selectedItems">Signals or Parameters that are currently mapped in the simulation model</param>
        /// <returns>The parameters or signals that are found</returns>
        public static IList<IFilteredTreeViewDataItem<BaseNode>> GetParametersOrSignals(Model model, ModelItemHierarchy type, List<IFilteredTreeViewDataItem<BaseNode>> selectedItems)
        {
            BaseNode sectionNode = null;
            BaseNode[] items = null;
            if (type == ModelItemHierarchy.Parameters)
            {
                sectionNode = model.GetSectionWithAllParameters();
                items = model.GetParametersSection().GetParameters(true);
            }
            else if (type == ModelItemHierarchy.Signals)
            {
                sectionNode = model.GetSectionWithAllSignals();
                items = model.GetSignalsSection().GetSignals(true);
            }

            var idsToSimulationItemPaths = new HashSet<string>();
            foreach (var item in items ?? Enumerable.Empty<BaseNode>())
            {
                var path = TreeViewUtilities.GetModelPathFromBaseNode(item);
                if (!string.IsNullOrEmpty(path))
                {
                    idsToSimulationItemPaths.Add(path);
                }
            }

            return TreeViewUtilities.RecurseSectionNode(null, sectionNode, idsToSimulationItemPaths, selectedItems, string.Empty, false);
        }

        /// <summary>
        /// Imports System Definition parameters or signals
        /// </summary>
        /// <param name="model">Simulation model to import parameters into</param>
        /// <param name="type">ModelItemHierarchy type for either Signal or Parameter</param>
        /// <param name="itemsToImport">Parameters or signals to import</param>
        /// <param name="itemsToRemove">Parameters or signals to remove</param>
        public static void ImportAndRemoveParametersOrSignals(SimulationModel model, ModelItemHierarchy type, IEnumerable<BaseNode> itemsToImport, IEnumerable<BaseNode> itemsToRemove)
        {
            using (var transaction = model.TransactionManager.BeginTransaction("Import parameters or signals"))
            {
                if (type == ModelItemHierarchy.Parameters)
                {
                    model.ImportParameters(itemsToImport.OfType<ModelParameter>());
                    model.RemoveParameters(itemsToRemove.OfType<ModelParameter>());
                }
                else
                {
                    model.ImportSignals(itemsToImport.OfType<ModelSignal>());
                    model.RemoveSignals(itemsToRemove.OfType<ModelSignal>());
                }

                transaction.Commit();
            }

            if (!VeriStandFeatureToggles.IsSimulationModelUndoEnabled)
            {
                model.TransactionManager.DiscardAllTransactions();
            }
        }
    }
}
