// Stand-in for NI's HMI framework control models (namespace NationalInstruments.Hmi.Core.Controls.Models):
// written from the plug-in's callers; not NI code. Models keep their values as dynamic properties of the
// SourceModel's VisualModel; nothing here needs WPF except the view model of the action button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Serialization;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    /// <summary>A control that reads, writes or does both.</summary>
    public partial interface IDirectionalControl
    {
        Directionality Directionality { get; set; }
    }

    /// <summary>The action behaviour of an action control, seen from its owning model.</summary>
    public partial interface IActionControlModelImplementation<out TOwner>
    {
        TOwner OwningModel { get; }

        string FilePath { get; set; }

        int ActionRunType { get; set; }

        Task CallActionAsync(string file);
    }

    /// <summary>A Boolean button that runs an action when pressed.</summary>
    public abstract partial class ActionBooleanBaseButtonModel : ComposableBooleanButtonModel, IActionControlModel
    {
        public abstract IActionControlModelImplementation<ActionBooleanBaseButtonModel> ActionControlModelImplementation { get; }

        public string FilePath
        {
            get => ActionControlModelImplementation?.FilePath ?? string.Empty;
            set => ActionControlModelImplementation.FilePath = value;
        }

        public int ActionRunType
        {
            get => ActionControlModelImplementation?.ActionRunType ?? 0;
            set => ActionControlModelImplementation.ActionRunType = value;
        }

        public ClickMode ActionClickMode => ClickMode.Release;

        /// <summary>Runs the action of the button; errors are left to the implementation to report.</summary>
        public void RunAction()
        {
            ActionControlModelImplementation?.CallActionAsync(FilePath).IgnoreAwait();
        }
    }

    /// <summary>View model of an action button.</summary>
    public abstract partial class ActionBooleanButtonViewModel : ActionBooleanBaseButtonViewModel
    {
        protected ActionBooleanButtonViewModel(ActionBooleanBaseButtonModel model)
            : base(model)
        {
        }
    }

    /// <summary>A string indicator that is part of a composed control.</summary>
    public partial class ComposableStringControlModel : UIModel
    {
        public static readonly PropertySymbol TextValueSymbol = ExposePropertySymbol<ComposableStringControlModel>("TextValue", string.Empty);

        public string TextValue
        {
            get => ImmediateValueOrDefault<string>(TextValueSymbol);
            set => SetOrReplaceImmediateValue(TextValueSymbol, value);
        }
    }

    /// <summary>How a cluster arranges its controls.</summary>
    public enum ClusterAutoArrange
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>A cluster: a container that groups controls.</summary>
    public partial class ClusterModel : LayoutControlModel
    {
        public static readonly PropertySymbol AutoArrangeSymbol = ExposePropertySymbol<ClusterModel>("AutoArrange", ClusterAutoArrange.None);

        public ClusterAutoArrange AutoArrange
        {
            get => ImmediateValueOrDefault<ClusterAutoArrange>(AutoArrangeSymbol);
            set => SetOrReplaceImmediateValue(AutoArrangeSymbol, value);
        }

        public static ClusterModel Create(IElementCreateInfo info)
        {
            var model = new ClusterModel();
            model.Initialize(info);
            return model;
        }
    }

    /// <summary>Lays out the controls of a cluster in a row or a column and sizes the cluster around them.</summary>
    public static partial class ClusterArrangeHelper
    {
        public const double LeftMargin = 4;
        public const double TopMargin = 4;
        public const double RightMargin = 4;
        public const double BottomMargin = 4;
        public const double HorizontalSpacing = 6;
        public const double VerticalSpacing = 6;
        public const double HeightOffset = 0;
        public const double WidthOffset = 0;

        public static void ArrangeCluster(ClusterModel cluster, ClusterAutoArrange arrange, double leftMargin, double topMargin,
            double rightMargin, double bottomMargin, double horizontalSpacing, double verticalSpacing, double heightOffset,
            double widthOffset, Func<Element, bool> skip)
        {
            if (cluster == null || arrange == ClusterAutoArrange.None)
            {
                return;
            }

            double x = leftMargin;
            double y = topMargin;
            double right = leftMargin;
            double bottom = topMargin;
            foreach (var child in cluster.Children.OfType<Content>().Where(child => skip == null || !skip(child)).ToList())
            {
                child.Left = (float)x;
                child.Top = (float)y;
                right = Math.Max(right, x + child.Width);
                bottom = Math.Max(bottom, y + child.Height);
                if (arrange == ClusterAutoArrange.Vertical)
                {
                    y += child.Height + verticalSpacing;
                }
                else
                {
                    x += child.Width + horizontalSpacing;
                }
            }

            cluster.Width = (float)(right + rightMargin + widthOffset);
            cluster.Height = (float)(bottom + bottomMargin + heightOffset);
        }
    }

    /// <summary>View model of a cluster (a container of controls).</summary>
    public partial class ClusterViewModel : ViewElementViewModel
    {
        public ClusterViewModel(Element model)
            : base(model)
        {
        }

        /// <summary>Attaches a service (e.g. context help) to this view model; it serves the WPF views, which do not run here.</summary>
        public void SetService<T>(T service) where T : class
        {
        }

        /// <summary>Attaches the context help services (UI hook).</summary>
        public virtual void CreateContextHelpServices()
        {
        }
    }

    /// <summary>A model bound to one channel.</summary>
    public partial interface IChannelBoundModel
    {
        string Channel { get; set; }
    }

    /// <summary>A model bound to several channels (e.g. a chart).</summary>
    public partial interface IMultipleChannelBoundModel
    {
        IEnumerable<string> Channels { get; }

        void AddChannels(IEnumerable<string> channels);
    }

    /// <summary>Channel binding of screen controls: the channel is the "Channel" property of the control's model.</summary>
    public static partial class ChannelUtilities
    {
        public static readonly PropertySymbol ChannelSymbol = VisualModel.ExposePropertySymbol<VisualModel>("Channel", string.Empty);

        public static bool IsSet(string channel) => !string.IsNullOrEmpty(channel);

        /// <summary>The label of a channel: the last part of its path.</summary>
        public static string ConvertChannelToLabel(string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return string.Empty;
            }

            var trimmed = channel.TrimEnd('/');
            return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
        }

        public static IChannelBoundModel GetChannelBoundModel(this Element model)
        {
            switch (model)
            {
                case IChannelBoundModel bound:
                    return bound;
                case VisualModel visual:
                    return new ChannelBoundModel(visual);
                default:
                    return null;
            }
        }

        public static IChannelBoundModel GetChannelControlModel(this Element model) => GetChannelBoundModel(model);

        /// <summary>The channels a control is bound to.</summary>
        public static IEnumerable<string> GetBoundChannels(Element model)
        {
            if (model is IMultipleChannelBoundModel multiple)
            {
                return multiple.Channels.Where(IsSet).ToList();
            }

            var channel = model.GetChannelBoundModel()?.Channel;
            return IsSet(channel) ? new[] { channel } : Enumerable.Empty<string>();
        }

        private sealed partial class ChannelBoundModel : IChannelBoundModel
        {
            private readonly VisualModel _model;

            public ChannelBoundModel(VisualModel model)
            {
                _model = model;
            }

            public string Channel
            {
                get => _model.ImmediateValueOrDefault<string>(ChannelSymbol) ?? string.Empty;
                set => _model.SetOrReplaceImmediateValue(ChannelSymbol, value ?? string.Empty);
            }
        }
    }

    /// <summary>An array indicator bound to a channel (vector or matrix).</summary>
    public partial class ChannelArrayViewerModel : UIModel, IChannelBoundModel
    {
        public static readonly PropertySymbol RowsSymbol = ExposePropertySymbol<ChannelArrayViewerModel>("Rows", 1);
        public static readonly PropertySymbol ColumnsSymbol = ExposePropertySymbol<ChannelArrayViewerModel>("Columns", 1);
        public static readonly PropertySymbol ArrayTypeSymbol = ExposePropertySymbol<ChannelArrayViewerModel>("ArrayType", NITypes.Double.MakeFixedSizeArray(new[] { 1 }));
        public static readonly PropertySymbol RepresentationTypeSymbol = ExposePropertySymbol<ChannelArrayViewerModel>("RepresentationType", NITypes.Double);
        public static readonly PropertySymbol OrientationSymbol = ExposePropertySymbol<ChannelArrayViewerModel>("Orientation", SMOrientation.Vertical);
        public static readonly PropertySymbol HorizontalScrollBarVisibilitySymbol = ExposePropertySymbol<ChannelArrayViewerModel>("HorizontalScrollBarVisibility", SMScrollBarVisibility.Hidden);
        public static readonly PropertySymbol VerticalScrollBarVisibilitySymbol = ExposePropertySymbol<ChannelArrayViewerModel>("VerticalScrollBarVisibility", SMScrollBarVisibility.Visible);

        public string Channel
        {
            get => ImmediateValueOrDefault<string>(ChannelUtilities.ChannelSymbol) ?? string.Empty;
            set => SetOrReplaceImmediateValue(ChannelUtilities.ChannelSymbol, value ?? string.Empty);
        }

        public int Rows
        {
            get => ImmediateValueOrDefault<int>(RowsSymbol);
            set => SetOrReplaceImmediateValue(RowsSymbol, value);
        }

        public int Columns
        {
            get => ImmediateValueOrDefault<int>(ColumnsSymbol);
            set => SetOrReplaceImmediateValue(ColumnsSymbol, value);
        }

        public NIType ArrayType
        {
            get => ImmediateValueOrDefault<NIType>(ArrayTypeSymbol);
            set => SetOrReplaceImmediateValue(ArrayTypeSymbol, value);
        }

        public NIType RepresentationType
        {
            get => ImmediateValueOrDefault<NIType>(RepresentationTypeSymbol);
            set => SetOrReplaceImmediateValue(RepresentationTypeSymbol, value);
        }

        public SMOrientation Orientation
        {
            get => ImmediateValueOrDefault<SMOrientation>(OrientationSymbol);
            set => SetOrReplaceImmediateValue(OrientationSymbol, value);
        }

        public SMScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => ImmediateValueOrDefault<SMScrollBarVisibility>(HorizontalScrollBarVisibilitySymbol);
            set => SetOrReplaceImmediateValue(HorizontalScrollBarVisibilitySymbol, value);
        }

        public SMScrollBarVisibility VerticalScrollBarVisibility
        {
            get => ImmediateValueOrDefault<SMScrollBarVisibility>(VerticalScrollBarVisibilitySymbol);
            set => SetOrReplaceImmediateValue(VerticalScrollBarVisibilitySymbol, value);
        }

        /// <summary>The model of one element of the array (the first child).</summary>
        public Element ArrayElement => Components.FirstOrDefault();
    }

    /// <summary>A ring (enumerated selector) bound to a channel.</summary>
    public partial class ChannelRingSelectorModel : UIModel, IChannelBoundModel
    {
        public string Channel
        {
            get => ImmediateValueOrDefault<string>(ChannelUtilities.ChannelSymbol) ?? string.Empty;
            set => SetOrReplaceImmediateValue(ChannelUtilities.ChannelSymbol, value ?? string.Empty);
        }
    }

    /// <summary>A view model of a UI model that shows its view through a proxied element.</summary>
    public partial interface IUIViewModel
    {
        void EnsureViewCreated();

        object GetProxiedElement();
    }

    /// <summary>A batch rule that keeps containers large enough for their controls.</summary>
    public partial class ControlContainerMinimumSizeRule : BatchRule
    {
        /// <summary>The property changes of controls whose containers must grow. The base rule asks for none.</summary>
        protected virtual IEnumerable<CollapsedPropertyExpressionTransactionItem> GetContainersRequiringChanges(
            IEnumerable<CollapsedPropertyExpressionTransactionItem> propertyItems)
        {
            return Enumerable.Empty<CollapsedPropertyExpressionTransactionItem>();
        }
    }

    /// <summary>Renames nodes of the system that the screen reflects.</summary>
    public partial interface IRenameHelper
    {
    }

    /// <summary>An axis of an HMI graph.</summary>
    public abstract partial class HmiGraphAxisModel : CartesianAxisModel
    {
        /// <summary>Label format of a horizontal axis that shows absolute time.</summary>
        public static readonly SMValueFormatter HorizontalTimeFormat = new SMValueFormatter("LVAbsoluteTime", "T");

        public static readonly PropertySymbol OrientationSymbol = ExposePropertySymbol<HmiGraphAxisModel>("Orientation", SMOrientation.Horizontal);
        public static readonly PropertySymbol LabelSymbol = ExposePropertySymbol<HmiGraphAxisModel>("Label", string.Empty);
        public static readonly PropertySymbol RangeSymbol = ExposePropertySymbol<HmiGraphAxisModel>("Range", new Range<double>(0, 10));
        public static readonly PropertySymbol AdjusterSymbol = ExposePropertySymbol<HmiGraphAxisModel>("Adjuster", null);

        public SMOrientation Orientation
        {
            get => ImmediateValueOrDefault<SMOrientation>(OrientationSymbol);
            set => SetOrReplaceImmediateValue(OrientationSymbol, value);
        }

        public string Label
        {
            get => ImmediateValueOrDefault<string>(LabelSymbol);
            set => SetOrReplaceImmediateValue(LabelSymbol, value);
        }

        /// <summary>The visible range of the axis.</summary>
        public Range<double> Range
        {
            get => ImmediateValueOrDefault<Range<double>>(RangeSymbol);
            set => SetOrReplaceImmediateValue(RangeSymbol, value);
        }

        /// <summary>How the range follows the data (a range adjuster of the controls library).</summary>
        public object Adjuster
        {
            get => ImmediateValueOrDefault<object>(AdjusterSymbol);
            set => SetOrReplaceImmediateValue(AdjusterSymbol, value);
        }

        /// <summary>The major divisions (ticks and labels) of the axis.</summary>
        public AxisDivisions MajorDivisions { get; } = new AxisDivisions();
    }

    /// <summary>Divisions of an axis: how their labels are formatted.</summary>
    public partial class AxisDivisions
    {
        public SMValueFormatter LabelPresenter { get; set; }
    }

    /// <summary>The model of the plot legend of an HMI graph or chart.</summary>
    public partial class HmiGraphPlotLegendModel : UIModel
    {
    }

    /// <summary>An axis of an HMI chart.</summary>
    public partial class HmiChartAxisModel : HmiGraphAxisModel
    {
        protected HmiChartAxisModel()
        {
            SetMajorDivisionsLabelPresenter();
        }

        /// <summary>Sets how the labels of the major divisions are shown; charts show relative seconds.</summary>
        protected virtual void SetMajorDivisionsLabelPresenter()
        {
            MajorDivisions.LabelPresenter = new SMValueFormatter("LVRelativeSeconds", "N0");
        }
    }

    /// <summary>
    /// How a chart view model gets its data. It observes the chart's model; a change of a streaming property restarts streaming.
    /// </summary>
    public partial class ChartDataStrategy : IModelObserver
    {
        /// <summary>The chart view model this strategy works for.</summary>
        public ViewElementViewModel Owner { get; private set; }

        /// <summary>How many times streaming was (re)started.</summary>
        public int StreamingRestartCount { get; private set; }

        public event EventHandler StreamingRestarted;

        public virtual void Initialize(ViewElementViewModel owner)
        {
            (Owner?.Model)?.RemoveObserver(this);
            Owner = owner;
            (owner?.Model)?.AddObserver(this);
        }

        protected void RestartStreaming()
        {
            StreamingRestartCount++;
            StreamingRestarted?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
        }

        public virtual void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        public virtual void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        public virtual bool ModelDetached(Element modelElement) => true;
    }
}
