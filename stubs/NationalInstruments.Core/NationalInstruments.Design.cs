// Stand-in for NI's editor framework (namespace NationalInstruments.Design): written from the plug-in's callers; not NI code.
// Designer-side view models and tools. The view models keep their model element, view, opacity and services and raise
// PropertyChanged/ViewChanged; drawing is done by the host's views. The designer control, the tools and the glyph data are
// WPF types because the plug-in uses them as such (template parts, cursors, alignments, drawing contexts).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Design
{
    /// A view model of a model element.
    public partial interface IElementViewModel : IViewModel
    {
        Element Element { get; }

        PlatformVisual View { get; }

        double Opacity { get; set; }

        DocumentEditSite EditSite { get; }

        /// The designer that shows the view model.
        DesignerEditControl EditControl { get; }

        event EventHandler<ViewChangedArgs> ViewChanged;

        /// Attaches a service (e.g. a tool tip provider) to the view model.
        void AttachService(object service);
    }

    /// An item of a palette (e.g. a control type offered by a replace menu).
    public partial interface IPaletteItemViewModel
    {
        string Name { get; }
    }

    /// A view model of an element shown in a view (it can tell the visual it is shown by).
    public partial interface IViewElementViewModel : IElementViewModel
    {
        PlatformVisual GetVisualForViewModel();
    }

    /// The palette items offered to replace a control, registered by palette category id.
    public static partial class ContextPaletteHelper
    {
        private static readonly Dictionary<string, List<IPaletteItemViewModel>> _items = new Dictionary<string, List<IPaletteItemViewModel>>(StringComparer.Ordinal);

        /// The items of the categories (in order), for the view model whose control would be replaced.
        public static IEnumerable<IPaletteItemViewModel> GetReplacementPaletteItemViewModelsByIds(IEnumerable<string> categoryIds, object viewModel)
        {
            lock (_items)
            {
                return (categoryIds ?? Enumerable.Empty<string>()).SelectMany(id => _items.TryGetValue(id, out var list) ? list : Enumerable.Empty<IPaletteItemViewModel>()).ToList();
            }
        }
    }

    /// Shows a numeric text box for a command in the configuration pane (the value type, its range and unit).
    public partial class NumericTextBoxFactory : ICommandVisualFactory
    {
        public NumericTextBoxFactory(NIType dataType, NationalInstruments.Controls.Primitives.IRange range = null)
        {
            DataType = dataType;
            Range = range;
        }

        public NIType DataType { get; }

        public NationalInstruments.Controls.Primitives.IRange Range { get; }

        /// The unit shown after the value (e.g. "Hz").
        public string UnitAnnotations { get; set; }

        /// Whether the range follows the value instead of limiting it.
        public bool UseDynamicRange { get; set; }
    }

    /// Lets a view model change the rectangle drawn when it is soft-selected (hovered).
    public partial interface ICustomizeSoftSelectionRect
    {
        SMRect SoftSelectionRectangle { get; }
    }

    /// A control or view model that commands can be located from (for command routing).
    public partial interface ICommandSourceLocator
    {
        /// The visual that shows the command (null when this locator has none).
        ICommandSourceEx FindCommandSource(ICommandEx command, DocumentEditSite editSite, bool show);
    }

    /// Base of the view models of model elements: the element and its view.
    public partial class ElementViewModel : IElementViewModel
    {
        private PlatformVisual _view;
        private double _opacity = 1.0;

        public ElementViewModel(Element element)
        {
            Element = element;
        }

        /// Shows the icon of the element in the configuration pane header.
        public static readonly ICommandEx IconCommand = new ShellRelayCommand { UniqueId = "NI.ElementViewModel:IconCommand", LabelTitle = "Icon" };

        /// Shows the type name of the element in the configuration pane header.
        public static readonly ICommandEx TypeNameCommand = new ShellRelayCommand { UniqueId = "NI.ElementViewModel:TypeNameCommand", LabelTitle = "Type" };

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ViewChangedArgs> ViewChanged;

        public Element Element { get; private set; }

        public Element Model => Element;

        object IViewModel.Model => Element;

        public virtual ICompositionHost Host => Element?.Host;

        public DocumentEditSite EditSite { get; set; }

        public DesignerEditControl EditControl { get; set; }

        public PlatformVisual View
        {
            get => _view;
            set
            {
                if (!Equals(_view, value))
                {
                    var old = _view;
                    _view = value;
                    OnBoundViewChanged(old);
                    ViewChanged?.Invoke(this, new ViewChangedArgs(old, value));
                }
            }
        }

        public double Opacity
        {
            get => _opacity;
            set
            {
                if (_opacity != value)
                {
                    _opacity = value;
                    NotifyPropertyChanged(nameof(Opacity));
                }
            }
        }

        protected virtual void OnBoundViewChanged(PlatformVisual oldView)
        {
        }

        /// Whether the view model is selected in its designer.
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        private bool _isSelected;

        /// Raised when the view must be drawn again.
        public event EventHandler RenderInvalidated;

        /// Asks the view to draw again.
        public void InvalidateRender() => RenderInvalidated?.Invoke(this, EventArgs.Empty);

        /// Adds the header (icon, name) of the configuration pane for this view model.
        public virtual void AddConfigurationPanelHeaderContent(ICommandPresentationContext context)
        {
        }

        protected virtual void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem) => NotifyPropertyChanged(propertyName);

        public virtual void CreateCommandContent(ICommandPresentationContext context)
        {
        }

        protected virtual void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
        }

        // The services serve the WPF views (context help, adorners), which do not run here.
        public void SetService<T>(T service) where T : class
        {
        }

        public void AttachService(object service)
        {
        }
    }

    /// A view model of an element that is drawn (a control on a panel, a node on a diagram).
    public partial class VisualViewModel : ElementViewModel
    {
        private SMRect _bounds;

        public VisualViewModel(Element model)
            : base(model)
        {
        }

        public virtual SMRect Bounds
        {
            get => _bounds;
            set
            {
                _bounds = value;
                NotifyPropertyChanged(nameof(Bounds));
            }
        }

        public virtual bool CanDelete => Element?.CanDelete ?? false;

        public virtual bool CanCopy => true;

        public virtual string Name => Element?.ToString();

        /// The document editor showing this view model (set by the designer).
        public DocumentEditControl DocumentEditor { get; set; }

        /// Called by the host once it has made the view model (a view model provider does).
        protected internal virtual void OnInitialized()
        {
        }

        protected virtual PlatformVisual CreateVisualControl(PlatformVisual parent) => null;

        /// Called when the view model's content has been placed on the designer.
        public virtual void Placed(NationalInstruments.Controls.PlacementReleaseEventArgs args)
        {
        }

        /// The adorners shown while the view model is selected (none by default).
        public virtual IEnumerable<System.Windows.Documents.Adorner> GetHardSelectAdorners() => Enumerable.Empty<System.Windows.Documents.Adorner>();

        /// The adorners shown while the view model is hovered (none by default).
        public virtual IEnumerable<System.Windows.Documents.Adorner> GetSoftSelectAdorners() => Enumerable.Empty<System.Windows.Documents.Adorner>();

        /// Whether a click on the visual selects the view model.
        public virtual bool IsSelectable(PlatformVisual source) => true;

        /// Sets a property of the model (from the view).
        protected virtual void SetProperty(NationalInstruments.DynamicProperties.PropertySymbol identifier, object value) => Element?.SetValue(identifier, value);
    }

    /// A view model of a node that grows (a list of terminals drawn as chunks).
    public partial class GrowNodeViewModel : NodeViewModel
    {
        public GrowNodeViewModel(Node node)
            : base(node)
        {
        }

        public virtual NineGridData ForegroundImageData => null;

        public virtual RenderDataCollection ListViewIconDataSource => new RenderDataCollection(ForegroundImageData);

        protected virtual ResourceUri ForegroundUri => null;

        public virtual bool SupportsTerminalConfiguration => false;

        /// Whether the node offers the Show Properties command.
        public virtual bool IsShowPropertiesAvailable => false;

        public virtual bool CanReorderListViewChunks => false;

        public virtual PlatformBrush ListViewBackgroundBrush => null;

        public virtual void EndInteractiveOperation(InteractiveOperationKind kind)
        {
        }

        public virtual void CreateContextHelpServices()
        {
        }

        public virtual void CreateContextHelpServicesForTerminal(TerminalViewModel terminal)
        {
        }
    }

    /// What of a wire is selected.
    public enum WireSelectionMode
    {
        Wire,
        Segment
    }

    /// A view model of a wire.
    public partial class WireViewModel : ElementViewModel
    {
        private readonly List<WireSegment> _selectedSegments = new List<WireSegment>();

        public WireViewModel(Wire wire)
            : base(wire)
        {
        }

        /// Whether the whole wire or some of its segments are selected.
        public WireSelectionMode SelectionMode { get; set; } = WireSelectionMode.Wire;

        public IEnumerable<WireSegment> SelectedSegments => _selectedSegments.ToList();

        /// Forgets the selected segments (and the wire selection unless it is kept).
        public void ClearSelection(bool keepWireSelected)
        {
            _selectedSegments.Clear();
            SelectionMode = WireSelectionMode.Wire;
            if (!keepWireSelected)
            {
                IsSelected = false;
            }
        }

        /// The node terminals the wire's ends are connected to.
        protected IReadOnlyDictionary<WireTerminal, WireableTerminal> ConnectedTerminals =>
            (Element as Wire)?.WireTerminals.Where(t => t.ConnectedWireableTerminal != null).ToDictionary(t => t, t => t.ConnectedWireableTerminal)
            ?? new Dictionary<WireTerminal, WireableTerminal>();

        public Wire Wire => (Wire)Element;

        /// The header group of the wire comment commands in the configuration pane.
        public static readonly ICommandEx CommentHeaderCommand = new ShellRelayCommand { UniqueId = "NI.WireViewModel:CommentHeader", LabelTitle = "Comment" };

        /// Edits the comment of the wire.
        public static readonly ICommandEx WireCommentCommand = new ShellRelayCommand { UniqueId = "NI.WireViewModel:WireComment", LabelTitle = "Wire comment" };

        public virtual void CustomizeMessageVisual(MessageRenderData data)
        {
        }

        public virtual void Delete(IDeleteContext context) => Element?.Delete();

        public virtual void RemoveBrokenSegments()
        {
        }

        public virtual string GetToolTipText() => string.Empty;

        public virtual bool CanRebind(Element newElement) => newElement is Wire;

        protected virtual IEnumerable<IMessage> ConnectedTerminalErrorMessages => Enumerable.Empty<IMessage>();

        protected virtual WireRenderInfoEnumerable OuterWireRenderData => null;

        protected virtual BrokenAreaHint BrokenAreaRenderHint => default(BrokenAreaHint);

        public virtual void AddToSelection(ElementSelection selection)
        {
        }

        protected virtual bool IsPairBroken(AdjacentOrderedPair<WireJoint> pair) => false;

        public virtual void Render(System.Windows.Media.DrawingContext drawingContext)
        {
        }
    }

    /// A view model of a label on a diagram.
    public partial class DiagramLabelViewModel : VisualViewModel
    {
        public DiagramLabelViewModel(DiagramLabel label)
            : base(label)
        {
        }
    }

    /// A view model of the root diagram of a definition.
    public partial class RootDiagramViewModel : VisualViewModel
    {
        public RootDiagramViewModel(RootDiagram diagram)
            : base(diagram)
        {
        }
    }

    /// A comment placed on a wire.
    public partial class WireComment : Content
    {
        [NationalInstruments.SourceModel.Persistence.XmlParserFactoryMethod("WireComment", XmlNamespace)]
        public static WireComment Create(NationalInstruments.SourceModel.Persistence.IElementCreateInfo info)
        {
            var comment = new WireComment();
            comment.Initialize(info);
            return comment;
        }
    }

    /// The root container of a logging specification's designer (used as part metadata).
    public sealed partial class LoggingSpecDesignContainer
    {
    }

    /// A glyph drawn in nine-grid fashion (corners kept, middle stretched).
    public partial class NineGridData
    {
        public object VectorSource { get; set; }

        public ResourceUri ImageUri { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;

        public double Opacity { get; set; } = 1.0;

        /// The natural size of the image.
        public Size ImageSize { get; set; } = new Size(16, 16);

        /// Draws the glyph into the bounds (drawing is done by the host's renderer; nothing is drawn here).
        public virtual void Render(object visual, System.Windows.Media.DrawingContext drawingContext, SMRect bounds)
        {
        }
    }

    /// Glyph data of a view model's icon, loaded on demand.
    public abstract partial class ViewModelIconData : NineGridData
    {
        protected ViewModelIconData(ElementViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public ElementViewModel ViewModel { get; }

        protected abstract void LoadData();
    }

    /// Glyphs drawn together.
    public partial class RenderDataCollection : List<NineGridData>
    {
        public RenderDataCollection(params NineGridData[] data)
            : base((data ?? Array.Empty<NineGridData>()).Where(d => d != null))
        {
        }
    }

    /// Sizes of icons.
    public enum IconSize
    {
        Size16x16,
        Size24x24,
        Size32x32
    }

    /// Loads images into glyph data.
    public static partial class ZoomFidelity
    {
        public static void LoadDataImage(NineGridData data, ResourceUri imageUri, IconSize size)
        {
            if (data != null)
            {
                data.ImageUri = imageUri;
                data.VectorSource = imageUri;
            }
        }
    }

    /// A tool of a designer (selection, placement...).
    public partial interface IDesignerTool
    {
    }

    /// The view model of a designer tool.
    public partial interface IDesignerToolViewModel
    {
        IDesignerTool Tool { get; }
    }

    /// A designer tool: it handles the mouse over the designer with its cursor.
    public partial class DesignerTool : IDesignerTool
    {
        public DesignerTool(IDesignerToolViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IDesignerToolViewModel ViewModel { get; }

        public Cursor Cursor { get; set; }
    }

    /// The view model of a designer tool: it makes the tool once.
    public abstract partial class DesignerToolViewModel : IDesignerToolViewModel
    {
        private IDesignerTool _tool;

        public IDesignerTool Tool => _tool ?? (_tool = CreateTool());

        protected abstract IDesignerTool CreateTool();
    }

    /// Pans and zooms the designer.
    public partial class NavigateToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);

        /// Whether panning starts only with a modifier key held.
        public bool PanOnModifier { get; set; }
    }

    /// Places new content on the designer (also pastes).
    public partial class PlacementViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);

        /// Whether the current placement is a paste.
        public bool IsCopyPaste { get; set; }

        /// The placement tool of a designer (null when it has none).
        public static PlacementViewModel GetPlacementTool(DesignerEditControlViewModel designer) =>
            FindTool<PlacementViewModel>(DesignerEditControl.FindControl(designer)?.ActiveTool);

        internal static T FindTool<T>(IDesignerToolViewModel tool) where T : class, IDesignerToolViewModel =>
            tool as T ?? (tool as AutoToolViewModel)?.Tools.OfType<T>().FirstOrDefault();
    }

    /// Draws wires between terminals.
    public partial class WiringToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);
    }

    /// Edits text (labels, comments).
    public partial class TextToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);
    }

    /// Selects content.
    public partial class SelectionToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);

        /// The view of the tool (the selection layer).
        public PlatformVisual View { get; set; }

        /// The selection tool of the designer of a document editor (null when it has none).
        public static SelectionToolViewModel GetSelectionTool(DocumentEditControl editControl) =>
            PlacementViewModel.FindTool<SelectionToolViewModel>(DesignerEditControl.FindControl(editControl)?.ActiveTool);
    }

    /// Chooses among its tools by what is under the mouse.
    public partial class AutoToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);

        public AutoToolViewModel(IEnumerable<IDesignerToolViewModel> tools)
        {
            Tools = (tools ?? Enumerable.Empty<IDesignerToolViewModel>()).ToList();
        }

        public IReadOnlyList<IDesignerToolViewModel> Tools { get; }

        public bool UseCustomEventRouting { get; set; } = true;
    }

    /// The wiring tool of a diagram designer and its commands.
    public partial class WiringTool : DesignerTool
    {
        public WiringTool(IDesignerToolViewModel viewModel)
            : base(viewModel)
        {
        }

        /// Removes the broken wires of the diagram.
        public static readonly ICommandEx RemoveBrokenWiresCommand = new ShellRelayCommand { UniqueId = "NI.WiringTool:RemoveBrokenWires", LabelTitle = "Remove Broken Wires" };
    }

    /// The designer (diagram or panel editor) of a document.
    public partial class DesignerEditControl : Control
    {
        private static readonly Dictionary<ICompositionHost, DesignerEditControl> _active = new Dictionary<ICompositionHost, DesignerEditControl>();

        public DesignerEditControlViewModel ViewModel { get; set; } = new DesignerEditControlViewModel();

        public DesignerAdornerManager AdornerManager => ViewModel?.AdornerManager;

        /// The document editor that hosts this designer.
        public DocumentEditControl EditControl { get; set; }

        /// The tool the designer uses for the mouse.
        public IDesignerToolViewModel ActiveTool { get; set; }

        /// Scrolls the content to the middle of the view (the host's scroll viewer does it; nothing to do here).
        public void CenterContent()
        {
        }

        public static DesignerEditControl GetActiveDesignerControl(ICompositionHost host) =>
            host != null && _active.TryGetValue(host, out var designer) ? designer : null;

        public static DesignerEditControlViewModel GetActiveDesigner(ICompositionHost host) => GetActiveDesignerControl(host)?.ViewModel;

        internal static DesignerEditControl FindControl(DesignerEditControlViewModel viewModel) =>
            viewModel == null ? null : _active.Values.FirstOrDefault(d => ReferenceEquals(d.ViewModel, viewModel));

        internal static DesignerEditControl FindControl(DocumentEditControl editControl) =>
            editControl == null ? null : _active.Values.FirstOrDefault(d => ReferenceEquals(d.EditControl, editControl));
    }
}

namespace NationalInstruments.Design.RelayCommands
{
    // The plug-in imports this namespace but uses no type of it; the marker makes the namespace exist.
    internal static partial class RelayCommandsNamespace
    {
    }
}

namespace NationalInstruments.Design.ToolWindows
{
    // The plug-in imports this namespace but uses no type of it; the marker makes the namespace exist.
    internal static partial class ToolWindowsNamespace
    {
    }
}
