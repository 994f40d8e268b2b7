/*
 * For system definitions, creates a file version tracker for each simulation model node and keeps
 * the trackers in step with finished transactions. A transaction's SimulationModelChangeTag
 * entries drive deletion, replacement or reinitialization of trackers, and a ConvertTargetTag
 * passes the converted simulation models on to target conversion.
 */
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    [ExportEnvoyServiceFactory(typeof(SystemDefinitionSimulationModelFileService))]
    [BindsToModelDefinitionType("SystemDefinition", VeriStandModelingConstants.XmlNamespaceUri)]
    [ImmediateBind]
    public class SystemDefinitionSimulationModelFileServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new SystemDefinitionSimulationModelFileService();
        }
    }

    internal sealed class SystemDefinitionSimulationModelFileService : SystemDefinitionNodeFileService
    {
        protected override string GetPathForNode(MappingDiagramNode node)
        {
            // This and the next override cast directly, so any node that is not a SimulationModel
            // throws InvalidCastException.
            return ((SimulationModel) node).Path;
        }

        protected override FileVersionTracker CreateFileVersionTracker(MappingDiagramNode node, ProjectSharedFileWatcherService fileWatcherService)
        {
            return new SimulationModelFileVersionTracker((SimulationModel) node, fileWatcherService);
        }

        protected override void OnTransactionStateChanged(object sender, TransactionEventArgs args)
        {
            // Transactions are acted on only once they are finished.
            if (!args.IsFinishedTransaction())
            {
                return;
            }

            // Simulation model tags take precedence. A convert-target tag is handled only when a
            // transaction carries no simulation model change tags.
            if (HasSimulationModelChangeTags(args, out IEnumerable<SimulationModelChangeTag> dependentFileTags))
            {
                foreach (var tag in dependentFileTags)
                {
                    // Tags whose simulation model has no loaded model are skipped.
                    if (tag.SimulationModel.Model != null)
                    {
                        HandleSimulationModelChange(tag.SimulationModel, tag.Reason, args.Reason == TransactionChangeReason.Undo);
                    }
                }
            }
            else if (HasConvertTargetTag(args, out ConvertTargetTag convertTargetTag))
            {
                // Only the simulation models among the nodes being converted are passed on.
                HandleTargetConversion(convertTargetTag.TargetDefinition, convertTargetTag.CurrentNodes.OfType<SimulationModel>());
            }
        }

        private static bool HasSimulationModelChangeTags(TransactionEventArgs args, out IEnumerable<SimulationModelChangeTag> dependentFileTags)
        {
            dependentFileTags = args.TransactionInfo.GetTag<SimulationModelChangeTag>();
            return dependentFileTags.Any();
        }

        private void HandleSimulationModelChange(SimulationModel simulationModel, SimulationModelChangeReason reason, bool isUndo)
        {
            // The tracker is null when none is registered for this node.
            VersionTrackers.TryGetValue(simulationModel, out FileVersionTracker fileVersionTracker);
            // A real deletion drops the tracker. An undone deletion falls through and gets a new
            // tracker, because the old one was removed.
            if (reason == SimulationModelChangeReason.NodeDeleted && !isUndo)
            {
                RemoveFileWatcherAndDispose(fileVersionTracker);
            }
            else if (fileVersionTracker == null || simulationModel.Path != fileVersionTracker.Path)
            {
                RemoveFileWatcherAndDispose(fileVersionTracker);
                AddFileWatcher(simulationModel);
            }
            else
            {
                // When the path is unchanged, the existing tracker is reinitialized in the
                // background after the file loads.
                fileVersionTracker.InitializeAfterFileLoadAsync().IgnoreAwait();
            }
        }
    }
}
