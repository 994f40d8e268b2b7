/*
 * Shares one DependentFileWatcher per file path across a project. Each watcher monitors that
 * single file with a FileSystemWatcher and keeps its MD5 hash and revision token in an
 * MD5CacheSetting user setting. Listeners subscribe through AddListener and RemoveListener, and a
 * watcher is removed and disposed when its subscriber count drops to zero. GetMD5OfFileOnDiskAsync
 * either waits for the watcher's pending refresh or forces a new one, then returns the cached
 * hash. On project close, cache settings for paths that are no longer watched are cleared and all
 * watchers are disposed, after which hash requests return a closing sentinel.
 */
using NationalInstruments.SourceModel.Envoys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Internal;
using Semaphore = System.Threading.SemaphoreSlim;

namespace NationalInstruments.VeriStand.SourceModel
{
    [ExportEnvoyServiceFactory(typeof(ProjectSharedFileWatcherService))]
    [BindsToModelDefinitionType("EnvoyManagerRootEnvoy")]
    [ImmediateBind]
    public class ProjectSharedFileWatcherServiceFactory : ProjectEnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new ProjectSharedFileWatcherService();
        }
    }

    internal class ProjectSharedFileWatcherService : EnvoyService
    {
        /// <summary>
        /// Keys are the path strings exactly as callers pass them, compared ordinally. Two
        /// spellings of the same file, differing in case for example, therefore get separate
        /// watchers.
        /// </summary>
        private readonly Dictionary<string, DependentFileWatcher> _fileWatchers = new Dictionary<string, DependentFileWatcher>();
        /// <summary>
        /// Guards the dictionary, and in RemoveListener also guards the unsubscribe step and the
        /// subscriber-count check, so that both happen as one step.
        /// </summary>
        private readonly object _fileWatchersLock = new object();
        private bool _projectClosing;

        /// <summary>
        /// Returns a copy taken under the lock that maps each watched path to its current
        /// subscriber count.
        /// </summary>
        public IReadOnlyDictionary<string, int> GetPathReferencesForTesting()
        {
            lock (_fileWatchersLock)
            {
                return _fileWatchers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Subscribers);
            }
        }

        public Task<string> GetMD5OfFileOnDiskAsync(string path, bool forceReload = false)
        {
            // A watcher created here without any listener stays in the dictionary until the
            // project closes, or until a RemoveListener call for that path leaves it with zero
            // subscribers.
            return _projectClosing
                ? Task.FromResult("PROJECT CLOSING")
                : GetOrCreateDependentFileWatcher(path).GetCurrentMD5HashAsync(forceReload);
        }

        private DependentFileWatcher GetOrCreateDependentFileWatcher(string path)
        {
            lock (_fileWatchersLock)
            {
                if (!_fileWatchers.TryGetValue(path, out DependentFileWatcher dependentFileWatcher))
                {
                    dependentFileWatcher = new DependentFileWatcher(path, Project.StorageManager, Project.GetUserSettingsManager());
                    _fileWatchers.Add(path, dependentFileWatcher);
                }

                return dependentFileWatcher;
            }
        }

        /// <summary>
        /// The order matters. Unused settings must be pruned while the dictionary still holds the
        /// watched paths, because after Clear every MD5 cache setting would look unused.
        /// </summary>
        protected override async Task OnProjectCloseAsync(Envoy associatedEnvoy)
        {
            await base.OnProjectCloseAsync(associatedEnvoy);
            _projectClosing = true;
            RemoveUnusedMD5CacheSettings();
            lock (_fileWatchersLock)
            {
                _fileWatchers.Values.DisposeAll();
                _fileWatchers.Clear();
            }
        }

        private void RemoveUnusedMD5CacheSettings()
        {
            HashSet<string> usedPaths;
            lock (_fileWatchersLock)
            {
                usedPaths = new HashSet<string>(_fileWatchers.Values.Select(fw => fw.Path));
            }

            var userSettingsManager = Project.GetUserSettingsManager();
            // For example, with cache settings for paths A and B but a watcher only for A, the
            // setting for B is selected for removal.
            var unusedMD5CacheSettings = userSettingsManager.GetUserSettings("MD5CacheSetting").OfType<MD5CacheSetting>().Where(s => !usedPaths.Contains(s.Path)).ToList();
            if (unusedMD5CacheSettings.Count > 0)
            {
                // All removals are grouped into one non-user transaction and committed together.
                // The transaction is skipped entirely when nothing is unused.
                using (var t = userSettingsManager.TransactionManager.BeginTransaction("Removed unused MD5 caches", TransactionPurpose.NonUser))
                {
                    foreach (var s in unusedMD5CacheSettings)
                    {
                        userSettingsManager.ClearUserSetting(s);
                    }
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Does nothing once the project is closing. Otherwise it creates the watcher if needed,
        /// and subscribing raises that watcher's subscriber count.
        /// </summary>
        public void AddListener(string path, EventHandler<EventArgs> eventHandler)
        {
            if (!_projectClosing)
            {
                var fileWatcher = GetOrCreateDependentFileWatcher(path);
                fileWatcher.FileOnDiskChanged += eventHandler;
            }
        }

        /// <summary>
        /// A path with no watcher is ignored. Unsubscribing lowers the subscriber count, and at
        /// zero the watcher is dropped and disposed so that its FileSystemWatcher stops.
        /// </summary>
        public void RemoveListener(string path, EventHandler<EventArgs> eventHandler)
        {
            lock (_fileWatchersLock)
            {
                if (_fileWatchers.TryGetValue(path, out DependentFileWatcher fileWatcher))
                {
                    fileWatcher.FileOnDiskChanged -= eventHandler;
                    if (fileWatcher.Subscribers == 0)
                    {
                        _fileWatchers.Remove(path);
                        fileWatcher.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Watches one file and keeps its hash and revision current in the MD5 cache. Refreshes are
        /// serialized through a semaphore, and FileOnDiskChanged is raised only when a refresh
        /// reports a change.
        /// </summary>
        private sealed class DependentFileWatcher : IDisposable
        {
            public DependentFileWatcher(string path, IStorageManager fileStorageManager, IUserSettingsManager userSettingsManager)
            {
                _fileStorageManager = fileStorageManager;
                // The cache must be assigned first, because Path reads from it when the watcher's
                // Filter and Path are configured below.
                _md5Cache = MD5CacheSetting.GetOrCreate(userSettingsManager, path);
                // The first refresh runs in the background. Storing its task lets an early
                // GetCurrentMD5HashAsync call wait for it instead of reading a stale cache.
                UpdateCurrentRevisionAndMD5Task = UpdateCurrentRevisionAndMD5Async();
                UpdateCurrentRevisionAndMD5Task.IgnoreAwait();
                _watcher.Changed += OnFileOnDiskChanged;
                _watcher.Created += OnFileOnDiskChanged;
                _watcher.Deleted += OnFileOnDiskChanged;
                _watcher.Renamed += OnFileOnDiskChanged;
                _watcher.Error += HandleFileWatcherError;
                // The watcher is limited to name and last-write changes of the one file in its
                // directory. Events are enabled only after the filter and path are set.
                _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                _watcher.Filter = LongPath.GetFileName(Path);
                _watcher.Path = LongPath.GetDirectoryName(Path);
                _watcher.EnableRaisingEvents = true;
            }

            public int Subscribers { get; set; }

            public string Path => _md5Cache.Path;

            private string CurrentMD5Hash => _md5Cache.MD5;

            private RevisionToken CurrentRevision => _md5Cache.Revision;

            private Task<bool> UpdateCurrentRevisionAndMD5Task { get; set; }

            private bool IsDisposed { get; set; }

            /// <summary>
            /// These custom accessors keep Subscribers in step with the number of add and remove
            /// calls, and both throw once the watcher is disposed.
            /// </summary>
            public event EventHandler<EventArgs> FileOnDiskChanged
            {
                add
                {
                    ThrowIfDisposed();
                    Subscribers++;
                    FileOnDiskChangedInternal += value;
                }
                remove
                {
                    ThrowIfDisposed();
                    FileOnDiskChangedInternal -= value;
                    Subscribers--;
                }
            }

            private event EventHandler<EventArgs> FileOnDiskChangedInternal;

            public async Task<string> GetCurrentMD5HashAsync(bool forceReload)
            {
                // With forceReload the hash is recomputed even if the revision is unchanged, and
                // listeners are notified if it succeeds. Otherwise the call waits for the most
                // recently started refresh. The returned value can be a sentinel such as FILE NOT
                // FOUND.
                await (forceReload ? OnFileOnDiskChangedCoreAsync(Path, true) : UpdateCurrentRevisionAndMD5Task);
                return CurrentMD5Hash;
            }

            private void OnFileOnDiskChanged(object source, FileSystemEventArgs e)
            {
                ThrowIfDisposed();
                // FileSystemWatcher raises events on its own threads, so the refresh is started
                // without being awaited.
                OnFileOnDiskChangedCoreAsync(e.FullPath, false).IgnoreAwait();
            }

            private async Task OnFileOnDiskChangedCoreAsync(string fullPath, bool forceReload)
            {
                // The task is replaced before awaiting, so concurrent hash requests wait for this
                // newest refresh.
                UpdateCurrentRevisionAndMD5Task = UpdateCurrentRevisionAndMD5Async(forceReload);
                if (await UpdateCurrentRevisionAndMD5Task)
                {
                    VeriStandEventSource.Log.DependentFileChanged(fullPath);
                    FileOnDiskChangedInternal?.Invoke(this, EventArgs.Empty);
                }
            }

            private async Task<bool> UpdateCurrentRevisionAndMD5Async(bool forceReload = false)
            {
                // A semaphore with a count of one lets only one refresh read and write the cache
                // at a time.
                await _isUpdatingCurrentRevisionAndMD5Semaphore.WaitAsync();
                if (IsDisposed)
                {
                    _isUpdatingCurrentRevisionAndMD5Semaphore.Release();
                    return false;
                }

                try
                {
                    RevisionToken oldRevision = CurrentRevision;
                    if (!LongPathFile.Exists(Path))
                    {
                        // A missing file is saved as a sentinel with an invalid revision. The
                        // method returns true only if the previous revision was valid, so a
                        // deletion notifies once and repeated missing-file events do not.
                        _md5Cache.Save("FILE NOT FOUND", RevisionToken.Invalid);
                        return !oldRevision.IsInvalid;
                    }

                    RevisionToken currentRevision = await _fileStorageManager.GetRevisionTokenAsync(Path);
                    // An unchanged revision skips hashing. For example, a Changed event that
                    // leaves the token equal to the cached one returns false without reading the
                    // file.
                    if (!forceReload && oldRevision == currentRevision)
                    {
                        return false;
                    }

                    var (newMD5, latestRevision) = await GetCurrentMD5Async(currentRevision);
                    // If disposal happened during hashing, the result is discarded without saving.
                    if (IsDisposed)
                    {
                        return false;
                    }

                    _md5Cache.Save(newMD5, latestRevision);
                    return true;
                }
                finally
                {
                    _isUpdatingCurrentRevisionAndMD5Semaphore.Release();
                }
            }

            private async Task<(string md5, RevisionToken latestRevision)> GetCurrentMD5Async(RevisionToken initialCurrentRevision)
            {
                RevisionToken currentRevision = initialCurrentRevision;
                // Makes up to 30 attempts one second apart. An attempt succeeds only if the
                // revision on disk after hashing equals the revision seen before. An IOException,
                // such as from a locked file, also causes a retry.
                for (int i = 0; i < 30; i++)
                {
                    try
                    {
                        string currentMD5 = MD5Utilities.getMD5ForFile(Path);
                        if (IsDisposed)
                        {
                            return ("PROJECT CLOSING", currentRevision);
                        }

                        // For example, with revision r1 passed in, a hash is computed but the disk
                        // now shows r2. The currentRevision becomes r2 and the loop waits. The
                        // next hash finds the disk still at r2 and is returned with r2.
                        if (IsRevisionUpToDate(ref currentRevision))
                        {
                            return (currentMD5, currentRevision);
                        }
                    }
                    catch (IOException)
                    {
                    }

                    await Task.Delay(1000);
                }

                // Prevent infinite looping caused by IsRevisionUpToDate always returning false when the file revision does not match.
                return ("UNABLE TO READ FILE", currentRevision);
            }

            /// <summary>
            /// Returns true if the file's revision on disk matches currentRevision, and updates currentRevision to it
            /// </summary>
            private bool IsRevisionUpToDate(ref RevisionToken currentRevision)
            {
                RevisionToken newRevision = _fileStorageManager.GetRevisionToken(Path);
                // The ref parameter is always overwritten, so the next attempt compares against
                // the revision just read.
                bool upToDate = currentRevision == newRevision;
                currentRevision = newRevision;
                return upToDate;
            }
            
            private void HandleFileWatcherError(object sender, ErrorEventArgs e)
            {
                // Watcher errors are only logged, and the watcher is left as it is.
                Log.ReportErrorInternal(1080287789, e.GetException());
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                // A second call does nothing. After disposal, the event accessors and change
                // handler throw, and refreshes that are pending or waiting return false.
                if (disposing && !IsDisposed)
                {
                    _watcher.Dispose();
                    IsDisposed = true;
                }
            }

            private void ThrowIfDisposed()
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(DependentFileWatcher));
                }
            }

            private readonly IStorageManager _fileStorageManager;
            private readonly MD5CacheSetting _md5Cache;
            /// <summary>
            /// This is SemaphoreSlim through the alias above, created with an initial count of one.
            /// </summary>
            private readonly Semaphore _isUpdatingCurrentRevisionAndMD5Semaphore = new Semaphore(1);
            private readonly FileSystemWatcher _watcher = new FileSystemWatcher();
        }
    }
}
