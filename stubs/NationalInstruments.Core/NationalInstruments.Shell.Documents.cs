// Stand-in for NI's editor framework (namespace NationalInstruments.Shell: documents, edit control infos, view model providers,
// the document manager and the document edit site): written from the plug-in's callers; not NI code.
// A document keeps its envoy, definition, editor infos and editors; the edit site keeps the active document, selection,
// busy state and the tool windows it created; the document manager keeps the active project and the bound documents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp.View;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    /// How and why a document is opened for editing.
    public sealed partial class EditDocumentInfo
    {
        private EditDocumentInfo(string reason, bool activate)
        {
            Reason = reason;
            Activate = activate;
        }

        public static EditDocumentInfo UserRequested { get; } = new EditDocumentInfo("UserRequested", true);
        public static EditDocumentInfo UserRequestedBackground { get; } = new EditDocumentInfo("UserRequestedBackground", false);
        public static EditDocumentInfo InitialCreation { get; } = new EditDocumentInfo("InitialCreation", true);

        public string Reason { get; }
        public bool Activate { get; }

        public override string ToString() => Reason;
    }

    /// Describes one editor (edit control) of a document.
    public partial interface IDocumentEditControlInfo
    {
        string UniqueId { get; }
        Document Document { get; }
        Element ModelElement { get; }
        string DisplayName { get; }
    }

    /// Common part of the edit control infos: identity, document, edited element, display data, and the factory of the control.
    public abstract partial class DocumentEditControlInfo : IDocumentEditControlInfo
    {
        private readonly Func<Element> _modelElementProvider;
        private Element _modelElement;

        protected DocumentEditControlInfo(string uniqueId, Document document, Element modelElement, Func<Element> controlCreator,
            string displayName, string displayCaption, string largeImageUri, string mediumImageUri, string smallImageUri)
        {
            UniqueId = uniqueId;
            Document = document;
            _modelElement = modelElement;
            _modelElementProvider = controlCreator;
            DisplayName = displayName;
            DisplayCaption = displayCaption;
            ShowInSelector = true;
        }

        public string UniqueId { get; }
        public Document Document { get; }

        /// The element the editor edits (given, or asked of the provider on first use).
        public Element ModelElement => _modelElement ?? (_modelElement = _modelElementProvider?.Invoke());

        public string DisplayName { get; }
        public string DisplayCaption { get; }
        public string ClipboardDataFormat { get; set; }
        public bool CanMaximizeAndRestore { get; set; }
        public bool ShowInSelector { get; set; }

        /// Creates the edit control of this editor and attaches it to the site.
        public abstract DocumentEditControl CreateEditControl(DocumentEditSite site);

        public override string ToString() => UniqueId;
    }

    /// Edit control info for an editor control of type TControl.
    public partial class DocumentEditControlInfo<TControl> : DocumentEditControlInfo where TControl : DocumentEditControl
    {
        public DocumentEditControlInfo(string uniqueId, Document document, Element modelElement, string displayName, string displayCaption)
            : base(uniqueId, document, modelElement, null, displayName, displayCaption, null, null, null)
        {
        }

        public DocumentEditControlInfo(string uniqueId, Document document, Element modelElement, Func<Element> controlCreator,
            string displayName, string displayCaption, string largeImageUri, string mediumImageUri, string smallImageUri)
            : base(uniqueId, document, modelElement, controlCreator, displayName, displayCaption, largeImageUri, mediumImageUri, smallImageUri)
        {
        }

        public override DocumentEditControl CreateEditControl(DocumentEditSite site)
        {
            var control = (TControl)Activator.CreateInstance(typeof(TControl));
            control.Attach(this, null, site);
            return control;
        }
    }

    /// Edit control info for an editor whose control of type TControl has a view model of type TViewModel.
    public partial class DocumentEditControlViewModelInfo<TViewModel, TControl> : DocumentEditControlInfo
        where TViewModel : DocumentEditControlViewModel
        where TControl : DocumentEditControl
    {
        public DocumentEditControlViewModelInfo(string uniqueId, Document document, Element modelElement, string displayName)
            : base(uniqueId, document, modelElement, null, displayName, null, null, null, null)
        {
        }

        public DocumentEditControlViewModelInfo(string uniqueId, Document document, Element modelElement, Func<Element> controlCreator,
            string displayName, string displayCaption, string largeImageUri, string mediumImageUri, string smallImageUri)
            : base(uniqueId, document, modelElement, controlCreator, displayName, displayCaption, largeImageUri, mediumImageUri, smallImageUri)
        {
        }

        public TViewModel CreateViewModel()
        {
            var viewModel = (TViewModel)Activator.CreateInstance(typeof(TViewModel));
            viewModel.InitializeFrom(this);
            return viewModel;
        }

        public override DocumentEditControl CreateEditControl(DocumentEditSite site)
        {
            var control = (TControl)Activator.CreateInstance(typeof(TControl));
            control.Attach(this, CreateViewModel(), site);
            return control;
        }
    }

    /// View model of an edit control: knows the editor info and the document; listens to weak events.
    public partial class DocumentEditControlViewModel : INotifyPropertyChanged, System.Windows.IWeakEventListener
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IDocumentEditControlInfo EditorInfo { get; private set; }

        public Document Document => EditorInfo?.Document;

        public ICompositionHost Host => Document?.Host;

        internal void InitializeFrom(IDocumentEditControlInfo info) => Initialize(info);

        protected virtual void Initialize(IDocumentEditControlInfo info)
        {
            EditorInfo = info;
        }

        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) => true;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// A document open in the editor: the envoy and definition it edits, its editors and the commands it offers.
    public partial class Document : INotifyPropertyChanged
    {
        // Kept as objects so that making a document does not load the WPF edit control type.
        private readonly List<object> _editors = new List<object>();
        private List<IDocumentEditControlInfo> _editorInfos;
        private IDocumentEditControlInfo _activeEditorInfo;
        private bool _isLocked;

        public event PropertyChangedEventHandler PropertyChanged;

        /// Raised when the document has been closed.
        public event EventHandler Closed;

        public ICompositionHost Host { get; set; }

        public Envoy Envoy { get; private set; }

        public Definition Definition { get; private set; }

        public virtual string DocumentName
        {
            get
            {
                var path = StoragePath;
                return string.IsNullOrEmpty(path) ? (Definition?.ToString() ?? string.Empty) : System.IO.Path.GetFileName(path);
            }
        }

        public string StoragePath => Envoy?.GetFilePath();

        public bool IsDirty => Envoy != null && Envoy.IsDirty();

        public IReferencedFileService ReferencedFileService => Envoy?.QueryService<IReferencedFileService>().FirstOrDefault();

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsClosed { get; private set; }

        /// The edit site the document is shown in (null while not shown).
        public DocumentEditSite EditSite { get; internal set; }

        /// The infos of the document's editors (made once, by CreateDefaultEditControls).
        public IEnumerable<IDocumentEditControlInfo> EditorInfos => _editorInfos ?? (_editorInfos = (CreateDefaultEditControls() ?? Enumerable.Empty<IDocumentEditControlInfo>()).ToList());

        /// The editors made for this document so far.
        public IEnumerable<DocumentEditControl> Editors => _editors.Cast<DocumentEditControl>();

        public IDocumentEditControlInfo ActiveEditorInfo
        {
            get => _activeEditorInfo ?? EditorInfos.ElementAtOrDefault(InitialEditorIndex);
            set
            {
                if (_activeEditorInfo != value)
                {
                    _activeEditorInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public DocumentEditControl ActiveEditControl
        {
            get
            {
                var info = ActiveEditorInfo;
                return Editors.FirstOrDefault(e => ReferenceEquals(e.EditorInfo, info)) ?? Editors.FirstOrDefault();
            }
        }

        public virtual int InitialEditorIndex => 0;

        public virtual bool ShowToolBar => true;

        public virtual bool CanDuplicateTab() => true;

        public virtual void InitializeToEnvoy(Envoy envoy)
        {
            Envoy = envoy;
            Definition = envoy?.ReferenceDefinition as Definition;
            if (Host == null)
            {
                Host = envoy?.Host;
            }
        }

        protected virtual IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls() => Enumerable.Empty<IDocumentEditControlInfo>();

        /// The first editor info that edits the element.
        public IDocumentEditControlInfo GetEditorInfoThatEdits(Element modelElement) =>
            modelElement == null ? null : EditorInfos.FirstOrDefault(i => ReferenceEquals(i.ModelElement, modelElement));

        public virtual bool EditsModelElement(Element modelElement) => GetEditorInfoThatEdits(modelElement) != null;

        /// Makes the editor of an info (once) and adds it to the document.
        public DocumentEditControl CreateEditor(IDocumentEditControlInfo info, DocumentEditSite site)
        {
            var existing = Editors.FirstOrDefault(e => ReferenceEquals(e.EditorInfo, info));
            if (existing != null || !(info is DocumentEditControlInfo creatable))
            {
                return existing;
            }

            EditSite = site ?? EditSite;
            var editor = creatable.CreateEditControl(EditSite);
            _editors.Add(editor);
            OnEditorAdded(editor);
            return editor;
        }

        protected virtual void OnEditorAdded(DocumentEditControl editControl)
        {
        }

        protected virtual void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
        }

        /// Asks the document for the commands it offers while open.
        public void CreateCommandContent(ICommandPresentationContext context) => CreateCommandContentForDocument(context);

        public virtual DocumentToolBarViewModel CreateToolBarViewModel() => new DocumentToolBarViewModel(this);

        /// Finds the view model shown for an element in this document's editors; the callback gets null when none is found.
        public virtual void FindViewModelForModelElement(Element modelElement, FindViewModelOptions options, Action<IViewModel> findComplete)
        {
            findComplete?.Invoke(_editors.Count > 0 ? FindInEditors(modelElement) : null);
        }

        // Separate (not inlined) so that documents without editors never load the WPF edit control type.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IViewModel FindInEditors(Element modelElement) =>
            Editors.Select(editor => editor.FindViewModelForModel(modelElement)).FirstOrDefault(found => found != null);

        public virtual bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled) => true;

        public virtual void ExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
        }

        public virtual void OnEditMode(DocumentEditSite site)
        {
        }

        public virtual void OnOperateMode(DocumentEditSite site)
        {
        }

        public virtual Task OnFileRefreshingAsync(Envoy envoy, ReferencedFileRefreshingEventArgs args) => Task.CompletedTask;

        public virtual Task OnFileRefreshedAsync(Envoy envoy, ReferencedFileRefreshedEventArgs args) => Task.CompletedTask;

        /// Closes the document: its editors are cleaned up and it forgets its site.
        public void Close(bool removeFromProject)
        {
            if (!IsClosed)
            {
                FinalizeCloseInternal(removeFromProject);
            }
        }

        protected virtual void FinalizeCloseInternal(bool removeFromProject)
        {
            if (_editors.Count > 0)
            {
                CleanupEditors();
            }

            EditSite = null;
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanupEditors()
        {
            foreach (var editor in Editors.ToList())
            {
                editor.Cleanup();
            }

            _editors.Clear();
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public override string ToString() => DocumentName;
    }

    /// A document that edits a source file.
    public partial class SourceFileDocument : Document
    {
    }

    /// Creates the view models of the elements shown by an edit control: a factory per model type, the most derived one wins.
    public abstract partial class ViewModelProvider
    {
        private readonly Dictionary<Type, Func<Element, object>> _factories = new Dictionary<Type, Func<Element, object>>();
        private bool _initialized;

        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        protected virtual void AddSupportedModels()
        {
        }

        protected void AddSupportedModel<TModel>(Func<TModel, object> createViewModel)
        {
            _factories[typeof(TModel)] = element => createViewModel((TModel)(object)element);
        }

        /// Makes the view model of an element and initializes it (null when no factory fits).
        public object CreateViewModel(Element model)
        {
            var viewModel = FindFactory(model?.GetType())?.Invoke(model);
            (viewModel as VisualViewModel)?.OnInitialized();
            return viewModel;
        }

        public virtual void OnAnyViewModelCreated(Element model, IElementViewModel viewModel)
        {
        }

        private Func<Element, object> FindFactory(Type modelType)
        {
            if (!_initialized)
            {
                _initialized = true;
                AddSupportedModels();
            }

            for (var type = modelType; type != null; type = type.BaseType)
            {
                if (_factories.TryGetValue(type, out var factory))
                {
                    return factory;
                }
            }

            if (modelType != null)
            {
                foreach (var pair in _factories.Where(p => p.Key.IsInterface && p.Key.IsAssignableFrom(modelType)))
                {
                    return pair.Value;
                }
            }

            return null;
        }
    }

    public partial interface IProvideViewModelsMetadata
    {
        Type EditControlType { get; }
        [DefaultValue(null)]
        string ModelNamespace { get; }
    }

    /// Exports a ViewModelProvider for the edit controls of a type (optionally restricted to a model namespace); once per
    /// class, so that its metadata reads as IProvideViewModelsMetadata.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportProvideViewModelsAttribute : ExportAttribute, IProvideViewModelsMetadata
    {
        public ExportProvideViewModelsAttribute(Type editControlType)
            : this(editControlType, null)
        {
        }

        public ExportProvideViewModelsAttribute(Type editControlType, string modelNamespace)
            : base(typeof(ViewModelProvider))
        {
            EditControlType = editControlType;
            ModelNamespace = modelNamespace;
        }

        public Type EditControlType { get; }
        public string ModelNamespace { get; }
    }

    /// Arguments of a view model's ViewChanged event.
    public partial class ViewChangedArgs : EventArgs
    {
        public ViewChangedArgs(PlatformVisual oldView, PlatformVisual view)
        {
            OldView = oldView;
            View = view;
        }

        public PlatformVisual OldView { get; }
        public PlatformVisual View { get; }
    }

    /// Arguments of the edit site's SelectedChanged event.
    public partial class SelectedChangedEventArgs : EventArgs
    {
        public SelectedChangedEventArgs(IEnumerable<IViewModel> oldSelection, IEnumerable<IViewModel> selectedItems)
        {
            SelectedItems = selectedItems?.ToList() ?? new List<IViewModel>();
        }

        public IEnumerable<IViewModel> SelectedItems { get; }
    }

    /// Arguments of the document manager's DocumentOpened / DocumentClosed property notifications.
    public partial class OpenCloseDocumentPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public OpenCloseDocumentPropertyChangedEventArgs(string propertyName, Document document)
            : base(propertyName)
        {
            Document = document;
        }

        public Document Document { get; }
        public Envoy AssociatedEnvoy => Document?.Envoy;
    }

    /// The application's documents and its active project.
    public partial interface IDocumentManager : INotifyPropertyChanged
    {
        Project ActiveProject { get; }
        string ActiveProjectStoragePath { get; }
        IEnumerable<Document> OpenDocuments { get; }

        Document BindDocument(Envoy envoy);
        Document GetAlreadyBoundDocument(Envoy envoy);
        void EditDocument(Document document, bool activate);
        Task<T> CreateNewDocumentAsync<T>(BindingKeyword modelDefinitionType, Envoy parent, string name) where T : Document;
        Envoy AddDocument(string filePath);
        Task<Envoy> AddDocumentAsync(string filePath);
        Task<bool> SaveDocumentAsync(Document document, string filePath = null);
        Task SaveAllAsync(bool includeProject);
        Task<Project> OpenProjectAsync(bool openInNewHost, ICompositionHost targetHost, string projectPath);
        Task<bool> CloseProjectAsync(bool promptToSave);
    }

    /// The document manager of a host: keeps the active project and the documents bound to envoys.
    /// Opening a project reads its file and runs the application's project initializations (parsed, then loaded).
    [Export(typeof(IDocumentManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DocumentManager : IDocumentManager
    {
        private readonly List<Document> _documents = new List<Document>();
        private Project _activeProject;

        public event PropertyChangedEventHandler PropertyChanged;

        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        /// The application's steps of parsing and loading a project ([ExportProjectInitialization]).
        [ImportMany]
        public IEnumerable<Lazy<IProjectInitialization, IProjectInitializationMetadata>> ProjectInitializations { get; set; } = Enumerable.Empty<Lazy<IProjectInitialization, IProjectInitializationMetadata>>();

        /// The open project; with none open, the host's default (unsaved) project, as in the editor.
        public Project ActiveProject
        {
            get => _activeProject ?? (Host == null ? null : (_activeProject = Project.Create(Host, null)));
            set
            {
                if (!ReferenceEquals(_activeProject, value))
                {
                    _activeProject = value;
                    Raise(new PropertyChangedEventArgs(nameof(ActiveProject)));
                }
            }
        }

        public string ActiveProjectStoragePath => ActiveProject?.StoragePath;

        public IEnumerable<Document> OpenDocuments => _documents.ToList();

        public Document GetAlreadyBoundDocument(Envoy envoy) => envoy == null ? null : _documents.FirstOrDefault(d => ReferenceEquals(d.Envoy, envoy));

        public Document BindDocument(Envoy envoy)
        {
            if (envoy == null)
            {
                return null;
            }

            var document = GetAlreadyBoundDocument(envoy);
            if (document == null)
            {
                document = (Host?.GetSharedExportedValue<IFileTypeManager>() as FileTypeManager)?.CreateDocument(envoy) ?? new SourceFileDocument();
                if (document.Host == null)
                {
                    document.Host = envoy.Host ?? Host;
                }

                document.InitializeToEnvoy(envoy);
                Add(document);
            }

            return document;
        }

        public void EditDocument(Document document, bool activate)
        {
            if (document == null)
            {
                return;
            }

            if (!_documents.Contains(document))
            {
                Add(document);
            }

            var site = DocumentEditSite.GuessEditSite(document.Host ?? Host);
            if (site != null && activate)
            {
                site.ActiveDocument = document;
            }
        }

        /// A new file of the model definition type in the active project (under the parent envoy, else the default target),
        /// made by the file type exported for that type (named after the type unless a name is given; not saved yet), and
        /// its document.
        public Task<T> CreateNewDocumentAsync<T>(BindingKeyword modelDefinitionType, Envoy parent, string name) where T : Document
        {
            var fileType = Host.NotPreferredGetCompositionContainer().GetExports<IFileType, IDictionary<string, object>>()
                .First(e => e.Metadata.TryGetValue("FriendlyPrefix", out var prefix) && new BindingKeyword((string)prefix, (string)e.Metadata["XmlNamespaceUri"]).Equals(modelDefinitionType));
            var fileName = Enumerable.Range(1, int.MaxValue)
                .Select(i => (name ?? modelDefinitionType.Name) + (i > 1 ? " " + i : string.Empty) + fileType.Metadata["FileExtension"]).First(ActiveProject.IsNameUniqueInProject);
            var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ActiveProject.StoragePath), fileName);
            using (var file = fileType.Value.AddNewEnvoy(parent ?? ActiveProject.ActiveTargetEnvoy, EnvoyCreateInfo.CreateForFile(modelDefinitionType, path)))
            {
                return Task.FromResult((T)BindDocument(file.Envoy));
            }
        }

        public Envoy AddDocument(string filePath)
        {
            var envoy = _documents.FirstOrDefault(d => string.Equals(d.StoragePath, filePath, StringComparison.OrdinalIgnoreCase))?.Envoy ?? AddToActiveProject(filePath);
            Raise(new PropertyChangedEventArgs("DocumentAdded"));
            return envoy;
        }

        public Task<Envoy> AddDocumentAsync(string filePath) => Task.FromResult(AddDocument(filePath));

        public async Task<bool> SaveDocumentAsync(Document document, string filePath = null)
        {
            if (document?.Envoy == null)
            {
                return false;
            }

            await document.Envoy.SaveAsync();
            return true;
        }

        public async Task SaveAllAsync(bool includeProject)
        {
            foreach (var document in _documents.ToList())
            {
                if (document.IsDirty)
                {
                    await SaveDocumentAsync(document);
                }
            }

            if (includeProject && _activeProject?.IsDefault == false)
            {
                await _activeProject.SaveAsync();
            }
        }

        public async Task<Project> OpenProjectAsync(bool openInNewHost, ICompositionHost targetHost, string projectPath)
        {
            var project = System.IO.File.Exists(projectPath) ? Project.Load(Host, projectPath) : null;
            if (project != null)
            {
                var initializations = ProjectInitializations.OrderBy(i => i.Metadata.Order).Select(i => i.Value).ToList();
                initializations.ForEach(i => i.OnProjectParsed(project, null));
                ActiveProject = project;
                foreach (var initialization in initializations)
                {
                    await initialization.OnSourceFileBackgroundLoadCompleteAsync(project);
                }

                (Host.GetSharedExportedValueOrDefault<IApplicationFeatureSet>() as ApplicationFeatureSet)?.ProjectLoadComplete(project);
            }

            return project;
        }

        public async Task<bool> CloseProjectAsync(bool promptToSave)
        {
            void CloseDocuments() => _documents.ToList().ForEach(Close);
            if (_activeProject != null)
            {
                await _activeProject.CloseAsync(CloseDocuments);
            }

            CloseDocuments();
            ActiveProject = null;
            return true;
        }

        /// Closes one document and tells the listeners.
        public void Close(Document document)
        {
            if (document != null && _documents.Remove(document))
            {
                document.Close(false);
                Raise(new OpenCloseDocumentPropertyChangedEventArgs("DocumentClosed", document));
            }
        }

        private void Add(Document document)
        {
            _documents.Add(document);
            Raise(new OpenCloseDocumentPropertyChangedEventArgs("DocumentOpened", document));
        }

        private void Raise(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// The commands offered for a selection and the locators that find the visuals showing them.
    public partial class CommandContentManager
    {
        private readonly List<ICommandSourceLocator> _locators = new List<ICommandSourceLocator>();

        public CommandContentManager(DocumentEditSite site)
        {
            Site = site;
        }

        public DocumentEditSite Site { get; }

        /// The command content for a selection: the active document adds its commands; the contents collected by root
        /// content builders are the context's command contents.
        public CommandVisualFactoryContext GetContext(IEnumerable<IViewModel> selection)
        {
            var builder = new CommandContentBuilder(selection);
            Site?.ActiveDocument?.CreateCommandContent(builder);
            // View models that provide their own content add it once per editing context (e.g. System Definition palette items).
            foreach (var provider in (selection ?? Enumerable.Empty<IViewModel>()).OfType<IProvideCommandContent>().GroupBy(p => p.EditingContext).Select(g => g.First()))
            {
                provider.CreateCommandContent(builder);
            }

            var contents = builder.RootContentBuilders.Select(b => b.Content).Where(c => c != null).ToList();
            var context = new CommandVisualFactoryContext(Site?.ActiveDocument, selection, Site?.Host, Site, contents, false);
            foreach (var entry in builder.Entries)
            {
                context.Add(entry.Command, entry.VisualFactory);
            }

            return context;
        }

        public void RegisterCommandSourceLocator(ICommandSourceLocator locator)
        {
            if (locator != null && !_locators.Contains(locator))
            {
                _locators.Add(locator);
            }
        }

        public void UnregisterCommandSourceLocator(ICommandSourceLocator locator) => _locators.Remove(locator);

        /// How many times the command content was refreshed.
        public int RefreshCount { get; private set; }

        internal void Refresh() => RefreshCount++;
    }

    /// The place documents are edited in: active document and editor, selection, busy state, tool windows.
    public partial class DocumentEditSite
    {
        private static readonly List<WeakReference<DocumentEditSite>> _sites = new List<WeakReference<DocumentEditSite>>();
        private static readonly ConditionalWeakTable<object, DocumentEditSite> _visualSites = new ConditionalWeakTable<object, DocumentEditSite>();
        private static readonly ConditionalWeakTable<ICompositionHost, DocumentEditSite> _mainSites = new ConditionalWeakTable<ICompositionHost, DocumentEditSite>();

        private readonly Dictionary<Guid, IToolWindowViewModel> _toolWindows = new Dictionary<Guid, IToolWindowViewModel>();
        private IEnumerable<IViewModel> _selection = new List<IViewModel>();
        private Document _activeDocument;
        private int _busyCount;

        public DocumentEditSite(ICompositionHost host)
        {
            Host = host;
            CommandContentManager = new CommandContentManager(this);
            lock (_sites)
            {
                _sites.RemoveAll(w => !w.TryGetTarget(out _));
                _sites.Add(new WeakReference<DocumentEditSite>(this));
            }
        }

        public ICompositionHost Host { get; }

        public DocumentEditSite RootEditSite => this;

        public CommandContentManager CommandContentManager { get; }

        /// The application window the site is shown in.
        public PlatformVisual RootVisual { get; set; } = PlatformVisual.NullVisual;

        public bool IsLauncherVisible { get; set; }

        public event EventHandler<SelectedChangedEventArgs> SelectedChanged;

        public event EventHandler ActiveDocumentChanged;

        public Document ActiveDocument
        {
            get => _activeDocument;
            set
            {
                if (!ReferenceEquals(_activeDocument, value))
                {
                    _activeDocument = value;
                    if (value != null)
                    {
                        value.EditSite = this;
                    }

                    ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// The active editor of the active document (made on first use).
        public DocumentEditControl ActiveDocumentEditor
        {
            get
            {
                var document = ActiveDocument;
                if (document == null)
                {
                    return null;
                }

                return document.ActiveEditControl ?? (document.ActiveEditorInfo == null ? null : document.CreateEditor(document.ActiveEditorInfo, this));
            }
        }

        public DocumentEditControl EditControl => ActiveDocumentEditor;

        /// The document shown by the site's document window.
        public Document DocumentEditor => ActiveDocument;

        public IEnumerable<IViewModel> ActiveSelection => _selection;

        public void SetSelection(IEnumerable<IViewModel> selection)
        {
            var old = _selection;
            _selection = selection?.ToList() ?? new List<IViewModel>();
            SelectedChanged?.Invoke(this, new SelectedChangedEventArgs(old, _selection));
        }

        /// Marks the site busy until the returned object is disposed.
        public IDisposable SetBusy()
        {
            System.Threading.Interlocked.Increment(ref _busyCount);
            return new BusyToken(this);
        }

        public void RefreshCommandContent() => CommandContentManager.Refresh();

        public void SwitchToEditor(IDocumentEditControlInfo editorInfo)
        {
            if (ActiveDocument != null && editorInfo != null)
            {
                ActiveDocument.ActiveEditorInfo = editorInfo;
            }
        }

        public void FindViewModelForModelElement(Element modelElement, FindViewModelOptions options)
        {
            ActiveDocument?.FindViewModelForModelElement(modelElement, options, null);
        }

        public void AddFindReplaceControlToContainer(object container)
        {
        }

        #region Tool windows

        /// Shows (making it first if needed) the tool window registered under the id; NullVisual when there is none.
        public PlatformVisual ShowToolWindow(Guid toolWindowId, bool activate = false)
        {
            if (!_toolWindows.TryGetValue(toolWindowId, out var viewModel))
            {
                viewModel = CreateToolWindow(toolWindowId);
                if (viewModel != null)
                {
                    _toolWindows[toolWindowId] = viewModel;
                }
            }

            return VisualOf(viewModel);
        }

        /// The tool window already made for the id; NullVisual when there is none.
        public PlatformVisual FindToolWindow(Guid toolWindowId) =>
            VisualOf(_toolWindows.TryGetValue(toolWindowId, out var viewModel) ? viewModel : null);

        private PlatformVisual VisualOf(IToolWindowViewModel viewModel)
        {
            var view = viewModel?.View;
            if (view != null)
            {
                RegisterVisual(view, this);
            }

            return PlatformVisual.CastToVisual(view);
        }

        private IToolWindowViewModel CreateToolWindow(Guid toolWindowId)
        {
            var container = Host?.NotPreferredGetCompositionContainer();
            if (container == null)
            {
                return null;
            }

            // A tool window that the application's feature set does not allow is not made.
            var featureSet = Host.GetSharedExportedValueOrDefault<IApplicationFeatureSet>() as ApplicationFeatureSet;
            foreach (var export in container.GetExports<IToolWindowType, IToolWindowTypeInfo>())
            {
                if (Guid.TryParse(export.Metadata.UniqueID, out var guid) && guid == toolWindowId)
                {
                    return featureSet?.AllowToolWindow(export.Metadata) == false ? null : export.Value.CreateToolWindow(new ToolWindowEditSite(this, toolWindowId));
                }
            }

            return null;
        }

        #endregion

        #region Finding the site

        /// Remembers which site a visual belongs to (for GetEditSite).
        public static void RegisterVisual(object visual, DocumentEditSite site)
        {
            if (visual == null || site == null)
            {
                return;
            }

            _visualSites.Remove(visual);
            _visualSites.Add(visual, site);
        }

        /// The site a visual belongs to; else the most recent site.
        public static DocumentEditSite GetEditSite(object visual)
        {
            if (visual is PlatformVisual platformVisual)
            {
                visual = platformVisual.Visual;
            }

            if (visual != null && _visualSites.TryGetValue(visual, out var site))
            {
                return site;
            }

            return GuessEditSite(null);
        }

        /// The most recent site of the host (of any host when none is given); without one, the host's main edit site (the
        /// site of the editor's main window, one per host, made when first asked for).
        public static DocumentEditSite GuessEditSite(ICompositionHost host)
        {
            lock (_sites)
            {
                for (int i = _sites.Count - 1; i >= 0; i--)
                {
                    if (_sites[i].TryGetTarget(out var site) && (host == null || ReferenceEquals(site.Host, host)))
                    {
                        return site;
                    }
                }
            }

            return host == null ? null : _mainSites.GetValue(host, h => new DocumentEditSite(h));
        }

        #endregion

        private sealed partial class BusyToken : IDisposable
        {
            private DocumentEditSite _site;

            public BusyToken(DocumentEditSite site)
            {
                _site = site;
            }

            public void Dispose()
            {
                var site = System.Threading.Interlocked.Exchange(ref _site, null);
                if (site != null)
                {
                    System.Threading.Interlocked.Decrement(ref site._busyCount);
                }
            }
        }
    }
}
