// Stand-in for NI's HMI framework channel mapping UI (namespace NationalInstruments.Hmi.Core.Controls.Mapping):
// written from the plug-in's callers; not NI code. The options and the provider contract carry no WPF; the
// mapping button and adorners are WPF views.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.SystemReflection;

namespace NationalInstruments.Hmi.Core.Controls.Mapping
{
    /// <summary>Returns the paths of the nodes that are selected (mapped) now.</summary>
    public delegate IList<string> GetSelectedNodesHandler();

    /// <summary>Event data of <see cref="IMappingControlOptions.MappingControlOptionChanged"/>.</summary>
    public partial class MappingControlOptionChangedEventArgs : EventArgs
    {
        public MappingControlOptionChangedEventArgs(string mappingControlOption, object value)
        {
            MappingControlOption = mappingControlOption;
            Value = value;
        }

        public string MappingControlOption { get; }

        public object Value { get; }
    }

    /// <summary>What a channel mapping control offers for selection.</summary>
    public partial interface IMappingControlOptions
    {
        bool AllowMultipleSelections { get; }

        IReadOnlyList<ICapability> RequiredCapabilities { get; }

        string IconPath { get; }

        IList<NIType> SupportedTypes { get; }

        event EventHandler<MappingControlOptionChangedEventArgs> MappingControlOptionChanged;
    }

    /// <summary>Options of a channel mapping control; changing the required capabilities raises an event.</summary>
    public partial class MappingControlOptions : IMappingControlOptions
    {
        private IReadOnlyList<ICapability> _requiredCapabilities = Array.Empty<ICapability>();

        public bool AllowMultipleSelections { get; set; }

        public IReadOnlyList<ICapability> RequiredCapabilities
        {
            get => _requiredCapabilities;
            set
            {
                _requiredCapabilities = value ?? Array.Empty<ICapability>();
                NotifyMappingControlOptionChanged(nameof(RequiredCapabilities), _requiredCapabilities);
            }
        }

        public string IconPath { get; set; } = string.Empty;

        public IList<NIType> SupportedTypes { get; set; } = new List<NIType>();

        public event EventHandler<MappingControlOptionChangedEventArgs> MappingControlOptionChanged;

        /// <summary>Raises <see cref="MappingControlOptionChanged"/> for an option that got a new value.</summary>
        protected void NotifyMappingControlOptionChanged(string option, object value)
        {
            MappingControlOptionChanged?.Invoke(this, new MappingControlOptionChangedEventArgs(option, value));
        }
    }

    /// <summary>A control that lets the user pick the nodes (channels) a control is mapped to.</summary>
    public partial interface IMappingControl
    {
        UIElement Visual { get; }

        IList<string> SelectedNodes { get; }

        event EventHandler<SelectedNodesEventArgs> SelectedNodesChanged;

        void CleanupEvents();
    }

    /// <summary>Creates mapping controls and the adorners that open them.</summary>
    public partial interface IMappingControlProvider
    {
        IMappingControl CreateMappingControl(GetSelectedNodesHandler selectedNodesHandler, IMappingControlOptions options);

        ControlAdorner CreateMappingHardSelectAdorner(PlatformVisual visual, Placement placement, IMappingControl control, IElementViewModel viewModel);

        ControlAdorner CreateMappingSoftSelectAdorner(PlatformVisual visual, Placement placement, IMappingControl control, IElementViewModel viewModel);
    }

    /// <summary>An adorner that shows a control at a placement around the adorned element.</summary>
    public partial class ControlAdorner : Adorner
    {
        private readonly VisualCollection _children;

        public ControlAdorner(UIElement adornedElement, FrameworkElement control, Placement placement)
            : base(adornedElement)
        {
            Control = control;
            Placement = placement;
            _children = new VisualCollection(this);
            if (control != null)
            {
                _children.Add(control);
            }
        }

        public FrameworkElement Control { get; }

        public Placement Placement { get; }

        protected override int VisualChildrenCount => _children.Count;

        protected override Visual GetVisualChild(int index) => _children[index];

        protected override Size MeasureOverride(Size constraint)
        {
            Control?.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Control != null)
            {
                var size = Control.DesiredSize;
                Control.Arrange(new Rect(PositionOf(size, finalSize), size));
            }

            return finalSize;
        }

        private Point PositionOf(Size control, Size adorned)
        {
            switch (Placement.ToString())
            {
                case "Right":
                case "RightCenter":
                    return new Point(adorned.Width, (adorned.Height - control.Height) / 2);
                case "LeftCenter":
                case "Left":
                    return new Point(-control.Width, (adorned.Height - control.Height) / 2);
                case "BottomRight":
                    return new Point(adorned.Width - control.Width, adorned.Height);
                default:
                    return new Point(adorned.Width, 0);
            }
        }
    }

    /// <summary>The button that opens a mapping control in a popup.</summary>
    public partial class MappingButton : Button
    {
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public MappingButton(IMappingControl mappingControl, Placement placement, IElementViewModel viewModel)
        {
            MappingControl = mappingControl;
            Placement = placement;
            ViewModel = viewModel;
            Content = "...";
            _popup.PlacementTarget = this;
            Click += (sender, e) => OpenMappingControl();
        }

        public IMappingControl MappingControl { get; set; }

        public Placement Placement { get; }

        public IElementViewModel ViewModel { get; }

        public bool HardSelected { get; set; }

        public void OpenMappingControl()
        {
            if (MappingControl?.Visual == null)
            {
                return;
            }

            _popup.Child = MappingControl.Visual;
            _popup.IsOpen = true;
        }
    }

    /// <summary>The adorner that shows a <see cref="MappingButton"/> next to a control.</summary>
    public partial class MappingButtonAdorner : ControlAdorner
    {
        public MappingButtonAdorner(PlatformVisual visual, MappingButton button, Placement placement)
            : base(visual?.AsUIElement, button, placement)
        {
            MappingButton = button;
        }

        public MappingButton MappingButton { get; }

        public void OpenMappingControl() => MappingButton?.OpenMappingControl();

        /// <summary>Grows a soft selection rectangle so that it includes the mapping buttons among the adorners.</summary>
        public static SMRect ExpandSoftSelectionRectangle(SMRect rectangle, Collection<Adorner> adorners)
        {
            var result = rectangle;
            foreach (var adorner in adorners?.OfType<MappingButtonAdorner>() ?? Enumerable.Empty<MappingButtonAdorner>())
            {
                var size = adorner.MappingButton?.DesiredSize ?? Size.Empty;
                if (!size.IsEmpty)
                {
                    result = new SMRect(result.Left, result.Top, result.Width + size.Width, Math.Max(result.Height, size.Height));
                }
            }

            return result;
        }
    }

    /// <summary>Shows a mapping control in the configuration pane.</summary>
    public partial class SingleMappingVisualFactory : VisualFactory
    {
        public SingleMappingVisualFactory(IMappingControl mappingControl)
        {
            MappingControl = mappingControl;
            CreateLabel = false;
        }

        public IMappingControl MappingControl { get; }

        protected override PlatformVisual CreateVisual() => PlatformVisual.CastToVisual(MappingControl?.Visual);
    }
}
