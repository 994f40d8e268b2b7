using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Hmi.Core.Controls.Models;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Custom view model to support grouping
    /// </summary>
    public class GroupingTableViewModel : VirtualTableViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="GroupingTableViewModel"/>
        /// </summary>
        /// <param name="contentDataSource">The data to bind to</param>
        /// <param name="groupDescription">The sort description.</param>
        public GroupingTableViewModel(DataSource<IRowContent> contentDataSource, SortDescription groupDescription)
            : base(contentDataSource)
        {
            _groupByDescription = groupDescription;
            // An empty source starts ungrouped. Grouping is applied when the first rows arrive
            // through RowsAdded.
            GroupBy((contentDataSource.Count > 0) ? _groupByDescription : null);

            // Registers after the initial grouping so that later additions reach RowsAdded.
            contentDataSource.AddObserver(this);
        }

        /// <summary>
        /// Called when a row is added. Allows us to update the grouping on add instead of on attach.
        /// </summary>
        /// <param name="addedRows">The list of added rows</param>
        /// <param name="indices">The indices to which the rows were added.</param>
        public override void RowsAdded(IRowContent[] addedRows, int[] indices)
        {
            // Expanded state is captured by group label before the rows are added and the groups
            // are rebuilt, then restored afterwards. Two groups with the same label would make
            // ToDictionary throw.
            var oldGroupStates = AllGroupViewModels.ToDictionary(g => g.Label, g => g.IsExpanded);
            base.RowsAdded(addedRows, indices);
            // Grouping is reapplied on every add, which also switches it on for a source that
            // started empty.
            GroupBy(_groupByDescription);
            SetGroupExpandedState(oldGroupStates);
        }

        /// <summary>
        /// Automatically converts a column to a sort description and calls the other GroupBy method.
        /// </summary>
        /// <param name="groupingColumn">The column by which to sort.</param>
        public void GroupBy(ChannelDataColumn groupingColumn)
        {
            // Null clears grouping. The explicit casts choose the SortDescription overload instead
            // of calling this method again.
            if (groupingColumn == null)
            {
                GroupBy((SortDescription)null);
                return;
            }
            GroupBy((SortDescription)groupingColumn);
        }

        /// <summary>
        /// Sets the expanded/collapsed group state for all groups in this view model.
        /// </summary>
        /// <param name="groupsExpandedState"> A dictionary with the key being the group label, and
        ///                                    the value being whether the group should be expanded</param>
        public void SetGroupExpandedState(Dictionary<string, bool> groupsExpandedState)
        {
            // Loop through all current groups, using the saved expanded state
            // to update the new.
            foreach (var g in AllGroupViewModels)
            {
                bool wasExpanded;
                // Groups whose label was not saved, such as newly created ones, keep their default
                // state.
                if (groupsExpandedState.TryGetValue(g.Label, out wasExpanded))
                {
                    g.IsExpanded = wasExpanded;
                }
            }
        }

        private readonly SortDescription _groupByDescription;
    }
}
