using System;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Row View Model for a row from a SingleRowEditTableViewModel
    /// </summary>
    public class SingleRowEditTableRowViewModel : SctRowViewModel<IRowContent> 
    {
        /// <summary>
        /// Kept for the tree column value and the column set; both come from the data source, not
        /// the row content.
        /// </summary>
        private readonly DataSource<IRowContent> _dataSource;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="content"></param>
        /// <param name="dataSource"></param>
        /// <param name="tableViewModel"></param>
        public SingleRowEditTableRowViewModel(IRowContent content, DataSource<IRowContent> dataSource,
            SingleRowEditTableViewModel tableViewModel) : base(content, tableViewModel)
        {
            _dataSource = dataSource;
        }


        /// <summary>
        /// IsSet for SRET row is contingent on the underlying rowcontent.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override bool IsSet(IDataColumn column)
        {
            return RowContent.IsSet(column);
        }

        /// <summary>
        /// IsEditable for SRET row is contingent on the underlying rowcontent.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override bool IsEditable(IDataColumn column)
        {
            return RowContent.IsEditable(column);
        }

        /// <summary>
        /// Gets cell value for SRET row, going straight through to underlying rowcontent.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override object GetCellValue(IDataColumn column)
        {
            // Tree column values are resolved by the data source's descriptor against this row
            // view model, not by the row content.
            if (column is TreeColumn)
            {
                return _dataSource.TreeColumnDescriptor.GetValue(this);                
            }

            return RowContent.GetValue(column);
        }
        /// <summary>
        /// Gets cell default value for SRET row, going straight through to underlying rowcontent.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override object GetCellDefaultValue(IDataColumn column)
        {
            return RowContent.GetDefaultValue(column);
        }

        /// <summary>
        /// Sets cell value through the underlying rowcontent
        /// </summary>
        /// <param name="column"></param>
        /// <param name="value"></param>
        public override void SetCellValue(IDataColumn column, object value)
        {
            // Writes go through the table view model with its current selected row ranges instead
            // of straight to RowContent. The table view model decides which rows receive the
            // value.
            SctViewModel.SetValue(column, value, SctViewModel.SelectedRowRanges);
        }

        /// <summary>
        /// String representation = string representation of the underlying row content
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows the first value of the row content, or "--" when that value is null.
            return $@"SRETVM: {RowContent.Values.FirstOrDefault().Value ?? "--"}";
        }


        /// <summary>
        /// Every row exposes the data source's full column set, whatever its own content holds.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties()
        {
            return _dataSource.AllColumns;
        }
    }
}
