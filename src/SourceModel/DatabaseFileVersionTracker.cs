using System;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Tracks the version of the database file, detecting changes when they occur and reporting error messages if the file changes in a way that
    /// will render it out of sync from the source model.
    /// </summary>
    internal sealed class DatabaseFileVersionTracker : FileVersionTracker
    {
        public DatabaseFileVersionTracker(XNETDeviceMappingNode node, string databasePath, ProjectSharedFileWatcherService fileWatcherService)
            : base(node, databasePath, fileWatcherService, new DatabaseOutOfSyncMessageHandler(node))
        {
        }

        public new XNETDeviceMappingNode Node => (XNETDeviceMappingNode)base.Node;

        /// <summary>
        /// Checks if the <see cref="FileVersionTracker.Path"/> exists and if the MD5 hashes match.
        /// </summary>
        /// <returns><c>true</c> if the file is up to date, <c>false</c> otherwise.</returns>
        protected override async Task<bool> IsUpToDateAsync()
        {
            // Disposed, unrooted or detached trackers report up to date, so they never raise an
            // out-of-sync message.
            if (IsDisposed || !Node.Rooted || !Node.IsConnectedToSystemDefinition)
            {
                return true;
            }

            var database = Node.BaseNode.GetDatabase();
            if (database == null)
            {
                // With no database there is nothing to compare, so this counts as up to date
                // rather than as a change.
                return true;
            }

            // The stored MD5 bytes are read as ASCII text, so they must already hold the hash as
            // text. The comparison ignores case, so a hex case difference is not a change.
            string databaseHash = System.Text.Encoding.ASCII.GetString(database.MD5);
            string hashForFileAtPath = await FileWatcherService.GetMD5OfFileOnDiskAsync(Path, false);

            return databaseHash.Equals(hashForFileAtPath, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
