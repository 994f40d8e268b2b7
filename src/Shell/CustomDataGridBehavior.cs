/*
 * Customizes a configuration-table data viewer behavior: it supplies its own cell template
 * provider, stretches the last column to the edge, and picks a popup editor for each cell.
 * CreateCellPopup and CellHasPopup test the same five popup types and fall back to the base
 * behavior when none matches. The two dialog popups also receive a composition host, taken from
 * the data viewer when it has one and from the Host property otherwise.
 */
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Shell
{
    public class CustomDataGridBehavior : SctDataViewerBehavior
    {
        /// <summary>
        /// Set from outside and read only through ActualHost, when the data viewer itself yields no
        /// host.
        /// </summary>
        public static readonly DependencyProperty HostProperty = DependencyProperty.Register("Host",
            typeof(ICompositionHost), typeof(CustomDataGridBehavior));

        public ICompositionHost Host
        {
            get { return (ICompositionHost)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }
        /// <summary>
        /// Each behavior creates one provider and returns that same instance on every read.
        /// </summary>
        private readonly ISctCellTemplateProvider _cellTemplateProvider = new CustomCellTemplateProvider();

        protected override bool ExtendLastColumnToEdge
        {
            get { return true; }
        }

        public override ISctCellTemplateProvider CellTemplateProvider
        {
            get { return _cellTemplateProvider; }
        }

        /// <summary>
        /// Checks run in order and the first match wins. For example, if a cell suits both matrix
        /// popups, the read-only one is used.
        /// </summary>
        public override ICellPopup CreateCellPopup(IScalableConfigurationTable table, ICell cell)
        {
            if (TypedValueControlDialogPopup.IsEditorFor(cell))
                return new TypedValueControlDialogPopup(ActualHost, table, cell);

            if (AlarmLimitTextBoxDialogPopup.IsEditorFor(cell))
                return new AlarmLimitTextBoxDialogPopup(ActualHost, table, cell);

            if (ScalarNumericPopup.IsEditorFor(cell))
                return new ScalarNumericPopup(table, cell);

            if (MatrixReadOnlyPopup.IsEditorFor(cell))
                return new MatrixReadOnlyPopup(table, cell);

            if (MatrixDialogPopup.IsEditorFor(cell))
                return new MatrixDialogPopup(table, cell);

            return base.CreateCellPopup(table, cell);
        }

        private ICompositionHost ActualHost
        {
            // design host works in the XBSE ws data grid but inside SystemExplorer, we use custom Host property, as such we need to use the host
            // associated with the DataViewer until we move the PopUp logic into the SE app
            get { return this.DataViewer.GetHost() ?? this.Host; }
        }

        /// <summary>
        /// Any match returns true, so the order of these checks does not change the result.
        /// </summary>
        public override bool CellHasPopup(ICell cell)
        {
            return TypedValueControlDialogPopup.IsEditorFor(cell) ||
                AlarmLimitTextBoxDialogPopup.IsEditorFor(cell) ||
                ScalarNumericPopup.IsEditorFor(cell) ||
                MatrixDialogPopup.IsEditorFor(cell) ||
                MatrixReadOnlyPopup.IsEditorFor(cell) ||
                base.CellHasPopup(cell);
        }
    }
}
