/*
 * Extends the single-row-edit table view model, with row view models created lazily, to track
 * which rows are visible and notify them when they are paged in or out. After each change of
 * active rows it maps every visible row to its local index across the visible groups, pages out
 * and unsubscribes rows that left, then subscribes and pages in rows that arrived. While a row is
 * visible, its column-change notifications are forwarded to the data source with the row's global
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Table View Model for tables that allow only a single row to be edited/changed at a time
    /// and supports virtualization.
    /// </summary>
    public class VirtualTableViewModel : SingleRowEditTableViewModel
    {
        /// <summary>
        /// Each visible row's page-notification service mapped to its local index within its group,
        /// as of the previous OnActiveRowsChanged.
        /// </summary>
        private Dictionary<IReceivePageNotifications, int> _visibleRows = new Dictionary<IReceivePageNotifications, int>();
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contentDataSource"></param>
        public VirtualTableViewModel(DataSource<IRowContent> contentDataSource) : // ReSharper disable once RedundantArgumentNameForLiteralExpression
            base(contentDataSource, createAllRowViewModels: false){ }

        /// <summary>
        /// After the set of active rows changes, identifies which rows were paged in/paged out, and performs
        /// cleanup.
        /// </summary>
        public override void OnActiveRowsChanged()
        {
            // Base processing runs first so VisibleGroups already reflects the new active rows.
            base.OnActiveRowsChanged();

            var newVisibleRows = new Dictionary<IReceivePageNotifications, int>();
            foreach (var group in VisibleGroups)
            {
                foreach (var index in group.VisibleRowIndices)
                {
                    var rowViewModel = GetRowUnsafe(group.Rows, index);
                    if (rowViewModel != null)
                    {
                        // A row object may appear only once across the visible groups, since
                        // Dictionary.Add throws on a duplicate key.
                        newVisibleRows.Add(rowViewModel, index);
                    }
                }
            }

            // Order matters when a row changes index: Except compares key and index together, so a
            // row moving from 3 to 5 is paged out at 3 and then paged in at 5, and its handler is
            // removed before being added again rather than doubled.
            UnsubscribeNonVisibleRows(newVisibleRows);

            SubscribeNewlyVisibleRows(newVisibleRows);

            _visibleRows = newVisibleRows;
        }

        private void UnsubscribeNonVisibleRows(Dictionary<IReceivePageNotifications, int> newVisibleRows)
        {
            var pagedOutRows = _visibleRows.Except(newVisibleRows);

            foreach (var keyValuePair in pagedOutRows)
            {
                var rowViewModel = keyValuePair.Key;
                var index = keyValuePair.Value;

                rowViewModel.PagedOut(index);

                // Rows without a column-change notifier are still paged out, just not
                // unsubscribed.
                var notifier = rowViewModel.QueryService<INotifyColumnValueChanged<IRowContent>>().FirstOrDefault();
                if (notifier != null)
                {
                    notifier.ColumnValueChanged -= UnderlyingDataColumnChanged;
                }
            }
        }

        private void SubscribeNewlyVisibleRows(Dictionary<IReceivePageNotifications, int> activeRows)
        {
            var pagedInRows = activeRows.Except(_visibleRows);

            foreach (var keyValuePair in pagedInRows)
            {
                var rowViewModel = keyValuePair.Key;
                var index = keyValuePair.Value;

                var notifier = rowViewModel.QueryService<INotifyColumnValueChanged<IRowContent>>().FirstOrDefault();
                if (notifier != null)
                {
                    notifier.ColumnValueChanged += UnderlyingDataColumnChanged;
                }

                rowViewModel.PagedIn(index);
            }
        }

        private void UnderlyingDataColumnChanged(object sender, ColumnValueChangedEventArgs<IRowContent> e)
        {
            ((IDataNotificationManager<IRowContent>)DataSource).NotifyRowColumnValueChanged(e.Row, GetGlobalIndex(e.Row, e.Index), e.Column, null, null);
        }

        private int GetGlobalIndex(IRowContent row, int localIndex)
        {
            foreach (var group in VisibleGroups)
            {
                // Looks for the visible group whose row at that local index is the same object as
                // the changed row and converts within it; if none matches, the local index is
                // returned unchanged.
                if (ReferenceEquals(row, GetRowSafe(group.Rows, localIndex)))
                    return group.LocalToGlobalIndex(localIndex);
            }

            return localIndex;
        }

        private static IReceivePageNotifications GetRowSafe(ISctRowViewModelCollection rows, int index)
        {
            // Only the upper bound is checked, so an index past the group's rows yields null
            // instead of throwing.
            if (rows.Count > index)
            {
                return GetRowUnsafe(rows, index);
            }

            return null;
        }

        private static IReceivePageNotifications GetRowUnsafe(ISctRowViewModelCollection rows, int index)
        {
            var rowViewModel = (rows as System.Collections.IList)[index];
            // A null slot, or a row without the page-notification service, gives null, which
            // callers skip.
            if (rowViewModel == null)
                return null;

            return rowViewModel.QueryService<IReceivePageNotifications>().FirstOrDefault();
        }
    }
}
