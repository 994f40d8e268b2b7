// Stand-in for NI's editor framework (namespace NationalInstruments.Shell: the WPF parts - document edit controls, the shell
// tool bar, the splash screen): written from the plug-in's callers; not NI code.
// These are view types: they derive from WPF controls because the plug-in's edit controls derive from them and use them so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Shell
{
    /// An editor of a document: a WPF control attached to an editor info, an optional view model and an edit site.
    public partial class DocumentEditControl : Control, IWeakEventListener
    {
        private bool _isReadOnly;
        private bool _cleanedUp;

        /// The editor info this control was made from.
        public DocumentEditControlInfo EditorInfo { get; private set; }

        public DocumentEditControlViewModel ViewModel { get; private set; }

        public DocumentEditSite EditSite { get; private set; }

        public ICompositionHost Host { get; private set; }

        public Document Document => EditorInfo?.Document;

        /// Text shown in the editor's status area.
        public string Status { get; set; }

        public bool ZoomEnabled { get; set; } = true;

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnReadOnlyChanged();
                }
            }
        }

        /// The designer that holds the diagram of this editor (none by default).
        public virtual DesignerEditControl Designer => null;

        internal void Attach(DocumentEditControlInfo info, DocumentEditControlViewModel viewModel, DocumentEditSite site)
        {
            EditorInfo = info;
            ViewModel = viewModel;
            EditSite = site;
            Host = info?.Document?.Host ?? site?.Host;
            DocumentEditSite.RegisterVisual(this, site);
            Initialize();
            OnHostSet();
        }

        protected virtual void Initialize()
        {
        }

        /// Called once the control knows its host and edit site.
        protected virtual void OnHostSet()
        {
        }

        public void Activate()
        {
            OnActivate();
        }

        protected virtual void OnActivate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public void Cleanup()
        {
            if (!_cleanedUp)
            {
                _cleanedUp = true;
                OnCleanup();
            }
        }

        protected virtual void OnCleanup()
        {
        }

        protected virtual void OnReadOnlyChanged()
        {
        }

        /// The tool the designer uses when none is chosen (none by default).
        protected virtual IDesignerToolViewModel CreateDefaultTool() => null;

        /// Called when the editor's scroll and zoom are reset.
        protected virtual void PlatformUnsetScrollAndZoomAction()
        {
        }

        public virtual void CacheEditorStatus()
        {
        }

        public virtual void ApplyCacheEditorStatus()
        {
        }

        /// Message shown when the dragged data cannot be dropped here (null: no message).
        public virtual string GetDragOverErrorMessage(IDataObject dataObject) => null;

        /// The palette of this editor (its type is the editor info's palette identifier); filled by the palette loaders.
        public Palette Palette { get; set; }

        public Palette GetPalette() => Palette ?? (Palette = new Palette(Host, EditorInfo?.DisplayCaption ?? EditorInfo?.UniqueId));

        /// The view model this editor shows for an element (null when it shows none).
        public virtual IViewModel FindViewModelForModel(Element modelElement) => null;

        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) => false;

        /// The active editor of the active document of the host's edit site.
        public static DocumentEditControl GetActiveDocumentEditControl(ICompositionHost host) => DocumentEditSite.GuessEditSite(host)?.ActiveDocumentEditor;
    }

    /// A button of a shell tool bar.
    public partial class ShellToolBarButton : Button
    {
    }

    /// The tool bar of documents and tool windows; commands are placed in its left and right groups.
    public partial class ShellToolBar : ItemsControl
    {
        public static readonly ICommandEx LeftGroupCommand = new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.ShellToolBar:LeftGroup" };
        public static readonly ICommandEx RightGroupCommand = new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.ShellToolBar:RightGroup" };

        /// The view model that fills the tool bar.
        public ShellToolBarViewModel ViewModel { get; internal set; }
    }

    /// View model of a shell tool bar: the commands it shows.
    public partial class ShellToolBarViewModel
    {
        private readonly List<ICommandEx> _commands = new List<ICommandEx>();

        public ShellToolBar ToolBar { get; private set; }

        public object Owner { get; private set; }

        /// Binds the view model to its tool bar.
        public void Initialize(object owner, ShellToolBar toolBar)
        {
            Owner = owner;
            ToolBar = toolBar;
            if (toolBar != null)
            {
                toolBar.ViewModel = this;
            }
        }

        /// Shows the commands of a context.
        public void UpdateCommands(CommandVisualFactoryContext context)
        {
            _commands.Clear();
            if (context != null)
            {
                _commands.AddRange(context.Commands);
            }

            if (ToolBar != null)
            {
                ToolBar.ItemsSource = _commands.ToList();
            }
        }

        /// The visual that shows a command of the tool bar (null when it shows none).
        public ICommandSourceEx FindCommandSource(ICommandEx command, bool show) =>
            ToolBar?.Items.OfType<System.Windows.Controls.Primitives.ButtonBase>().FirstOrDefault(b => Equals(b.Command, command)) as ICommandSourceEx;
    }

    /// View model of a tool bar filled with content of type TContent.
    public partial class ShellToolBarViewModel<TContent> : ShellToolBarViewModel where TContent : ShellToolBarContent
    {
    }

    /// Splash window that shows the product name and start-up progress.
    public partial class UpdatingSplashScreen : Window, ISplashScreen
    {
        public ApplicationInfo ApplicationInfo { get; set; }

        public string ProductName { get; set; }

        public string ProgressPrefixText { get; set; }

        /// Where the progress text is drawn.
        public Rect TextBounds { get; set; }
    }
}
