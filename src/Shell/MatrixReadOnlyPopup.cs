using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Pop up window to read the cell value within the cell area
    /// </summary>
    public class MatrixReadOnlyPopup : CellPopup
    {
        private static readonly Uri XamlUri = new Uri("pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Shell/MatrixResourceDictionary.xaml");


        /// <summary>
        /// MatrixReadOnlyPopup class constructor
        /// </summary>
        /// <param name="table">table object which is accociated with pop up</param>
        /// <param name="cell">cell object which is accociated with pop up</param>
        public MatrixReadOnlyPopup(IScalableConfigurationTable table, ICell cell) : base(table, cell)
        {
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/NationalInstruments.Core;component/Themes/Colors.xaml")
            });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = XamlUri });
        }

        /// <summary>
        /// Checks whether the cells value is editable.
        /// </summary>
        /// <param name="cell">cell object associated with pop up</param>
        /// <returns> true or false whether the cells value is 1D array or 2D array top editable</returns>
        public static bool IsEditorFor(ICell cell)
        {
            return CellPopup.GetColumnIfEditable(cell) == ChannelDataModel.ValueColumn &&
                   GetArrayValue(cell) != null;
        }

        private static Array GetArrayValue(ICell cell)
        {
            return (cell?.Value as ChannelDataBundle)?.UnderlyingValue as Array;
        }

        /// <summary>
        /// Creates a border and sets its child as a instance of <see cref="MatrixViewer"/> and sets pop up postion
        /// and then gives the postion at which pop up should appear and event handlers for disposing of the popup
        /// </summary>
        public override void Edit()
        {
            var matrixViewer = new MatrixViewer
            {
                Style = (Style)Resources["ReadOnlyMatrixViewer"]
            };
            Child = new Border
            {
                Child = matrixViewer,
                Background = (Brush)Resources["NICoolWhiteBrush"],
                BorderBrush = (Brush)Resources["NIHighlightBrush"],
                BorderThickness = new Thickness(1)
            };

            IsOpen = true;

            SetPositionNextToCell();

            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                (Action)(() =>
                {
                    matrixViewer.Value = GetArrayValue(Cell);
                }));
            MonitorKeyDownEvent();
        }

        private void SetPositionNextToCell()
        {
            var cellBounds = Cell.Bounds;
            VerticalOffset = cellBounds.Top;
            HorizontalOffset = cellBounds.Right;
        }

        private void MonitorKeyDownEvent()
        {
            KeyDown += (s, args) =>
            {
                if (args.Key == Key.Escape)
                {
                    IsOpen = false;
                    ClosedKey = args.Key;
                }
            };
        }
    }
}
