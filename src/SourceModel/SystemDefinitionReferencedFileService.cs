using System;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Links a system definition file to its model. The model is stored inside the system
    /// definition as a binary property rather than as a separate file.
    /// </summary>
    internal sealed class SystemDefinitionReferencedFileService : SourceFileReferencedFileService
    {
        public sealed class SystemDefinitionReferencedFileStorageHelper : SourceFileStorageHelper
        {
            private readonly SystemDefinitionReferencedFileService _owner;
            private readonly ThreadSafeDirtyFlag _shouldConvert = new ThreadSafeDirtyFlag();
            private const string SourceModelPropertyName = "ChannelDiagrams";

            public SystemDefinitionReferencedFileStorageHelper(SystemDefinitionReferencedFileService owner)
                : base(owner.AssociatedEnvoy)
            {
                _owner = owner;
            }

            /// <summary>
            /// Reads the model from, in order: this system's last conversion, then the property
            /// embedded in the system definition, else a newly built model.
            /// </summary>
            protected override async Task<SourceFile> ReadFromStreamAsync(Stream stream, EnvoyLoadOptions loadOptions)
            {
                var systemDefinitionPath = StoragePath;
                VeriStandEventSource.Log.ReadFromStream(systemDefinitionPath);
                var systemDefinitionWrapper = SystemDefinitionWrapper.Load(
                    systemDefinitionPath,
                    _owner.AssociatedEnvoy,
                    ReloadSystemDefinitionAsync);

                SourceFile result;
                byte[] lastConversion;
                // The binary stored under SourceModelPropertyName is the same data that
                // WriteToStorageCoreAsync writes.
                if (_owner.AssociatedEnvoy.RetrieveLastConversion(out lastConversion)
                    || systemDefinitionWrapper.SystemDefinition.Root.BaseNodeType.GetBinaryStringProperty(SourceModelPropertyName, out lastConversion))
                {
                    // Load from within memory if its been converted on this system, or else from the system definition.
                    using (var memoryStream = new MemoryStream(lastConversion, false))
                        result = await base.ReadFromStreamAsync(memoryStream, loadOptions);
                }
                else
                {
                    // Loading a system definition that was not created by the model.
                    // Generate an "empty" envoy manager file that's filled with the system definition
                    result = SourceFile.CreateScratchSourceFile(Host);
                    // Building the placeholder definitions is kept out of transaction recording.
                    using (result.TransactionRecruiter.DisableTransactionRecording())
                    {
                        var createInfo = new ElementCreateInfo(Host, result);
                        var envoyManagerFile = EnvoyManagerFile.CreateEnvoyManagerFile(createInfo);
                        result.AddDefinition(SystemDefinitionDefinition.Create(createInfo));
                        result.AddDefinition(envoyManagerFile);
                    }

                    // The scratch file is saved and read back so that it goes through the same
                    // base read path as stored content.
                    using (var memoryStream = result.SaveToStream())
                    {
                        result = await base.ReadFromStreamAsync(memoryStream, loadOptions);
                    }
                }

                // Assigning a different wrapper disposes the previous one.
                _owner.SystemDefinitionWrapper = systemDefinitionWrapper;

                // Local system definition wrapper gets wired up to new references
                // through the OnPropertyChanged and the convert will have
                // the updated model references.
                _shouldConvert.SetDirty();

                return result;
            }

            /// <summary>
            /// Listeners are notified only after the base completion has run.
            /// </summary>
            protected override void OnReadFromStreamComplete(SourceFile result)
            {
                base.OnReadFromStreamComplete(result);
                _owner.OnSystemDefinitionWrapperChanged();
            }

            private async Task ReloadSystemDefinitionAsync(string systemDefinitionPath)
            {
                // No reload once the envoy is detached from the tree or the project is closing.
                if (!Envoy.Rooted || Envoy.Project.IsClosing)
                    return;

                var updateLegacyProject = false;

                // A differing path means the file was renamed, so the storage path is updated
                // before reloading.
                if (systemDefinitionPath != Envoy.GetFilePath())
                {
                    // This only occurs when the system definition is renamed, which
                    // only happens from the legacy project. We want to only update the
                    // legacy project when we are renaming the actual system definition,
                    // since the models don't own the system definition.
                    // We can only do this with the project that is open.
                    var veristandHelper = Host.GetSharedExportedValue<VeriStandHelper>();
                    updateLegacyProject = veristandHelper.ActiveSystemDefinitionEnvoy == Envoy;

                    Envoy.TransactionManager.TransactTopLevel("Update path", TransactionPurpose.None, () =>
                    {
                        Envoy.UpdateStoragePath(systemDefinitionPath);
                    });
                }

                // The legacy project is updated only after the reload has finished.
                await TryReloadAsync();

                if (updateLegacyProject)
                {
                    await VeriStandInterop.UpdateSystemDefinitionInLegacyProjectAsync(Host);
                }
            }

            protected override async Task<ILockedSourceFile> LoadCoreAsync(int loadId, EnvoyLoadOptions loadOptions, bool acquireLoadLock)
            {
                var result = await base.LoadCoreAsync(loadId, loadOptions, acquireLoadLock);

                // Resetting the flag means each read causes exactly one conversion, on the next
                // load.
                if (_shouldConvert.GetDirtyAndReset())
                {
                    // This is using the underlying system definition in the envoy manager file
                    var envoyManager = Envoy.GetReferencedEnvoyManager();
                    await SystemDefinitionConverter.ConvertAsync(VeriStandSourceModelExtensions.GetSystemDefinition(Envoy.ReferenceDefinition), envoyManager);
                }

                return result;
            }

            private async Task TryReloadAsync()
            {
                // The rest runs on the UI thread, which the message box below also needs.
                await Host.ContinueOnUI("TryReloadAsync");

                await VeriStandInterop.SaveUserSettingsAsync(Envoy);

                // It is possible that the legacy project is in the process
                // of renaming the system definition file. We need to retry
                // because at that point, the project might be locked until
                // the rename has completed
                if (await Host.GetSharedExportedValue<VeriStandHelper>().ExecuteWithBackedOffRetryAsync(TryOpenSystemDefinitionFileAsync, 30, 1000))
                    return;

                // Reached only when every retry returned false.
                NIMessageBox.Show(
                    "Failed to reload file \"" + Envoy.GetFilePath() +
                    "\" after more than 30 seconds. You may want to verify the file is accessible and close and reopen your project.");
            }

            /// <summary>
            /// True stops the retries and false asks for another attempt.
            /// </summary>
            private async Task<bool> TryOpenSystemDefinitionFileAsync()
            {
                try
                {
                    // Opening and closing the file only checks that it can be read. While a rename
                    // still holds the file, this throws IOException and the attempt is retried.
                    LongPathFile.OpenRead(StoragePath).Dispose();
                    await RefreshReferencedFileAsync(RefreshMode.PromptIfDirty);
                    return true;
                }
                catch (OperationCanceledException)
                {
                    // An example of an operation canceled exception is a setting 
                    // of dirtying the system definition when the file type changes in Windows, see #1547337
                    return true;
                }
                catch (IOException)
                {
                }
                catch (EnvoyLoadException)
                {
                    // This could occur if some other process is holding onto the file
                    // handle, for example during an incomplete rename
                }

                return false;
            }

            /// <summary>
            /// The model is not written to its own file. It is serialized into the system
            /// definition, and the system definition file is saved.
            /// </summary>
            protected override async Task WriteToStorageCoreAsync(EnvoySaveOptions options)
            {
                byte[] binary;
                using (var memoryStream = new MemoryStream())
                {
                    await WriteToStreamAsync(memoryStream, options);
                    // ToArray is taken after the write completes, so the whole stream is captured.
                    binary = memoryStream.ToArray();
                }

                var wrapper = _owner.SystemDefinitionWrapper;
                wrapper.SystemDefinition.Root.BaseNodeType.SetBinaryStringProperty(SourceModelPropertyName, binary);
                wrapper.SaveSystemDefinition();

                // Callers of Save or SaveAs expect this to be the upate system definition path. We have to execute
                // the same workflow as if the System Definition was saved from the legacy project.
                await VeriStandInterop.UpdateSystemDefinitionInLegacyProjectAsync(Host);
            }
        }

        private SystemDefinitionWrapper _systemDefinitionWrapper;

        protected override DefaultReferencedFileStorageHelper CreateFileStorageHelper()
        {
            return new SystemDefinitionReferencedFileStorageHelper(this);
        }

        protected override void OnDetach(Envoy associatedEnvoy)
        {
            // The wrapper may still be null if the file was never read.
            base.OnDetach(associatedEnvoy);

            if (SystemDefinitionWrapper != null)
            {
                SystemDefinitionWrapper.Dispose();
                SystemDefinitionWrapper = null;
                OnSystemDefinitionWrapperChanged();
            }
        }

        /// <summary>
        /// The order is required: the conversion must be persisted before the wrapper is told the
        /// save finished.
        /// </summary>
        protected override Task OnModelSavedAsync(Envoy associatedEnvoy)
        {
            // Must be called after the last conversion and the dirty flags have been serialized, or else
            // the envoy manager will serialize a blank manager file to the backup.
            associatedEnvoy.SaveSystemDefinitionConversion();
            SystemDefinitionWrapper.ModelSaveFinished();

            return base.OnModelSavedAsync(associatedEnvoy);
        }

        /// <summary>
        /// The setter raises no change notification. Callers call OnSystemDefinitionWrapperChanged
        /// themselves.
        /// </summary>
        internal SystemDefinitionWrapper SystemDefinitionWrapper
        {
            get { return _systemDefinitionWrapper; }
            set
            {
                // Assigning the current instance again does not dispose it.
                if (_systemDefinitionWrapper != value)
                {
                    if (_systemDefinitionWrapper != null)
                        _systemDefinitionWrapper.Dispose();

                    _systemDefinitionWrapper = value;
                }
            }
        }

        private void OnSystemDefinitionWrapperChanged()
        {
            OnPropertyChanged("SystemDefinitionWrapper");
        }

        internal static SystemDefinitionReferencedFileService FromEnvoy(Envoy envoy)
        {
            // Returns null for a null envoy or when its service is of another type.
            return envoy != null ? envoy.GetReferencedFileService() as SystemDefinitionReferencedFileService : null;
        }
    }
}
