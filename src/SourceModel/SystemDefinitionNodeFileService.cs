/*
 * Base envoy service that tracks files referenced by mapping diagram nodes of a system definition.
 * When the model loads it subscribes to transaction state changes, which derived classes handle,
 * often by rebuilding trackers for a converted target. Each tracker sits in VersionTrackers keyed
 * by its node and is also registered as a listener on the shared file watcher under the path it
 * was created with. When the model closes, every tracker is unregistered and disposed and the
 * dictionary is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    ///  An envoy service that watches the reference definitions of instances of <see cref="SystemDefinitionDefinition"/> 
    ///  and tracks the file that a node references (if it does). If the file changes in a way
    ///  that makes it out of sync from the source, we show a warning or error message.
    /// </summary>
    internal abstract class SystemDefinitionNodeFileService : EnvoyService
    {
        /// <inheritdoc/>
        protected override void OnModelLoaded(Envoy associatedEnvoy)
        {
            base.OnModelLoaded(associatedEnvoy);
            SystemDefinition.TransactionManager.TransactionStateChanged += OnTransactionStateChanged;
        }

        /// <inheritdoc/>
        protected override void OnModelClosing(Envoy associatedEnvoy)
        {
            // Unsubscribing first stops transaction handlers from adding new trackers while the
            // existing ones are torn down.
            SystemDefinition.TransactionManager.TransactionStateChanged -= OnTransactionStateChanged;
            foreach (var tracker in VersionTrackers.Values)
            {
                ProjectSharedFileWatcherService.RemoveListener(tracker.Path, tracker.OnFileOnDiskChanged);
                tracker.Dispose();
            }
            VersionTrackers.Clear();
            base.OnModelClosing(associatedEnvoy);
        }

        private SystemDefinitionDefinition SystemDefinition => (SystemDefinitionDefinition)AssociatedEnvoy.ReferenceDefinition;
        /// <summary>
        /// Queried from the project root envoy on each access; First throws if no watcher service
        /// is registered there.
        /// </summary>
        protected ProjectSharedFileWatcherService ProjectSharedFileWatcherService => Project.EnvoyManagerRootEnvoy.QueryService<ProjectSharedFileWatcherService>().First();

        /// <summary>
        /// Allows derived classes to opt into watching a file that does not currently exist.
        /// </summary>
        protected virtual bool WatchNonExistentFile => false;

        protected abstract void OnTransactionStateChanged(object? sender, TransactionEventArgs args);

        protected abstract string GetPathForNode(MappingDiagramNode node);

        protected abstract FileVersionTracker CreateFileVersionTracker(MappingDiagramNode node, ProjectSharedFileWatcherService fileWatcherService);

        protected static bool HasConvertTargetTag(TransactionEventArgs args, out ConvertTargetTag? convertTargetTag)
        {
            convertTargetTag = args.TransactionInfo.GetFirstTag<ConvertTargetTag>();
            return convertTargetTag != null;
        }

        protected void HandleTargetConversion(TargetDefinition targetDefinition, IEnumerable<MappingDiagramNode> diagramNodes)
        {
            // ToList takes a snapshot, because trackers are removed from the dictionary inside the
            // loop and enumerating it directly would throw.
            foreach (var tracker in VersionTrackers.Values.Where(tracker => tracker.Node.Definition == targetDefinition).ToList())
            {
                // The listener is removed under the tracker's stored path, the same path it was
                // added under, even if the node's current path differs.
                ProjectSharedFileWatcherService.RemoveListener(tracker.Path, tracker.OnFileOnDiskChanged);
                VersionTrackers.Remove(tracker.Node);
                tracker.Dispose();
            }

            foreach (var node in diagramNodes)
            {
                AddFileWatcher(node);
            }
        }

        protected void AddFileWatcher(MappingDiagramNode node)
        {
            // A null or empty path means the node references no file, so no tracker is created.
            var filePath = GetPathForNode(node);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // A tracker is created for an existing file, or, when the derived class opts in, for a
            // missing file whose parent directory exists, so the file can be noticed when it
            // appears.
            if ((WatchNonExistentFile && ParentDirectoryExists(filePath)) || LongPathFile.Exists(filePath))
            {
                var fileTracker = CreateFileVersionTracker(node, ProjectSharedFileWatcherService);
                // Dictionary.Add throws if the node already has a tracker, so callers must remove
                // the old one before adding again.
                VersionTrackers.Add(node, fileTracker);
                ProjectSharedFileWatcherService.AddListener(filePath, fileTracker.OnFileOnDiskChanged);
            }
        }

        /// <summary>
        /// Resolves the directory part of the path and checks that it exists through the long-path
        /// helpers.
        /// </summary>
        private bool ParentDirectoryExists(string filePath)
        {
            return LongPathDirectory.Exists(LongPath.GetDirectoryName(filePath));
        }

        protected void RemoveFileWatcherAndDispose(FileVersionTracker versionTracker)
        {
            // A null tracker is ignored; otherwise it is unregistered, removed by its node and
            // disposed, in the same order used elsewhere.
            if (versionTracker != null)
            {
                ProjectSharedFileWatcherService.RemoveListener(versionTracker.Path, versionTracker.OnFileOnDiskChanged);
                VersionTrackers.Remove(versionTracker.Node);
                versionTracker.Dispose();
            }
        }
        protected Dictionary<MappingDiagramNode, FileVersionTracker> VersionTrackers { get; } = 
            new Dictionary<MappingDiagramNode, FileVersionTracker>();
    }
}
