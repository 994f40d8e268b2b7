/*
 * Keeps a loaded system definition in step with its file on disk. A FileSystemWatcher reports
 * writes, deletes and renames of that one file; each report is handled on the UI thread once the
 * host stops being busy, and it either reloads through the supplied callback, asks the user to
 * relink, or does nothing. A shared counter suppresses this handling: a pending save, each caller
 * of DisableRefresh and a running handler all hold it above zero. A revision token read from the
 * envoy decides whether a change is new enough to reload.
 */
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.Core.IO;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Implementation;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DocumentType = NationalInstruments.VeriStand.SystemStorage.DocumentType;
using Microsoft.Win32;


namespace NationalInstruments.VeriStand.ServiceModel
{
    internal class SystemDefinitionWrapper : IDisposable
    {
        /// <summary>
        /// Number of active suppressions of file handling. It is changed only through Interlocked
        /// because watcher events arrive on other threads than saves. Zero means a file event may
        /// start a handler.
        /// </summary>
        private long _disableCount;
        /// <summary>
        /// Suppression taken by SaveSystemDefinition and released by ModelSaveFinished.
        /// </summary>
        private IDisposable _refreshDisabledDisposable;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Receives the path to reload from; FireReloadAsync logs its failures instead of throwing
        /// them.
        /// </summary>
        private readonly Func<string, Task> _reloadSystemDefinitionAsync;

        public static SystemDefinitionWrapper Load(string storagePath, Envoy systemDefinitionEnvoy, Func<string, Task> reloadSystemDefinitionAsync)
        {
            var definition = new SystemDefinition(storagePath);
            return new SystemDefinitionWrapper(definition, systemDefinitionEnvoy, reloadSystemDefinitionAsync);
        }

        private SystemDefinitionWrapper(SystemDefinition definition, Envoy systemDefinitionEnvoy, Func<string, Task> reloadSystemDefinitionAsync)
        {
            SystemDefinition = definition;
            SystemDefinitionEnvoy = systemDefinitionEnvoy;
            _reloadSystemDefinitionAsync = reloadSystemDefinitionAsync;
            var storagePath = StoragePath;
            // Watches only the one file, with the directory and file name split out of the
            // document path.
            _watcher = new FileSystemWatcher(LongPath.GetDirectoryName(storagePath), LongPath.GetFileName(storagePath));
            _watcher.Changed += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnChanged;
            _watcher.Error += HandleFileWatcherError;
            // LastWrite reports content saves; FileName is what raises Deleted and Renamed.
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            _watcher.EnableRaisingEvents = true;

            // Records the starting revision, so the first later event is compared against the
            // loaded state instead of reloading unconditionally.
            UpdateRevisionToken();
            // When the document's storage watcher reports a modification, the version is read from
            // the file itself, so VersionOnDisk can differ from the in-memory version; otherwise
            // the two are the same.
            if (definition.DocumentType.StorageWatcher.HasModification)
            {
                VersionOnDisk = (Version)DocumentType.ReadVersionInfo("Version", storagePath);
            }
            else
            {
                VersionOnDisk = SystemDefinition.Version;
            }
        }

        public Version VersionOnDisk { get; }

        public SystemDefinition SystemDefinition { get; }

        Envoy SystemDefinitionEnvoy { get; }

        public string StoragePath => SystemDefinition.Root.GetDocumentPath();

        /// <summary>
        /// Suppresses reloading before writing, so the watcher event raised by this save is
        /// absorbed rather than treated as an outside edit. The suppression is not released here;
        /// ModelSaveFinished releases it, and a failed save throws with it still held.
        /// </summary>
        public void SaveSystemDefinition()
        {
            _refreshDisabledDisposable = DisableRefresh();
            string errorMessage;
            if (!SystemDefinition.SaveSystemDefinitionFile(out errorMessage))
            {
                throw new UserVisibleException(errorMessage);
            }
        }

        public void ModelSaveFinished()
        {
            // Taking the new revision first means the EnableRefresh run by the dispose below sees
            // no change and does not reload the file that was just saved.
            UpdateRevisionToken();
            _refreshDisabledDisposable?.Dispose();
            _refreshDisabledDisposable = null;
        }

        /// <summary>
        /// Each call adds one suppression, removed when the returned object runs EnableRefresh;
        /// when the count returns to zero and the revision changed in the meantime, the file is
        /// reloaded.
        /// </summary>
        public IDisposable DisableRefresh()
        {
            Interlocked.Increment(ref _disableCount);
            return new DisposeAction(EnableRefresh);
        }

        internal RevisionToken CurrentRevision { get; private set; } = RevisionToken.Invalid;

        /// <summary>
        /// Also true while a file event is being handled, since OnChanged holds the counter for the
        /// whole of FileChangedAsync.
        /// </summary>
        internal bool IsFileWatcherPaused => Interlocked.Read(ref _disableCount) != 0;

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            VeriStandEventSource.Log.SystemDefinitionFileChanged(StoragePath);
            // Only an event that raises the counter from 0 to 1 goes on. Example: a second write
            // while a prompt is open makes it 2, so EnableRefresh drops it back to 1 and that
            // event is dropped. After disposal the watcher is null and UpdateRevisionToken returns
            // false, so nothing reloads.
            if (Interlocked.Increment(ref _disableCount) != 1 || _watcher == null)
            {
                EnableRefresh();
                return;
            }

