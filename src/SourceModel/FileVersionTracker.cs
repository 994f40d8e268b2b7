using System;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Tracks the version of a particular file, detecting changes when they occur and reporting error messages if the file changes in a way that
    /// will render it out of sync from the source model.
    /// </summary>
    internal abstract class FileVersionTracker : IDisposable
    {
        private readonly IFileOutOfSyncMessageHandler _messageHandler;

        public FileVersionTracker(MappingDiagramNode node, string filePath, ProjectSharedFileWatcherService fileWatcherService,
            IFileOutOfSyncMessageHandler messageHandler)
        {
            FileWatcherService = fileWatcherService;
            Node = node;
            Path = filePath;
            _messageHandler = messageHandler;
            // This is not awaited, and it calls the abstract check before any derived constructor
            // body runs. Overrides must rely only on state set here.
            UpdateMessagesAsync().IgnoreAwait();
        }

        protected ProjectSharedFileWatcherService FileWatcherService { get; }

        public MappingDiagramNode Node { get; }

        public string Path { get; }

        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Fetches cached or computes for the first time any values that need to be tracked for detecting changes through
        /// this tracker. This is invoked after the file has been loaded from disk and the system model elements have been created.
        /// </summary>
        public async Task InitializeAfterFileLoadAsync()
        {
            // The on-disk hash is fetched first so that the following check compares against it.
            await FileWatcherService.GetMD5OfFileOnDiskAsync(Path, true);
            await UpdateMessagesAsync();
        }

        /// <summary>
        /// Method that watches the file associated with <see cref="Path"/> for changes to create valid errors/warning messages.
        /// </summary>
        public void OnFileOnDiskChanged(object? source, EventArgs? e)
        {
            // The handler signature is synchronous, so the update runs unawaited.
            UpdateMessagesAsync().IgnoreAwait();
        }

        private async Task UpdateMessagesAsync()
        {
            if (await IsUpToDateAsync())
            {
                // IsDisposed is checked again after the await. If disposal happened during the
                // check, this keeps a late result from showing or clearing a message.
                if (!IsDisposed)
                {
                    _messageHandler?.ClearMessage();
                }
            }
            else
            {
                if (!IsDisposed)
                {
                    _messageHandler?.ShowMessage();
                }
            }
        }

        protected abstract Task<bool> IsUpToDateAsync();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does anything. Later pending updates see IsDisposed and leave
        /// messages alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _messageHandler?.ClearMessage();
                }

                IsDisposed = true;
            }
        }
    }
}
