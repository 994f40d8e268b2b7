// Stand-in for NI's controls (namespace NationalInstruments.Controls.SourceModel): written from the plug-in's callers; not NI code.
// Panel control models: their properties are dynamic properties of the SourceModel's VisualModel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Controls.SourceModel
{
    /// Whether a control reads, writes or both.
    public enum Directionality
    {
        ReadOnly,
        WriteOnly,
        ReadWrite,
    }

    /// A Boolean control: a value with a content (text) shown on it.
    public abstract partial class BooleanControlModel : UIModel
    {
        public static readonly PropertySymbol ValueSymbol = ExposePropertySymbol<BooleanControlModel>(nameof(Value), false);
        public static readonly PropertySymbol ContentSymbol = ExposePropertySymbol<BooleanControlModel>(nameof(Content), string.Empty);
        public static readonly PropertySymbol ContentVisibilitySymbol = ExposePropertySymbol<BooleanControlModel>("ContentVisibility", Visibility.Collapsed);

        public bool Value
        {
            get => ImmediateValueOrDefault<bool>(ValueSymbol);
            set => SetOrReplaceImmediateValue(ValueSymbol, value);
        }

        public string Content
        {
            get => ImmediateValueOrDefault<string>(ContentSymbol);
            set => SetOrReplaceImmediateValue(ContentSymbol, value);
        }

        public virtual Directionality Directionality { get; set; } = Directionality.ReadWrite;
    }

    /// A Boolean LED.
    public abstract partial class BooleanLEDModel : BooleanControlModel
    {
    }

    /// The view model of a Boolean LED.
    public partial class BooleanLEDViewModel : ViewElementViewModel
    {
        public BooleanLEDViewModel(BooleanLEDModel model)
            : base(model)
        {
        }
    }

    /// A plot that can be drawn on a graph.
    public abstract partial class RenderablePlotModel : UIModel
    {
    }

    /// A plot of x/y data.
    public abstract partial class CartesianPlotModel : RenderablePlotModel
    {
    }

    /// A plot of a graph or chart.
    public abstract partial class HmiGraphPlotModel : CartesianPlotModel
    {
    }

    /// An axis of a graph.
    public abstract partial class CartesianAxisModel : UIModel
    {
    }

    /// A chart: axes and plots; it follows the run time's connection state.
    public abstract partial class HmiChartModel : UIModel
    {
        /// The plots of the chart.
        public IEnumerable<HmiGraphPlotModel> Plots => Components.OfType<HmiGraphPlotModel>();

        /// Creates an axis of this chart's kind.
        public abstract CartesianAxisModel CreateAxis(IElementCreateInfo info);

        /// Creates a plot of this chart's kind.
        public abstract RenderablePlotModel CreatePlot(IElementCreateInfo info);

        public virtual void AddPlot(HmiGraphPlotModel plot)
        {
            if (plot != null && !Plots.Contains(plot))
            {
                AddComponent(plot);
            }
        }

        /// True while the chart takes data from the run time.
        public bool IsConnected { get; private set; }

        public virtual Task OnConnectedAsync()
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public virtual Task OnDisconnectedAsync()
        {
            DisconnectCleanUp();
            return Task.CompletedTask;
        }

        /// Stops taking data from the run time.
        public void DisconnectCleanUp()
        {
            IsConnected = false;
        }
    }
}
