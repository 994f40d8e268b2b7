// Stand-in for NI's editor framework (namespaces NationalInstruments.Core, .Core.IO, .Controls, .Controls.Design,
// .Controls.Shell, .Controls.SourceModel, .DataInfrastructure.Descriptors(.Numeric), .DataTypes, .Design, .Hmi.Core.Commands,
// .Hmi.Core.Controls(.Models/.ViewModels), .Hmi.Core.Screen, .MocCommon.Design, .PanelCommon.Design, .PanelCommon.SourceModel,
// .Restricted, .Shell, .SourceModel): the members the plug-in's screen controls (charts, alarm, sequence and action controls,
// screen palette and surface) call; written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.Core
{
    /// Names the export identifier of a part (which family of exports it belongs to).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class PartMetadataExportIdentifierAttribute : Attribute
    {
        public PartMetadataExportIdentifierAttribute(string exportIdentifier) { ExportIdentifier = exportIdentifier; }
        public string ExportIdentifier { get; }
    }

    /// Names the root container a part is loaded into ("" = the default one).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class PartMetadataRootContainerAttribute : Attribute
    {
        public PartMetadataRootContainerAttribute(string rootContainer) { RootContainer = rootContainer; }
        public string RootContainer { get; }
    }

    /// The known export identifiers.
    public static partial class ExportIdentifier
    {
        public const string Elemental = "Elemental";
    }

    /// The known keywords parts bind to.
    public static partial class KnownKeywords
    {
        public const string Replacements = "Replacements";
    }

    public static partial class ScreensAreaStubExtensions
    {
        /// Removes every item the predicate matches; returns how many were removed.
        public static int RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list == null || predicate == null) return 0;
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }
    }
}

namespace NationalInstruments.Design
{
    /// The groups of the configuration pane.
    public static partial class ConfigurationPaneCommands
    {
        public static readonly ICommandEx ConfigurationPaneContentCommand = Group("NI.ConfigurationPaneCommands:Content", "Configuration pane");
        public static readonly ICommandEx BehaviorGroupCommand = Group("NI.ConfigurationPaneCommands:BehaviorGroup", "Behavior");
        public static readonly ICommandEx VisualStyleGroupCommand = Group("NI.ConfigurationPaneCommands:VisualStyleGroup", "Visual style");
        public static readonly ICommandEx ItemsGroupCommand = Group("NI.ConfigurationPaneCommands:ItemsGroup", "Items");
        public static readonly ICommandEx RepresentationGroupCommand = Group("NI.ConfigurationPaneCommands:RepresentationGroup", "Representation");
        public static readonly ICommandEx ScaleGroupCommand = Group("NI.ConfigurationPaneCommands:ScaleGroup", "Scale");
        public static readonly ICommandEx TerminalsGroupCommand = Group("NI.ConfigurationPaneCommands:TerminalsGroup", "Terminals");

        /// A new group with no fixed identity; the caller sets its label and weight.
        public static RelayCommandEx CreateGenericGroupCommand() =>
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.ConfigurationPaneCommands:GenericGroup:" + Guid.NewGuid().ToString("N") };

        /// Places the commands added until the returned object is disposed in the configuration pane.
        public static IDisposable AddConfigurationPaneContent(this ICommandPresentationContext context) => context.AddGroup(ConfigurationPaneContentCommand);

        internal static ICommandEx Group(string uniqueId, string label) =>
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = uniqueId, LabelTitle = label };
    }

    /// Shows a group as a combo box (its children are the items).
    public partial class ComboBoxLayoutFactory : ICommandVisualFactory
    {
        public static ICommandVisualFactory ForConfigurationPane { get; } = new ComboBoxLayoutFactory();
    }

    /// Shows a command as an item of a combo box.
    public partial class ComboBoxItemFactory : ICommandVisualFactory
    {
        public static ICommandVisualFactory ForConfigurationPane { get; } = new ComboBoxItemFactory();
    }

    /// Shows a command as a check box.
    public partial class CheckBoxFactory : ICommandVisualFactory
    {
        public static ICommandVisualFactory ForConfigurationPane { get; } = new CheckBoxFactory();
    }

    /// Shows a command's label as static text.
    public partial class StaticTextFactory : ICommandVisualFactory
    {
    }
}

