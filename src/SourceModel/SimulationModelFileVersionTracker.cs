/*
 * Decides whether a simulation model node's loaded model still matches its file on disk. It does
 * this by comparing the model's stored MD5 with the hash that the shared file-watcher service
 * reports for the node's path.
 */
using System;
using System.Threading.Tasks;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    internal sealed class SimulationModelFileVersionTracker : FileVersionTracker
    {
        public SimulationModelFileVersionTracker(SimulationModel simulationModel, ProjectSharedFileWatcherService fileWatcherService)
            : base(simulationModel, simulationModel.Path, fileWatcherService, new SimulationModelMessageHandler(simulationModel))
        {
        }

        /// <summary>
        /// Hides the base Node to give typed access. The constructor only accepts a
        /// SimulationModel, so the cast holds.
        /// </summary>
        public new SimulationModel Node => (SimulationModel)base.Node;

        protected override async Task<bool> IsUpToDateAsync()
        {
            // With nothing to compare, a disposed tracker, an unrooted node or a node without a
            // loaded model counts as up to date.
            if (IsDisposed || !Node.Rooted || Node.Model == null)
            {
                return true;
            }

            string modelHash = Node.Model.MD5;
            string fileHash = await FileWatcherService.GetMD5OfFileOnDiskAsync(Path);
            // The comparison is ordinal and ignores case, so hashes that differ only in letter
            // case, such as ABC and abc, still match.
            return modelHash.Equals(fileHash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
