/*
 * Draws a focus marker around a node as four corner brackets, each made of two dark strokes
 * continued by short white strokes, set a few units outside the node's bounds. The constructor
 * stores the node and binds an empty inner grid's width and height to the node's actual size, so
 * the outer layout follows the node as it resizes. That inner grid shares a grid that has a
 * negative margin with a SelectionRectangle, which takes the slot's full size and paints the
 * brackets in OnRender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Helper class that represents selection visual around node with selection rectangle.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Grid" />
    public class FocusedNodeSelectionVisual : Grid
    {
        /// <summary>
        /// Node dependency property that describes underlying node.
        /// </summary>
        //POCO-based is OK for WPF property
#pragma warning disable NIAvoid0006 // POCO-based types are not allowed in dependency properties
        public static readonly DependencyProperty NodeProperty = DependencyProperty.Register(
#pragma warning restore NIAvoid0006 // POCO-based types are not allowed in dependency properties
            "Node",
            typeof (FrameworkElement),
            typeof (FocusedNodeSelectionVisual),
            new PropertyMetadata(null));

        /// <summary>
        /// Applied as a negative margin on every side, so the drawing area is 6 units wider and
        /// taller than the node. For example, a 100x40 node gets a 106x46 area.
        /// </summary>
        private const float DefaultSelectionMargin = 3;

        private readonly SelectionRectangle _selectionRect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FocusedNodeSelectionVisual"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public FocusedNodeSelectionVisual(FrameworkElement node)
        {
            // Stored through the dependency property, so the getter below reads back the same
            // element.
            Node = node;
            // Binding to ActualWidth and ActualHeight, not Width and Height, follows the node's
            // laid-out size even when it has no explicit size.
            var widthBinding = new Binding("ActualWidth")
            {
                Source = node
            };
            var heightBinding = new Binding("ActualHeight")
            {
                Source = node
            };
            // This grid has no children. It only carries the node's size into layout so the
            // surrounding grid matches the node.
            var corners = new Grid();
            corners.SetBinding(WidthProperty, widthBinding);
            corners.SetBinding(HeightProperty, heightBinding);

            // Makes this visual the default binding source for descendants that bind without their
            // own source.
            DataContext = this;

            // The negative margin lets this grid reach past the node's size on all sides, which
            // gives the rectangle room to draw outside the node.
            var rectangles = new Grid
            {
                Margin = new Thickness(-DefaultSelectionMargin)
            };

            _selectionRect = new SelectionRectangle();

            // Both children sit in the same single cell, so the rectangle stretches to that slot,
            // which is the node's size plus the margin.
            rectangles.Children.Add(_selectionRect);
            rectangles.Children.Add(corners);

            Children.Add(rectangles);
        }

        /// <summary>
        /// Has no children and no layout logic of its own. It draws the brackets directly in
        /// OnRender at whatever size layout gives it.
        /// </summary>
        private class SelectionRectangle : FrameworkElement
        {
            private const double StrokeThickness = 1;
            private const double FocusEdgeLength = 8;
            private const double WhitePenLength = 3;

            private Pen _focusPen;
            private Pen _whitePen;

            public SelectionRectangle()
            {
                _focusPen = new Pen(PlatformBrushes.Text, StrokeThickness);
                // A frozen pen cannot be changed, so one instance can be reused on every render
                // without change tracking.
                _focusPen.Freeze();

                _whitePen = new Pen(Brushes.White, StrokeThickness);
                _whitePen.Freeze();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // Insets the rectangle by half a stroke so 1-unit lines sit on pixel centres. For
                // example, ActualWidth 106 gives Left 0.5, width 105 and Right 105.5. Max(0, …)
                // keeps the size non-negative when the element is smaller than a stroke.
                var pixelAdjustment = StrokeThickness;
                var halfPixelAdjustment = pixelAdjustment*0.5;
                var rect = new Rect(
                    halfPixelAdjustment,
                    halfPixelAdjustment,
                    System.Math.Max(0, ActualWidth - pixelAdjustment),
                    System.Math.Max(0, ActualHeight - pixelAdjustment));

                //draw the parts of the lines that represent the corners
                drawingContext.DrawLine(
                    _focusPen,
                    new Point(rect.X - halfPixelAdjustment, rect.Top),
                    new Point(rect.Left + FocusEdgeLength, rect.Top));
                // Each corner follows the same pattern: a dark stroke 8 units along each edge,
                // then a white stroke 3 units further out. The horizontal dark stroke starts half
                // a stroke outside the corner so the corner pixel is fully covered.
                drawingContext.DrawLine(
                    _focusPen,
                    rect.TopLeft,
                    new Point(rect.Left, rect.Top + FocusEdgeLength));
                // The white stroke starts half a stroke before the dark one ends, so the two
                // overlap and leave no gap. With Left 0.5, the dark stroke runs from 0 to 8.5 and
                // the white one from 8.0 to 11.5.
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Left + FocusEdgeLength - halfPixelAdjustment, rect.Top),
                    new Point(rect.Left + FocusEdgeLength + WhitePenLength, rect.Top));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Left, rect.Top + FocusEdgeLength - halfPixelAdjustment),
                    new Point(rect.Left, rect.Top + FocusEdgeLength + WhitePenLength));

                // The top-right corner mirrors the top-left one, with the offsets subtracted from
                // Right.
                drawingContext.DrawLine(
                    _focusPen,
                    new Point(rect.Right + halfPixelAdjustment, rect.Top),
                    new Point(rect.Right - FocusEdgeLength, rect.Top));
                drawingContext.DrawLine(
                    _focusPen,
                    rect.TopRight,
                    new Point(rect.Right, rect.Top + FocusEdgeLength));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Right - FocusEdgeLength + halfPixelAdjustment, rect.Top),
                    new Point(rect.Right - FocusEdgeLength - WhitePenLength, rect.Top));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Right, rect.Top + FocusEdgeLength - halfPixelAdjustment),
                    new Point(rect.Right, rect.Top + FocusEdgeLength + WhitePenLength));

                // The bottom-right corner measures upward from Bottom, so its vertical offsets are
                // negated.
                drawingContext.DrawLine(
                    _focusPen,
                    new Point(rect.Right + halfPixelAdjustment, rect.Bottom),
                    new Point(rect.Right - FocusEdgeLength, rect.Bottom));
                drawingContext.DrawLine(
                    _focusPen,
                    rect.BottomRight,
                    new Point(rect.Right, rect.Bottom - FocusEdgeLength));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Right - FocusEdgeLength + halfPixelAdjustment, rect.Bottom),
                    new Point(rect.Right - FocusEdgeLength - WhitePenLength, rect.Bottom));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Right, rect.Bottom - FocusEdgeLength + halfPixelAdjustment),
                    new Point(rect.Right, rect.Bottom - FocusEdgeLength - WhitePenLength));

                // The bottom-left corner goes rightward from Left and upward from Bottom.
                drawingContext.DrawLine(
                    _focusPen,
                    new Point(rect.X - halfPixelAdjustment, rect.Bottom),
                    new Point(rect.Left + FocusEdgeLength, rect.Bottom));
                drawingContext.DrawLine(
                    _focusPen,
                    rect.BottomLeft,
                    new Point(rect.Left, rect.Bottom - FocusEdgeLength));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Left + FocusEdgeLength - halfPixelAdjustment, rect.Bottom),
                    new Point(rect.Left + FocusEdgeLength + WhitePenLength, rect.Bottom));
                drawingContext.DrawLine(
                    _whitePen,
                    new Point(rect.Left, rect.Bottom - FocusEdgeLength + halfPixelAdjustment),
                    new Point(rect.Left, rect.Bottom - FocusEdgeLength - WhitePenLength));
            }
        }

        /// <summary>
        /// Node dependency property represents underlying node.
        /// </summary>
        public FrameworkElement Node
        {
            get
            {
                // The cast is safe because the property is registered with type FrameworkElement,
                // so only that type or null can be stored.
                return (FrameworkElement) GetValue(NodeProperty);
            }
            set
            {
                SetValue(NodeProperty, value);
            }
        }
    }
}
