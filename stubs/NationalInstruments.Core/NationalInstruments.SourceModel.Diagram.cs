// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, diagrams): written from the plug-in's callers; not NI code.
// Content with bounds, nodes with terminals, vertical grow nodes (list-view nodes whose terminals stack in chunks), diagrams,
// definitions, labels, and wires that connect node terminals through wire terminals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.DataBinding;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>How a node shows its terminals.</summary>
    public enum ViewElementTemplate
    {
        Icon,
        ListView,
    }

    public enum WireConnectivity
    {
        None,
        PointToPoint,
        Branched,
    }

    public enum WireJointPurpose
    {
        None,
        TerminalToWire,
        Branch,
        Bend,
    }

    public enum WireDanglingEndHandling
    {
        Keep,
        Delete,
    }

    public enum ElementState
    {
        Alive,
        Placed,
        Deleted,
    }

    /// <summary>A diagram coordinate.</summary>
    public partial struct DiagramPoint
    {
        public DiagramPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    /// <summary>An element with an identifier and bounds on a diagram.</summary>
    public partial class Content : Element
    {
        private ContentId _identifier;
        private bool _hasIdentifier;

        public ContentId Identifier
        {
            get
            {
                if (!_hasIdentifier)
                {
                    _identifier = ContentIds.NewId();
                    _hasIdentifier = true;
                }
                return _identifier;
            }
            set
            {
                var old = _identifier;
                _identifier = value;
                _hasIdentifier = true;
                if (!Equals(old, value)) OnIdentifierChanged(old);
            }
        }

        internal bool HasIdentifier => _hasIdentifier || UsesUniqueIdentifierInternal;

        protected virtual void OnIdentifierChanged(ContentId oldIdentifier)
        {
        }

        public SMRect Bounds
        {
            get => new SMRect(Left, Top, Width, Height);
            set
            {
                Left = (float)value.Left;
                Top = (float)value.Top;
                Width = (float)value.Width;
                Height = (float)value.Height;
            }
        }

        /// <summary>The owner, when it is content (nodes of diagrams, terminals of nodes, wrappers of terminals).</summary>
        public new Content Owner => base.Owner as Content;

        public virtual SMSize MaximumSize => new SMSize(float.MaxValue, float.MaxValue);

        /// <summary>The diagram that directly or indirectly owns this content.</summary>
        public Diagram OwningDiagram
        {
            get
            {
                for (var e = base.Owner; e != null; e = e.Owner)
                {
                    if (e is Diagram d) return d;
                }
                return null;
            }
        }

        public static readonly PropertySymbol LeftPropertySymbol = ExposeStaticProperty<Content>("Left", c => c.Left, (c, v) => c.Left = Convert.ToSingle(v), PropertySerializers.SingleSerializer, 0f);
        public static readonly PropertySymbol TopPropertySymbol = ExposeStaticProperty<Content>("Top", c => c.Top, (c, v) => c.Top = Convert.ToSingle(v), PropertySerializers.SingleSerializer, 0f);
        public static readonly PropertySymbol WidthPropertySymbol = ExposeStaticProperty<Content>("Width", c => c.Width, (c, v) => c.Width = Convert.ToSingle(v), PropertySerializers.SingleSerializer, 0f);
        public static readonly PropertySymbol HeightPropertySymbol = ExposeStaticProperty<Content>("Height", c => c.Height, (c, v) => c.Height = Convert.ToSingle(v), PropertySerializers.SingleSerializer, 0f);
    }

    /// <summary>Makes content identifiers.</summary>
    public static partial class ContentIds
    {
        private static int _next;

        public static ContentId NewId()
        {
            var text = System.Threading.Interlocked.Increment(ref _next).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return ContentId.TryParse(text, out var id) ? id : default(ContentId);
        }
    }

    /// <summary>Something wires can connect to (a node).</summary>
    public abstract partial class Wireable : Content
    {
        /// <summary>The terminals of the node, in order.</summary>
        public IEnumerable<Terminal> Terminals => ComponentStore.OfType<Terminal>().ToList();

        public IEnumerable<WireableTerminal> WireableTerminals => Terminals.OfType<WireableTerminal>();

        public IEnumerable<Terminal> VisibleTerminals => Terminals.Where(t => t.Visible);

        public IEnumerable<Terminal> InputTerminals => Terminals.Where(t => t.IsInput());

        public IEnumerable<Terminal> OutputTerminals => Terminals.Where(t => t.IsOutput());

        public IEnumerable<Wire> GetConnectedWires() => WireableTerminals.Select(t => t.ConnectedWire).Where(w => w != null).Distinct();
    }

    /// <summary>A node of a diagram; it has a label and terminals.</summary>
    public partial class Node : Wireable
    {
        private DiagramLabel _label;

        public DiagramLabel Label
        {
            get
            {
                if (_label == null)
                {
                    _label = ComponentStore.OfType<DiagramLabel>().FirstOrDefault();
                }
                return _label;
            }
        }

        /// <summary>Creates the label of the node (when the node is created, not when it is parsed).</summary>
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);
            if (info == null || !info.ForParse)
            {
                EnsureLabel();
            }
        }

        private void EnsureLabel()
        {
            if (Label != null) return;
            var label = DiagramLabel.Create(ElementCreateInfo.ForNew);
            label.AttachedTo = this;
            AddComponent(label);
            _label = label;
            InitializeLabel(label);
        }

        public virtual void InitializeLabel(DiagramLabel label)
        {
            label.IsReadOnly = true;
        }

        protected override void AddParsedComponent(Element component)
        {
            base.AddParsedComponent(component);
            if (component is DiagramLabel l)
            {
                l.AttachedTo = this;
                _label = l;
            }
        }

        /// <summary>Makes a terminal of the node's own type; nodes with terminals override it.</summary>
        public virtual Terminal CreateTerminal(string identifier) => new NodeTerminal(Direction.Input, null, identifier);

        /// <summary>Creates a terminal and adds it to the node.</summary>
        public Terminal AddTerminal(string identifier)
        {
            var terminal = CreateTerminal(identifier);
            AddComponent(terminal);
            return terminal;
        }

        public virtual bool RemoveWireableTerminal(WireableTerminal terminal)
        {
            terminal.ConnectedWireTerminal?.Delete();
            return RemoveComponent(terminal);
        }

        public virtual WireableTerminal GetTerminalToWire(DiagramPoint currentPoint) => WireableTerminals.GetClosestWireableTerminal(currentPoint);

        public virtual bool SupportsDeleteAndRewire => true;

        public virtual bool CanHideTerminals => true;

        public virtual string SpecificKind => GetType().Name;

        public string DomainName => GetType().Namespace;

        public ViewElementTemplate Template { get; set; } = ViewElementTemplate.Icon;

        private IDocumentation _documentation;

        /// <summary>The documentation (name, description) of the node.</summary>
        public IDocumentation Documentation => _documentation ?? (_documentation = CreateDocumentation());

        protected virtual IDocumentation CreateDocumentation()
        {
            return new Documentation { Name = GetType().Name, InstanceName = Label?.Text ?? GetType().Name, Description = string.Empty };
        }

        public virtual IDocumentation CreateDocumentationForTerminal(Terminal terminal)
        {
            return new Documentation { Name = terminal?.Identifier, InstanceName = terminal?.Identifier, Description = string.Empty };
        }

        public virtual void EnsureView(EnsureViewHints hints)
        {
        }
    }

    /// <summary>
    /// A node whose terminals are laid out in vertical chunks (a list view): its height follows the number of chunks.
    /// </summary>
    public abstract partial class VerticalGrowNode : Node
    {
        private int _verticalChunkCount;

        public int VerticalChunkCount
        {
            get => _verticalChunkCount;
            set
            {
                value = Math.Max(MinimumVerticalChunkCount, Math.Min(value, MaximumVerticalChunkCount));
                if (_verticalChunkCount == value) return;
                var old = _verticalChunkCount;
                TransactionRecruiter.EnlistPropertyItem(this, nameof(VerticalChunkCount), old, value, (v, r) => _verticalChunkCount = v, TransactionHints.Visual);
                _verticalChunkCount = value;
                NotifyPropertyChanged(nameof(VerticalChunkCount));
            }
        }

        /// <summary>Sets the chunk count and makes the node as tall as needed.</summary>
        public void SetVerticalChunkCount(int count)
        {
            // The chunks added get their terminals (a node that adds its own terminal grows the count itself).
            for (int i = VerticalChunkCount; i < Math.Max(MinimumVerticalChunkCount, Math.Min(count, MaximumVerticalChunkCount)); i++)
            {
                foreach (var terminal in CreateTerminalsForVerticalChunk(i).Where(t => t.Owner == null)) AddComponent(terminal);
            }
            VerticalChunkCount = count;
            RecalculateNodeHeight();
        }

        public void RecalculateNodeHeight()
        {
            Height = NodeHeightForVerticalChunkCount(VerticalChunkCount);
        }

        public virtual float TopMargin => 0f;

        public virtual float BottomMargin => 0f;

        public virtual float TerminalHeight => 10f;

        public virtual float TerminalHotspotVerticalOffset => TerminalHeight / 2;

        public virtual float ListViewHeaderHeight => 0f;

        public virtual float ListViewFooterHeight => 0f;

        public virtual int FixedTerminalCount => 0;

        public virtual int MinimumVerticalChunkCount => 0;

        public virtual int MaximumVerticalChunkCount => int.MaxValue;

        public virtual float GetVerticalChunkHeight(int chunkIndex) => TerminalHeight * GetNumberOfTerminalsInVerticalChunk(chunkIndex);

        public virtual int GetNumberOfTerminalsInVerticalChunk(int chunkIndex) => 1;

        public virtual float OffsetForVerticalChunk(int chunkIndex = 0)
        {
            float offset = TopMargin;
            for (int i = 0; i < chunkIndex; i++) offset += GetVerticalChunkHeight(i);
            return offset;
        }

        public virtual float NodeHeightForVerticalChunkCount(int chunkCount)
        {
            float height = TopMargin + BottomMargin;
            for (int i = 0; i < chunkCount; i++) height += GetVerticalChunkHeight(i);
            return height;
        }

        /// <summary>Creates the terminals of one more chunk (the caller adds them).</summary>
        public virtual IList<WireableTerminal> CreateTerminalsForVerticalChunk(int chunkIndex) => new List<WireableTerminal>();

        /// <summary>Puts the output terminals of a list view at the right edge.</summary>
        public void ArrangeListViewOutputs()
        {
            foreach (var t in Terminals.OfType<NodeTerminal>().Where(t => t.IsOutput()))
            {
                t.SetHotspotX(Width);
            }
        }
    }

    /// <summary>Extensions of vertical grow nodes.</summary>
    public static partial class VerticalGrowNodeExtensions
    {
        public static float GetFixedSizeVerticalChunkHeight(this VerticalGrowNode node) => node.GetVerticalChunkHeight(0);
    }

    /// <summary>Where terminals of a list-view node sit: one slot per terminal below the header.</summary>
    public sealed partial class ListViewTerminalCollection
    {
        private readonly VerticalGrowNode _node;

        private ListViewTerminalCollection(VerticalGrowNode node)
        {
            _node = node;
        }

        public static ListViewTerminalCollection Create(VerticalGrowNode node) => new ListViewTerminalCollection(node);

        public IEnumerable<ListViewTerminalSlot> Slots => _node.Terminals.OfType<NodeTerminal>().OrderBy(t => t.Hotspot.Y).Select(t => new ListViewTerminalSlot(ListViewTerminal.Create(this, t))).ToList();

        public float MinListViewHeight => _node.TopMargin + _node.BottomMargin + _node.TerminalHeight * _node.Terminals.OfType<NodeTerminal>().Count();

        public float ChangeHeight(float height) => Math.Max(height, MinListViewHeight);

        public void RemoveFromListView(ListViewTerminal terminal)
        {
            float y = terminal.ListViewYHotspot;
            foreach (var t in _node.Terminals.OfType<NodeTerminal>().Where(t => t != terminal.Terminal && t.Hotspot.Y > y))
            {
                t.SetHotspotY((float)t.Hotspot.Y - _node.TerminalHeight);
            }
        }

        public void InsertIntoListView(ListViewTerminal terminal, SMPoint hotspot, bool keepVisiblePosition)
        {
            float y = (float)hotspot.Y;
            foreach (var t in _node.Terminals.OfType<NodeTerminal>().Where(t => t != terminal.Terminal && t.Hotspot.Y >= y))
            {
                t.SetHotspotY((float)t.Hotspot.Y + _node.TerminalHeight);
            }
            terminal.Terminal.SetHotspot(new SMPoint((float)hotspot.X, y));
        }

        public void AddToEndOfVisibleArea(ListViewTerminal terminal, double hotspotX)
        {
            var others = _node.Terminals.OfType<NodeTerminal>().Where(t => t != terminal.Terminal).ToList();
            float y = others.Count == 0 ? _node.TopMargin + _node.TerminalHotspotVerticalOffset : (float)others.Max(t => (float)t.Hotspot.Y) + _node.TerminalHeight;
            terminal.Terminal.SetHotspot(new SMPoint((float)hotspotX, y));
        }
    }

    /// <summary>A terminal seen in its list-view slot.</summary>
    public sealed partial class ListViewTerminal
    {
        private ListViewTerminal(ListViewTerminalCollection collection, NodeTerminal terminal)
        {
            Collection = collection;
            Terminal = terminal;
        }

        public static ListViewTerminal Create(ListViewTerminalCollection collection, NodeTerminal terminal) => new ListViewTerminal(collection, terminal);

        public ListViewTerminalCollection Collection { get; }

        public NodeTerminal Terminal { get; }

        public float ListViewYHotspot => (float)Terminal.Hotspot.Y;

        public string Name => Terminal.Documentation?.Name ?? Terminal.Identifier;
    }

    /// <summary>One slot of a list view: the terminal shown there and its vertical hotspot.</summary>
    public sealed partial class ListViewTerminalSlot
    {
        public ListViewTerminalSlot(ListViewTerminal terminal)
        {
            Item1 = terminal;
        }

        public ListViewTerminal Item1 { get; }

        public float ListViewYHotspot => Item1.ListViewYHotspot;
    }

    /// <summary>Standard terminal hotspot offsets.</summary>
    public static partial class TerminalHotspots
    {
        public const float LargeTerminalHotspotOffset = 7f;
    }

    /// <summary>A diagram: nodes, wires and other content.</summary>
    public partial class Diagram : Content
    {
        public IEnumerable<Node> Nodes => ComponentStore.OfType<Node>().ToList();

        public IEnumerable<Wire> Wires => ComponentStore.OfType<Wire>().ToList();

        public void AddContent(Content content) => AddComponent(content);

        public RootDiagram FindRootDiagram()
        {
            for (Element e = this; e != null; e = e.Owner)
            {
                if (e is RootDiagram r) return r;
            }
            return null;
        }

        /// <summary>Creates a wire from a source terminal to a sink terminal (or adds the sink to the source's wire).</summary>
        public WireBetweenResult WireBetween(WireableTerminal source, WireableTerminal sink) => new WireBetweenResult(WireBetweenCore(source, sink));

        private Wire WireBetweenCore(WireableTerminal source, WireableTerminal sink)
        {
            if (source == null || sink == null) return null;
            var wire = source.ConnectedWire;
            if (wire == null)
            {
                wire = Wire.Create(ElementCreateInfo.ForNew);
                AddComponent(wire);
                wire.AddWireTerminal(source, true);
            }
            if (sink.ConnectedWire != null && sink.ConnectedWire != wire)
            {
                sink.ConnectedWireTerminal.Delete();
            }
            if (sink.ConnectedWire != wire)
            {
                wire.AddWireTerminal(sink, false);
            }
            return wire;
        }

        public void RemoveWire(Wire wire) => wire?.DeleteWire();
    }

    /// <summary>The outcome of wiring two terminals.</summary>
    public partial class WireBetweenResult
    {
        public WireBetweenResult(Wire wire)
        {
            SingleResults = wire == null ? new List<WiringResult>() : new List<WiringResult> { new WiringResult(true, wire) };
        }

        public IEnumerable<WiringResult> SingleResults { get; }
    }

    /// <summary>The top diagram of a definition.</summary>
    public partial class RootDiagram : Diagram
    {
        [XmlParserFactoryMethod("RootDiagram", XmlNamespace)]
        public static RootDiagram Create(IElementCreateInfo info)
        {
            var d = new RootDiagram();
            d.Initialize(info);
            return d;
        }
    }

    /// <summary>A top-level model (a document's content): it owns a root diagram and the batch rules of its transactions.</summary>
    public partial class Definition : Content
    {
        public virtual BindingKeyword ModelDefinitionType => default(BindingKeyword);

        public virtual bool CreateDefaultParentNamespace => false;

        /// <summary>The rules run when a transaction on this definition commits.</summary>
        protected virtual void CreateBatchRules(ICollection<ModelBatchRule> rules)
        {
        }

        internal void CreateBatchRulesInternal(ICollection<ModelBatchRule> rules) => CreateBatchRules(rules);

        public IDisposable AcquireReadLock() => AcquireModelReadLock();

        /// <summary>How wires of this definition are routed and cleaned up.</summary>
        protected virtual Lazy<IWiringBehavior> DefaultWiringBehavior => new Lazy<IWiringBehavior>(() => NationalInstruments.SourceModel.DefaultWiringBehavior.Instance);

        private Lazy<IWiringBehavior> _wiringBehavior;

        public IWiringBehavior WiringBehavior => (_wiringBehavior ?? (_wiringBehavior = DefaultWiringBehavior)).Value;

        /// <summary>The envoy that refers to this definition (set by the envoy that loads it).</summary>
        public Envoy ReferencingEnvoy { get; set; }
    }

    /// <summary>The text label of a node.</summary>
    public partial class DiagramLabel : Content
    {
        private string _text = string.Empty;

        [XmlParserFactoryMethod("DiagramLabel", XmlNamespace)]
        public static DiagramLabel Create(IElementCreateInfo info)
        {
            var l = new DiagramLabel();
            l.Initialize(info);
            return l;
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                var old = _text;
                TransactionRecruiter.EnlistPropertyItem(this, nameof(Text), old, value, (v, r) => _text = v, TransactionHints.Semantic);
                _text = value;
                NotifyPropertyChanged(nameof(Text));
            }
        }

        public bool IsReadOnly { get; set; }

        public Content AttachedTo { get; set; }

        public static readonly PropertySymbol TextPropertySymbol = ExposeStaticProperty<DiagramLabel>("Text", l => l.Text, (l, v) => l.Text = (string)v, PropertySerializers.StringSerializer, string.Empty);
    }

    /// <summary>A connection point of a node or a wire.</summary>
    public abstract partial class Terminal : Content
    {
        private Direction _direction;
        private string _identifier;

        protected Terminal()
        {
        }

        protected Terminal(Direction direction, string identifier)
        {
            _direction = direction;
            _identifier = identifier;
        }

        public string Identifier => _identifier;

        public virtual Direction Direction
        {
            get => _direction;
            set
            {
                if (_direction == value) return;
                var old = _direction;
                TransactionRecruiter.EnlistPropertyItem(this, nameof(Direction), old, value, (v, r) => _direction = v, TransactionHints.Semantic);
                _direction = value;
                NotifyPropertyChanged(nameof(Direction));
            }
        }

        public virtual string Description => string.Empty;

        public bool Visible { get; set; } = true;

        /// <summary>The terminal at the other side of the connection (node terminal for a wire terminal and back).</summary>
        public abstract Terminal ConnectedTerminal { get; }

        public bool Connected => ConnectedTerminal != null;

        /// <summary>The diagram the terminal's node is on.</summary>
        public Diagram Diagram => OwningDiagram;

        public static readonly PropertySymbol DirectionPropertySymbol = ExposeStaticProperty<Terminal>("Direction", t => t.Direction, (t, v) => t.Direction = (Direction)v, PropertySerializers.CreateEnumSerializer<Direction>(), Direction.Undefined);
    }

    /// <summary>Direction helpers of terminals.</summary>
    public static partial class TerminalExtensions
    {
        public static bool IsInput(this Terminal terminal) => terminal != null && (terminal.Direction == Direction.Input || terminal.Direction == Direction.InputOutput);

        public static bool IsOutput(this Terminal terminal) => terminal != null && (terminal.Direction == Direction.Output || terminal.Direction == Direction.InputOutput);

        public static WireableTerminal GetClosestWireableTerminal(this IEnumerable<Terminal> terminals, DiagramPoint point)
        {
            return terminals.OfType<NodeTerminal>()
                .OrderBy(t =>
                {
                    var owner = t.Owner as Content;
                    double dx = (owner?.Left ?? 0) + (float)t.Hotspot.X - point.X;
                    double dy = (owner?.Top ?? 0) + (float)t.Hotspot.Y - point.Y;
                    return dx * dx + dy * dy;
                })
                .FirstOrDefault();
        }
    }

    /// <summary>A terminal that a wire can connect to.</summary>
    public abstract partial class WireableTerminal : Terminal
    {
        private SMPoint _hotspot;

        protected WireableTerminal()
        {
        }

        protected WireableTerminal(Direction direction, string identifier) : base(direction, identifier)
        {
        }

        /// <summary>The position of the connection point, relative to the owner.</summary>
        public SMPoint Hotspot => _hotspot;

        public void SetHotspot(SMPoint hotspot)
        {
            if (_hotspot.X == hotspot.X && _hotspot.Y == hotspot.Y) return;
            var old = _hotspot;
            TransactionRecruiter.EnlistPropertyItem(this, nameof(Hotspot), old, hotspot, (v, r) => _hotspot = v, TransactionHints.Visual);
            _hotspot = hotspot;
            NotifyPropertyChanged(nameof(Hotspot));
        }

        public void SetHotspotX(float x) => SetHotspot(new SMPoint(x, (float)_hotspot.Y));

        public static readonly PropertySymbol HotspotPropertySymbol = ExposeStaticProperty<WireableTerminal>("Hotspot", t => t.Hotspot, (t, v) => t.SetHotspot((SMPoint)v),
            new PropertySerializer("SMPoint",
                v => ((float)((SMPoint)v).X).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "," + ((float)((SMPoint)v).Y).ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                t =>
                {
                    var parts = t.Split(',');
                    return new SMPoint(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                }),
            default(SMPoint));

        public void SetHotspotY(float y) => SetHotspot(new SMPoint((float)_hotspot.X, y));

        public WireTerminal ConnectedWireTerminal { get; internal set; }

        public Wire ConnectedWire => ConnectedWireTerminal?.Wire;

        public override Terminal ConnectedTerminal => ConnectedWireTerminal;

        /// <summary>The node the terminal belongs to.</summary>
        public Wireable Wireable => Owner as Wireable;

        internal void SetConnectedWireTerminal(WireTerminal wireTerminal)
        {
            var old = ConnectedWireTerminal;
            if (old == wireTerminal) return;
            TransactionRecruiter.EnlistPropertyItem(this, "ConnectedTerminal", old, wireTerminal, (v, r) => ConnectedWireTerminal = v, TransactionHints.Semantic);
            ConnectedWireTerminal = wireTerminal;
            NotifyPropertyChanged(nameof(ConnectedTerminal));
        }
    }

    /// <summary>A terminal of a node.</summary>
    public partial class NodeTerminal : WireableTerminal
    {
        private NIType _dataType;

        protected NodeTerminal()
        {
        }

        public NodeTerminal(Direction direction, NIType dataType, string identifier) : base(direction, identifier)
        {
            _dataType = dataType;
        }

        [XmlParserFactoryMethod("NodeTerminal", XmlNamespace)]
        public static NodeTerminal Create(IElementCreateInfo info)
        {
            var t = new NodeTerminal();
            t.Initialize(info);
            return t;
        }

        public Node Node => Owner as Node;

        public NIType DataType
        {
            get => _dataType;
            set
            {
                if (Equals(_dataType, value)) return;
                var old = _dataType;
                TransactionRecruiter.EnlistPropertyItem(this, nameof(DataType), old, value, (v, r) => _dataType = v, TransactionHints.Semantic);
                _dataType = value;
                NotifyPropertyChanged(nameof(DataType));
            }
        }

        /// <summary>The data type of the terminal (not serialized here).</summary>
        public static readonly PropertySymbol DataTypeProperty = PropertyRegistry.CreateSymbol("DataType", typeof(NodeTerminal), typeof(NIType), null);

        /// <summary>The terminal this one is matched with (e.g. an output paired with an input); none by default.</summary>
        public virtual NodeTerminal MatchedTerminal => null;

        public IDocumentation Documentation => Node?.CreateDocumentationForTerminal(this) ?? new Documentation { Name = Identifier, InstanceName = Identifier };

        /// <summary>Starts drawing a wire from this terminal.</summary>
        public virtual WiringContext CreateWiringContext(IWiringBehavior wiringBehavior, WiringScope scope, WireDanglingEndHandling danglingEndHandling)
        {
            return new WiringContext(this, scope);
        }

        /// <summary>Ends drawing a wire at this terminal: the start terminal and this one are wired on the owning diagram.</summary>
        public virtual WiringResult EndWiring(WiringContext context, WireRouteHint userHint)
        {
            var start = context?.StartTerminal as WireableTerminal;
            if (start == null || start == this) return WiringResult.Failed;
            var diagram = Node?.OwningDiagram ?? (start.Owner as Node)?.OwningDiagram;
            if (diagram == null) return WiringResult.Failed;
            var source = start.IsOutput() && !this.IsOutput() ? start : (this.IsOutput() && !start.IsOutput() ? this : start);
            var sink = source == start ? this : start;
            var wire = diagram.WireBetween(source, sink).SingleResults.FirstOrDefault()?.Wire;
            context.CurrentWire = wire;
            return wire != null ? new WiringResult(true, wire) : WiringResult.Failed;
        }

        public NodeTerminal GetImmediateSourceTerminal()
        {
            return ConnectedWire?.SourceTerminal?.ConnectedWireableTerminal as NodeTerminal;
        }
    }

    /// <summary>A hint on how to route a wire.</summary>
    public partial class WireRouteHint
    {
    }

    /// <summary>How wires are created and cleaned up.</summary>
    public partial interface IWiringBehavior
    {
        void CleanUpWire(Wire wire);
    }

    /// <summary>The default wiring behaviour: nothing to route, so cleaning up does nothing.</summary>
    public partial class DefaultWiringBehavior : IWiringBehavior
    {
        public static readonly DefaultWiringBehavior Instance = new DefaultWiringBehavior();

        public void CleanUpWire(Wire wire)
        {
        }
    }

    /// <summary>The end of a wire; it connects to a node terminal.</summary>
    public partial class WireTerminal : Terminal
    {
        private WireableTerminal _connected;

        public WireTerminal()
        {
        }

        public WireTerminal(Direction direction) : base(direction, null)
        {
        }

        [XmlParserFactoryMethod("WireTerminal", XmlNamespace)]
        public static WireTerminal Create(IElementCreateInfo info)
        {
            var t = new WireTerminal();
            t.Initialize(info);
            return t;
        }

        /// <summary>The node terminal the wire end is connected to (written as its identifier).</summary>
        public static readonly PropertySymbol ConnectedTerminalPropertySymbol = ExposeStaticProperty<WireTerminal>("Terminal", t => t.ConnectedWireableTerminal, (t, v) => t.Connect(v as WireableTerminal),
            PropertySerializers.NonObservingIdentifierReferenceSerializer, null);

        public Wire Wire => Owner as Wire;

        public WireableTerminal ConnectedWireableTerminal => _connected;

        public override Terminal ConnectedTerminal => _connected;

        public WireJoint Joint { get; internal set; }

        internal void Connect(WireableTerminal terminal)
        {
            var old = _connected;
            if (old == terminal) return;
            TransactionRecruiter.EnlistPropertyItem(this, "ConnectedTerminal", old, terminal, (v, r) => _connected = v, TransactionHints.Semantic);
            _connected = terminal;
            old?.SetConnectedWireTerminal(null);
            terminal?.SetConnectedWireTerminal(this);
            Wire?.RebuildJoints();
        }

        protected override void OnDeleting()
        {
            Connect(null);
            base.OnDeleting();
        }
    }

    /// <summary>A point of a wire's route: a terminal end, a branch or a bend.</summary>
    public partial class WireJoint
    {
        private readonly List<WireJoint> _adjacent = new List<WireJoint>();

        public WireJoint(WireTerminal terminal, WireJointPurpose purpose)
        {
            Terminal = terminal;
            Purpose = purpose;
        }

        public WireTerminal Terminal { get; }

        public WireJointPurpose Purpose { get; internal set; }

        public bool Terminating => Terminal != null;

        public IEnumerable<WireJoint> AdjacentJoints => _adjacent;

        public WireJoint AdjacentJointItem0 => _adjacent.FirstOrDefault();

        internal void Link(WireJoint other)
        {
            if (!_adjacent.Contains(other)) _adjacent.Add(other);
            if (!other._adjacent.Contains(this)) other._adjacent.Add(this);
        }
    }

    /// <summary>A segment of a wire between two joints.</summary>
    public partial struct WireSegment
    {
        public WireSegment(WireJoint joint0, WireJoint joint1)
        {
            Joint0 = joint0;
            Joint1 = joint1;
        }

        public WireJoint Joint0 { get; }

        public WireJoint Joint1 { get; }
    }

    /// <summary>Two neighbours in a walk (previous may be null for the first).</summary>
    public partial struct AdjacentOrderedPair<T>
    {
        public AdjacentOrderedPair(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }

        public T Current { get; }
    }

    /// <summary>
    /// A wire: one source wire terminal (connected to an output) and sink wire terminals (connected to inputs), joined at a
    /// branch joint when there is more than one sink.
    /// </summary>
    public partial class Wire : Content
    {
        private WireJoint _hub;

        [XmlParserFactoryMethod("Wire", XmlNamespace)]
        public static Wire Create(IElementCreateInfo info)
        {
            var w = new Wire();
            w.Initialize(info);
            return w;
        }

        public IEnumerable<WireTerminal> WireTerminals => ComponentStore.OfType<WireTerminal>().ToList();

        /// <summary>Wire terminals through which data enters the wire (connected to a source).</summary>
        public IEnumerable<WireTerminal> InputTerminals => WireTerminals.Where(t => t.Direction == Direction.Input).ToList();

        /// <summary>Wire terminals through which data leaves the wire (connected to sinks).</summary>
        public IEnumerable<WireTerminal> OutputTerminals => WireTerminals.Where(t => t.Direction == Direction.Output).ToList();

        public WireTerminal SourceTerminal => InputTerminals.FirstOrDefault();

        public IEnumerable<WireableTerminal> ConnectedWireableTerminals => WireTerminals.Select(t => t.ConnectedWireableTerminal).Where(t => t != null).ToList();

        public IEnumerable<Wireable> ConnectedWireables => ConnectedWireableTerminals.Select(t => t.Wireable).Where(w => w != null).Distinct().ToList();

        public WireConnectivity Connectivity
        {
            get
            {
                int sources = InputTerminals.Count(), sinks = OutputTerminals.Count();
                if (sources == 0 || sinks == 0) return WireConnectivity.None;
                return sources == 1 && sinks == 1 ? WireConnectivity.PointToPoint : WireConnectivity.Branched;
            }
        }

        /// <summary>Connects the wire to a node terminal through a new wire terminal.</summary>
        public WireTerminal AddWireTerminal(WireableTerminal terminal, bool isSource)
        {
            var wt = new WireTerminal(isSource ? Direction.Input : Direction.Output);
            AddComponent(wt);
            wt.Connect(terminal);
            return wt;
        }

        public void RemoveWireTerminal(WireTerminal wireTerminal)
        {
            if (wireTerminal == null) return;
            wireTerminal.Connect(null);
            RemoveComponent(wireTerminal);
            if (!WireTerminals.Any()) DeleteWire();
        }

        /// <summary>Disconnects every terminal and removes the wire from its diagram.</summary>
        public void DeleteWire()
        {
            foreach (var wt in WireTerminals) wt.Connect(null);
            Owner?.RemoveComponent(this);
        }

        public override void Delete()
        {
            OnDeleting();
            DeleteWire();
        }

        protected override void OnComponentAdded(Element component, int index)
        {
            base.OnComponentAdded(component, index);
            if (component is WireTerminal) RebuildJoints();
        }

        protected override void OnComponentRemoved(Element component)
        {
            base.OnComponentRemoved(component);
            if (component is WireTerminal) RebuildJoints();
        }

        internal void RebuildJoints()
        {
            var terminals = WireTerminals.ToList();
            var joints = terminals.Select(t => t.Joint = new WireJoint(t, WireJointPurpose.None)).ToList();
            _hub = null;
            if (joints.Count == 2)
            {
                joints[0].Link(joints[1]);
                joints[0].Purpose = joints[1].Purpose = WireJointPurpose.None;
            }
            else if (joints.Count > 2)
            {
                _hub = new WireJoint(null, WireJointPurpose.Branch);
                foreach (var j in joints)
                {
                    j.Link(_hub);
                    j.Purpose = WireJointPurpose.TerminalToWire;
                }
            }
        }

        /// <summary>Walks all joints starting at the source terminal, giving (previous, current) pairs.</summary>
        public IEnumerable<AdjacentOrderedPair<WireJoint>> WalkJoints()
        {
            var start = SourceTerminal?.Joint ?? WireTerminals.FirstOrDefault()?.Joint;
            if (start == null) yield break;
            var visited = new HashSet<WireJoint>();
            var stack = new Stack<AdjacentOrderedPair<WireJoint>>();
            stack.Push(new AdjacentOrderedPair<WireJoint>(null, start));
            while (stack.Count > 0)
            {
                var pair = stack.Pop();
                if (!visited.Add(pair.Current)) continue;
                yield return pair;
                foreach (var next in pair.Current.AdjacentJoints.Reverse())
                {
                    if (!visited.Contains(next)) stack.Push(new AdjacentOrderedPair<WireJoint>(pair.Current, next));
                }
            }
        }

        /// <summary>The segments of the branch that contains the segment (up to the branch joint).</summary>
        public IEnumerable<WireSegment> GetBranchWithSegment(WireSegment segment)
        {
            return new[] { segment };
        }

        /// <summary>Deletes segments: the wire terminals at their terminating ends are removed. Returns the wires that remain.</summary>
        public IEnumerable<Wire> DeleteSegments(IEnumerable<WireSegment> segments, IWiringBehavior wiringBehavior)
        {
            foreach (var s in segments.ToList())
            {
                foreach (var j in new[] { s.Joint0, s.Joint1 })
                {
                    if (j?.Terminal != null && j.Terminal.Wire == this && !(SourceTerminal == j.Terminal && s.Joint0?.Terminal != null && s.Joint1?.Terminal != null && WireTerminals.Count() > 2))
                    {
                        RemoveWireTerminal(j.Terminal);
                    }
                }
            }
            wiringBehavior?.CleanUpWire(this);
            return Owner != null ? new[] { this } : Enumerable.Empty<Wire>();
        }

        /// <summary>Deletes the branch with the segment; returns the wires that remain.</summary>
        public IEnumerable<Wire> DeleteBranchWithSegment(WireSegment segment)
        {
            DeleteSegments(GetBranchWithSegment(segment), null);
            return Owner != null ? new[] { this } : Enumerable.Empty<Wire>();
        }

        public IWiringBehavior GetWiringBehavior() => Definition?.WiringBehavior ?? DefaultWiringBehavior.Instance;
    }

}
