/*
 * Behaves like the base virtual table view model, except that every group view model it creates
 * has CustomHeaderFooterHeight set to 0.
 */
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Tools
{
    public class ChannelDataViewerTableViewModel : VirtualTableViewModel
    {
        public ChannelDataViewerTableViewModel(DataSource<IRowContent> dataSource)
            : base(dataSource)
        {
        }

        protected override SctGroupViewModel CreateGroupViewModel(GroupDescription groupDescription)
        {
            var groupViewModel = base.CreateGroupViewModel(groupDescription);
            groupViewModel.CustomHeaderFooterHeight = 0;
            return groupViewModel;
        }
    }
}
