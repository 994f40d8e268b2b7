/*
 * Table view model for model signals that regroups all rows by the signal-group column, ascending,
 * each time rows are added.
 */
using System.ComponentModel;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    public class ModelSignalTableViewModel : ContentSctViewModel
    {
        private static readonly SortDescription _groupByDescription = new SortDescription(ModelSignalsDataSource.SignalGroupColumnDescriptor, ListSortDirection.Ascending);

        public ModelSignalTableViewModel(DataSource<IRowContent> dataSource) : base(dataSource)
        {
        }

        public override void RowsAdded(IRowContent[] addedRows, int[] indices)
        {
            // Base handling runs first so the new rows are in the table before the grouping is
            // applied to them.
            base.RowsAdded(addedRows, indices);
            // default group by model tree item name
            GroupBy(_groupByDescription);
        }
    }
}