            // The increment made above is released in the finally block of FileChangedAsync.
            FileChangedAsync(e).IgnoreAwait();
        }

        private async Task FileChangedAsync(FileSystemEventArgs e)
        {
            try
            {
                // The message boxes and dialogs below must run on the UI thread.
                await SystemDefinitionEnvoy.Host.ContinueOnUI(nameof(FileChangedAsync));

                // Wait while the host is busy before prompting or reloading.
                while (SystemDefinitionEnvoy.Host.AnyBusy())
                {
                    // Polls every 100 ms; in test code it waits one more second and then stops
                    // waiting even if the host is still busy.
                    await Task.Delay(100);
                    if (GlobalTestingState.IsInTestCode)
                    {
                        await Task.Delay(1000);
                        break;
                    }
                }

                // If the envoy is no longer rooted, the event is dropped without prompting.
                if (!SystemDefinitionEnvoy.Rooted)
                {
                    return;
                }

                var reloadPath = StoragePath;
                string overridePath = null;
                // A deleted file is replaced only if the user agrees and then picks a .nivssdf
                // file; declining or cancelling either step leaves overridePath null, so nothing
                // reloads.
                if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    if ((MessageBoxResult)NIMessageBox.Show(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.SystemDefinitionDeleted, LongPath.GetFileName(reloadPath)), "Reload", NIMessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        var fileDialog = new OpenFileDialog() { DefaultExt = ".nivssdf", Filter = "VeriStand System Definition(.nivssdf)|*.nivssdf" };
                        if (fileDialog.ShowDialog() == true)
                        {
                            overridePath = fileDialog.FileName;
                        }
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Renamed)
                {
                    // For a rename, the new location reported by the event becomes the reload
                    // path.
                    if ((MessageBoxResult)NIMessageBox.Show(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.SystemDefinitionRenamed, LongPath.GetFileName(reloadPath)), "Relink", NIMessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        overridePath = e.FullPath;
                    }
                }
                else if (LongPathFile.Exists(reloadPath) && UpdateRevisionToken())
                {
                    // A plain write reloads the same path only if the file still exists and its
                    // revision differs from the one last recorded, which filters out repeated
                    // events from one save.
                    overridePath = reloadPath;
                }

                if (!string.IsNullOrEmpty(overridePath))
                {
                    await FireReloadAsync(overridePath);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is ignored.
            }
            catch (Exception ex)
            {
                Log.ReportError(ex);
            }
            finally
            {
                // Decrements directly instead of through EnableRefresh, so finishing a handler
                // never triggers a second reload.
                Interlocked.Decrement(ref _disableCount);
            }
        }

        /// <summary>
        /// The watcher raises Error off the UI thread, so the message box is posted to the
        /// dispatcher; the DoNotShow key lets the user silence repeats of this message.
        /// </summary>
        private void HandleFileWatcherError(object sender, ErrorEventArgs e)
        {
            SystemDefinitionEnvoy.Host.Dispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, new Action(() =>
            {
                NIMessageBox nIMessageBox = new NIMessageBox();
                nIMessageBox.MessageBoxText = LocalizedStrings.VeriStand_FileSystemWatcher_Error;
                nIMessageBox.Caption = LocalizedStrings.VeriStand_Error;
                nIMessageBox.Button = NIMessageBoxButton.OK;
                nIMessageBox.Icon = NIMessageBoxImage.Error;
                nIMessageBox.DoNotShowKeyType = typeof(SystemDefinitionWrapper);
                nIMessageBox.DoNotShowKey = "FileWatcherError";
                nIMessageBox.Show();
            }), "HandleFileWatcherError");
        }

        private void EnableRefresh()
        {
            // Reloads only on the last release, and only if the envoy's revision changed since it
            // was last recorded.
            if (Interlocked.Decrement(ref _disableCount) == 0 && UpdateRevisionToken())
            {
                FireReloadAsync(StoragePath).IgnoreAwait();
            }
        }

        /// <summary>
        /// Reload failures are logged and cancellation is ignored, so callers can discard the
        /// returned task.
        /// </summary>
        private async Task FireReloadAsync(string reloadPath)
        {
            try
            {
                await _reloadSystemDefinitionAsync(reloadPath);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is ignored.
            }
            catch (Exception e)
            {
                Log.ReportError(e);
            }
        }

        /// <summary>
        /// Returns true when the envoy's revision differs from the stored one or none was stored
        /// yet, and stores the new one. Returns false after disposal or when reading the token is
        /// cancelled, which keeps the old revision.
        /// </summary>
        private bool UpdateRevisionToken()
        {
            if (_watcher == null)
            {
                return false;
            }

            var updated = false;
            try
            {
                var revisionToken = SystemDefinitionEnvoy.GetRevisionToken();
                updated = CurrentRevision.IsInvalid || revisionToken != CurrentRevision;
                CurrentRevision = revisionToken;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is ignored.
            }

            return updated;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling the watcher makes later OnChanged and UpdateRevisionToken calls do nothing; a
        /// held save suppression is dropped here without being released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _watcher?.Dispose();
                _watcher = null;
                _refreshDisabledDisposable = null;
            }
        }
    }
}
