using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Extends <see cref="ContentSctViewModel"/> to adjust layout and select/scroll as the target model changes.
    /// </summary>
    public class VeriStandTableViewModel : ContentSctViewModel
    {
        /// <summary>
        /// Initializes the VeriStandTableViewModel with the given data source
        /// </summary>
        /// <param name="dataSource">Content data source</param>
        public VeriStandTableViewModel(DataSource<IRowContent> dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// See <see cref="ContentSctViewModel.CreateGroupViewModel"/>.  This override removes
        /// the extra space from the bottom of the group.
        /// </summary>
        protected override SctGroupViewModel CreateGroupViewModel(GroupDescription groupDescription)
        {
            // The base builds the group as usual so that only the footer height differs.
            SctGroupViewModel groupViewModel = base.CreateGroupViewModel(groupDescription);
            // Zero removes the space the base reserves below every group's rows. This applies to
            // each group that is created.
            groupViewModel.CustomHeaderFooterHeight = 0;
            return groupViewModel;
        }
    }
}
