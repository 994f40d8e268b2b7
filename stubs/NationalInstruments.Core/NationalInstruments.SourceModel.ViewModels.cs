// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, view-model bases the plug-in derives from):
// written from the plug-in's callers; not NI code. These are plain classes: they keep their model and raise PropertyChanged;
// drawing is done by the host's views, which are not here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Shell;

namespace NationalInstruments.SourceModel
{
    /// <summary>Common part of the view models here: a model element and change notification.</summary>
    public abstract partial class ModelViewModelBase : INotifyPropertyChanged, IModelObserver
    {
        protected ModelViewModelBase(Element model)
        {
            Model = model;
            model?.AddObserver(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Element Model { get; private set; }

        public Element Element => Model;

        public object ParentViewModel { get; set; }

        public DocumentEditSite EditSite { get; set; }

        public void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            NotifyPropertyChanged(propertyName);
        }

        public virtual void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        public virtual void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        public virtual bool ModelDetached(Element modelElement) => true;

        public virtual void CreateCommandContent(ICommandPresentationContext context)
        {
        }
    }

    /// <summary>View model of a node terminal.</summary>
    public partial class NodeTerminalViewModel : ModelViewModelBase
    {
        public NodeTerminalViewModel(NodeTerminal terminal) : base(terminal)
        {
        }

        public Node Node => (Model as NodeTerminal)?.Node;

        public virtual Direction Direction => (Model as Terminal)?.Direction ?? Direction.Undefined;

        public virtual string ToolTip => (Model as NodeTerminal)?.Documentation?.Name ?? string.Empty;

        public virtual System.Windows.Media.Brush TextBrush => null;

        public virtual IEnumerable<NineGridData> Glyphs => Enumerable.Empty<NineGridData>();

        public virtual IEnumerable<ICommandEx> SwitchCommands => Enumerable.Empty<ICommandEx>();

        public bool HasMessages => Model?.HasMessages() ?? false;

        public virtual void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
        }
    }

    /// <summary>View model of a comment on a wire.</summary>
    public partial class WireCommentViewModel : ModelViewModelBase
    {
        public WireCommentViewModel(Element wireComment) : base(wireComment)
        {
        }

        /// <summary>Adds the header of the configuration pane; nothing to show here.</summary>
        protected void AddConfigurationPanelHeaderContent(ICommandPresentationContext context)
        {
        }
    }

    /// <summary>
    /// View model of a shown element (panel control, node): it follows its model, keeps child view models, glyphs and services.
    /// It derives from the designer's VisualViewModel (NationalInstruments.Design) as the plug-in's view models expect.
    /// </summary>
    public partial class ViewElementViewModel : VisualViewModel, INotifyPropertyChanged, IModelObserver
    {
        private readonly Dictionary<Element, object> _children = new Dictionary<Element, object>();
        private Element _model;

        public ViewElementViewModel(Element model) : base(model)
        {
            _model = model;
            model?.AddObserver(this);
        }

        public new Element Model => _model;

        public new ICompositionHost Host => _model?.Host;

        public new ITransactionManager TransactionManager => _model?.TransactionManager;

        public IList<object> DynamicGlyphs { get; } = new List<object>();

        public virtual ResizeDirections ResizeDirections => ResizeDirections.All;

        public new event PropertyChangedEventHandler PropertyChanged;

        public new void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public new virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            NotifyPropertyChanged(propertyName);
        }

        public new virtual void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        public new virtual void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        public new virtual bool ModelDetached(Element modelElement) => true;

        /// <summary>Points the view model at another model element.</summary>
        protected new virtual void Rebind(Element oldElement, Element newElement)
        {
            oldElement?.RemoveObserver(this);
            _model = newElement;
            newElement?.AddObserver(this);
        }

        public new virtual void CreateCommandContent(ICommandPresentationContext context)
        {
        }

        public new virtual object CreateView() => null;

