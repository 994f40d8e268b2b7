// Stand-in for NI's editor framework (namespace NationalInstruments.Shell: tool windows - their types, view models, edit site
// and the metadata values of their exports): written from the plug-in's callers; not NI code.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    /// Ids of the framework's own tool windows.
    public static partial class StandardToolWindowIDs
    {
        public static readonly Guid ProjectExplorerWindowID = new Guid("{1A2E5F3B-4C6D-4E7F-8A9B-0C1D2E3F4A5B}");
        public const string ToolLauncherWindowID = "{5D1C9E2A-7B3F-4A6E-9C8D-2F4B6A8C0E1D}";
        public static readonly Guid MessageWindowID = new Guid("{8E7D6C5B-4A39-4281-9F0E-1D2C3B4A5968}");
    }

    /// The output window tool window: its view shows an OutputWindowViewModel.
    [Export(typeof(IToolWindowType))]
    [ExportMetadata("UniqueID", "{810F9A4D-A873-4297-8506-0909C9D4C255}")]
    public partial class OutputWindowControlType : ToolWindowType
    {
        public static readonly Guid WindowId = new Guid("{810F9A4D-A873-4297-8506-0909C9D4C255}");

        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite) => new OutputWindow(editSite);

        private sealed class OutputWindow : ToolWindowViewModelBase
        {
            public OutputWindow(ToolWindowEditSite editSite)
            {
                EditSite = editSite;
                BindToView(new System.Windows.FrameworkElement { DataContext = new OutputWindowViewModel() });
            }
        }
    }

    /// When a tool window is made (export metadata "DefaultCreationTime").
    public enum ToolWindowCreationTime
    {
        OnStartup,
        Startup,
        AtStartup,
        ApplicationStart,
        ApplicationStartup,
        OnShellLoaded,
        AfterOtherToolWindowsLoaded,
        OnDocumentOpened
    }

    /// How a tool window is made (export metadata "DefaultCreationMode").
    public enum ToolWindowCreationMode
    {
        User,
        UserWhenMenuClicked,
        CreateOnHostInitializationComplete,
        PopupToolbar,
        DockInPlace,
        AutoHide,
        AsUnfocusedTab,
        Singleton
    }

    /// Where a tool window is docked (export metadata "DefaultLocation").
    public enum ToolWindowLocation
    {
        Left,
        LeftBottom,
        Bottom,
        DockedBottom,
        RightBottom
    }

    /// When a tool window appears in the application menu (export metadata "VisibleInApplicationMenu").
    [Flags]
    public enum VisibilityOption
    {
        Hidden = 0,
        Visible = 1,
        WithDocument = 2,
        VisibleWhenDocumentOpen = 4,
        OnlyWhenAssociatedDocumentIsOpened = 8,
        DeveloperMode = 16,
        LabVIEW = 32,
        NotVeriLink = 64
    }

    /// The site a tool window is shown in: it belongs to the document edit site of the window.
    public partial class ToolWindowEditSite
    {
        public ToolWindowEditSite(DocumentEditSite rootEditSite, Guid toolWindowId)
        {
            RootEditSite = rootEditSite;
            ToolWindowId = toolWindowId;
        }

        public DocumentEditSite RootEditSite { get; }

        public Guid ToolWindowId { get; }
    }

    /// The view model of a tool window.
    public partial interface IToolWindowViewModel
    {
        ToolWindowEditSite EditSite { get; }

        /// The control that shows the tool window.
        object View { get; }
    }

    /// A tool window type (exported with its metadata: UniqueID, DefaultLocation, ...).
    public partial interface IToolWindowType
    {
        IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite);
    }

    /// Base of the exported tool window types.
    public abstract partial class ToolWindowType : IToolWindowType
    {
        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public abstract IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite);
    }

    /// Base of tool window view models: host, edit site, bound view, change notification and disposal.
    public abstract partial class ToolWindowViewModelBase : IToolWindowViewModel, INotifyPropertyChanged, IDisposable
    {
        private bool _disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICompositionHost Host { get; set; }

        public ToolWindowEditSite EditSite { get; set; }

        public DocumentEditSite RootEditSite => EditSite?.RootEditSite;

        public object View { get; private set; }

        /// The commands shown in the tool window's tool bar.
        public CommandVisualFactoryContext ToolBarContext =>
            _toolBarContext ?? (_toolBarContext = new CommandVisualFactoryContext(null, Enumerable.Empty<IViewModel>(), Host, RootEditSite, null, false));

        private CommandVisualFactoryContext _toolBarContext;

        /// Binds the view model to the control that shows it.
        public void BindToView(object view)
        {
            View = view;
            DocumentEditSite.RegisterVisual(view, RootEditSite);
            NotifyPropertyChanged(nameof(View));
        }

        protected void NotifyPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
