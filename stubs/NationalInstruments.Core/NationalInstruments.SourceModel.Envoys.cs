// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel.Envoys): written from the plug-in's callers; not NI code.
// A project is an envoy manager: a tree of envoys. An envoy stands for one definition (embedded in the project, or in a
// file it refers to); it names its model definition type and binding keywords, loads and saves its definition, and
// carries the envoy services that the composition's [ExportEnvoyServiceFactory] parts make for it (bound by model
// definition type or keyword, created when the envoy is attached when [ImmediateBind], else when first asked for).
// An embedded definition of an envoy in a file (a target definition of a system definition) is in that same file, and is
// written and read back with it; envoys read from a file bind once the file is loaded into a project.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel.Envoys
{
    #region Names, states and options

    /// A dotted name of an envoy; Last is its own (last) part.
    public sealed partial class QualifiedName : IEquatable<QualifiedName>
    {
        public QualifiedName(params string[] parts)
        {
            Parts = (parts ?? Array.Empty<string>()).Where(p => p != null).ToArray();
        }

        public IReadOnlyList<string> Parts { get; }

        public string Last => Parts.Count > 0 ? Parts[Parts.Count - 1] : string.Empty;

        public bool Equals(QualifiedName other) => other is not null && Parts.SequenceEqual(other.Parts, StringComparer.Ordinal);

        public override bool Equals(object obj) => Equals(obj as QualifiedName);

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(QualifiedName a, QualifiedName b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(QualifiedName a, QualifiedName b) => !(a == b);

        public override string ToString() => string.Join(".", Parts);
    }

    /// Whether users may add files of a type to a project.
    public enum UserAddableState
    {
        NotUserAddable,
        UserAddable,
        DependentFile
    }

    /// What may be done with an envoy's document.
    [Flags]
    public enum EnvoyPermissions
    {
        None = 0,
        Read = 1,
        Edit = 2,
        Save = 4,
        Standard = Read | Edit | Save
    }

    /// How a project is stored.
    public enum ProjectSaveFormat
    {
        FlatProject,
        FolderProject
    }

    /// What a refresh of a referenced file does with unsaved changes.
    public enum RefreshMode
    {
        PromptIfDirty,
        DiscardChanges,
        KeepChanges
    }

    /// Options of loading an envoy's file.
    public partial class EnvoyLoadOptions
    {
        public AsyncTaskPriority OpenPriority { get; set; } = AsyncTaskPriority.Normal;
    }

    /// Options of saving an envoy's file.
    public partial class EnvoySaveOptions
    {
        /// Where to save (null: the envoy's storage path).
        public string StoragePath { get; set; }
    }

    /// Loading an envoy's file failed.
    public partial class EnvoyLoadException : Exception
    {
        public EnvoyLoadException(string message)
            : base(message)
        {
        }

        public EnvoyLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// The view model sort and grouping of an envoy's messages in the message window.
    public partial interface IModifyMessageDisplay
    {
        IEnumerable<SortDescription> SortDescriptions { get; }

        bool EnableGrouping { get; }
    }

    /// What may be done with an envoy's document (a service of the envoy).
    public partial interface IEnvoyPermissions : INotifyPropertyChanged
    {
        EnvoyPermissions Permissions { get; }

        EnvoyPermissions SupportedPermissions { get; }
    }

    /// The project that is active in the application.
    public partial interface IActiveProjectProvider
    {
        Project ActiveProject { get; }
    }

    /// The active project is the one of the document manager.
    [Export(typeof(IActiveProjectProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ActiveProjectProvider : IActiveProjectProvider
    {
        private readonly ICompositionHost _host;

        [ImportingConstructor]
        public ActiveProjectProvider(ICompositionHost host)
        {
            _host = host;
        }

        public Project ActiveProject => _host?.GetSharedExportedValueOrDefault<IDocumentManager>()?.ActiveProject;
    }

    /// What a new envoy is made from: its model definition type, name, file and services.
    public sealed partial class EnvoyCreateInfo
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        private EnvoyCreateInfo(BindingKeyword modelDefinitionType, QualifiedName name, string filePath)
        {
            ModelDefinitionType = modelDefinitionType;
            Name = name;
            FilePath = filePath;
        }

        public BindingKeyword ModelDefinitionType { get; private set; }

        public QualifiedName Name { get; }

        /// The file of the envoy (null: an embedded definition).
        public string FilePath { get; }

        public IEnumerable<KeyValuePair<Type, object>> Services => _services.ToList();

        public static EnvoyCreateInfo CreateForNew(BindingKeyword modelDefinitionType, string name) =>
            new EnvoyCreateInfo(modelDefinitionType, new QualifiedName(name), null);

        public static EnvoyCreateInfo CreateForNew(BindingKeyword modelDefinitionType, QualifiedName name) =>
            new EnvoyCreateInfo(modelDefinitionType, name, null);

        public static EnvoyCreateInfo CreateForFile(BindingKeyword modelDefinitionType, string filePath) =>
            new EnvoyCreateInfo(modelDefinitionType, new QualifiedName(Path.GetFileName(filePath ?? string.Empty)), filePath);

        /// A copy with another model definition type.
        public EnvoyCreateInfo ChangeModelDefinitionType(BindingKeyword modelDefinitionType)
        {
            var copy = new EnvoyCreateInfo(modelDefinitionType, Name, FilePath);
            foreach (var service in _services)
            {
                copy._services[service.Key] = service.Value;
            }

            return copy;
        }

        public void AttachService<T>(T service) where T : class => _services[typeof(T)] = service;
    }

    /// A new envoy and its loaded file.
    public sealed partial class EnvoyAndLoadResult
    {
        public EnvoyAndLoadResult(Envoy envoy, ILockedSourceFile lockedSourceFile)
        {
            Envoy = envoy;
            LockedSourceFile = lockedSourceFile;
        }

        public Envoy Envoy { get; }

        public ILockedSourceFile LockedSourceFile { get; }
    }

    #endregion

    #region Definition factories

    /// Finds the factory methods of definitions ([ExportDefinitionFactory], else [XmlParserFactoryMethod]) by model definition type.
    public static partial class DefinitionFactories
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        private static readonly List<Tuple<string, string, MethodInfo>> _factories = new List<Tuple<string, string, MethodInfo>>();

        /// A new definition of the type, or null when no factory is known.
        public static Element CreateDefinition(BindingKeyword modelDefinitionType, ICompositionHost host)
        {
            var factory = FindFactory(modelDefinitionType);
            return factory?.Invoke(null, new object[] { new ElementCreateInfo(host) }) as Element;
        }

        public static MethodInfo FindFactory(BindingKeyword modelDefinitionType)
        {
            if (modelDefinitionType == null)
            {
                return null;
            }

            lock (_lock)
            {
                Scan();
                var match = _factories.FirstOrDefault(f => f.Item1 == modelDefinitionType.Name && (f.Item2 ?? string.Empty) == modelDefinitionType.Namespace)
                    ?? (string.IsNullOrEmpty(modelDefinitionType.Namespace) ? _factories.FirstOrDefault(f => f.Item1 == modelDefinitionType.Name) : null);
                if (match != null)
                {
                    return match.Item3;
                }
            }

            return ElementSerializer.FindFactory(XName.Get(modelDefinitionType.Name, modelDefinitionType.Namespace));
        }

        private static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !_scanned.Add(assembly))
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    try
                    {
                        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                        {
                            foreach (var export in method.GetCustomAttributes<ExportDefinitionFactoryAttribute>(false))
                            {
                                _factories.Add(Tuple.Create(export.ModelDefinitionType, export.NamespaceName, method));
                            }
                        }
                    }
                    catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is FileLoadException)
                    {
                    }
                }
            }
        }
    }

    #endregion

    #region Envoys

    /// Stands for one definition: embedded in its manager, or in a file it refers to.
    public partial class Envoy : Content
    {
        private readonly List<BindingKeyword> _bindingKeywords = new List<BindingKeyword>();
        private readonly List<EnvoyService> _envoyServices = new List<EnvoyService>();
        private readonly HashSet<Lazy<IEnvoyServiceFactory, IDictionary<string, object>>> _pendingFactories = new HashSet<Lazy<IEnvoyServiceFactory, IDictionary<string, object>>>();
        private QualifiedName _name = new QualifiedName();
        private string _storagePath;
        private Element _referenceDefinition;
        private bool _servicesBound;
        private bool _dirty;

        public Envoy()
        {
        }

        public Envoy(EnvoyCreateInfo createInfo)
        {
            if (createInfo != null)
            {
                ModelDefinitionType = createInfo.ModelDefinitionType;
                _name = createInfo.Name ?? _name;
                _storagePath = createInfo.FilePath;
                if (!string.IsNullOrEmpty(createInfo.FilePath))
                {
                    var extension = Path.GetExtension(createInfo.FilePath);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        _bindingKeywords.Add(new BindingKeyword(extension));
                    }
                }

                foreach (var service in createInfo.Services)
                {
                    AttachServiceCore(service.Key, service.Value);
                }
            }
        }

        /// The envoy's name (for a file envoy, the file name).
        public QualifiedName Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    var old = _name;
                    _name = value ?? new QualifiedName();
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(Name), old, _name, (v, r) => _name = v, TransactionHints.Semantic);
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        public BindingKeyword ModelDefinitionType { get; protected set; }

        /// The model definition type and the keywords (e.g. the file extension) the envoy binds to.
        public IEnumerable<BindingKeyword> BindingKeywords =>
            (ModelDefinitionType != null ? new[] { ModelDefinitionType } : Enumerable.Empty<BindingKeyword>()).Concat(_bindingKeywords).ToList();

        public void AddBindingKeyword(BindingKeyword keyword)
        {
            if (keyword != null && !_bindingKeywords.Contains(keyword))
            {
                _bindingKeywords.Add(keyword);
            }
        }

        /// Whether the envoy may be moved to another owner.
        public bool Reparentable { get; set; } = true;

        public Project Project => GetFirstSelfAndAncestorOfType<Project>() ?? GetEnvoyManager()?.File?.ReferencingEnvoy?.Project;

        /// The definition the envoy stands for (null while its file is not loaded).
        public Definition ReferenceDefinition => _referenceDefinition as Definition;

        /// The element the envoy stands for (a definition or another model root).
        public Element ReferenceElement => _referenceDefinition;

        public bool IsFileEnvoy => !string.IsNullOrEmpty(_storagePath);

        public bool ReferencedFileLoaded => _referenceDefinition != null;

        public bool IsReferencedFileLoaded() => ReferencedFileLoaded;

        /// The full path of the envoy's file (null for an embedded definition).
        public string GetFilePath() => string.IsNullOrEmpty(_storagePath) ? null : Project?.StorageManager.MakeFullStoragePath(_storagePath) ?? _storagePath;

        public bool MatchesStoragePath(string path) =>
            !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(GetFilePath())
            && string.Equals(Path.GetFullPath(GetFilePath()), Path.GetFullPath(Project?.StorageManager.MakeFullStoragePath(path) ?? path), StringComparison.OrdinalIgnoreCase);

        /// Points the envoy at another file.
        public void UpdateStoragePath(string storagePath)
        {
            var old = _storagePath;
            if (old != storagePath)
            {
                _storagePath = storagePath;
                TransactionRecruiter.EnlistPropertyItem(this, "StoragePath", old, storagePath, (v, r) => _storagePath = v, TransactionHints.Semantic);
                if (!string.IsNullOrEmpty(storagePath))
                {
                    _name = new QualifiedName(Path.GetFileName(storagePath));
                }

                NotifyPropertyChanged("StoragePath");
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// Unsaved changes in the envoy's definition.
        public bool IsDirty() => _dirty || (ReferencedFileLoaded && _referenceDefinition.TransactionManager is TransactionManager manager && manager.IsDirty);

        internal void SetDirtyFlag(bool dirty)
        {
            _dirty = dirty;
            NotifyPropertyChanged("IsDirty");
        }

        /// Sets the definition the envoy stands for.
        public void SetReferenceDefinition(Element definition)
        {
            if (ReferenceEquals(_referenceDefinition, definition))
            {
                return;
            }

            if (_referenceDefinition != null)
            {
                foreach (var service in EnvoyServices)
                {
                    service.ModelClosing(this);
                }
            }

            _referenceDefinition = definition;
            // An embedded definition in the file its envoy is in (a target definition in its system definition) leaves the
            // file, and the services of its elements, to the file's own envoy.
            var inOwnFile = definition?.File != null && definition.File == File;
            if (definition is Definition d)
            {
                d.ReferencingEnvoy = this;
                if (!inOwnFile)
                {
                    ((ElementServices)d.ElementServices).ReferencingEnvoy = this;
                }
            }

            if (definition?.File != null && !inOwnFile)
            {
                // The file's envoy (for an embedded definition in a file of its own, that of the file its envoy is in); the envoys
                // read with the file are now in the project and bind.
                definition.File.ReferencingEnvoy = IsFileEnvoy ? this : GetEnvoyManager()?.File?.ReferencingEnvoy ?? this;
                foreach (var envoy in definition.File.GetDescendantsBreadthFirst().OfType<Envoy>())
                {
                    envoy.BindServices();
                }
            }

            if (definition != null)
            {
                definition.Host = definition.Host ?? Host;
                foreach (var service in EnvoyServices)
                {
                    service.ModelLoaded(this);
                }
            }

            NotifyPropertyChanged(nameof(ReferenceDefinition));
        }

        /// Creates the definition of an embedded envoy (once).
        protected void EnsureEmbeddedDefinition()
        {
            if (_referenceDefinition == null && !IsFileEnvoy && ModelDefinitionType != null)
            {
                var definition = DefinitionFactories.CreateDefinition(ModelDefinitionType, Host);
                if (definition != null)
                {
                    // It is written in the file its envoy is in (a target definition in the system definition's), else in one of its own.
                    var file = File as SourceFile ?? SourceFile.CreateScratchSourceFile(Host);
                    using (file.TransactionRecruiter.DisableTransactionRecording())
                    {
                        file.AddDefinition(definition);
                    }

                    SetReferenceDefinition(definition);
                }
            }
        }

        /// The envoy manager of the referenced file (e.g. the one of a system definition).
        public EnvoyManager GetReferencedEnvoyManager() =>
            _referenceDefinition as EnvoyManager ?? _referenceDefinition?.File?.Components.OfType<EnvoyManager>().FirstOrDefault();

        /// The envoy manager the envoy is in.
        public EnvoyManager GetEnvoyManager() => GetFirstAncestorOfType<EnvoyManager>();

        /// The envoy manager the envoy is in.
        public EnvoyManager EnvoyManager => GetEnvoyManager();

        private T GetFirstAncestorOfType<T>() where T : class
        {
            for (var e = ((Element)this).Owner; e != null; e = e.Owner)
            {
                if (e is T t)
                {
                    return t;
                }
            }

            return null;
        }

        public IReferencedFileService GetReferencedFileService() => QueryService<IReferencedFileService>().FirstOrDefault();

        public RevisionToken GetRevisionToken() => GetReferencedFileService()?.RevisionToken;

        #region Loading and saving

        /// Loads the envoy's definition: through its referenced file service, else from its file, else it is made new.
        /// Returns a lock on the loaded file (disposing it releases the lock, not the definition).
        public async Task<ILockedSourceFile> LoadAsync(EnvoyLoadOptions loadOptions = null)
        {
            if (ReferencedFileLoaded)
            {
                return LockLoadedFile();
            }

            var fileService = GetReferencedFileService();
            if (fileService != null)
            {
                using (await fileService.LoadReferencedFileAsync(loadOptions ?? new EnvoyLoadOptions()))
                {
                }

                return LockLoadedFile();
            }

            if (IsFileEnvoy)
            {
                var path = GetFilePath();
                if (!System.IO.File.Exists(path))
                {
                    throw new EnvoyLoadException("File not found: " + path);
                }

                SourceFile file;
                try
                {
                    using (var stream = System.IO.File.OpenRead(path))
                    {
                        file = SourceFile.Load(stream, Host);
                    }
                }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException)
                {
                    throw new EnvoyLoadException("Failed to load " + path, e);
                }

                SetReferenceDefinition((Element)file.MainDefinition ?? file);
                return LockLoadedFile();
            }

            EnsureEmbeddedDefinition();
            return LockLoadedFile();
        }

        private ILockedSourceFile LockLoadedFile() => new LockedSourceFile(_referenceDefinition?.File as SourceFile);

        /// Loads the envoy in the background and calls back with the loaded file (or the error).
        public void BeginLoad(Action<ILockedSourceFile, Exception> loadComplete, PlatformDispatcher dispatcher, EnvoyLoadOptions loadOptions)
        {
            LoadAsync(loadOptions).ContinueWith(t =>
            {
                var error = t.Exception?.GetBaseException();
                var file = error == null ? new LockedSourceFile(_referenceDefinition?.File as SourceFile) : null;
                if (dispatcher != null)
                {
                    dispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () => loadComplete?.Invoke(file, error));
                }
                else
                {
                    loadComplete?.Invoke(file, error);
                }
            }, TaskScheduler.Default);
        }

        /// Saves the envoy's definition: through its referenced file service, else to its file. The services are told.
        public async Task SaveAsync()
        {
            var fileService = GetReferencedFileService();
            if (fileService != null)
            {
                await fileService.SaveReferencedFileAsync(new EnvoySaveOptions());
            }
            else if (IsFileEnvoy && _referenceDefinition != null)
            {
                var file = _referenceDefinition.File as SourceFile;
                using (var stream = System.IO.File.Create(GetFilePath()))
                {
                    if (file != null)
                    {
                        ElementSerializer.Save(file, stream);
                    }
                    else
                    {
                        ElementSerializer.Save(_referenceDefinition, stream);
                    }
                }
            }

            (_referenceDefinition?.TransactionManager as TransactionManager)?.MarkClean();
            SetDirtyFlag(false);
            foreach (var service in EnvoyServices)
            {
                await service.ModelSavedAsync(this);
            }
        }

        #endregion

        #region Editing

        /// Loads the envoy and opens its document through the document manager; false when it could not be opened.
        public async Task<bool> TryEditAsync(EditDocumentInfo info)
        {
            try
            {
                await LoadAsync();
            }
            catch (EnvoyLoadException)
            {
                return false;
            }

            var documentManager = Host?.GetSharedExportedValueOrDefault<IDocumentManager>();
            return documentManager?.BindDocument(this) != null;
        }

        /// Opens the envoy's document for the edit site.
        public Task<bool> TryEditAsync(DocumentEditSite site) => TryEditAsync(EditDocumentInfo.UserRequested);

        /// Opens the envoy's document (without waiting).
        public void Edit() => TryEditAsync(EditDocumentInfo.UserRequested).IgnoreAwait(nameof(Edit));

        #endregion

        #region Child envoys

        /// Adds a new envoy under this one, with a new embedded definition of the create info's type.
        public Envoy AddNewEmbeddedDefinitionReference(EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(createInfo) { Host = Host };
            AddComponent(envoy);
            envoy.EnsureEmbeddedDefinition();
            return envoy;
        }

        /// Adds an envoy under this one for a file (the file is loaded when the envoy is).
        public Envoy AddFileReference(EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(createInfo) { Host = Host };
            AddComponent(envoy);
            return envoy;
        }

        /// Copies the saved file of this envoy to a new path and adds an envoy for the copy under the target.
        public Envoy CreateUnlinkedCopyOfSavedEnvoy(Envoy targetEnvoy, string filePath)
        {
            var source = GetFilePath();
            if (!string.IsNullOrEmpty(source) && System.IO.File.Exists(source))
            {
                System.IO.File.Copy(source, filePath, true);
            }

            var copy = new Envoy(EnvoyCreateInfo.CreateForFile(ModelDefinitionType, filePath)) { Host = Host };
            (targetEnvoy ?? (Element)GetEnvoyManager() ?? ((Element)this).Owner)?.AddComponent(copy);
            return copy;
        }

        #endregion

        #region Services

        public IEnumerable<EnvoyService> EnvoyServices => _envoyServices.ToList();

        /// Services of the envoy: itself, attached services, its envoy services (bound on demand) and its definition's.
        public override QueryResult<T> QueryService<T>()
        {
            var own = base.QueryService<T>();
            if (own.Any())
            {
                return own;
            }

            var service = _envoyServices.OfType<T>().FirstOrDefault() ?? BindPendingServices<T>() ?? _envoyServices.OfType<T>().FirstOrDefault();
            if (service != null)
            {
                return new QueryResult<T>(service);
            }

            return _referenceDefinition != null ? _referenceDefinition.QueryService<T>() : own;
        }

        public void AttachEnvoyService(EnvoyService service)
        {
            if (service != null && !_envoyServices.Contains(service))
            {
                _envoyServices.Add(service);
                service.Attach(this);
            }
        }

        public void DetachEnvoyService(EnvoyService service)
        {
            if (service != null && _envoyServices.Remove(service))
            {
                service.Detach(this);
            }
        }

        /// Binds the services of the composition's factories that match this envoy (once): ImmediateBind ones now.
        public void BindServices()
        {
            if (_servicesBound || Host == null)
            {
                return;
            }

            _servicesBound = true;
            foreach (var export in EnvoyServiceBinding.FindFactories(Host, this))
            {
                if (EnvoyServiceBinding.IsImmediate(export.Metadata))
                {
                    CreateService(export.Value);
                }
                else
                {
                    _pendingFactories.Add(export);
                }
            }
        }

        private T BindPendingServices<T>() where T : class
        {
            BindServices();
            foreach (var export in _pendingFactories.ToList())
            {
                if (EnvoyServiceBinding.Provides(export.Metadata, typeof(T)))
                {
                    _pendingFactories.Remove(export);
                    var service = CreateService(export.Value);
                    if (service is T typed)
                    {
                        return typed;
                    }
                }
            }

            return null;
        }

        private EnvoyService CreateService(IEnvoyServiceFactory factory)
        {
            var service = factory?.Clone().CreateService(this);
            AttachEnvoyService(service);
            return service;
        }

        protected override void OnFirstAttach()
        {
            base.OnFirstAttach();
            // An envoy read from a file binds once that file is loaded into a project (see SetReferenceDefinition).
            if (Project != null)
            {
                BindServices();
            }
        }

        /// Tells the services that the project closes.
        internal async Task ProjectClosingAsync()
        {
            foreach (var service in EnvoyServices)
            {
                await service.ProjectCloseAsync(this);
            }
        }

        internal async Task ProjectSavingAsync()
        {
            foreach (var service in EnvoyServices)
            {
                await service.ProjectSaveAsync(this);
            }
        }

        protected override void OnDeleting()
        {
            foreach (var service in EnvoyServices)
            {
                DetachEnvoyService(service);
            }

            base.OnDeleting();
        }

        #endregion

        #region Persistence

        // An envoy in a file (an envoy manager file) is written with its name, its model definition type and the identifier of its
        // embedded definition in the same file; reading it links the envoy to that definition again.
        private static readonly PropertySymbol NamePropertySymbol = ExposeStaticProperty<Envoy>(
            "Name", e => e.Name?.ToString(), (e, v) => e._name = new QualifiedName(((string)v).Split('.')), PropertySerializers.StringSerializer);

        private static readonly PropertySymbol ModelDefinitionTypePropertySymbol = ExposeStaticProperty<Envoy>(
            "ModelDefinitionType",
            e => e.ModelDefinitionType?.ToString(),
            (e, v) =>
            {
                var text = (string)v;
                var separator = text.LastIndexOf(':');
                e.ModelDefinitionType = separator < 0 ? new BindingKeyword(text) : new BindingKeyword(text.Substring(separator + 1), text.Substring(0, separator));
            },
            PropertySerializers.StringSerializer);

        private static readonly PropertySymbol EmbeddedDefinitionPropertySymbol = ExposeStaticProperty<Envoy>(
            "EmbeddedDefinition",
            e => !e.IsFileEnvoy && e._referenceDefinition != null && e._referenceDefinition.File == e.File ? e._referenceDefinition : null,
            (e, v) => e.SetReferenceDefinition(v as Element),
            PropertySerializers.NonObservingIdentifierReferenceSerializer);

        [XmlParserFactoryMethod(nameof(Envoy), XmlNamespace)]
        public static Envoy Create(IElementCreateInfo info)
        {
            var envoy = new Envoy();
            envoy.Initialize(info);
            return envoy;
        }

        #endregion

        public override string ToString() => Name?.Last ?? base.ToString();
    }

    /// Finds the envoy service factories of the composition that bind to an envoy.
    internal static partial class EnvoyServiceBinding
    {
        public static IEnumerable<Lazy<IEnvoyServiceFactory, IDictionary<string, object>>> FindFactories(ICompositionHost host, Envoy envoy)
        {
            var container = host.NotPreferredGetCompositionContainer();
            if (container == null)
            {
                return Enumerable.Empty<Lazy<IEnvoyServiceFactory, IDictionary<string, object>>>();
            }

            var keywords = new HashSet<string>(envoy.BindingKeywords.Select(k => k.ToString()), StringComparer.Ordinal);
            return container.GetExports<IEnvoyServiceFactory, IDictionary<string, object>>()
                .Where(e => Binds(e.Metadata, envoy, keywords))
                .ToList();
        }

        private static bool Binds(IDictionary<string, object> metadata, Envoy envoy, HashSet<string> keywords)
        {
            if (metadata.TryGetValue(BindsToModelDefinitionTypeAttribute.MetadataKey, out var type) && type is string modelType && keywords.Contains(modelType))
            {
                return true;
            }

            if (metadata.TryGetValue("Keyword", out var keyword))
            {
                var values = keyword as IEnumerable<string> ?? (keyword is string s ? new[] { s } : Enumerable.Empty<string>());
                if (values.Any(keywords.Contains))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsImmediate(IDictionary<string, object> metadata) =>
            metadata.TryGetValue(ImmediateBindAttribute.MetadataKey, out var value) && value is bool immediate && immediate;

        public static bool Provides(IDictionary<string, object> metadata, Type serviceType)
        {
            if (metadata.TryGetValue(ExportEnvoyServiceFactoryAttribute.MetadataKey, out var value) && value is Type type && serviceType.IsAssignableFrom(type))
            {
                return true;
            }

            if (metadata.TryGetValue(ProvidedInterfaceAttribute.MetadataKey, out var provided))
            {
                var types = provided as IEnumerable<Type> ?? (provided is Type t ? new[] { t } : Enumerable.Empty<Type>());
                return types.Any(serviceType.IsAssignableFrom);
            }

            return false;
        }
    }

    /// A manager of envoys: the envoys under it (and under their envoys).
    public partial class EnvoyManager : Definition
    {
        private ProjectRootEnvoy _rootEnvoy;

        /// The envoy of the manager itself (services bound to "EnvoyManagerRootEnvoy" attach to it).
        public Envoy EnvoyManagerRootEnvoy
        {
            get
            {
                if (_rootEnvoy == null)
                {
                    _rootEnvoy = Components.OfType<ProjectRootEnvoy>().FirstOrDefault();
                    if (_rootEnvoy == null)
                    {
                        _rootEnvoy = new ProjectRootEnvoy { Host = Host };
                        using (TransactionRecruiter.DisableTransactionRecording())
                        {
                            AddComponent(_rootEnvoy);
                        }
                    }
                }

                return _rootEnvoy;
            }
        }

        /// The envoys of this manager, and of the managers their files hold.
        public IEnumerable<Element> GetDescendantsBreadthFirstRecurseIntoEnvoyManagers()
        {
            var visited = new HashSet<EnvoyManager> { this };
            var queue = new Queue<Element>(Components);
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                yield return element;
                foreach (var child in element.Components)
                {
                    queue.Enqueue(child);
                }

                if (element is Envoy envoy && envoy.GetReferencedEnvoyManager() is EnvoyManager manager && visited.Add(manager))
                {
                    foreach (var child in manager.Components)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }

        public IEnumerable<Envoy> Envoys => GetDescendantsBreadthFirstRecurseIntoEnvoyManagers().OfType<Envoy>().ToList();

        /// Adds a scope that tracks the names of the definitions made in it.
        public NameTrackingScope AddNewNameTrackingScope()
        {
            var scope = new NameTrackingScope { Host = Host };
            AddComponent(scope);
            return scope;
        }
    }

    /// The target scope of an envoy manager: the envoy under which its definitions are added.
    public partial interface ITargetScopeService
    {
        Envoy Envoy { get; }

        /// Whether names that are not found in the scope are looked up in the enclosing scopes.
        bool AutomaticallyResolveUp { get; set; }
    }

    /// A scope of an envoy manager (e.g. a target) whose envoy holds embedded definitions.
    public partial class NameTrackingScope : Element, ITargetScopeService
    {
        private Envoy _envoy;

        /// The envoy under which the scope's definitions are added.
        public Envoy Envoy
        {
            get
            {
                if (_envoy == null)
                {
                    _envoy = Components.OfType<TargetScopeEnvoy>().FirstOrDefault();
                    if (_envoy == null)
                    {
                        _envoy = new TargetScopeEnvoy { Host = Host };
                        AddComponent(_envoy);
                    }
                }

                return _envoy;
            }
        }

        [XmlParserFactoryMethod(nameof(NameTrackingScope), XmlNamespace)]
        public static NameTrackingScope Create(IElementCreateInfo info)
        {
            var scope = new NameTrackingScope();
            scope.Initialize(info);
            return scope;
        }

        /// Whether names that are not found in the scope are looked up in the enclosing scopes.
        public bool AutomaticallyResolveUp { get; set; }
    }

    /// The envoy of a target scope: the definitions of the scope are added under it.
    public sealed partial class TargetScopeEnvoy : Envoy
    {
        public TargetScopeEnvoy()
            : base(EnvoyCreateInfo.CreateForNew(new BindingKeyword("NameTrackingScope"), "Scope"))
        {
        }

        [XmlParserFactoryMethod(nameof(TargetScopeEnvoy), XmlNamespace)]
        public static new TargetScopeEnvoy Create(IElementCreateInfo info)
        {
            var envoy = new TargetScopeEnvoy();
            envoy.Initialize(info);
            return envoy;
        }
    }

    /// The manager of the envoys of a system definition (or other envoy manager file).
    public partial class EnvoyManagerFile : EnvoyManager
    {
        public const string ElementName = "EnvoyManagerFile";

        public override System.Xml.Linq.XName XmlElementName => System.Xml.Linq.XName.Get(ElementName, XmlNamespace);

        [XmlParserFactoryMethod(ElementName, XmlNamespace)]
        public static EnvoyManagerFile CreateEnvoyManagerFile(IElementCreateInfo createInfo)
        {
            var file = new EnvoyManagerFile();
            file.Initialize(createInfo);
            return file;
        }
    }

    /// A definition whose content is a diagram.
    public partial class DiagramDefinition : Definition
    {
    }

    /// The envoy of the project itself (services bound to "EnvoyManagerRootEnvoy" or to the project data manager attach to it).
    public sealed partial class ProjectRootEnvoy : Envoy
    {
        public const string ModelDefinitionTypeString = "EnvoyManagerRootEnvoy";
        public const string ProjectDataManagerTypeString = "NationalInstruments.ProjectExplorer.Modeling.ProjectDataManager";

        public ProjectRootEnvoy()
            : base(EnvoyCreateInfo.CreateForNew(new BindingKeyword(ModelDefinitionTypeString), "Project"))
        {
            AddBindingKeyword(new BindingKeyword(ProjectDataManagerTypeString));
        }
    }

    /// Resolves storage paths and tells the revision (version on disk) of stored files.
    public partial interface IStorageManager
    {
        string MakeFullStoragePath(string storagePath);

        RevisionToken GetRevisionToken(string storagePath);

        Task<RevisionToken> GetRevisionTokenAsync(string storagePath);
    }

    /// Resolves the relative storage paths of a project's files.
    public sealed partial class ProjectStorageManager : IStorageManager
    {
        private readonly Project _project;

        internal ProjectStorageManager(Project project)
        {
            _project = project;
        }

        public string RootDirectory => string.IsNullOrEmpty(_project.StoragePath) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Path.GetFullPath(_project.StoragePath));

        /// A path relative to the project folder made absolute (absolute paths are kept).
        public string MakeFullStoragePath(string storagePath) =>
            string.IsNullOrEmpty(storagePath) || Path.IsPathRooted(storagePath) ? storagePath : Path.Combine(RootDirectory, storagePath);

        /// The revision of a file: its last write time and length (Invalid when it does not exist).
        public RevisionToken GetRevisionToken(string storagePath)
        {
            var info = new FileInfo(MakeFullStoragePath(storagePath) ?? string.Empty);
            return info.Exists ? new RevisionToken(info.LastWriteTimeUtc, info.Length) : RevisionToken.Invalid;
        }

        public Task<RevisionToken> GetRevisionTokenAsync(string storagePath) => Task.Run(() => GetRevisionToken(storagePath));

        /// A path made relative to the project folder when it is inside it.
        public string MakeRelativeStoragePath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath) || !Path.IsPathRooted(fullPath))
            {
                return fullPath;
            }

            var relative = Path.GetRelativePath(RootDirectory, fullPath);
            return relative.StartsWith("..", StringComparison.Ordinal) ? fullPath : relative;
        }
    }

    /// What a new project is made from.
    public sealed partial class ProjectCreateInfo
    {
        public ProjectCreateInfo(string storagePath)
        {
            StoragePath = storagePath;
        }

        public string StoragePath { get; }
    }

    /// A project: the envoys of its files and embedded definitions, saved as XML at its storage path.
    public partial class Project : EnvoyManager
    {
        public const string ProjectElementName = "Project";
        private const string EnvoyElementName = "Envoy";

        private NameTrackingScope _defaultTarget;

        public Project()
        {
            StorageManager = new ProjectStorageManager(this);
        }

        /// A new project of the host, stored at the path (not saved yet).
        public static Project Create(ICompositionHost host, string storagePath)
        {
            var project = new Project { Host = host, StoragePath = storagePath, NewlyCreated = true };
            ((Envoy)project.EnvoyManagerRootEnvoy).BindServices();
            return project;
        }

        protected internal override bool RootedByItself => true;

        public override System.Xml.Linq.XName XmlElementName => System.Xml.Linq.XName.Get(ProjectElementName, XmlNamespace);

        public string StoragePath { get; set; }

        public string ProjectFileName => string.IsNullOrEmpty(StoragePath) ? null : Path.GetFileName(StoragePath);

        public string RootDirectoryPath => StorageManager.RootDirectory;

        public ProjectStorageManager StorageManager { get; }

        public bool NewlyCreated { get; private set; }

        public bool IsClosing { get; private set; }

        public bool IsClosed { get; private set; }

        /// The extension of project files of the application.
        public static string GetProjectFileExtension(ICompositionHost host) =>
            (host?.GetSharedExportedValueOrDefault<IApplicationFeatureSet>() as ApplicationFeatureSet)?.ProjectExtension ?? ".lvproject";

        /// The default (unsaved, unnamed) project of the application.
        public bool IsDefault => string.IsNullOrEmpty(StoragePath);

        /// The envoys of all targets (scopes) of the project.
        public IEnumerable<Envoy> AllQualifiedTargets => Envoys.Where(e => !(e is ProjectRootEnvoy) && !(e is TargetScopeEnvoy)).ToList();

        /// The default target: the scope under which files and definitions are added.
        public Envoy ActiveTargetEnvoy => DefaultTarget.Envoy;

        public NameTrackingScope DefaultTarget => _defaultTarget ?? (_defaultTarget = Components.OfType<NameTrackingScope>().FirstOrDefault() ?? AddNewNameTrackingScope());

        /// The envoys saved in the project file.
        public IEnumerable<Envoy> EnvoysInSourceFile => Envoys.Where(e => !(e is ProjectRootEnvoy) && !(e is TargetScopeEnvoy) && e.GetEnvoyManager() == this).ToList();

        /// The envoys of files that hold envoy managers (e.g. system definitions).
        public IEnumerable<Envoy> EnvoyManagerReferencesInSourceFile => EnvoysInSourceFile.Where(e => e.IsFileEnvoy).ToList();

        public bool IsNameUniqueInProject(string name) =>
            !EnvoysInSourceFile.Any(e => string.Equals(e.Name?.Last, name, StringComparison.OrdinalIgnoreCase));

        /// Adds an envoy with a new embedded definition to the default target.
        public Envoy AddNewEmbeddedDefinitionReference(BindingKeyword modelDefinitionType, QualifiedName name) =>
            ActiveTargetEnvoy.AddNewEmbeddedDefinitionReference(EnvoyCreateInfo.CreateForNew(modelDefinitionType, name));

        /// Adds an envoy for an existing file under a parent envoy (the default target when null).
        public Envoy AddExistingFile(Envoy parent, string filePath, BindingKeyword modelDefinitionType = null)
        {
            var relative = StorageManager.MakeRelativeStoragePath(filePath);
            var envoy = new Envoy(EnvoyCreateInfo.CreateForFile(modelDefinitionType ?? new BindingKeyword(Path.GetExtension(filePath)), relative)) { Host = Host };
            (parent ?? ActiveTargetEnvoy).AddComponent(envoy);
            return envoy;
        }

        #region Saving, loading and closing

        /// Writes the project file (its envoys) and tells the project's services.
        public async Task SaveAsync()
        {
            if (string.IsNullOrEmpty(StoragePath))
            {
                throw new InvalidOperationException("The project has no storage path.");
            }

            var xml = new XElement(XName.Get(ProjectElementName, XmlNamespace),
                EnvoysInSourceFile.Select(e => new XElement(XName.Get(EnvoyElementName, XmlNamespace),
                    new XAttribute("Name", e.Name?.ToString() ?? string.Empty),
                    new XAttribute("ModelDefinitionType", e.ModelDefinitionType?.Name ?? string.Empty),
                    new XAttribute("ModelDefinitionNamespace", e.ModelDefinitionType?.Namespace ?? string.Empty),
                    e.IsFileEnvoy ? new XAttribute("StoragePath", StorageManager.MakeRelativeStoragePath(e.GetFilePath())) : null,
                    !e.IsFileEnvoy && e.ReferenceDefinition != null ? ElementSerializer.Generate(e.ReferenceDefinition) : null)));
            // The project's own attached properties (e.g. VeriStand's operation mode and version) are kept as attributes.
            xml.Add(AttachedPropertiesSet.Where(i => i.Serializer is Persistence.PropertySerializer)
                .Select(i => new XAttribute(i.AttachedName, ((Persistence.PropertySerializer)i.Serializer).Serialize(i.Getter(this)))));
            var directory = Path.GetDirectoryName(Path.GetFullPath(StoragePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            xml.Save(StoragePath);
            (TransactionManager as TransactionManager)?.MarkClean();
            NewlyCreated = false;
            foreach (var envoy in Envoys)
            {
                await envoy.ProjectSavingAsync();
            }
        }

        /// Reads a project file written by SaveAsync.
        public static Project Load(ICompositionHost host, string storagePath)
        {
            var project = new Project { Host = host, StoragePath = storagePath };
            var xml = XElement.Load(storagePath);
            using (project.TransactionRecruiter.DisableTransactionRecording())
            {
                foreach (var info in PropertyRegistry.Attached().Where(i => i.Serializer is Persistence.PropertySerializer && xml.Attribute(i.AttachedName) != null))
                {
                    info.Setter(project, ((Persistence.PropertySerializer)info.Serializer).Deserialize((string)xml.Attribute(info.AttachedName)));
                }

                foreach (var item in xml.Elements(XName.Get(EnvoyElementName, XmlNamespace)))
                {
                    var type = new BindingKeyword((string)item.Attribute("ModelDefinitionType"), (string)item.Attribute("ModelDefinitionNamespace"));
                    var name = ((string)item.Attribute("Name") ?? string.Empty).Split('.');
                    var path = (string)item.Attribute("StoragePath");
                    if (!string.IsNullOrEmpty(path))
                    {
                        project.ActiveTargetEnvoy.AddFileReference(EnvoyCreateInfo.CreateForFile(type, path));
                    }
                    else
                    {
                        var envoy = project.ActiveTargetEnvoy.AddFileReference(EnvoyCreateInfo.CreateForNew(type, new QualifiedName(name)));
                        var definition = item.Elements().FirstOrDefault();
                        if (definition != null)
                        {
                            var file = SourceFile.CreateScratchSourceFile(host);
                            var parsed = ElementSerializer.Parse(definition, host);
                            using (file.TransactionRecruiter.DisableTransactionRecording())
                            {
                                file.AddDefinition(parsed);
                            }

                            envoy.SetReferenceDefinition(parsed);
                        }
                    }
                }
            }

            ((Envoy)project.EnvoyManagerRootEnvoy).BindServices();
            return project;
        }

        /// Tells the project's services that it closes, runs what closes with it (its documents), then closes it.
        public async Task CloseAsync(Action closeContent = null)
        {
            if (IsClosing || IsClosed)
            {
                return;
            }

            IsClosing = true;
            try
            {
                foreach (var envoy in Envoys)
                {
                    await envoy.ProjectClosingAsync();
                }

                closeContent?.Invoke();
            }
            finally
            {
                IsClosing = false;
                IsClosed = true;
            }
        }

        #endregion
    }

    #endregion

    #region Envoy services

    /// A service that lives with an envoy: it is told when it is attached, when the envoy's model loads, saves and closes.
    public abstract partial class EnvoyService
    {
        private ICompositionHost _host;

        public Envoy AssociatedEnvoy { get; private set; }

        public ICompositionHost Host
        {
            get => _host ?? AssociatedEnvoy?.Host;
            set => _host = value;
        }

        public Project Project => AssociatedEnvoy?.Project;

        internal void Attach(Envoy envoy)
        {
            AssociatedEnvoy = envoy;
            OnAttached(envoy);
            if (envoy.ReferencedFileLoaded)
            {
                OnModelLoaded(envoy);
            }
        }

        internal void Detach(Envoy envoy)
        {
            OnDetach(envoy);
            AssociatedEnvoy = null;
        }

        internal void ModelLoaded(Envoy envoy) => OnModelLoaded(envoy);

        internal void ModelClosing(Envoy envoy) => OnModelClosing(envoy);

        internal Task ModelSavedAsync(Envoy envoy) => OnModelSavedAsync(envoy);

        internal Task ProjectCloseAsync(Envoy envoy) => OnProjectCloseAsync(envoy);

        internal Task ProjectSaveAsync(Envoy envoy) => OnProjectSaveAsync(envoy);

        protected virtual void OnAttached(Envoy associatedEnvoy)
        {
        }

        protected virtual void OnDetach(Envoy associatedEnvoy)
        {
        }

        protected virtual void OnModelLoaded(Envoy associatedEnvoy)
        {
        }

        protected virtual void OnModelClosing(Envoy associatedEnvoy)
        {
        }

        protected virtual Task OnModelSavedAsync(Envoy associatedEnvoy) => Task.CompletedTask;

        protected virtual Task OnProjectCloseAsync(Envoy associatedEnvoy) => Task.CompletedTask;

        protected virtual Task OnProjectSaveAsync(Envoy associatedEnvoy) => Task.CompletedTask;
    }

    /// Makes envoy services (exported with [ExportEnvoyServiceFactory]).
    public partial interface IEnvoyServiceFactory
    {
        /// The factory used for one envoy (shared factories return themselves).
        IEnvoyServiceFactory Clone();

        /// Makes the service of an envoy.
        EnvoyService CreateService(Envoy envoy);
    }

    /// Base of the envoy service factories.
    public abstract partial class EnvoyServiceFactory : IEnvoyServiceFactory
    {
        /// The composition host (set by composition).
        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        protected abstract EnvoyService CreateService();

        public virtual IEnvoyServiceFactory Clone() => (IEnvoyServiceFactory)MemberwiseClone();

        EnvoyService IEnvoyServiceFactory.CreateService(Envoy envoy)
        {
            var service = CreateService();
            if (service != null && service.Host == null)
            {
                service.Host = Host ?? envoy?.Host;
            }

            return service;
        }
    }

    /// A factory of services of the project (they attach to the project's own envoy).
    public abstract partial class ProjectEnvoyServiceFactory : EnvoyServiceFactory
    {
    }

    /// Exports an envoy service factory that provides services of the given type.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportEnvoyServiceFactoryAttribute : ExportAttribute
    {
        public const string MetadataKey = "ServiceInterface";

        public ExportEnvoyServiceFactoryAttribute(Type serviceInterface)
            : base(typeof(IEnvoyServiceFactory))
        {
            ServiceInterface = serviceInterface;
        }

        public Type ServiceInterface { get; }
    }

    /// Binds an envoy service factory to the envoys of a model definition type.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class BindsToModelDefinitionTypeAttribute : Attribute
    {
        public const string MetadataKey = "ModelDefinitionType";

        public BindsToModelDefinitionTypeAttribute(string modelDefinitionType)
            : this(modelDefinitionType, null)
        {
        }

        public BindsToModelDefinitionTypeAttribute(string name, string nameSpace)
        {
            ModelDefinitionType = new BindingKeyword(name, nameSpace).ToString();
        }

        public string ModelDefinitionType { get; }
    }

    /// The service is made as soon as its envoy is attached (not when first asked for).
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ImmediateBindAttribute : Attribute
    {
        public const string MetadataKey = "ImmediateBind";

        public bool ImmediateBind => true;
    }

    /// An interface that the services of a factory also provide.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class ProvidedInterfaceAttribute : Attribute
    {
        public const string MetadataKey = "ProvidedInterface";

        public ProvidedInterfaceAttribute(Type providedInterface)
        {
            ProvidedInterface = providedInterface;
        }

        public Type ProvidedInterface { get; }
    }

    #endregion

    #region Referenced files

    /// Loads, saves and refreshes the file an envoy refers to.
    public partial interface IReferencedFileService
    {
        Envoy AssociatedEnvoy { get; }

        bool ReferencedFileLoaded { get; }

        RevisionToken RevisionToken { get; }

        Task<ILockedSourceFile> LoadReferencedFileAsync(EnvoyLoadOptions loadOptions);

        Task SaveReferencedFileAsync(EnvoySaveOptions options);

        /// Reads the file again from its storage.
        Task RefreshReferencedFileAsync(RefreshMode mode = RefreshMode.PromptIfDirty);
    }

    /// The referenced file service of a source file: its storage helper reads and writes the file.
    public abstract partial class ReferencedFileService : EnvoyService, IReferencedFileService, INotifyPropertyChanged
    {
        private DefaultReferencedFileStorageHelper _storageHelper;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ReferencedFileLoaded => AssociatedEnvoy?.ReferencedFileLoaded ?? false;

        /// The revision of the envoy's file on disk: its last write time and length (Invalid when there is no file).
        public RevisionToken RevisionToken
        {
            get
            {
                var path = AssociatedEnvoy?.GetFilePath();
                return System.IO.File.Exists(path) ? new RevisionToken(System.IO.File.GetLastWriteTimeUtc(path), new FileInfo(path).Length) : RevisionToken.Invalid;
            }
        }

        /// The storage helper of the file (made once).
        public DefaultReferencedFileStorageHelper StorageHelper => _storageHelper ?? (_storageHelper = CreateFileStorageHelper());

        protected abstract DefaultReferencedFileStorageHelper CreateFileStorageHelper();

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// Loads the file through the storage helper and makes its main definition the envoy's definition.
        public virtual async Task<ILockedSourceFile> LoadReferencedFileAsync(EnvoyLoadOptions loadOptions)
        {
            var helper = (object)StorageHelper as SourceFileStorageHelper;
            if (helper == null)
            {
                throw new EnvoyLoadException("No storage helper for " + AssociatedEnvoy?.GetFilePath());
            }

            helper.StoragePath = AssociatedEnvoy?.GetFilePath();
            var locked = await helper.LoadAsync(loadOptions ?? new EnvoyLoadOptions());
            var file = locked?.SourceFile;
            if (file != null)
            {
                AssociatedEnvoy?.SetReferenceDefinition((Element)file.MainDefinition ?? file);
                // What loading did to bring the model up to date with the file (e.g. converting it) is no edit: it is clean.
                (file.TransactionManager as TransactionManager)?.MarkClean();
            }

            OnPropertyChanged(nameof(ReferencedFileLoaded));
            return locked;
        }

        /// Writes the file through the storage helper.
        public virtual Task SaveReferencedFileAsync(EnvoySaveOptions options)
        {
            var helper = (object)StorageHelper as SourceFileStorageHelper;
            if (helper == null)
            {
                return Task.CompletedTask;
            }

            helper.StoragePath = options?.StoragePath ?? AssociatedEnvoy?.GetFilePath();
            return helper.WriteToStorageCoreAsync(options ?? new EnvoySaveOptions());
        }

        /// Reads the file again from its storage (unsaved changes are dropped unless the mode keeps them).
        public virtual async Task RefreshReferencedFileAsync(RefreshMode mode = RefreshMode.PromptIfDirty)
        {
            if (mode == RefreshMode.KeepChanges && (AssociatedEnvoy?.IsDirty() ?? false))
            {
                return;
            }

            using (await LoadReferencedFileAsync(new EnvoyLoadOptions()))
            {
            }
        }

        /// The loaded file written (as XML) into a new stream.
        public Stream SaveReferencedFileToStream()
        {
            var stream = new MemoryStream();
            var definition = AssociatedEnvoy?.ReferenceElement;
            var root = (Element)definition?.File ?? definition;
            if (root != null)
            {
                ElementSerializer.Save(root, stream);
            }

            return stream;
        }

    }

    /// The referenced file service of an envoy whose file is a source file (read and written by a SourceFileStorageHelper).
    public abstract partial class SourceFileReferencedFileService : ReferencedFileService
    {
    }

    #endregion

    #region File types and document types

    /// A type of file that can be added to a project.
    public partial interface IFileType
    {
        Envoy AddEnvoyForFile(Element parent, EnvoyCreateInfo createInfo);

        EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo);

        ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo);
    }

    /// The file types of the composition, by model definition type.
    public partial interface IFileTypeManager
    {
        IFileType GetFileType(BindingKeyword modelDefinitionType);
    }

    /// Finds the exported file types ([ExportFileType], [ExportDocumentAndFileType]) by their key.
    [Export(typeof(IFileTypeManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class FileTypeManager : IFileTypeManager
    {
        private readonly ICompositionHost _host;

        [ImportingConstructor]
        public FileTypeManager(ICompositionHost host)
        {
            _host = host;
        }

        /// The file type exported with the key (model definition type name), else the generic file type.
        public IFileType GetFileType(BindingKeyword modelDefinitionType) =>
            FindExport(modelDefinitionType == null ? Enumerable.Empty<string>() : new[] { modelDefinitionType.Name, modelDefinitionType.ToString() }, null)
            ?? new SourceFileType(modelDefinitionType);

        /// The exported document type that edits the envoy (by its model definition type, else by its file extension).
        public NationalInstruments.ContextualHelp.IDocumentType GetDocumentType(Envoy envoy)
        {
            if (envoy == null)
            {
                return null;
            }

            var keys = envoy.ModelDefinitionType == null ? Enumerable.Empty<string>() : new[] { envoy.ModelDefinitionType.Name, envoy.ModelDefinitionType.ToString() };
            var extension = Path.GetExtension(envoy.GetFilePath() ?? string.Empty);
            return FindExport(keys, extension, requireDocumentType: true) as NationalInstruments.ContextualHelp.IDocumentType
                ?? _host?.NotPreferredGetCompositionContainer()?.GetExports<NationalInstruments.ContextualHelp.IDocumentType, IDictionary<string, object>>()
                    .FirstOrDefault(e => e.Metadata.TryGetValue(BindsToModelDefinitionTypeAttribute.MetadataKey, out var type) && Equals(type, envoy.ModelDefinitionType?.ToString()))?.Value;
        }

        /// Makes the document of an envoy with its document type (null when there is none).
        public Document CreateDocument(Envoy envoy) => GetDocumentType(envoy)?.CreateDocument(envoy);

        private IFileType FindExport(IEnumerable<string> keys, string extension, bool requireDocumentType = false)
        {
            var container = _host?.NotPreferredGetCompositionContainer();
            if (container == null)
            {
                return null;
            }

            var keySet = new HashSet<string>(keys.Where(k => !string.IsNullOrEmpty(k)), StringComparer.Ordinal);
            var exports = container.GetExports<IFileType, IDictionary<string, object>>().ToList();
            var match = exports.FirstOrDefault(e => e.Metadata.TryGetValue("FileTypeKey", out var key) && key is string k && keySet.Contains(k) && (!requireDocumentType || e.Value is NationalInstruments.ContextualHelp.IDocumentType))
                ?? (string.IsNullOrEmpty(extension) ? null : exports.FirstOrDefault(e => e.Metadata.TryGetValue("FileExtension", out var ext) && ext is string x
                        && string.Equals(x, extension, StringComparison.OrdinalIgnoreCase) && (!requireDocumentType || e.Value is NationalInstruments.ContextualHelp.IDocumentType)));
            return match?.Value;
        }
    }

    /// A file type that adds envoys for files of a model definition type.
    public partial class SourceFileType : IFileType
    {
        public SourceFileType(BindingKeyword modelDefinitionType)
        {
            ModelDefinitionType = modelDefinitionType;
        }

        public BindingKeyword ModelDefinitionType { get; }

        public Envoy AddEnvoyForFile(Element parent, EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(createInfo) { Host = parent?.Host };
            parent?.AddComponent(envoy);
            return envoy;
        }

        public EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo) => new EnvoyAndLoadResult(AddEnvoyForFile(parent, createInfo), null);

        public ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(createInfo) { Host = parent?.Host };
            parent?.AddComponent(envoy);
            var definition = DefinitionFactories.CreateDefinition(createInfo.ModelDefinitionType, parent?.Host);
            var file = SourceFile.CreateScratchSourceFile(parent?.Host);
            if (definition != null)
            {
                using (file.TransactionRecruiter.DisableTransactionRecording())
                {
                    file.AddDefinition(definition);
                }

                envoy.SetReferenceDefinition(definition);
            }

            return new LockedSourceFile(file);
        }
    }

    /// Files that are not model files (e.g. data files): the project keeps only their path.
    public static partial class ExternalFile
    {
        public static readonly BindingKeyword ModelDefinitionTypeKeyword = new BindingKeyword("ExternalFile", Element.XmlNamespace);
    }

    /// Exports a file type. The metadata says what files of the type are and how they are opened.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class ExportFileTypeAttribute : ExportAttribute
    {
        public ExportFileTypeAttribute(
            string fileTypeKey,
            string friendlyPrefix,
            string newFileNameSpec,
            string xmlNamespaceUri,
            string newFileContent = null,
            bool isBinary = false,
            string fileExtension = null,
            string mimeTypeSpec = null,
            double modelPriority = 0,
            bool isSwappable = false,
            string viewReceivingCommand = null,
            bool replaceExistingFileWhenSaving = false,
            bool createSidecarFiles = false,
            string openFileCommand = null,
            bool isFindable = false,
            bool fileTypeSupportsNestedDocuments = false,
            UserAddableState userAddableState = UserAddableState.NotUserAddable)
            : base(typeof(IFileType))
        {
            FileTypeKey = fileTypeKey;
            FriendlyPrefix = friendlyPrefix;
            XmlNamespaceUri = xmlNamespaceUri;
            FileExtension = fileExtension;
            IntentString = mimeTypeSpec;
            Weight = modelPriority;
            ReopenCommand = openFileCommand;
            UserAddableState = userAddableState;
        }

        public string FileTypeKey { get; }
        public string FriendlyPrefix { get; }
        public string XmlNamespaceUri { get; }
        public UserAddableState UserAddableState { get; }

        /// The file extension (also settable by name).
        public string FileExtension { get; set; }

        /// The file extension pattern (same as FileExtension).
        public string ExtensionPattern { get => FileExtension; set => FileExtension = value; }

        /// The format of the "intent" (document kind) text.
        public string IntentString { get; set; }

        /// The format of the part name in a zipped file.
        public string ZipPartPattern { get; set; }

        /// The priority of the type among types of the same extension.
        public double Weight { get; set; }

        public double DefaultScore { get => Weight; set => Weight = value; }

        /// The command that opens a file of the type.
        public string ReopenCommand { get; set; }
    }

    /// Exports a document type that is also a file type.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportDocumentAndFileTypeAttribute : ExportFileTypeAttribute
    {
        public ExportDocumentAndFileTypeAttribute(string fileTypeKey, string friendlyPrefix, string newFileNameSpec, string xmlNamespaceUri)
            : base(fileTypeKey, friendlyPrefix, newFileNameSpec, xmlNamespaceUri)
        {
        }

        public ExportDocumentAndFileTypeAttribute(
            string fileTypeKey,
            string friendlyPrefix,
            string newFileNameSpec,
            string xmlNamespaceUri,
            Type propertyGridType,
            bool isExecutable,
            string extensionFormatSpecifiers,
            string tabbedDocumentDisplayNameFormat,
            double newFilePriority,
            string windowMenuIcon,
            bool canFileTypeBeUsedToQualifyElement,
            bool isVisible,
            string nodeCreateCommand,
            string tabSmallImageUri,
            string tabLargeImageUri,
            string getStartedPageInfo,
            bool canShareEnvoys,
            UserAddableState userAddableState,
            bool shouldMakeChildDocumentsReadOnly,
            bool canCreateDocumentInTask,
            string smallImageSource,
            string largeImageSource,
            bool createNewDocumentInstanceAfterOpening,
            bool includeForAddNewFileCommand)
            : base(fileTypeKey, friendlyPrefix, newFileNameSpec, xmlNamespaceUri, null, false, extensionFormatSpecifiers, tabbedDocumentDisplayNameFormat,
                newFilePriority, false, null, false, false, nodeCreateCommand, isVisible, false, userAddableState)
        {
            IsInstantiable = isVisible;
            TabSmallImageUri = tabSmallImageUri;
            TabLargeImageUri = tabLargeImageUri;
            SmallImageSource = smallImageSource;
            LargeImageSource = largeImageSource;
        }
        public bool IsInstantiable { get; set; }
        public string TabSmallImageUri { get; set; }
        public string TabLargeImageUri { get; set; }
        public bool ShouldPrefilterCommands { get; set; }
        public string SmallImageSource { get; set; }
        public string LargeImageSource { get; set; }

        public string ExtensionFormatSpecifiers { get => FileExtension; set => FileExtension = value; }

        public string TabbedDocumentDisplayNameFormat { get => IntentString; set => IntentString = value; }

        public double NewFilePriority { get => Weight; set => Weight = value; }

        public string NodeCreateCommand { get => ReopenCommand; set => ReopenCommand = value; }
    }

    /// A document type of source files: it adds envoys for files and makes the documents that edit them.
    public abstract partial class SourceFileDocumentType : IFileType, NationalInstruments.ContextualHelp.IDocumentType
    {
        /// The composition host (set by composition).
        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public abstract Document CreateDocument(Envoy envoy);

        public virtual Envoy SelectAlternateEnvoyForDocument(Envoy envoy) => envoy;

        public virtual Envoy AddEnvoyForFile(Element parent, EnvoyCreateInfo createInfo)
        {
            var envoy = new Envoy(createInfo) { Host = parent?.Host };
            parent?.AddComponent(envoy);
            return envoy;
        }

        public EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo) => AddEnvoyForStreamCore(parent, createInfo);

        protected virtual EnvoyAndLoadResult AddEnvoyForStreamCore(Element parent, EnvoyCreateInfo createInfo) =>
            new EnvoyAndLoadResult(AddEnvoyForFile(parent, createInfo), null);

        public virtual ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo) =>
            new SourceFileType(createInfo?.ModelDefinitionType).AddNewEnvoy(parent, createInfo);
    }

    /// The document type of files that hold envoy managers; documents are made through CreateDocumentCore.
    public abstract partial class EnvoyManagerDocumentType : SourceFileDocumentType
    {
        public sealed override Document CreateDocument(Envoy envoy) => CreateDocumentCore(envoy);

        protected abstract Document CreateDocumentCore(Envoy envoy);
    }

    /// How a view model of an element is looked for.
    public sealed partial class FindViewModelOptions
    {
        public FindViewModelOptions(bool bringIntoView, bool select, bool activateDocument)
        {
            Select = select;
        }
        public bool Select { get; }
    }

    #endregion

    #region Project items

    /// The project item information of an envoy (a service of the envoy): what the project explorer shows and allows.
    public partial class ProjectItemInfoDefaultService : EnvoyService, IProjectItemInfo, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual string DisplayName => AssociatedEnvoy?.Name?.Last;

        public virtual PlatformImage Icon => null;

        public virtual bool CanRename => true;

        public virtual bool SupportsRenameRefactoring => true;

        public virtual bool CanDuplicate => true;

        public virtual bool CanDelete => true;

        public virtual bool CanRemoveFromProject => true;

        public virtual bool CanAddChildren => false;

        public virtual bool Hidden => false;

        public virtual FontWeight? ProjectItemFontWeight => null;

        /// Renames the envoy (and its file when it has one).
        public virtual Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name) => ProjectItemFileHelpers.RenameAsync(AssociatedEnvoy, name);

        /// Opens the envoy's document in the edit site of the project explorer.
        public virtual void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
        {
            var envoy = AssociatedEnvoy ?? projectItemViewModel?.Envoy;
            var documentManager = Host?.GetSharedExportedValueOrDefault<IDocumentManager>();
            if (envoy != null && documentManager != null)
            {
                documentManager.BindDocument(envoy);
            }
        }
    }

    /// The project item information of an envoy that refers to a source file.
    public partial class ProjectItemInfoSourceFileReferenceDefaultService : ProjectItemInfoDefaultService
    {
    }

    #endregion
}

namespace NationalInstruments.SourceModel.Envoys.Serialization
{
    // The plug-in imports this namespace but uses no type of it; the marker makes the namespace exist.
    internal static partial class EnvoysSerializationNamespace
    {
    }
}
