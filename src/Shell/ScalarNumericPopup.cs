/*
 * Edits a numeric table cell in a popup that holds a double-valued text box. Edit builds the box,
 * opens the popup over the cell, then on the UI dispatcher focuses it and loads the cell's value.
 * Once a layout pass produces the inner TextBox, its text is selected, mouse capture is set up to
 * commit, and Escape closes without committing. Return, Tab or a commit close the popup. The
 * Closed handler writes the value back only while _shouldCommit is true, and Escape and Cancel
 * clear that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.Controls;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Numeric editor for Tabbed Table Control
    /// </summary>
    public class ScalarNumericPopup : CellPopup
    {
        private SctNumericTextBox<double> _numericTextBox;
        private static readonly Uri _xamlUri = new Uri("pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Shell/ScalarNumericResourceDictionary.xaml");
        /// <summary>
        /// Starts true so that a close from the Committed event or a mouse-capture commit writes
        /// the value. Escape and Cancel set it false, and Return or Tab set it back to true.
        /// </summary>
        private bool _shouldCommit = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarNumericPopup"/> class
        /// </summary>
        /// <param name="table">The parent tabbed table control's popup container</param>
        /// <param name="cell">The cell to edit</param>
        public ScalarNumericPopup(IScalableConfigurationTable table, ICell cell)
            : base(table, cell)
        {
            // Merged for each instance so that Edit can look up DoubleParameterWritableStyle by
            // key from Resources.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = _xamlUri });
        }

        internal TextBox TextBox { get; private set; }

        /// <summary>
        /// Query whether this popup is compatible with the cell's contents
        /// </summary>
        /// <param name="cell">Cell to query</param>
        /// <returns>True if this popup is suitable for editing the cell&apos;s contents</returns>
        public static bool IsEditorFor(ICell cell)
        {
            // Rejects cells whose value is neither a double nor a ChannelDataBundle wrapping a
            // double.
            return cell != null && cell.IsEditable && GetDoubleValue(cell) != null;
        }

        /// <summary>Gets the value as a double</summary>
        /// <returns>Returns <see langword="null"/> if the value is invalid for this editor.</returns>
        private static double? GetDoubleValue(ICell cell)
        {
            var value = cell?.Value;
            // The bundle's underlying value is tried first, and ?? falls back to the raw value
            // cast as a double. For example, a bundle holding an int yields null, because the
            // bundle itself is not a double either.
            return (value as ChannelDataBundle)?.UnderlyingValue as double? ?? value as double?;
        }

        /// <summary>Initiates editing of the cell</summary>
        public override void Edit()
        {
            _numericTextBox = new SctNumericTextBox<double>
            {
                SelectOnFocus = true,
                InteractionMode = NumericTextBoxInteractionModes.EditAll,
                ValueFormatter = new GeneralValueFormatter("G5"),
                TextAlignment = TextAlignment.Left,
                Style = (Style)Resources["DoubleParameterWritableStyle"]
            };

            Child = _numericTextBox;
            IsOpen = true;
            SetPositionOverCell(0);
            SetSizeOverCell(_numericTextBox);
            // Focus and value assignment are deferred until after the popup has opened. A cell
            // with no usable double shows NaN.
            PlatformDispatcher.UIDispatcher.BeginInvoke(
                   PlatformDispatcherPriority.AboveNormal,
                   () => true,
                   () =>
                   {
                       _numericTextBox.Focus();
                       _numericTextBox.Value = GetDoubleValue(Cell) ?? Double.NaN;
                   },
                   "Edit");

            _numericTextBox.LayoutUpdated += TextBox_LayoutUpdated;
            _numericTextBox.Committed += TextBox_Committed;

            MonitorKeyDownEvent();
            MonitorClosedEvent();
        }

        private void TextBox_LayoutUpdated(object sender, EventArgs e)
        {
            // The inner TextBox may not exist until the template is applied, so the search repeats
            // on each layout pass until it is found.
            TextBox = _numericTextBox.FindVisualChild<TextBox>();

            if (TextBox != null)
            {
                SetupTextBoxForEditing();

                // stop event handling, since we only need to attach handlers once
                _numericTextBox.LayoutUpdated -= TextBox_LayoutUpdated;
            }
        }

        private void TextBox_Committed(object sender, EventArgs e)
        {
            IsOpen = false;
        }

        private void SetupTextBoxForEditing()
        {
            TextBox.SelectAll();

            new PopupMouseCaptureHandler(this) { CommitAction = () => _numericTextBox.Commit() }.CaptureMouseForTextBox(TextBox);

            TextBox.KeyDown += delegate (object _, KeyEventArgs args)
            {
                if (args.Key == Key.Escape)
                {
                    // Clearing the flag before closing makes the Closed handler skip the
                    // write-back.
                    _shouldCommit = false;
                    IsOpen = false;
                }
            };
        }

        /// <summary>Cancels editing of a cell</summary>
        public override void Cancel()
        {
            // Cleared before base.Cancel so that any Closed event raised during cancelling skips
            // the write-back.
            _shouldCommit = false;
            base.Cancel();
        }

        private void MonitorKeyDownEvent()
        {
            this.KeyDown += delegate (object _, KeyEventArgs args)
            {
                if (args.Key == Key.Return || args.Key == Key.Tab)
                {
                    _shouldCommit = true;
                    IsOpen = false;
                    // Records which key, Return or Tab, closed the popup.
                    ClosedKey = args.Key;
                }
            };
        }

        private void MonitorClosedEvent()
        {
            this.Closed += delegate (object sender, EventArgs args)
            {
                if (_shouldCommit)
                {
                    try
                    {
                        // A FormatException from this assignment is swallowed, so the Closed
                        // handler does not throw for it.
                        Cell.Value = _numericTextBox.Value;
                    }
                    catch (FormatException)
                    {
                    }
                }
            };
        }
    }
}
