// Stand-in for NI's HMI framework control view models (namespace NationalInstruments.Hmi.Core.Controls.ViewModels):
// written from the plug-in's callers; not NI code. View models may use WPF.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.PanelCommon;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Hmi.Core.Controls.ViewModels
{
    /// <summary>What is being moved into a new owner during a drag and drop (reparenting) operation.</summary>
    public partial class ReparentingInformation
    {
        public ReparentingInformation(Element element)
        {
            Element = element;
        }

        public Element Element { get; }
    }

    /// <summary>How a drop onto a control is handled.</summary>
    public enum ReparentingStyle
    {
        None,
        Reparenting,
        Copying
    }

    /// <summary>Direction of the data flow between a channel and a control.</summary>
    public enum NodeDirectionality
    {
        Incoming,
        Outgoing,
        Both
    }

    /// <summary>Rules for dropping channel-bound controls onto other controls.</summary>
    public static partial class ChannelPlacement
    {
        /// <summary>True if every dropped element is bound to a channel and the target can take it.</summary>
        public static bool IsValidChannelPlacement(IEnumerable<ReparentingInformation> infos, NodeDirectionality direction, Element target)
        {
            var list = infos?.ToList() ?? new List<ReparentingInformation>();
            return target != null && list.Count > 0 &&
                list.All(info => info?.Element != null && info.Element != target && ChannelUtilities.GetBoundChannels(info.Element).Any());
        }
    }

    /// <summary>The behaviour of an action button, seen from its view model.</summary>
    public partial interface IBooleanActionControlViewModelImplementation<out TOwner>
    {
        void OnPressed();

        ClickMode ClickMode { get; }
    }

    /// <summary>Base view model of action buttons.</summary>
    public abstract partial class ActionBooleanBaseButtonViewModel : ViewElementViewModel
    {
        protected ActionBooleanBaseButtonViewModel(ActionBooleanBaseButtonModel model)
            : base(model)
        {
        }

        public abstract IBooleanActionControlViewModelImplementation<ActionBooleanBaseButtonViewModel> ActionControlViewModelImplementation { get; }

        /// <summary>Called when the control was placed on a screen (UI hook).</summary>
        public virtual void Placed(PlacementReleaseEventArgs args)
        {
        }
    }

    /// <summary>
    /// The configuration-pane and observer part of an action control's view model; <typeparamref name="TOwner"/> is the view model.
    /// </summary>
    public abstract partial class ActionControlViewModelImplementation<TOwner> : IModelObserver
        where TOwner : VisualViewModel
    {
        protected ActionControlViewModelImplementation(TOwner viewModel)
        {
            OwningViewModel = viewModel;
        }

        public TOwner OwningViewModel { get; }

        /// <summary>The model of the owning view model as an action control.</summary>
        protected IActionControlModel ActionControlModel => (OwningViewModel as ViewElementViewModel)?.Model as IActionControlModel;

        protected virtual void AddTextInputCommands(ICommandPresentationContext context, PathSelectorFactory pathSelector)
        {
        }

        protected virtual void AddActionTypeCommands(ICommandPresentationContext context)
        {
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

    /// <summary>View model of an array indicator bound to a channel.</summary>
    public partial class ChannelArrayViewerViewModel : ViewElementViewModel
    {
        public ChannelArrayViewerViewModel(ChannelArrayViewerModel model)
            : base(model)
        {
        }

        /// <summary>The palette items offered in the replace menu of the control.</summary>
        public virtual IEnumerable<IPaletteItemViewModel> ContextPaletteElements => Enumerable.Empty<IPaletteItemViewModel>();
    }

    /// <summary>View model of a channel ring selector.</summary>
    public partial class ChannelRingSelectorViewModel : ViewElementViewModel
    {
        public ChannelRingSelectorViewModel(ChannelRingSelectorModel model)
            : base(model)
        {
        }
    }

    /// <summary>A view model of a control that is bound to a channel.</summary>
    public partial interface IChannelControlViewModel
    {
    }

    /// <summary>View model of an axis of an HMI chart.</summary>
    public partial class HmiChartAxisViewModel : ViewElementViewModel
    {
        public HmiChartAxisViewModel(HmiChartAxisModel model)
            : base(model)
        {
        }

        public HmiChartAxisModel AxisModel => Model as HmiChartAxisModel;

        /// <summary>The identifiers of the context menu commands that are not shown for this axis.</summary>
        public virtual IEnumerable<string> FilterContextMenuCommands() => Enumerable.Empty<string>();
    }

    /// <summary>View model of a plot of an HMI chart.</summary>
    public partial class HmiChartPlotViewModel : ViewElementViewModel
    {
        public HmiChartPlotViewModel(Element model)
            : base(model)
        {
        }

        /// <summary>The data types a plot can be bound to: scalar channels and waveforms.</summary>
        public IList<NIType> AllowedMappingDataTypes { get; } = new List<NIType> { NITypes.Double, NITypes.DoubleAnalogWaveform };

        /// <summary>The options of the channel mapping control of this plot.</summary>
        protected virtual Mapping.MappingControlOptions MappingControlOptions => new Mapping.MappingControlOptions { SupportedTypes = AllowedMappingDataTypes };

        /// <summary>Writes a property of the plot's model.</summary>
        protected virtual void SetProperty(PropertySymbol identifier, object value)
        {
            (Model as VisualModel)?.SetOrReplaceImmediateValue(identifier, value);
        }
    }

    /// <summary>View model of the plot legend of an HMI graph.</summary>
    public partial class HmiGraphPlotLegendViewModel : ViewElementViewModel
    {
        public HmiGraphPlotLegendViewModel(Element model)
            : base(model)
        {
        }

        /// <summary>The legend control shown for this view model, once its view exists.</summary>
        protected object PlotLegendElement => View;

        /// <summary>Deletes the plot the context menu was opened on.</summary>
        protected ICommandEx DeletePlotCommand { get; } = new ShellSelectionRelayCommand(null) { LabelTitle = "Delete Plot", UniqueId = "NI.HmiGraphPlotLegend:DeletePlotCommand" };

        /// <summary>Called when the view of this view model changes (UI hook).</summary>
        protected virtual void OnBoundViewChanged(PlatformVisual oldView)
        {
        }

        /// <summary>Adds the context menu commands of the legend (UI hook).</summary>
        protected virtual void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
        }
    }

    /// <summary>View model of the surface of a screen.</summary>
    public partial class BaseScreenSurfaceViewModel : ViewElementViewModel
    {
        public BaseScreenSurfaceViewModel(Element model)
            : base(model)
        {
        }

        /// <summary>Called when messages are reported on the screen (UI hook).</summary>
        protected virtual void OnReportedMessage(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
    }

    /// <summary>Creates the view models of the models of an editor (HMI panels): a factory per model type.</summary>
    public abstract partial class BaseViewModelProvider : NationalInstruments.Shell.ViewModelProvider
    {
        protected void AddSupportedModel<TModel>(Func<TModel, IElementViewModel> factory)
            where TModel : Element
        {
            AddSupportedModel<TModel>(model => (object)factory(model));
        }
    }
}
