using System;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Table View Model for tables that allow only a single row to be edited/changed at a time.
    /// </summary>
    public class SingleRowEditTableViewModel : SctViewModel<IRowContent>
    {
        /// <summary>
        /// The 'as' cast yields null if DataSource is not a DataSource&lt;IRowContent&gt;. Every
        /// constructor here passes one, so normally it is.
        /// </summary>
        private DataSource<IRowContent> ContentDataSource => DataSource as DataSource<IRowContent>;

        /// <summary>
        /// Constructor
        /// Creates row view models lazily (i.e. on demand)
        /// </summary>
        /// <param name="contentDataSource"></param>
        public SingleRowEditTableViewModel(DataSource<IRowContent> contentDataSource) : 
            base(contentDataSource, GenerateRowViewModel){ }

        /// <summary>
        /// Constructor
        /// Consumer decides whether or not row view models are created lazily
        /// </summary>
        /// <param name="contentDataSource"></param>
        /// <param name="createAllRowViewModels"></param>
        public SingleRowEditTableViewModel(DataSource<IRowContent> contentDataSource, bool createAllRowViewModels) : 
            base(contentDataSource, GenerateRowViewModel, createAllRowViewModels){ }

        /// <summary>
        /// Constructor
        /// Specify a custom row view model generator
        /// </summary>
        /// <param name="contentDataSource"></param>
        /// <param name="rowViewModelGenerator"></param>
        public SingleRowEditTableViewModel(DataSource<IRowContent> contentDataSource,
            Func<SctViewModel<IRowContent>, IRowContent, SingleRowEditTableRowViewModel> rowViewModelGenerator) : base(
            contentDataSource, rowViewModelGenerator)
        {
        }

        /// <summary>
        /// The default behavior for generating a row view model
        /// </summary>
        /// <param name="tableViewModel"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private static SctRowViewModel<IRowContent> GenerateRowViewModel(SctViewModel<IRowContent> tableViewModel, IRowContent content)
        {
            var typedViewModel = (SingleRowEditTableViewModel)tableViewModel;
            return new SingleRowEditTableRowViewModel(content, typedViewModel.ContentDataSource, typedViewModel);
        }
    }
}
