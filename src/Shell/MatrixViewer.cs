/*
 * Shows a 1D or 2D array through ArrayViewer, at most 10 by 10 elements at a time. One listener
 * recomputes the visible size, the largest start index per dimension, index visibility and the
 * clamped FirstIndex whenever Value changes. A second listener re-clamps whenever FirstIndex
 * changes. A scoped flag stops the clamp's own FirstIndex write from re-entering.
 */
using System;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Internal;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.DataValues;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>Provides a viewer for matrix (two-dimensional array) values.</summary>
    public class MatrixViewer : ArrayViewer
    {
        private const int MaxRows = 10;
        private const int MaxColumns = 10;
        private readonly DependencyPropertyListener _valueListener;
        private readonly DependencyPropertyListener _firstIndexListener;
        private readonly ScopedFlag _firstIndexChanging = new ScopedFlag("OnFirstIndexChanged");
        /// <summary>
        /// The largest start index per dimension that still keeps a full 10-element window. It is
        /// zero when the dimension fits.
        /// </summary>
        private int _maxRowFirstIndex;
        private int _maxColumnFirstIndex;

        static MatrixViewer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MatrixViewer),
                new FrameworkPropertyMetadata(typeof(MatrixViewer)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixViewer" /> class.
        /// </summary>
        public MatrixViewer()
        {
            _valueListener = new DependencyPropertyListener(this, ValueProperty);
            _valueListener.Changed += OnValueChanged;
            _firstIndexListener = new DependencyPropertyListener(this, FirstIndexProperty);
            _firstIndexListener.Changed += OnFirstIndexChanged;
        }

        private void OnValueChanged(object sender, DependencyPropertyListenerChangedEventArgs e)
        {
            // A null value is treated as an empty 0x0 array, giving no visible cells and a hidden
            // index.
            Array array = (Array)e.NewValue ?? new double[0, 0];
            UpdateRows(array);
            UpdateColumns(array);
            UpdateIndexVisibility();
            UpdateFirstIndex();
        }

        private void UpdateRows(Array array)
        {
            int rows = array.GetLength(0);
            // For example, 25 rows give VisibleRows 10 and a largest start of 15; 4 rows give 4
            // and 0.
            VisibleRows = Math.Min(rows, MaxRows);
            _maxRowFirstIndex = Math.Max(0, rows - MaxRows);
        }

        private void UpdateColumns(Array array)
        {
            // A one-dimensional array is shown as a single column.
            int columns = array.Rank > 1 ? array.GetLength(1) : 1;
            VisibleColumns = Math.Min(columns, MaxColumns);
            _maxColumnFirstIndex = Math.Max(0, columns - MaxColumns);
        }

        private void UpdateIndexVisibility()
        {
            // Index controls appear only when some dimension exceeds ten, meaning scrolling is
            // possible.
            bool indexVisible = _maxRowFirstIndex > 0 || _maxColumnFirstIndex > 0;
            IndexVisibility = indexVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnFirstIndexChanged(object sender, DependencyPropertyListenerChangedEventArgs e)
        {
            UpdateFirstIndex();
        }

        private void UpdateFirstIndex()
        {
            // While the flag is set, the FirstIndex write below fires the listener again and must
            // be ignored.
            if (!_firstIndexChanging.IsSet)
            {
                ArrayElementIndex originalIndex = FirstIndex;
                int originalRowIndex = originalIndex.IndexData[0];
                int originalColumnIndex = originalIndex.IndexData.Count > 1 ? originalIndex.IndexData[1] : 1;

                // Clamping only lowers an index. For example, with a 25x12 array the largest start
                // is (15,2), so (20,3) becomes (15,2).
                if (originalRowIndex > _maxRowFirstIndex || originalColumnIndex > _maxColumnFirstIndex)
                {
                    var updatedFirstIndex = new int[]
                    {
                        Math.Min(originalRowIndex, _maxRowFirstIndex),
                        Math.Min(originalColumnIndex, _maxColumnFirstIndex)
                    };

                    // Disposing the scope clears the flag even if the setter throws.
                    using (_firstIndexChanging.SetFlag())
                    {
                        FirstIndex = new ArrayElementIndex(updatedFirstIndex);
                    }
                }
            }
        }
    }
}
