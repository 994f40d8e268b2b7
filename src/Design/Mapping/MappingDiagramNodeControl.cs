/*
 * Draws a mapping diagram node as a bordered list view with a header image, up to two header text
 * lines, striped terminal rows and per-terminal glyphs. Terminals flagged as removed content get a
 * gray row, a tiled pattern, a separate arrow glyph, and cannot be dragged. While rendering, the
 * rectangles of drawn glyphs are recorded in _glyphBounds, and mouse hit testing reads them back,
 * so clicks on a message glyph are swallowed and double-clicks highlight the related message.
 * Width measurement and drawing share the same margin helpers, so a measured terminal width
 * matches the space the drawing code later removes. When the base class requests a command popup,
 * a searchable tree of swap targets opens, and picking an item swaps terminals, closes the popup
 * and requests a new measure.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.Design;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Core;
using NationalInstruments.ConfigurationUI;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Resources;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Customises the base list-view node control: its overrides measure and render the node, and
    /// its private helpers build the terminal swap popup.
    /// </summary>
    internal class MappingDiagramNodeControl : NodeListViewControl
    {
        /// <summary>
        /// Padding beside the glyphs, used on both sides when a terminal has no glyphs and on the
        /// left-side terminal layout when it has glyphs.
        /// </summary>
        private const int DefaultHorizontalMargin = 15;
        /// <summary>
        /// Thickness of the outer border ring and of the horizontal divider lines, and the amount
        /// the highlight grows above and below a row.
        /// </summary>
        private const int DividerSize = 1;
        /// <summary>
        /// Width and height, in device-independent units, of one tile of the removed-content
        /// pattern.
        /// </summary>
        private const int RemovedContentTileSize = 15;
        /// <summary>
        /// Corner radius of the outer rounded rectangle; the inner background uses this minus
        /// DividerSize.
        /// </summary>
        private const double PanelCornerRadius = 4;

        /// <summary>
        /// Rectangles of the glyphs drawn per terminal during the last render. Cleared at the start
        /// of RenderTerminalsBackground, filled by DrawTerminalGlyphsAndUpdateBounds and read by
        /// HitTestTerminalMessageGlyph, so hit testing reflects the most recent paint only.
        /// </summary>
        private IDictionary<IListViewTerminalViewModel, IEnumerable<SMRect>> _glyphBounds =
            new Dictionary<IListViewTerminalViewModel, IEnumerable<SMRect>>();

        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        private static readonly PlatformBrush _borderAndForegroundBrush;
        private static readonly PlatformBrush _dividerBrush;
        private static readonly PlatformBrush _whiteTerminalBackgroundBrush;
        private static readonly PlatformBrush _grayTerminalBackgroundBrush;
        private static readonly List<PlatformBrush> _terminalBrushes;
        private static readonly ImageBrush _removedContentTileBrush;
        private static readonly NineGridData _removedArrowGlyph;
        /// <summary>
        /// Per-instance brush for header text; it is cloned so that setting Opacity affects only
        /// this copy.
        /// </summary>
        private Brush _textBrush;

        public MappingDiagramNodeControl()
        {
            // A one-unit border around the control, matching the inner inset used in
            // RenderBorderAndBackground.
            BorderSize = MappingDiagramNodeControl.DividerSize;
            DividerBrush = _dividerBrush;
            BorderBrush = _borderAndForegroundBrush;
            _textBrush = PlatformBrushes.NITrueBlack.Brush.Clone();
            _textBrush.Opacity = 0.9;
        }

        private MappingDiagramNode MappingNode
        {
            // Throws InvalidCastException if Model is some other node type; a null Model yields
            // null.
            get { return ((MappingDiagramNode)Model); }
        }

        /// <summary>
        /// A press on a message glyph returns false without calling the base, so it does not start
        /// the usual terminal click or drag handling; the glyph reacts to double-click instead.
        /// </summary>
        protected override bool ProcessMouseLeftButtonDown(UIPosition position)
        {
            if (HitTestTerminalMessageGlyph(position) == null)
            {
                return base.ProcessMouseLeftButtonDown(position);
            }

            return false;
        }
        
        /// <summary>
        /// The event is marked handled only when a message glyph was hit, so double-clicks
        /// elsewhere keep their normal routing.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            var terminal = HitTestTerminalMessageGlyph(new UIPosition(this, e));
            terminal?.HighlightMessageInErrorsAndWarningsPane();
            e.Handled = terminal != null;
        }

        /// <summary>
        /// Returns the terminal under the point only if it has messages and the point, converted to
        /// this control's coordinates, falls inside one of that terminal's glyph rectangles from
        /// the last render; otherwise null.
        /// </summary>
        private MappingDiagramNodeTerminalViewModel HitTestTerminalMessageGlyph(UIPosition position)
        {
            var terminal = HitTestTerminal(position) as MappingDiagramNodeTerminalViewModel;
            if (terminal?.HasMessages == true)
            {
                if (_glyphBounds.TryGetValue(terminal, out var glyphBounds)
                    && glyphBounds.Any(b => b.Contains(position.GetPosition(this))))
                {
                    return terminal;
                }
            }

            return null;
        }

        /// <summary>
        /// Width = arrow-side margin + text width + glyph-side margin. For example, an arrow margin
        /// of 18, text 60 wide, one 16-wide glyph, left-side padding 15 and border 1 give 18 + 60 +
        /// (16 + 15 + 1) = 110.
        /// </summary>
        protected override double MeasureTerminalWidth(IListViewTerminalViewModel terminal)
        {
            var formattedText = CreateFormattedText(terminal.Name, new FontFamily(LocalizedResources.DiagramFontFamily), terminal.TextBrush);
            formattedText.SetFontWeight(terminal.TextFontWeight);

            double requestedWidth = formattedText.Width;
            float terminalHeight = terminal.BoundsForListView.Height;

            return GetArrowSideMargin(terminalHeight) +
                requestedWidth +
                GetGlyphSideMargin(terminal, GetTerminalBounds(terminal));
        }

        /// <summary>
        /// Fills the whole control with the border brush, then paints the background on a rectangle
        /// inset by DividerSize on each side; the inner corner radius shrinks by the same amount so
        /// the visible ring stays one unit thick around the corners.
        /// </summary>
        protected override void RenderBorderAndBackground(DrawingContext drawingContext)
        {
            drawingContext.DrawRoundedRectangle(
                _borderAndForegroundBrush,
                null,
                new Rect(new Point(0, 0), RenderSize),
                PanelCornerRadius,
                PanelCornerRadius);

            drawingContext.DrawRoundedRectangle(
                BackgroundBrush,
                null,
                new Rect(
                    MappingDiagramNodeControl.DividerSize,
                    MappingDiagramNodeControl.DividerSize,
                    RenderSize.Width - MappingDiagramNodeControl.DividerSize * 2,
                    RenderSize.Height - MappingDiagramNodeControl.DividerSize * 2),
                PanelCornerRadius - MappingDiagramNodeControl.DividerSize,
                PanelCornerRadius - MappingDiagramNodeControl.DividerSize);
        }

        protected override void RenderTerminalsBackground(DrawingContext drawingContext)
        {
            // Emptied before the glyphs are drawn again, so terminals that no longer show glyphs
            // leave no stale hit rectangles.
            _glyphBounds.Clear();

            MappingDiagramNode node = Model as MappingDiagramNode;
            if (node == null) return;

            // Rows are painted from the top of the first vertical chunk, one terminal height
            // apart.
            float offsetTop = node.OffsetForVerticalChunk(0);
            double nodeWidth = RenderSize.Width - BorderSize * 2;
            float terminalHeight = node.TerminalHeight;
            int terminalIndex = 0;

            // Only whole rows that end at or above the footer are painted; for example, with
            // height 100, footer 10 and row height 20, rows continue while the row bottom stays at
            // or below 90.
            while (offsetTop + terminalHeight <= node.Height - node.ListViewFooterHeight)
            {
                Rect rect = new Rect(BorderSize, offsetTop, nodeWidth, terminalHeight);
                // A row is treated as removed content when any terminal whose hotspot Y lies
                // inside the row renders as removed content; the cast expects every terminal to be
                // a mapping terminal view model.
                if (Terminals.Where(terminal =>
                    terminal.Hotspot.Y >= offsetTop &&
                    terminal.Hotspot.Y < offsetTop + terminalHeight)
                    .Any(terminal => ((MappingDiagramNodeTerminalViewModel)terminal).RendersAsRemovedContent))
                {
                    drawingContext.DrawRectangle(
                        _grayTerminalBackgroundBrush,
                        null,
                        rect);

                    // The pattern brush is mostly transparent, so it is drawn on top of the gray
                    // fill to give gray with faint stripes.
                    drawingContext.DrawRectangle(_removedContentTileBrush, null, rect);
                }
                else
                {
                    // Row brushes alternate by row index: row 0 gets the first brush, row 1 the
                    // second, row 2 the first again. Removed rows still advance the index.
                    drawingContext.DrawRectangle(
                        _terminalBrushes.ElementAt(terminalIndex % _terminalBrushes.Count),
                        null,
                        rect);
                }

                terminalIndex++;
                offsetTop += terminalHeight;
            }

            if (terminalIndex > 0)
            {
                // Only draw the divider below the header if there are terminals in the list view
                drawingContext.DrawRectangle(
                    _borderAndForegroundBrush,
                    null,
                    new Rect(
                        BorderSize,
                        node.ListViewHeaderHeight - MappingDiagramNodeControl.DividerSize,
                        nodeWidth,
                        MappingDiagramNodeControl.DividerSize));
            }

            // After the loop offsetTop is the bottom of the last painted row, so this line closes
            // the list; with no rows it sits at the first chunk offset.
            drawingContext.DrawRectangle(
                _borderAndForegroundBrush,
                null,
                new Rect(BorderSize, offsetTop, nodeWidth, MappingDiagramNodeControl.DividerSize));
        }

        /// <summary>
        /// Draws nothing when there is no image. The image is scaled into a 28 by 28 box and placed
        /// inside a 6-unit inset; text follows 5 units to its right.
        /// </summary>
        protected override void RenderHeader(DrawingContext drawingContext)
        {
            if (ImageSource == null)
            {
                return;
            }


            SMRect imageBounds = new SMRect(
                6,
                6,
                ActualWidth - 6 * 2,
                HeaderHeight - 6 * 2);

            Size imageSize = SizeToConstraintMaintainAspectRatio(
                new Size(ImageSource.Width, ImageSource.Height),
                new Size(
                    28,
                    28));

            // If small width (i.e. AO), the image will not align to the right.
            ImageWidth = imageSize.Width;

            // When the image does not fit, neither the image nor any header text is drawn.
            if (imageBounds.Width < imageSize.Width)
            {
                // Truncated
                return;
            }

            drawingContext.DrawImage(
                ImageSource,
                new Rect(
                    imageBounds.Left,
                    imageBounds.Top,
                    imageSize.Width,
                    imageSize.Height));

            // Moves the left edge past the image plus a 5-unit gap. For example, width 200 gives
            // an inset width of 188; removing 28 + 5 leaves 155 for text.
            imageBounds = SMRect.ComputeMarginRect(
                imageBounds,
                (SMThickness)new Thickness(
                    imageSize.Width + 5,
                    0,
                    0,
                    0));

            // Text is drawn only if the remaining width exceeds the image width plus the gap; in
            // the example above, 155 > 33.
            if (HeaderTextVisible && imageBounds.Width > imageSize.Width + 5)
            {
                double nextLineTop = imageBounds.Top;
                string secondaryHeaderText = GetSecondaryHeaderText();
                string primaryHeaderText = MappingNode?.Documentation.InstanceName;

                // The second line appears only when it has visible characters and differs from the
                // instance name, so a duplicate name is never shown twice.
                bool displaySecondLine =
                    !string.IsNullOrWhiteSpace(secondaryHeaderText) &&
                    secondaryHeaderText != primaryHeaderText;

                if (!string.IsNullOrEmpty(primaryHeaderText))
                {
                    // When the instance name is the only line, it is vertically centred in the
                    // text area; otherwise it is top-aligned and its height moves the second line
                    // down.
                    nextLineTop += this.RenderHeaderTextLine(drawingContext, primaryHeaderText, FontWeights.Bold, imageBounds, nextLineTop, !displaySecondLine);
                }

                if (displaySecondLine)
                {
                    this.RenderHeaderTextLine(drawingContext, secondaryHeaderText, FontWeights.Normal, imageBounds, nextLineTop, false);
                }
            }
        }

        /// <summary>
        /// Starts from a fixed base of 34 units. The image is scaled to the header content height
        /// minus 4 with no width limit, which is a different constraint from the 28 by 28 box used
        /// in RenderHeader.
        /// </summary>
        protected override double MeasureHeaderWidth()
        {
            double measuredWidth = 34;

            if (ImageSource != null)
            {
                Size imageBounds = new Size(
                    ImageSource.Width,
                    ImageSource.Height);

                Size resultImageSize = SizeToConstraintMaintainAspectRatio(
                    imageBounds,
                    new Size(
                        double.PositiveInfinity,
                        HeaderContentRect.Height - 4));

                measuredWidth += resultImageSize.Width;
            }

            string secondaryHeaderText = GetSecondaryHeaderText();
            string primaryHeaderText = MappingNode?.Documentation.InstanceName;
            // Null text is measured as an empty string, so a missing name contributes zero width;
            // the wider of the two lines is used even if the second line would be hidden when
            // drawn.
            double headerTextWidth = CreateFormattedText(primaryHeaderText, FontWeights.Bold).Width;
            headerTextWidth = Math.Max(headerTextWidth, CreateFormattedText(secondaryHeaderText, FontWeights.Normal).Width);

            // The 5-unit gap is added only when there is visible text to place after the image.
            if (HeaderTextVisible && headerTextWidth > 0)
            {
                measuredWidth += 5;
                measuredWidth += headerTextWidth;
            }

            return measuredWidth;
        }

        private string GetSecondaryHeaderText()
        {
            // Throws InvalidCastException if the view model is not a mapping node view model.
            MappingDiagramNodeViewModel mappingViewModel = (MappingDiagramNodeViewModel)ViewModel;

            return mappingViewModel.SecondaryHeaderText;
        }

        /// <summary>
        /// Returns the drawn line's height so callers can stack lines. With center set, top moves
        /// down by half the spare height, for example (30 - 15) / 2 = 7.5.
        /// </summary>
        private double RenderHeaderTextLine(DrawingContext drawingContext, string text, FontWeight fontWeight, SMRect contentRect, double top, bool center)
        {
            var formattedText = CreateFormattedText(text, fontWeight);
            // Together with the single-line limit and character ellipsis set in
            // CreateFormattedText, this trims text that is wider than the content rectangle.
            formattedText.MaxTextWidth = contentRect.Width;
            if (center)
            {
                top += (contentRect.Height - formattedText.Height) / 2;
            }

            drawingContext.DrawText(formattedText, new Point(contentRect.Left, top));
            return formattedText.Height;
        }

        /// <summary>
        /// Builds single-line Verdana 12 text with the instance text brush. It uses this control's
        /// text formatting mode and DPI, so widths measured here match what is drawn.
        /// </summary>
        private FormattedText CreateFormattedText(string text, FontWeight fontWeight)
        {
            text = text ?? "";
            return new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Verdana"), FontStyles.Normal, fontWeight, FontStretches.Normal),
                12,
                _textBrush,
                null,
                TextOptions.GetTextFormattingMode(this),
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                Trimming = TextTrimming.CharacterEllipsis,
                MaxLineCount = 1
            };
        }

        protected override void CreatePopupForCommands(IEnumerable<ICommandEx> commands)
        {
            // Only the first command is examined; its parameter must be a mapping terminal, and
            // the popup opens only for a rooted one, so any other input does nothing.
            var terminal = (commands.FirstOrDefault() as ShellCommandInstance)?.CommandParameter as MappingDiagramNodeTerminal;

            if (terminal?.Rooted == true)
            {
                CreatePopupForTerminal(terminal);
            }
        }

        /// <summary>
        /// Insets the inverted highlight by BorderSize on the left and right so it stays inside the
        /// border ring.
        /// </summary>
        protected override NationalInstruments.Core.SMRect ExpandInvertedHighlightRect(NationalInstruments.Core.SMRect invertRect)
        {
            return NationalInstruments.Core.SMRect.ComputeMarginRect(invertRect, new NationalInstruments.Core.SMThickness(BorderSize, 0, BorderSize, 0));
        }

        /// <summary>
        /// Negative top and bottom margins grow the highlight by DividerSize above and below, so it
        /// also covers the row divider lines.
        /// </summary>
        protected override NationalInstruments.Core.SMRect ExpandHighlightRect(NationalInstruments.Core.SMRect highlightRect)
        {
            return NationalInstruments.Core.SMRect.ComputeMarginRect(highlightRect, new NationalInstruments.Core.SMThickness(0, MappingDiagramNodeControl.DividerSize * -1, 0, MappingDiagramNodeControl.DividerSize * -1));
        }

        protected override Rect GetTerminalBounds(IListViewTerminalViewModel terminal)
        {
            return terminal.BoundsForListView;
        }

        protected override void DrawArrowGlyph(DrawingContext drawingContext, NineGridData arrowGlyph, IListViewTerminalViewModel terminal, Rect bounds, bool drawLeft)
        {
            // Removed-content terminals swap in the half-transparent removed arrow glyph; all
            // others keep the arrow passed in.
            NineGridData glyphToDraw = ((MappingDiagramNodeTerminalViewModel) terminal).RendersAsRemovedContent
                ? _removedArrowGlyph
                : arrowGlyph;
            
            base.DrawArrowGlyph(drawingContext, glyphToDraw, terminal, bounds, drawLeft);
        }

        /// <summary>
        /// Removes the arrow margin from the arrow side. For example, bounds X 0 and width 200 with
        /// a margin of 18 become X 18 and width 182 for a left terminal, or X 0 and width 182 for a
        /// right terminal.
        /// </summary>
        protected override Rect UpdateBoundsForArrowAndHighlighting(Rect bounds, IListViewTerminalViewModel terminal)
        {
            var arrowSideMargin = GetArrowSideMargin(bounds.Height);
            if (IsTerminalOnLeft(terminal))
            {
                bounds.X += arrowSideMargin;
            }
            bounds.Width -= arrowSideMargin;

            return bounds;
        }

        /// <summary>
        /// Draws glyphs inward from the outer edge until one does not fit. The returned bounds are
        /// not the shrunken drawing bounds; they are the original bounds minus the full glyph-side
        /// margin, so text placement matches MeasureTerminalWidth.
        /// </summary>
        protected override Rect DrawTerminalGlyphsAndUpdateBounds(DrawingContext drawingContext, Rect bounds, IListViewTerminalViewModel terminal, out bool addSpace, out bool showText)
        {
            addSpace = false;
            showText = true;

            Rect originalBounds = bounds;
            bool terminalIsOnRight = !IsTerminalOnLeft(terminal);
            if (terminalIsOnRight)
            {
                bounds.X += BorderSize;
            }
            bounds.Width -= BorderSize;

            // Right-side terminals draw left to right in list order, and left-side terminals draw
            // from the right edge inward in reverse order, so on both sides the glyphs read in
            // list order from left to right.
            var glyphs = terminalIsOnRight ? terminal.Glyphs : terminal.Glyphs.Reverse();
            List<SMRect> renderedGlyphBounds = new List<SMRect>();

            foreach (var glyph in glyphs)
            {
                Size resultImageSize = SizeToConstraintMaintainAspectRatio(
                    glyph.ImageSize,
                    new Size(
                        double.PositiveInfinity,
                        bounds.Height));

                // For example, right-side bounds of X 1 and width 99 with a glyph scaled to 16
                // wide place it at X 1 and leave X 17 with width 83 for the next glyph.
                if (bounds.Width >= resultImageSize.Width)
                {
                    Point pos = new Point(
                        terminalIsOnRight ? bounds.Left : bounds.Right - resultImageSize.Width,
                        bounds.Top + (bounds.Height - resultImageSize.Height) / 2);

                    var renderedGlyphBound = new SMRect(pos, resultImageSize);
                    glyph.Render(
                        this,
                        drawingContext,
                        renderedGlyphBound);

                    renderedGlyphBounds.Add(renderedGlyphBound);

                    if (terminalIsOnRight)
                    {
                        double oldLeft = bounds.Left;
                        bounds.X = pos.X + resultImageSize.Width;
                        bounds.Width -= bounds.Left - oldLeft;
                        addSpace = true;
                    }
                    else
                    {
                        bounds.Width = pos.X - bounds.Left;
                    }
                }
                else
                {
                    // The first glyph that does not fit stops drawing and hides the terminal text,
                    // because the text would overlap.
                    showText = false;
                    break;
                }
            }

            if (renderedGlyphBounds.Any())
            {
                // Stored only when at least one glyph was drawn; terminals with no drawn glyphs
                // have no entry after the clear in RenderTerminalsBackground and cannot be hit as
                // message glyphs.
                _glyphBounds[terminal] = renderedGlyphBounds;
            }

            // Remove the space occupied by the glyphs
            originalBounds = UpdateBoundsForGlyphs(terminal, originalBounds);

            if (!ShouldDrawText(originalBounds.Width))
            {
                showText = false;
            }

            return originalBounds;
        }

        /// <summary>
        /// Text is drawn only if at least 5 units of width remain.
        /// </summary>
        private bool ShouldDrawText(double width)
        {
            // If the remaining width is too small to render the text don't render it
            return width >= 5;
        }

        /// <summary>
        /// Repaints a hovered terminal. For removed content it draws stripes instead of the base
        /// hover glyph. The arrow is drawn unless the terminal is on the right and has switch
        /// commands, and a drop-down arrow marks terminals that have switch commands. Glyphs and
        /// text are then drawn again on top of the highlight.
        /// </summary>
        protected override void DrawMouseOverGlyph(IListViewTerminalViewModel highlightTerminal, bool invertColors, DrawingContext drawingContext, SMRect highlightRect)
        {
            bool terminalIsOnLeft = IsTerminalOnLeft(highlightTerminal);

            RenderHighlightTerminal(drawingContext, highlightTerminal);
            Rect bounds;
            bool showText;
            if (((MappingDiagramNodeTerminalViewModel) highlightTerminal).RendersAsRemovedContent)
            {
                bool userChangeable = highlightTerminal.SwitchCommands.Any();

                if (terminalIsOnLeft || ! userChangeable)
                {
                    DrawArrowGlyph(drawingContext, _removedArrowGlyph, highlightTerminal, highlightRect, terminalIsOnLeft);
                }
                // The returned striped rectangle is also where the drop-down arrow is rendered.
                Rect filledRect = DrawStripes(highlightTerminal, drawingContext, highlightRect);

                if (userChangeable)
                {
                    GetDropDownArrow(invertColors).Render(this, drawingContext, filledRect);
                }
            }
            else
            {
                base.DrawMouseOverGlyph(highlightTerminal, invertColors, drawingContext, highlightRect);
            }

            bounds = UpdateBoundsForArrowAndHighlighting(highlightRect, highlightTerminal);
            bounds = DrawTerminalGlyphsAndUpdateBounds(drawingContext, bounds, highlightTerminal, out _, out showText);
            if (showText)
            {
                DrawText(drawingContext, ((INodeTerminalViewModel)highlightTerminal).Name, bounds, new FontFamily(LocalizedResources.DiagramFontFamily), GetTerminalTextAlignment(terminalIsOnLeft), PlatformBrushes.Text, highlightTerminal.TextFontWeight);
            }
        }

        /// <summary>
        /// Covers the bounds except the border and the drawn glyphs. For example, bounds X 0 and
        /// width 200 with 16 units of glyphs give X 17 and width 183 on the right side, or X 0 and
        /// width 183 on the left.
        /// </summary>
        private Rect DrawStripes(IListViewTerminalViewModel terminal, DrawingContext drawingContext, SMRect bounds)
        {
            var filledRect = bounds;
            var glyphWidth = (float)GetTerminalDrawnGlyphsWidth(terminal, bounds);
            filledRect.X += IsTerminalOnLeft(terminal) ? 0 : BorderSize + glyphWidth;
            filledRect.Width -= glyphWidth + BorderSize;
            drawingContext.DrawRectangle(_removedContentTileBrush, null, filledRect);

            return filledRect;
        }

        private Rect UpdateBoundsForGlyphs(IListViewTerminalViewModel terminal, Rect bounds)
        {
            double glyphSideMargin = GetGlyphSideMargin(terminal, bounds);
            // If the bounds are narrower than the margin, they are returned unchanged rather than
            // shrunk to a negative width.
            if (bounds.Width >= glyphSideMargin)
            {
                if (!IsTerminalOnLeft(terminal))
                {
                    bounds.X += glyphSideMargin;
                }
                bounds.Width -= glyphSideMargin;
            }

            return bounds;
        }

        /// <summary>
        /// Total space reserved beside the text on the glyph side: the drawn glyphs, the padding
        /// and the border.
        /// </summary>
        private double GetGlyphSideMargin(IListViewTerminalViewModel terminal, Rect bounds)
        {
            return GetTerminalDrawnGlyphsWidth(terminal, bounds) + GetGlyphSideEmptyPadding(terminal) + BorderSize;
        }

        /// <summary>
        /// Sums scaled glyph widths in list order while the running total stays strictly below the
        /// bounds width. For example, a width of 40 with three 16-wide glyphs gives 16, then 32,
        /// and stops at the third because 48 is not below 40.
        /// </summary>
        private double GetTerminalDrawnGlyphsWidth(IListViewTerminalViewModel terminal, Rect bounds)
        {
            double glyphsWidth = 0;
            foreach (var glyph in terminal.Glyphs)
            {
                Size glyphSize = SizeToConstraintMaintainAspectRatio(
                    glyph.ImageSize,
                    new Size(
                        double.PositiveInfinity,
                        bounds.Height));

                if (!(bounds.Width > glyphsWidth + glyphSize.Width))
                {
                    break;
                }

                glyphsWidth += glyphSize.Width;
            }

            return glyphsWidth;
        }

        /// <summary>
        /// Right-side terminals with glyphs get a 5-unit padding; left-side terminals, and any
        /// terminal without glyphs, get DefaultHorizontalMargin.
        /// </summary>
        private double GetGlyphSideEmptyPadding(IListViewTerminalViewModel terminal)
        {
            if (terminal.Glyphs.Any())
            {
                return IsTerminalOnLeft(terminal) ? MappingDiagramNodeControl.DefaultHorizontalMargin : 5;
            }

            return MappingDiagramNodeControl.DefaultHorizontalMargin;
        }

        /// <summary>
        /// The removed arrow glyph scaled to the row height, plus 10 units. It sizes the arrow
        /// margin for every terminal, whether removed or not.
        /// </summary>
        private double GetArrowSideMargin(double height)
        {
            return SizeToConstraintMaintainAspectRatio(
                _removedArrowGlyph.ImageSize,
                new Size(double.PositiveInfinity, height)).Width + 10;
        }

        public override bool IsInDragArea(IListViewTerminalViewModel terminal, UIPosition position)
        {
            // View models of another type count as not removed, so the base class decides for
            // them.
            bool rendersAsRemovedContent = (terminal as MappingDiagramNodeTerminalViewModel)?.RendersAsRemovedContent ?? false;
            return !rendersAsRemovedContent && base.IsInDragArea(terminal, position);
        }

        /// <summary>
        /// Builds the shared brushes once: two alternating row colours, a frozen tiled pattern at
        /// 10% opacity with a fixed tile size, and a stretched removed-arrow glyph at half opacity.
        /// </summary>
        static MappingDiagramNodeControl()
        {
            _borderAndForegroundBrush = PlatformBrush.FromArgb(255, 106, 110, 114);
            _dividerBrush = PlatformBrush.FromArgb(16, 106, 110, 114);

            _whiteTerminalBackgroundBrush = PlatformBrush.FromArgb(255, 249, 250, 252);
            _grayTerminalBackgroundBrush = PlatformBrush.FromArgb(255, 222, 224, 224);
            _terminalBrushes = new List<PlatformBrush>
            {
                _whiteTerminalBackgroundBrush,
                _grayTerminalBackgroundBrush
            };

            _removedContentTileBrush = UIHelpers.FreezeIt(new ImageBrush(NineGridParsing.LoadToImage(ResourceHelpers.MakeResourceUri(typeof(VeriStandResourceKey), "Resources/PropertyNodeRemovedPattern.xml")))
            {
                Opacity = .1,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, MappingDiagramNodeControl.RemovedContentTileSize, MappingDiagramNodeControl.RemovedContentTileSize),
                TileMode = TileMode.Tile
            });
            
            NineGridData arrow = new NineGridData
            {
                VectorSource = NineGridParsing.LoadVectorImage(typeof(PlatformFrameworkResourceKey), "Resources/Diagram/Property_Node_Spec 2_LargeDataArrow_9Grid.xml"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Opacity = 0.5
            };
            _removedArrowGlyph = arrow;
        }

        /// <summary>
        /// Tree item carrying a SwapItemsInfo payload; leaf items hold a swap target, and group
        /// items are created with no content.
        /// </summary>
        private class SwapItemsFilteredTreeViewDataItem : FilteredTreeViewDataItem<SwapItemsInfo>
        {
            public SwapItemsFilteredTreeViewDataItem(string displayName, string groupNameForSearch, SwapItemsInfo content, bool isLeafDataItem)
                : base(displayName, groupNameForSearch, content, isLeafDataItem)
            { }

            protected override IComparer<FilteredTreeViewDataItem<SwapItemsInfo>> Comparer
            {
                get { return null; }
            }
        }

        /// <summary>
        /// Rebuilt from the node's messages on every read.
        /// </summary>
        internal string NodeToolTip { get { return GetNodeToolTip(); } }

        protected override string GetNodeToolTip()
        {
            return new StringBuilder()
                   .AppendMessages(MappingNode)
                   .ToString();
        }

        /// <summary>
        /// Shows the swap tree in a popup anchored to this control, puts keyboard focus in its
        /// search box and resets the mouse state so no click is left in progress.
        /// </summary>
        internal FilteredTreeView CreatePopupForTerminal(MappingDiagramNodeTerminal terminal)
        {
            var tree = CreateFilteredTreeView(terminal);
            CreatePopupTree(tree);
            tree.FocusOnSearchBox();
            State = MouseState.None;
            return tree;
        }

        /// <summary>
        /// Only leaves can be selected, so group rows cannot trigger a swap. All groups start
        /// expanded in a fixed 350 by 300 view.
        /// </summary>
        private FilteredTreeView CreateFilteredTreeView(MappingDiagramNodeTerminal terminal)
        {
            var filteredTreeView = new FilteredTreeView();
            filteredTreeView.TreeViewItemTemplate =
                filteredTreeView.FindResource(HmiCoreResourceKeys.FilteredTreeViewDataTemplateKey) as HierarchicalDataTemplate;
            filteredTreeView.GroupHeaderTemplate = "{1}";
            filteredTreeView.ItemsSource = GetTreeItemsForTerminal(terminal);
            filteredTreeView.SelectionMode = FilteredTreeView.FilteredTreeViewSelectionMode.Leaf;
            filteredTreeView.LayoutMode = FilteredTreeView.FilteredTreeViewLayoutMode.MaintainTreeViewUI;
            filteredTreeView.AllNodesExpandedAtStartup = true;
            filteredTreeView.Height = 300;
            filteredTreeView.Width = 350;
            filteredTreeView.ShowGoToTreeItem = false;
            filteredTreeView.SelectionChanged += PopupSelectionChanged;
            return filteredTreeView;
        }

        /// <summary>
        /// For a calculated channel, the choices are the node's other named terminals as a flat
        /// list. Otherwise the choices are bundles first, then channels. For example, with source
        /// terminal A, bundle B, channel C already mapped to A and unmapped channel D, the list is
        /// B then D.
        /// </summary>
        private IEnumerable<IFilteredTreeViewDataItem<SwapItemsInfo>> GetTreeItemsForTerminal(MappingDiagramNodeTerminal fromTerminal)
        {
            if(MappingNode is NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel)
            {
                List<SwapItemsFilteredTreeViewDataItem> items = new List<SwapItemsFilteredTreeViewDataItem>();
                foreach (var terminal in MappingNode.MappingTerminals)
                {
                    string termName = terminal.Documentation.Name;
                    if (terminal != fromTerminal && !string.IsNullOrEmpty(termName))
                    {
                        var info = new SwapItemsInfo() { From = fromTerminal, To = terminal };
                        items.Add(new SwapItemsFilteredTreeViewDataItem(termName, string.Empty, info, true));
                    }
                }
                return items;
            }

            var allChannelItems = new List<SwapItemsFilteredTreeViewDataItem>();
            var bundleItems = new List<SwapItemsFilteredTreeViewDataItem>();
            // Seeded with the source terminal so it is never offered, and extended as targets are
            // added so no terminal appears twice.
            var addedTerminals = new List<MappingDiagramNodeTerminal> { fromTerminal };

            // Add all of the existing bundles
            foreach (var terminal in MappingNode.MappingTerminals.Where(t => t.IsBundle).Except(addedTerminals))
            {
                // Recorded even when unnamed, so an unnamed bundle is also not offered again
                // through one of its channels.
                addedTerminals.Add(terminal);
                string terminalName = terminal.Documentation.Name;
                if (!string.IsNullOrEmpty(terminalName))
                {
                    var bundleInfo = new SwapItemsInfo() { From = fromTerminal, To = terminal };
                    // We don't have a way to handle multiple terminals with the same name
                    bundleItems.Add(new SwapItemsFilteredTreeViewDataItem(terminalName, "Bundles", bundleInfo, true));
                }
            }


            // Add all of the channels on the RT system def
            var allChannelsInNode = MappingNode.GetDescendantChannels();
            // Each descendant storage node is converted to a BaseNode before looking up any
            // terminal already mapped to it.
            foreach (var channel in allChannelsInNode.Select(NationalInstruments.VeriStand.SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode))
            {
                SwapItemsInfo info;
                MappingDiagramNodeTerminal existingTerminal = MappingNode.FindTerminalForBaseNode(channel);

                // An unmapped channel is offered as a new target, a mapped channel is offered
                // through its existing terminal once, and a channel mapped to the source terminal
                // is skipped.
                if (existingTerminal == null)
                {
                    info = new SwapItemsInfo() { From = fromTerminal, To = channel };
                }
                else if (existingTerminal != fromTerminal && !addedTerminals.Contains(existingTerminal))
                {
                    addedTerminals.Add(existingTerminal);
                    info = new SwapItemsInfo() { From = fromTerminal, To = existingTerminal };
                }
                else
                {
                    continue;
                }

                AddChannel(allChannelItems, channel, info);
            }

            // re-arrange results
            return bundleItems.Concat(allChannelItems);
        }

        /// <summary>
        /// Files a channel under its nested parent groups, creating groups when needed; a channel
        /// with no intermediate parents goes at the top level in the Channels group. Adding the
        /// parent group name as search content lets a search on a group name match the channel too.
        /// </summary>
        private void AddChannel(IList<SwapItemsFilteredTreeViewDataItem> items, BaseNode channel, SwapItemsInfo info)
        {
            var parents = GetParents(channel);
            var parent = GetParentGroup(items, parents);

            var treeItem = new SwapItemsFilteredTreeViewDataItem(channel.Name, parent?.GroupName ?? "Channels", info, true);
            if (parent != null)
            {
                parent.AddChild(treeItem);
                treeItem.AddSearchContent(parent.GroupName);
            }
            else
            {
                items.Add(treeItem);
            }
        }

        /// <summary>
        /// Walks up from the channel's parent and stops at the node's own base node or at the root.
        /// Inserting at the front returns the names outermost first, for example Node, A, B,
        /// channel gives A then B.
        /// </summary>
        private IEnumerable<string> GetParents(BaseNode channel)
        {
            var result = new List<string>();
            for (var parent = channel.GetParent(); parent != MappingNode.BaseNode && parent != null; parent = parent.GetParent())
            {
                result.Insert(0, parent.Name);
            }

            return result;
        }

        /// <summary>
        /// Finds or creates one group per name, descending a level each time, and returns the
        /// deepest group, or null when there are no names. Group names are dotted paths such as
        /// A.B, and matching is by display text, using the first match.
        /// </summary>
        private SwapItemsFilteredTreeViewDataItem GetParentGroup(IList<SwapItemsFilteredTreeViewDataItem> existingGroups, IEnumerable<string> parentNames)
        {
            var groupsToProcess = existingGroups;
            SwapItemsFilteredTreeViewDataItem parentGroup = null;

            foreach (string parent in parentNames)
            {
                var parentItem = groupsToProcess.FirstOrDefault(c => c.DisplayContent == parent);
                if (parentItem == null)
                {
                    // It didn't exist, so create it
                    string groupName = parentGroup != null ? parentGroup.GroupName + "." + parent : parent;

                    parentItem = new SwapItemsFilteredTreeViewDataItem(parent, groupName, null, false);

                    if (parentGroup != null)
                    {
                        parentGroup.AddChild(parentItem);
                    }
                    else
                    {
                        // New top-level groups are added to the caller's list, so later channels
                        // in the same group reuse them.
                        existingGroups.Add(parentItem);
                    }
                }

                // A snapshot of the current group's children becomes the search set for the next
                // name.
                groupsToProcess = parentItem.ChildItems.OfType<SwapItemsFilteredTreeViewDataItem>().ToList();
                parentGroup = parentItem;
            }

            return parentGroup;
        }

        private void PopupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the single added item's swap payload, or null if no tree item was added.
            MappingDiagramNodeTerminalViewModel.SwapListViewTerminals(
                e.AddedItems.OfType<IFilteredTreeViewDataItem<SwapItemsInfo>>()
                    .SingleOrDefault()?
                    .Content);
            ((sender as FilteredTreeView)?.Parent as PopupControl)?.ClosePopup();

            // Remeasures because the swap can change terminal names and glyphs, and with them the
            // node's width.
            InvalidateMeasure();
        }

        private PopupControl CreatePopupTree(FilteredTreeView tree)
        {
            PopupControl popup = new PopupControl();

            popup.ShowPopup(tree, this);
            // Binding IsDropDownOpen to the popup's IsOpen keeps the control's drop-down state in
            // step with the popup.
            Binding binding = new Binding { Source = popup, Path = new PropertyPath(PopupControl.IsOpenProperty) };
            SetBinding(NodeListViewControl.IsDropDownOpenProperty, binding);

            // When the popup closes, set the colors to normal.
            // This covers the case of clicking outside the popup without selecting a new terminal.
            popup.Closed += (sender, args) => MouseClickTerminal = null;

            return popup;
        }
    }
}