        /// <summary>The child view model of a child element, made on demand.</summary>
        public virtual IElementViewModel FindOrCreateChildViewModelForElement(Element element)
        {
            if (element == null) return null;
            if (!_children.TryGetValue(element, out var vm))
            {
                vm = new ViewElementViewModel(element);
                _children[element] = vm;
            }
            return vm as IElementViewModel;
        }
    }

    /// <summary>View model of a node.</summary>
    public partial class NodeViewModel : ViewElementViewModel
    {
        public NodeViewModel(Element model) : base(model)
        {
        }

        public new Node Element => Model as Node;
    }

    /// <summary>Adorners of a designer, per owner.</summary>
    public partial class DesignerAdornerManager
    {
        private readonly List<Tuple<object, object>> _adorners = new List<Tuple<object, object>>();

        public void AddActiveAdorner(object owner, ContentAdorner adorner) => _adorners.Add(Tuple.Create(owner, (object)adorner));

        public void RemoveItemAdorners(object owner, object view) => _adorners.RemoveAll(t => t.Item1 == owner && Equals((t.Item2 as ContentAdorner)?.AdornedView, view));

        public IEnumerable<object> GetAdornersForVisual(object view) => _adorners.Where(t => Equals((t.Item2 as ContentAdorner)?.AdornedView, view)).Select(t => t.Item2).ToList();
    }

    /// <summary>View model of a designer: the view models of the elements it shows.</summary>
    public partial class DesignerEditControlViewModel
    {
        private readonly Dictionary<Element, object> _viewModels = new Dictionary<Element, object>();

        public DesignerAdornerManager AdornerManager { get; } = new DesignerAdornerManager();

        public IEnumerable<IElementViewModel> ViewModels => _viewModels.Values.OfType<IElementViewModel>().ToList();

        public void AddViewModel(Element model, object viewModel) => _viewModels[model] = viewModel;

        public IElementViewModel TryGetViewModelForModel(Element model) => model != null && _viewModels.TryGetValue(model, out var vm) ? vm as IElementViewModel : null;
    }

    /// <summary>Shows some content (a visual) over an element of a view (a WPF adorner, as the editor's adorner layer takes it).</summary>
    public partial class ContentAdorner : System.Windows.Documents.Adorner
    {
        public ContentAdorner(object adornedElement, object child)
            : base(ToUIElement(adornedElement))
        {
            AdornedView = adornedElement;
            Child = PlatformVisual.CastToVisual(child);
        }

        /// <summary>The element (or platform visual) given as adorned.</summary>
        public object AdornedView { get; }

        public PlatformVisual Child { get; }

        public SMPoint Position { get; set; }

        public bool SizeToAdornedElement { get; set; }

        /// <summary>A WPF element, or a platform visual that converts to one (implicit/explicit operator or AsType&lt;T&gt;()).</summary>
        private static System.Windows.UIElement ToUIElement(object visual)
        {
            if (visual is System.Windows.UIElement element) return element;
            if (visual == null) return null;
            var type = visual.GetType();
            var op = type.GetMethods().FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && typeof(System.Windows.UIElement).IsAssignableFrom(m.ReturnType));
            if (op != null) return op.Invoke(null, new[] { visual }) as System.Windows.UIElement;
            var asType = type.GetMethods().FirstOrDefault(m => m.Name == "AsType" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
            return asType?.MakeGenericMethod(typeof(System.Windows.UIElement)).Invoke(visual, null) as System.Windows.UIElement;
        }
    }

    /// <summary>A mouse position, read relative to a visual when asked.</summary>
    public partial struct UIPosition
    {
        private readonly object _source;
        private readonly object _eventArgs;

        public UIPosition(object source, object eventArgs)
        {
            _source = source;
            _eventArgs = eventArgs;
        }

        /// <summary>The position relative to a visual (through the event's GetPosition when it has one).</summary>
        public SMPoint GetPosition(object relativeTo)
        {
            var method = _eventArgs?.GetType().GetMethods().FirstOrDefault(m => m.Name == "GetPosition" && m.GetParameters().Length == 1);
            var point = method?.Invoke(_eventArgs, new[] { relativeTo ?? _source });
            if (point == null) return default(SMPoint);
            var x = Convert.ToSingle(point.GetType().GetProperty("X")?.GetValue(point) ?? 0);
            var y = Convert.ToSingle(point.GetType().GetProperty("Y")?.GetValue(point) ?? 0);
            return new SMPoint(x, y);
        }
    }

    /// <summary>How a wire is drawn: a brush and a thickness per layer.</summary>
    public partial class WireRenderInfoEnumerable : IEnumerable<Tuple<object, double>>
    {
        private readonly List<Tuple<object, double>> _layers = new List<Tuple<object, double>>();

        public static WireRenderInfoEnumerable FromBrush(object brush, double thickness)
        {
            var r = new WireRenderInfoEnumerable();
            r._layers.Add(Tuple.Create(brush, thickness));
            return r;
        }

        public IEnumerator<Tuple<object, double>> GetEnumerator() => _layers.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>View model of a plot of a chart.</summary>
    public partial class HmiGraphPlotViewModel : ModelViewModelBase
    {
        public HmiGraphPlotViewModel(Element model) : base(model)
        {
        }
    }

    /// <summary>View model of a chart: command content and plot information hooks.</summary>
    public partial class HmiChartViewModel : NationalInstruments.Hmi.Core.Controls.ViewModels.HmiGraphViewModel
    {
        public HmiChartViewModel(Element model) : base(model)
        {
        }

        protected virtual void InitializeDataStrategy()
        {
        }

        public virtual bool CanAddChildren(IEnumerable<ReparentingInformation> infos) => false;

        public virtual void AddChildren(IEnumerable<ReparentingInformation> infos)
        {
        }

        public virtual IEnumerable<ShellCommandInstance> CreateContextMenuCommands() => Enumerable.Empty<ShellCommandInstance>();

        public virtual IEnumerable<string> FilterContextMenuCommands() => Enumerable.Empty<string>();

        protected virtual IList<string> BuildPlotInfo(HmiGraphPlotViewModel nearestPlotViewModel) => new List<string>();

        protected virtual void HistoryGroupContentHelper(ICommandPresentationContext context)
        {
        }

        public virtual void GraphPartsCommandContentHelper(ICommandPresentationContext context)
        {
        }

        protected virtual MappingControlOptions MappingControlOptions => default(MappingControlOptions);
    }
}
