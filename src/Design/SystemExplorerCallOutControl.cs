using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Control that represents a callout for workspace control.
    /// </summary>
    [TemplatePart(Name = dismissButtonPartName, Type = typeof(Button))]
    public class SystemExplorerCallOutControl : Control, INotifyPropertyChanged
    {
        private const string dismissButtonPartName = "PART_DismissButton";
        private const double FooterHeight = 9;

        /// <summary>
        /// Half the width of the callout's frame line: the frame is drawn this far inside the control's edges.
        /// </summary>
        public const double ActualHalfBorderWidth = 0.5;

        /// <summary>
        /// Gap between the bottom of the anchoring element and the tip of the callout's arrow.
        /// </summary>
        public const double VerticalCalloutOffset = 2.0;

        /// <summary>
        /// Horizontal position of the arrow tip, measured from the left edge.
        /// </summary>
        private double _arrowOffset = 0;
        /// <summary>
        /// Constructor for SystemExplorerCallOutControl
        /// </summary>
        /// <param name="arrowOffset"> Where to put the arrow on the bottom of the control relative to the left. </param>
        public SystemExplorerCallOutControl(double arrowOffset)
        {
            DefaultStyleKey = typeof(SystemExplorerCallOutControl);
            Loaded += OnLoaded;
            FramePolyPoints = new ObservableCollection<Point>();
            // The template binds to this control's own FramePolyPoints, Text and ButtonText.
            DataContext = this;
            _arrowOffset = arrowOffset;
        }

        /// <summary>
        /// The polyline points that make up the callout box and arrow.
        /// </summary>
        public ObservableCollection<Point> FramePolyPoints { get; }
        
        /// <summary>
        /// The text that appears on the dismiss button.
        /// </summary>
        public string ButtonText => "Ok, got it";

        /// <summary>
        /// The text that appears on the callout box.
        /// </summary>
        public string Text => "Start by configuring your system\nwith System Explorer here.";

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Built on Loaded because the frame uses DesiredSize, which is only set after
            // measuring. Before that, the width and height are zero.
            CreateNotificationBox();
        }

        /// <summary>
        /// Called when ApplyTemplate is called on the control.  Gets the template parts and attaches event handlers to them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var button = GetTemplateChild(dismissButtonPartName) as Button;
            if (button != null)
            {
                button.Click += OnDismissButtonClicked;
            }
        }

        /// <summary>
        /// Called when the dismiss button is clicked.
        /// </summary>
        public event System.EventHandler DismissButtonClicked;

        /// <summary>
        /// Called when the dismiss button is clicked.
        /// </summary>
        protected virtual void OnDismissButtonClicked(object sender, RoutedEventArgs e)
        {
            DismissButtonClicked?.Invoke(sender, e);
        }

        private void CreateNotificationBox()
        {
            FramePolyPoints.Clear();
            // The arrow base runs from 7 left of the tip to 8 right of it. For example, with an
            // offset of 40 the base spans 33 to 48 and the tip is at (40, 0).
            var arrowOffset = _arrowOffset - 7;
            // The box top sits below the footer band. The extra 0.5, like the horizontal 0.5,
            // equals ActualHalfBorderWidth. Example: 9 + 0.5 = 9.5.
            var verticalOffset = FooterHeight + 0.5;
            var horizontalOffset = 0.5;


            // reguar box
            FramePolyPoints.Add(new Point(horizontalOffset, verticalOffset));
            FramePolyPoints.Add(new Point(arrowOffset, verticalOffset));

            // the arrow
            FramePolyPoints.Add(new Point(arrowOffset+7, 0));
            FramePolyPoints.Add(new Point(arrowOffset+15, verticalOffset));

            // right corners
            FramePolyPoints.Add(new Point(DesiredSize.Width + horizontalOffset, verticalOffset));
            // The bottom edge is inset by the same 9.5 as the top, so the box height is
            // DesiredSize.Height minus 19.
            FramePolyPoints.Add(new Point(DesiredSize.Width + horizontalOffset, DesiredSize.Height - verticalOffset));
            FramePolyPoints.Add(new Point(horizontalOffset, DesiredSize.Height - verticalOffset));
            // Raised once, after every point has been added.
            OnPropertyChanged("FramePolyPoints");
        }

        /// <summary>
        /// This event is raised when a property of this class has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property of this class is changed.
        /// </summary>
        /// <param name="info">Name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