namespace NationalInstruments.Shell
{
    /// Shows a command as a text box.
    public partial class TextBoxFactory : ICommandVisualFactory
    {
        public static ICommandVisualFactory ForConfigurationPane { get; } = new TextBoxFactory();

        public double Height { get; set; } = double.NaN;
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class PathSelectorFactory : ICommandVisualFactory
    {
    }
}

namespace NationalInstruments.PanelCommon.Design
{
    /// The label commands of panel controls.
    public static partial class LabelCommands
    {
        public static readonly ICommandEx LabelSubgroupCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.LabelCommands:LabelSubgroup", "Label");
        public static readonly ICommandEx ShowLabelCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.LabelCommands:ShowLabel", "Show label");
    }

    /// The text alignment commands of panel controls.
    public static partial class TextCommands
    {
        public static readonly ICommandEx LeftTextAlignmentCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.TextCommands:LeftTextAlignment", "Left");
        public static readonly ICommandEx CenterTextAlignmentCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.TextCommands:CenterTextAlignment", "Center");
        public static readonly ICommandEx RightTextAlignmentCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.TextCommands:RightTextAlignment", "Right");
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    /// A panel control seen through its panel traits: its label (the LabelModel whose owner it is) and base name.
    public sealed partial class PanelControl
    {
        public PanelControl(Element element) { Element = element; }

        public Element Element { get; }

        /// The label that belongs to the control (a sibling or child LabelModel whose LabelOwner is the control).
        public LabelModel Label
        {
            get
            {
                var candidates = Element.Components.OfType<LabelModel>();
                if (Element.Owner != null)
                    candidates = candidates.Concat(Element.Owner.Components.OfType<LabelModel>());
                return candidates.FirstOrDefault(l => ReferenceEquals(l.LabelOwner, Element));
            }

            set
            {
                if (value == null || ReferenceEquals(Label, value))
                    return;
                value.SetPropertyExpression(LabelModel.LabelOwnerSymbol, new ModelExpression(Element));
                if (value.Owner == null)
                    (Element.Owner ?? Element).AddComponent(value);
            }
        }

        /// The name the control's generated names start from.
        public string BaseName
        {
            get => (Element as INameable)?.GetName();
            set => (Element as INameable)?.SetName(value);
        }
    }

    public static partial class PanelCommonScreensAreaStubExtensions
    {
        /// The element as a panel control (null for null).
        public static PanelControl ToPanelControl(this Element element) => element == null ? null : new PanelControl(element);
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class MessageCollection
    {
        /// Clears the messages with the descriptor (same id and format) reported by the element (null: by any element).
        public void ClearMessageByMessageDescriptorAndReportingElement(NationalInstruments.CommonModel.MessageDescriptor descriptor, Element reportingElement)
        {
            RemoveAll(_items.Where(i => i.Message.Descriptor != null && descriptor != null
                && i.Message.Descriptor.Id == descriptor.Id && i.Message.Descriptor.Format == descriptor.Format
                && (reportingElement == null || i.Element == reportingElement || i.Message.ReportingElement == reportingElement)).ToList());
        }
    }
}

namespace NationalInstruments.Shell
{
    public static partial class ShellScreensAreaStubExtensions
    {
        /// Applies the action to each element inside one transaction per transaction manager.
        public static void TransactOnElements<T>(this IEnumerable<T> elements, string transactionName, Action<T> action) where T : Element
        {
            foreach (var group in elements.Where(e => e != null).GroupBy(e => e.TransactionManager))
            {
                using (var transaction = group.Key.BeginTransaction(transactionName, NationalInstruments.SourceModel.TransactionPurpose.User))
                {
                    foreach (var element in group)
                    {
                        action(element);
                    }

                    transaction.Commit();
                }
            }
        }
    }
}

namespace NationalInstruments.DataInfrastructure.Descriptors
{
    public partial interface IDataTypeDescriptor<T>
    {
        /// Whether the value is +-infinity.
        bool IsInfinite(T value);

