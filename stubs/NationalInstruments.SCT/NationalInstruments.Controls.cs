// Stand-in for NI's table controls (namespace NationalInstruments.Controls, the parts built on the Scalable Configuration Table): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.Controls
{
    /// A popup editor placed over a table cell.
    public partial class CellPopup : Popup, ICellPopup
    {
        private static readonly IDataColumn _notEditable = DataColumn.BlankDataColumnDescriptor.Column;

        public CellPopup(IScalableConfigurationTable table, ICell cell)
        {
            Table = table;
            Cell = cell;
            PlacementTarget = table as UIElement;
            Placement = PlacementMode.Relative;
            StaysOpen = false;
        }

        public IScalableConfigurationTable Table { get; }

        public ICell Cell { get; }

        /// The key that closed the popup (Return, Tab, Escape), if any.
        public Key ClosedKey { get; protected set; }

        /// The column of the cell if the cell can be edited; otherwise a read-only column of no type.
        public static IDataColumn GetColumnIfEditable(ICell cell)
        {
            return cell != null && cell.IsEditable && cell.Column != null ? cell.Column : _notEditable;
        }

        public virtual void Edit()
        {
            IsOpen = true;
            SetPositionOverCell(0);
        }

        public virtual void Cancel()
        {
            IsOpen = false;
        }

        protected void SetPositionOverCell(double offset)
        {
            var bounds = Cell?.Bounds ?? Rect.Empty;
            if (!bounds.IsEmpty)
            {
                HorizontalOffset = bounds.Left + offset;
                VerticalOffset = bounds.Top + offset;
            }
        }

        protected void SetSizeOverCell(FrameworkElement element)
        {
            var bounds = Cell?.Bounds ?? Rect.Empty;
            if (element != null && !bounds.IsEmpty)
            {
                element.MinWidth = bounds.Width;
                element.Height = bounds.Height;
            }
        }
    }

    /// The selection change of a data viewer.
    public partial class SelectedCellsChangedEventArgs : EventArgs
    {
        public SelectedCellsChangedEventArgs(IList<object> addedRows, IList<object> removedRows)
        {
            AddedRows = addedRows ?? new List<object>();
        }

        public IList<object> AddedRows { get; }
    }

    /// The control that shows a table view model (its DataContext): rows, selection and cell popups.
    public partial class DataViewer : Control
    {
        public DataViewer()
        {
            SelectedItems = new ObservableCollection<object>();
        }

        public event EventHandler<SelectedCellsChangedEventArgs> SelectedCellsChanged;

        public SctViewModel ViewModel => DataContext as SctViewModel;

        /// The selected row view models.
        public ObservableCollection<object> SelectedItems { get; }

        /// The row view models currently realized.
        public IEnumerable<object> RowsInViewport => ViewModel?.ActiveRows ?? Enumerable.Empty<object>();

        internal void Refresh()
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
    }
}
