using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Dialog popup for editing array-valued cells in the Data Value table.
    /// </summary>
    public class MatrixDialogPopup : DialogPopup
    {
        private static readonly Uri XamlUri = new Uri("pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Shell/MatrixResourceDictionary.xaml");

        private MatrixViewer _matrixViewer;

        /// <summary>
        /// Creates a new instance of a <see cref="MatrixDialogPopup" />
        /// </summary>
        /// <param name="table">The table containing the cell to edit.</param>
        /// <param name="cell">The cell to edit.</param>
        public MatrixDialogPopup(IScalableConfigurationTable table, ICell cell) : base(table, cell)
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = XamlUri });
        }

        /// <summary>
        /// Tests whether this class can be used to edit the given cell.
        /// </summary>
        /// <param name="cell">The cell to test.</param>
        public static bool IsEditorFor(ICell cell)
        {
            if (CellPopup.GetColumnIfEditable(cell) == ChannelDataModel.PendingValueColumn)
            {
                return HasArrayValue(cell?.Value as ChannelDataBundle);
            }

            return false;
        }

        private static bool HasArrayValue(ChannelDataBundle bundle)
        {
            return bundle?.UnderlyingValue is Array;
        }

        /// <inheritdoc />
        protected override FrameworkElement CreateDialogContents()
        {
            _matrixViewer = new MatrixViewer
            {
                Style = (Style)Resources["WritableMatrixViewer"]
            };

            return _matrixViewer;
        }

        /// <inheritdoc />
        protected override object ReadValueFromContents()
        {
            return _matrixViewer.Value;
        }

        /// <inheritdoc />
        protected override void WriteValueToContents(object cellValue)
        {
            var bundle = (ChannelDataBundle)cellValue;
            _matrixViewer.Value = (Array)bundle?.UnderlyingValue;
        }
    }
}
