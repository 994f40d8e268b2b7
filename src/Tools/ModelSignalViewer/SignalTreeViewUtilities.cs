using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Contains utility methods for the signal finder component.
    /// </summary>
    public static class SignalTreeViewUtilities
    {
        /// <summary>
        /// No signals message for when targets/models contain no signals to display.
        /// </summary>
        public const String NoSignalsMessage = "0 signals";

        /// <summary>
        /// Gets the hierarchy of targets, models, and signals and populates the tree view with this information.
        /// </summary>
        /// <param name="host">Composition host interface that enables components to discover other components at run time.</param>
        /// <param name="selectedSignalPaths">The signal paths that should be checked when the tree view is populated.</param>
        /// <param name="selectedItems">Collection of selected tree items that should be updated to reflect the selected signal paths.</param>
        /// <param name="signalInformation">Signal Information that contains the targets and models for signal tree items.</param>
        /// <returns>A tree view data item hierarchy.</returns>
        public static IList<IFilteredTreeViewDataItem<BaseNode>> GetTargetModelSignalHierarchy(ICompositionHost host, SelectedSignalsInformation selectedSignalPaths, List<IFilteredTreeViewDataItem<BaseNode>> selectedItems, TreeSignalsInformation signalInformation)
        {
            List<IFilteredTreeViewDataItem<BaseNode>> hierarchyTreeItems = new List<IFilteredTreeViewDataItem<BaseNode>>();
            // Builds one item per target with its models as children. Empty models and targets
            // show NoSignalsMessage and cannot be selected.
            Target[] allTargets = host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root.GetTargets().GetTargetList();
            for (int i = 0; i < allTargets.Length; i++)
            {
                Target target = allTargets[i];
                var modelTreeItems = new List<FilteredTreeViewDataItem<BaseNode>>();
                Model[] models = target.GetSimulationModels().GetModels().GetModels();
                for (int j = 0; j < models.Length; j++)
                {
                    Model model = models[j];
                    // A model without a signals section gets a leaf item with no children.
                    if (!TryGetSectionWithAllSignals(model, out ModelSignals modelSignals))
                    {
                        // This model has no signals
                        NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation modelItem = new NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation(model.Name, NoSignalsMessage, string.Empty, model);
                        modelItem.IsSelectionStateUnchangeable = true;
                        modelTreeItems.Add(modelItem);
                    }
                    else
                    {
                        BaseNode rootSignal = modelSignals;

                        // Only paths selected under this exact target and model pair are checked,
                        // so equal paths under another model are not.
                        var modelSignalsInTreeItems = TreeViewUtilities.RecurseSectionNode(null, rootSignal, selectedSignalPaths.GetSignalPathsForModelOnTarget(target.Name, model.Name), selectedItems);
                        // A signals section can exist yet yield no tree items; this is treated
                        // like a model with no signals.
                        bool emptyModel = modelSignalsInTreeItems.Count == 0;

                        NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation modelItem = new NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation(model.Name, emptyModel ? NoSignalsMessage : string.Empty, string.Empty, model);
                        if (emptyModel)
                        {
                            modelItem.IsSelectionStateUnchangeable = true;
                        }

                        modelTreeItems.Add(modelItem);

                        // Every top-level signal and all its descendants are recorded by NodeID.
                        // AddTreeSignalItemsInfo uses Dictionary.Add, so signalInformation must
                        // not already hold any of these IDs.
                        modelSignalsInTreeItems.ForEach(treeItem =>
                        {
                            modelItem.AddChild((FilteredTreeViewDataItem<BaseNode>)treeItem);
                            signalInformation.AddTreeSignalItemsInfo(treeItem.Content.NodeID, target.Name, model.Name);
                            // Add the signal information of the child items to the signals information
                            SetSignalInformation(signalInformation, treeItem.ChildItems as List<FilteredTreeViewDataItem<BaseNode>>, target.Name, model.Name);
                        });
                    }
                }

                // With no models at all, All returns true, so a target without models is also
                // shown as having no signals.
                bool allModelsAreEmpty = modelTreeItems.All(model => model.IsSelectionStateUnchangeable);
                NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation targetItem = new NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation(target.Name, allModelsAreEmpty ? NoSignalsMessage : string.Empty, string.Empty, target);

                // Add every model to the target
                modelTreeItems.ForEach(modelItem => targetItem.AddChild(modelItem));

                if (allModelsAreEmpty)
                {
                    targetItem.IsSelectionStateUnchangeable = true;
                }

                hierarchyTreeItems.Add(targetItem);
            }

            return hierarchyTreeItems;
        }

        /// <summary>
        /// Set the signal information for the given tree view items.
        /// </summary>
        /// <param name="signalInformation">Signal Information that contains the targets and models for signal tree items.</param>
        /// <param name="treeItems">Tree view items that have signal systems.</param>
        /// <param name="targetName">Name of the target that contain the signals and BaseNode is located under.</param>
        /// <param name="modelName">Name of the model that contains the signals and BaseNode is located under.</param>
        private static void SetSignalInformation(TreeSignalsInformation signalInformation, List<FilteredTreeViewDataItem<BaseNode>> treeItems, string targetName, string modelName)
        {
            // Depth-first walk over all descendants. treeItems must not be null, since foreach
            // over null throws. ChildItems therefore has to be a
            // List<FilteredTreeViewDataItem<BaseNode>>, or the "as" cast yields null.
            foreach (var treeItem in treeItems)
            {
                signalInformation.AddTreeSignalItemsInfo(treeItem.Content.NodeID, targetName, modelName);
                SetSignalInformation(signalInformation, treeItem.ChildItems as List<FilteredTreeViewDataItem<BaseNode>>, targetName, modelName);
            }
        }

        /// <summary>
        /// Try Get section with all signals.
        /// </summary>
        /// <param name="model">The model instance to retrieve signals from.</param>
        /// <param name="signals">Model SubSystem descriptor.</param>
        /// <returns>Returns true if the signals are successfully retrieved otherwise false.</returns>
        internal static bool TryGetSectionWithAllSignals(Model model, out ModelSignals signals)
        {
            // Any exception from the call counts as "no signals". signals stays null whenever
            // false is returned.
            signals = null;
            try
            {
                signals = model.GetSectionWithAllSignals();
                return true;
            }
            catch
            {
                // Models can sometimes not have signals which causes an exception when calling model.GetSectionWithAllSignals();
                // Instead of having to check the length of all the signals first we can simply enclose the call in a try-catch statement
            }

            return false;
        }
    }
}