        /// Whether the value is defined (for floating point: neither NaN nor +-infinity).
        bool IsDefined(T value);
    }
}

namespace NationalInstruments.DataInfrastructure.Descriptors.Numeric
{
    public partial interface IOpNumeric<T>
    {
        /// The zero of the type.
        T Zero { get; }
    }
}

namespace NationalInstruments.SourceModel
{
    public partial interface IViewElement
    {
        /// The model element the view element stands for (the element itself).
        Element LogicalModel => this as Element;
    }
}

namespace NationalInstruments.Controls.Shell
{
    public partial class ShellSelectionRelayCommand : NationalInstruments.Hmi.Core.Commands.ISelectionCommand
    {
    }
}

namespace NationalInstruments.Core
{
    /// The drag and drop helpers of the framework.
    public static partial class DragDrop
    {
        /// The prefix of the framework's clipboard / drag data formats.
        public const string NIDataFormatPrefix = "NationalInstruments.";
    }

    /// Keeps the clipboard formats the parts register (format name -> description).
    public static partial class ClipboardFormatHelper
    {
        private static readonly Dictionary<string, string> _formats = new Dictionary<string, string>();

        /// Registers the format and returns its name.
        public static string RegisterClipboardFormat(string format, string description)
        {
            lock (_formats)
            {
                _formats[format] = description;
            }
            return format;
        }
    }
}

namespace NationalInstruments.Shell
{
    /// Commands of visual definition (screen) documents.
    public static partial class VisualDefinitionDocumentCommands
    {
        /// Shows whether the document has errors (tool bar indicator).
        public static readonly ICommandEx DocumentErrorStatusCommand = ShellCommands.Command("NI.VisualDefinitionDocumentCommands:DocumentErrorStatus", "Document errors");
    }
}

namespace NationalInstruments.DataTypes
{
    /// Conversion of values between the framework's data types.
    public static partial class DataServices
    {
        /// Converts the value to the data type; false (and null) when it cannot be converted.
        public static bool TryConvertData(object value, NIType type, out object convertedValue)
        {
            convertedValue = null;
            if (type == null) return false;
            var target = ClrTypeOf(type);
            if (target == null) return false;
            if (value == null)
            {
                convertedValue = target.IsValueType ? Activator.CreateInstance(target) : null;
                return true;
            }
            if (target.IsInstanceOfType(value))
            {
                convertedValue = value;
                return true;
            }
            try
            {
                convertedValue = Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        private static Type ClrTypeOf(NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.Boolean: return typeof(bool);
                case NITypeKind.Int8: return typeof(sbyte);
                case NITypeKind.Int16: return typeof(short);
                case NITypeKind.Int32: return typeof(int);
                case NITypeKind.Int64: return typeof(long);
                case NITypeKind.UInt8: return typeof(byte);
                case NITypeKind.UInt16: return typeof(ushort);
                case NITypeKind.UInt32: return typeof(uint);
                case NITypeKind.UInt64: return typeof(ulong);
                case NITypeKind.Single: return typeof(float);
                case NITypeKind.Double: return typeof(double);
                case NITypeKind.String: return typeof(string);
                default: return null;
            }
        }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    /// A control that is a named part of a composed control (e.g. the start button of a sequence control).
    public partial interface IComposableControlModel
    {
        string PartName { get; set; }
    }

    public partial class ComposableStringControlModel : IComposableControlModel
    {
        public static readonly PropertySymbol PartNameSymbol = ExposePropertySymbol<ComposableStringControlModel>("PartName", string.Empty);

        public string PartName
        {
            get => ImmediateValueOrDefault<string>(PartNameSymbol);
            set => SetOrReplaceImmediateValue(PartNameSymbol, value);
        }
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    /// A control whose label is shown or hidden by default.
    public partial interface IControlLabelVisibility
    {
        bool DefaultLabelVisibility { get; set; }
    }

    public partial class ComposableBooleanButtonModel : NationalInstruments.Hmi.Core.Controls.Models.IComposableControlModel
    {
        public static readonly PropertySymbol PartNameSymbol = ExposePropertySymbol<ComposableBooleanButtonModel>("PartName", string.Empty);

        public string PartName
        {
            get => ImmediateValueOrDefault<string>(PartNameSymbol);
            set => SetOrReplaceImmediateValue(PartNameSymbol, value);
        }
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class Definition
    {
        /// Whether an editor (UI) is attached to the definition; the editor that shows it sets this.
        public bool UIAttached { get; set; }
    }

    public static partial class SourceModelScreensAreaStubExtensions
    {
        /// The identifier messages reported on the element are kept under (the element itself).
        public static object CreateModelReferenceIdentifier(this Element element) => element;
    }
}

namespace NationalInstruments.Controls
{
    /// How an axis adjusts its range to the data (e.g. a continuously scrolling chart).
    public sealed partial class RangeAdjuster
    {
        private RangeAdjuster(string name) { Name = name; }

        public static RangeAdjuster ContinuousChart { get; } = new RangeAdjuster(nameof(ContinuousChart));

        public string Name { get; }

        public override string ToString() => Name;
    }
}

namespace NationalInstruments.Controls.SourceModel
{
    /// A numeric text box on a panel.
    public partial class NumericTextBoxModel : UIModel
    {
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    /// The root of a panel (the element the panel's rules run for).
    public partial interface IRootPanel
    {
    }
}

namespace NationalInstruments.Hmi.Core.Screen
{
    public abstract partial class BaseScreenModel : NationalInstruments.PanelCommon.SourceModel.IRootPanel
    {
    }
}

namespace NationalInstruments.Controls
{
    /// The commands of a graph's scale legend (identified by their unique ids).
    public static partial class ScaleLegendCommandHost
    {
        public const string ScaleLegendAddXAxisCommandId = "NI.ScaleLegend:AddXAxis";
        public const string AutoScaleAxisCommandId = "NI.ScaleLegend:AutoScaleAxis";
        public const string DoAutoScaleCommandId = "NI.ScaleLegend:DoAutoScale";
    }

    /// The commands of a graph's plot legend; keeps the handler each legend uses to change the plots.
    public static partial class PlotLegendCommandHost
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, object> _changePlotsHandlers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, object>();

        /// Sets (null: removes) the handler that adds or removes plots from the legend.
        public static void SetChangePlotsHandler(object legend, object handler)
        {
            if (legend == null) return;
            _changePlotsHandlers.Remove(legend);
            if (handler != null) _changePlotsHandlers.Add(legend, handler);
        }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.ViewModels
{
    /// The context menu commands of graphs (identified by their unique ids).
    public static partial class GraphContextMenuManager
    {
        public const string ScaleLegendVisibilityCommandId = "NI.GraphContextMenu:ScaleLegendVisibility";
    }
}

namespace NationalInstruments.PanelCommon.Design
{
    /// The commands that edit the items of selector controls (rings, enums).
    public static partial class EditItemsCommands
    {
        public static readonly ICommandEx EditSelectorItemsCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.EditItemsCommands:EditSelectorItems", "Edit items");
    }
}

namespace NationalInstruments.Hmi.Core.Commands
{
    /// The commands of ring controls.
    public static partial class RingCommands
    {
        public static readonly ICommandEx EditRingValuesCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.RingCommands:EditRingValues", "Edit values");
        public static readonly ICommandEx PopulateRingWithChannelDataCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.RingCommands:PopulateRingWithChannelData", "Populate with channel data");
    }
}

namespace NationalInstruments.Design
{
    /// Shows a command as the items editor of a selector control.
    public partial class SelectorItemsEditorVisualFactory : ICommandVisualFactory
    {
        public static ICommandVisualFactory ForConfigurationPane { get; } = new SelectorItemsEditorVisualFactory();
    }
}

namespace NationalInstruments.Controls
{
    public partial class Range<T>
    {
        public T GetMinimum() => Minimum;

        public T GetMaximum() => Maximum;
    }
}

namespace NationalInstruments.Controls.Shell
{
    /// A value command parameter whose value is limited to a range (e.g. a numeric text box with limits).
    public partial class CustomRangeValueCommandParameter : ValueCommandParameter
    {
        public NationalInstruments.Controls.Primitives.IRange Range { get; set; }
    }
}

namespace NationalInstruments.Controls.SourceModel
{
    /// A chart keeps the channels it shows and how many points of history it keeps per channel.
    public abstract partial class HmiChartModel : NationalInstruments.Hmi.Core.Controls.Models.IMultipleChannelBoundModel
    {
        public static readonly PropertySymbol HistoryLengthSymbol = ExposePropertySymbol<HmiChartModel>("HistoryLength", 1024u);

        private readonly List<string> _channels = new List<string>();

        /// The number of points kept per channel.
        public uint HistoryLength
        {
            get => ImmediateValueOrDefault<uint>(HistoryLengthSymbol);
            set => SetOrReplaceImmediateValue(HistoryLengthSymbol, value);
        }

        /// The paths of the channels the chart shows.
        public IList<string> Channels => _channels;

        IEnumerable<string> NationalInstruments.Hmi.Core.Controls.Models.IMultipleChannelBoundModel.Channels => _channels;

        /// Adds the channels the chart does not show yet.
        public virtual void AddChannels(IEnumerable<string> channels)
        {
            foreach (var channel in channels ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrEmpty(channel) && !_channels.Contains(channel))
                {
                    _channels.Add(channel);
                    NotifyPropertyChanged(nameof(Channels));
                }
            }
        }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    public static partial class HmiScreensAreaStubExtensions
    {
        /// Adds the channels to the element when it is bound to several channels (e.g. a chart).
        public static void AddChannels(this Element element, IEnumerable<string> channels)
        {
            (element as IMultipleChannelBoundModel)?.AddChannels(channels);
        }
    }
}

namespace NationalInstruments.SourceModel
{
    public abstract partial class VisualModel
    {
        /// The element that shows this one (its owner); null while detached.
        public Element VisualParent => Owner;
    }
}

namespace NationalInstruments.Hmi.Core.Controls.ViewModels
{
    /// View model of a graph or chart (the charts' view model derives from it).
    public partial class HmiGraphViewModel : ViewElementViewModel
    {
        public HmiGraphViewModel(Element model) : base(model)
        {
        }

        /// How the graph's data is taken from the run time (set up by the graph's view model).
        public NationalInstruments.Hmi.Core.Controls.Models.ChartDataStrategy ChartDataStrategy { get; set; }

        /// How a drop onto the graph is handled.
        public ReparentingStyle ReparentingStyle { get; set; } = ReparentingStyle.Reparenting;

        /// Whether several channels can be mapped to the graph at once.
        public virtual bool IsMultiChannelSelection => true;

        /// The data types of the channels the graph can show.
        public IList<NationalInstruments.DataTypes.NIType> AllowedMappingDataTypes { get; } =
            new List<NationalInstruments.DataTypes.NIType> { NationalInstruments.DataTypes.NITypes.Double, NationalInstruments.DataTypes.NITypes.DoubleAnalogWaveform };
    }
}

namespace NationalInstruments.Hmi.Core.Controls
{
    /// Customer experience (usage) logging of the graph features: not collected here.
    public static partial class CeipHelper
    {
        /// Logs that the visible (time axis) range of a graph was changed.
        public static void CeipLogVisibleRangeChanged(NationalInstruments.Hmi.Core.Controls.ViewModels.HmiGraphViewModel graph)
        {
        }
    }
}

namespace NationalInstruments.Design
{
    public partial class VisualViewModel
    {
        /// The transaction manager of the model the view model shows.
        public ITransactionManager TransactionManager => Element?.TransactionManager;

        /// The view element that stands for this view model on screen (set when the view is made).
        public object ProxiedElement { get; set; }
    }
}

namespace NationalInstruments.Controls
{
    /// A two-state button (LED, switch) of a panel; Value is its state.
    public partial class BooleanButton : System.Windows.Controls.Primitives.ButtonBase
    {
        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register(nameof(Value), typeof(bool), typeof(BooleanButton), new System.Windows.PropertyMetadata(false));

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    /// A boolean button that shows content for each state.
    public partial class BooleanContentButton : BooleanButton
    {
        public static readonly System.Windows.DependencyProperty TrueContentProperty =
            System.Windows.DependencyProperty.Register(nameof(TrueContent), typeof(object), typeof(BooleanContentButton), new System.Windows.PropertyMetadata(null));

        public static readonly System.Windows.DependencyProperty FalseContentProperty =
            System.Windows.DependencyProperty.Register(nameof(FalseContent), typeof(object), typeof(BooleanContentButton), new System.Windows.PropertyMetadata(null));

        public object TrueContent
        {
            get => GetValue(TrueContentProperty);
            set => SetValue(TrueContentProperty, value);
        }

        public object FalseContent
        {
            get => GetValue(FalseContentProperty);
            set => SetValue(FalseContentProperty, value);
        }
    }

    /// A control that shows (or edits) a string.
    public partial class StringControl : System.Windows.Controls.Control
    {
        public static readonly System.Windows.DependencyProperty TextProperty =
            System.Windows.DependencyProperty.Register(nameof(Text), typeof(string), typeof(StringControl), new System.Windows.PropertyMetadata(string.Empty));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    /// A control model that runs an action (e.g. a sequence) given by its Action (path) and ActionType.
    public partial interface ISequenceModel
    {
        string Action { get; set; }

        int ActionType { get; set; }
    }
}

namespace NationalInstruments.Core
{
    /// Tells whether a queued asynchronous operation is still worth running.
    public delegate bool CheckAsyncOperationValid();

    public sealed partial class PlatformDispatcher
    {
        /// Runs the action when the check (made when it runs) says the operation is still valid.
        public void BeginInvoke(CheckAsyncOperationValid isValid, Action action) => InvokeIfNecessary(() => isValid == null || isValid(), action);
    }
}

namespace NationalInstruments.Design
{
    /// A view model that adds to another element's (primary) view model, e.g. a tool tip provider.
    public partial class SecondaryElementViewModel : ElementViewModel
    {
        public SecondaryElementViewModel(Element model, IElementViewModel primaryViewModel) : base(model)
        {
            PrimaryViewModel = primaryViewModel;
        }

        /// The view model this one adds to.
        public IElementViewModel PrimaryViewModel { get; }
    }
}

namespace NationalInstruments.Design
{
    public partial class StaticTextFactory
    {
        public System.Windows.TextTrimming TextTrimming { get; set; } = System.Windows.TextTrimming.CharacterEllipsis;

        public System.Windows.TextWrapping TextWrapping { get; set; } = System.Windows.TextWrapping.NoWrap;
    }
}

namespace NationalInstruments.Core.IO
{
    /// A filter of a file dialog: a label and the file extensions (without the dot) it lets through.
    public partial class FileDialogFilter
    {
        public FileDialogFilter()
        {
        }

        public FileDialogFilter(string label, params string[] extensions)
        {
            Label = label;
            Extensions = extensions ?? new string[0];
        }

        public string Label { get; set; }

        public IEnumerable<string> Extensions { get; set; } = new string[0];
    }
}

namespace NationalInstruments.Controls
{
    /// A named pair of design colors (a theme) controls can be given.
    public sealed partial class ControlDesignPair
    {
        public ControlDesignPair(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    /// Applies color themes to the visuals of controls; keeps the theme each visual was given.
    public static partial class ControlColorTable
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, ControlDesignPair> _themes =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, ControlDesignPair>();

        public static System.Threading.Tasks.Task SetThemeColorPaletteAsync(PlatformVisual visual, ControlDesignPair theme, Element model, NationalInstruments.Composition.ICompositionHost host)
        {
            var key = (object)visual?.Visual ?? visual;
            if (key != null)
            {
                _themes.Remove(key);
                if (theme != null) _themes.Add(key, theme);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}

namespace NationalInstruments.PanelCommon.Design
{
    /// View model of a composable boolean button (a part of a composed control, e.g. a sequence control's start button).
    public partial class ComposableBooleanButtonViewModel : ViewElementViewModel
    {
        public ComposableBooleanButtonViewModel(Element model) : base(model)
        {
        }

        /// Whether the button can be copied on its own.
        public bool IsCopyable { get; set; } = true;

        /// Whether the button can be moved.
        public bool IsMovable { get; set; } = true;

        /// The directions the button can be resized in.
        public ResizeDirections ResizeSetting { get; set; } = ResizeDirections.All;

        public override ResizeDirections ResizeDirections => ResizeSetting;
    }
}

namespace NationalInstruments.Hmi.Core.Screen
{
    public abstract partial class BaseScreenEditControl
    {
        /// Makes a timer that calls back on the dispatcher while this editor shows the screen (not started).
        public PlatformDispatcherTimer CreatePlatformDispatcherTimer(TimeSpan interval, PlatformDispatcher dispatcher, PlatformDispatcherPriority priority, EventHandler callback) =>
            new PlatformDispatcherTimer(interval, dispatcher, priority, callback);
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformVisual
    {
        /// The bounds of this visual relative to another one (its own size at the origin when either is not a WPF element).
        public SMRect GetVisualRect(PlatformVisual relativeTo)
        {
            if (Visual is System.Windows.FrameworkElement element)
            {
                var origin = new System.Windows.Point(0, 0);
                if (relativeTo?.Visual is System.Windows.Media.Visual ancestor && element.IsDescendantOf(ancestor))
                {
                    origin = element.TransformToAncestor(ancestor).Transform(origin);
                }
                return new SMRect(origin.X, origin.Y, element.ActualWidth, element.ActualHeight);
            }
            return new SMRect(0, 0, 0, 0);
        }
    }
}

namespace NationalInstruments.PanelCommon.Design
{
    /// View model of a control's label.
    public partial class LabelViewModel : ViewElementViewModel
    {
        public LabelViewModel(Element model) : base(model)
        {
        }
    }
}

namespace NationalInstruments.MocCommon.Design
{
    /// The configuration pane groups of controls and indicators.
    public static partial class MocCommonCommands
    {
        public static readonly ICommandEx ControlSettingsCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.MocCommonCommands:ControlSettings", "Control settings");
    }

    /// The control / indicator switch of configuration based software controls.
    public static partial class ConfigurationBasedSoftwareControlIndicatorCommands
    {
        public static readonly ICommandEx ControlIndicatorCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.ConfigurationBasedSoftwareControlIndicatorCommands:ControlIndicator", "Control / indicator");
    }
}

namespace NationalInstruments.Controls.Design
{
    /// The commands of boolean controls.
    public static partial class BooleanControlCommands
    {
        public static readonly ICommandEx TrueContentCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.BooleanControlCommands:TrueContent", "True content");
        public static readonly ICommandEx FalseContentCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.BooleanControlCommands:FalseContent", "False content");
        public static readonly ICommandEx DefaultValueCommandInstance = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.BooleanControlCommands:DefaultValue", "Default value");
    }
}

namespace NationalInstruments.Controls.Design
{
    /// The commands that show or hide the parts of a graph (plot area, scales, ...).
    public static partial class GraphCommands
    {
        public static readonly ICommandEx GraphPartsGroupCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.GraphCommands:GraphParts", "Graph parts");
        public static readonly ICommandEx ShowPlotAreaCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.GraphCommands:ShowPlotArea", "Plot area");
        public static readonly ICommandEx ShowScaleAxesCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.GraphCommands:ShowScaleAxes", "Scales");
        public static readonly ICommandEx ShowRangeAxesCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.GraphCommands:ShowRangeAxes", "Range axes");
        public static readonly ICommandEx ShowStatisticsLabelCommand = NationalInstruments.Design.ConfigurationPaneCommands.Group("NI.GraphCommands:ShowStatisticsLabel", "Statistics label");

        /// Adds the commands of the graph parts asked for, in a graph parts group.
        public static void AddGraphPartCommandsContent(ICommandPresentationContext context, bool plotArea, bool scaleAxes, bool ranAxes, bool statisticsLabel)
        {
            using (context.AddGroup(GraphPartsGroupCommand))
            {
                if (plotArea) context.Add(ShowPlotAreaCommand);
                if (scaleAxes) context.Add(ShowScaleAxesCommand);
                if (ranAxes) context.Add(ShowRangeAxesCommand);
                if (statisticsLabel) context.Add(ShowStatisticsLabelCommand);
            }
        }
    }
}

namespace NationalInstruments.Restricted
{
    /// Loads the resources (styles, templates) that components ship (named by the plug-in's dialogs; nothing is called on it).
    public static partial class ComponentResourceLoader
    {
    }
}
