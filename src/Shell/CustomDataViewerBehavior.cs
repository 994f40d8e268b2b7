using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// DataViewerBehavior that customizes cell templates and popups for VeriStand
    /// </summary>
    public class CustomDataViewerBehavior : SctDataViewerBehavior
    {
        /// <summary>
        /// Composition host.
        /// <remarks>This property is required to support a custom popup that utilizes complex controls that are not in the DataViewer visual tree.
        /// Can be deleted if the Host is resolvable when the popup is constructed from almost anywhere.</remarks>
        /// </summary>
        public ICompositionHost Host
        {
            get { return (ICompositionHost)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }

        /// <summary>
        /// Enables or disables the support to automatically extend the dynamic sized column to the edge of the control.
        /// This can be overridden to indicate whether or not this behavior is desired.
        /// </summary>
        protected override bool ExtendLastColumnToEdge
        {
            get { return true; }
        }

        /// <summary>
        /// One provider per behavior, so its XAML resources load once per behavior instance.
        /// </summary>
        private readonly ISctCellTemplateProvider _cellTemplateProvider = new CustomCellTemplateProvider();

        /// <summary>
        /// Gets the <see cref="ISctCellTemplateProvider"/> which determines the templates to use for table cells and headers.
        /// </summary>
        public override ISctCellTemplateProvider CellTemplateProvider
        {
            get
            {
                return _cellTemplateProvider;
            }
        }

        /// <summary>
        /// Implementors override this method to construct a concrete <see cref="ICellPopup" /> based on an <see cref="IScalableConfigurationTable" /> and an <see cref="ICell" />.
        /// </summary>
        /// <param name="table">An owning <see cref="IScalableConfigurationTable" />.</param>
        /// <param name="cell">The <see cref="ICell" /> that will be the target of the popup.</param>
        /// <returns>
        /// An instance of ICellPopup capable of editing the <see cref="ICell" /> contents.
        /// </returns>
        public override ICellPopup CreateCellPopup(IScalableConfigurationTable table, ICell cell)
        {
            // First match wins. MatrixReadOnlyPopup is checked before MatrixDialogPopup, so a cell
            // both accept gets the read-only popup.
            if (TypedValueControlDialogPopup.IsEditorFor(cell))
            {
                return new TypedValueControlDialogPopup(ActualHost, table, cell);
            }
            if (AlarmLimitTextBoxDialogPopup.IsEditorFor(cell))
            {
                return new AlarmLimitTextBoxDialogPopup(ActualHost, table, cell);
            }
            if (ScalarNumericPopup.IsEditorFor(cell))
            {
                return new ScalarNumericPopup(table, cell);
            }
            if (MatrixReadOnlyPopup.IsEditorFor(cell))
            {
                return new MatrixReadOnlyPopup(table, cell);
            }
            if (MatrixDialogPopup.IsEditorFor(cell))
            {
                return new MatrixDialogPopup(table, cell);
            }
            return base.CreateCellPopup(table, cell);
        }

        private Composition.ICompositionHost ActualHost
        {
            get
            {
                // Prefers the host found from the DataViewer. The Host property is used only when
                // that lookup returns null.
                return this.DataViewer.GetHost() ?? Host;
            }
        }


        /// <summary>
        /// Implementers override this method to add support for whether or not the particular cell type has a popup.
        /// </summary>
        /// <param name="cell">The ICell that will be checked for a popup</param>
        public override bool CellHasPopup(ICell cell)
        {
            // Keep these checks in step with CreateCellPopup. A popup added there but not here is
            // never reported as available. Order does not matter here because the result is a
            // plain OR.
            return TypedValueControlDialogPopup.IsEditorFor(cell) || AlarmLimitTextBoxDialogPopup.IsEditorFor(cell) || ScalarNumericPopup.IsEditorFor(cell) || MatrixDialogPopup.IsEditorFor(cell) || MatrixReadOnlyPopup.IsEditorFor(cell) || base.CellHasPopup(cell);
        }

        /// <summary>
        /// Host dependency property.
        /// </summary>
        public static readonly DependencyProperty HostProperty =
            DependencyProperty.Register("Host", typeof(ICompositionHost), typeof(CustomDataViewerBehavior));
    }
}
