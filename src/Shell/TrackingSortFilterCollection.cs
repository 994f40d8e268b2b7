/*
 * Keeps two lists over an SctObservableCollection: a sorted copy of every row, and a filtered copy
 * holding, in sorted order, the rows that pass the current filter descriptions. Count, the indexer
 * and IndexOf read only the filtered list. Adds and removals in the source arrive through a weak
 * event subscription, are applied to both lists and are re-raised as CollectionChanged with
 * positions in the filtered list. Sort rebuilds the sorted list and then the filtered list from
 * it, while Filter swaps the filter descriptions and reports which rows left or entered the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls.Tables.Model;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Tracks sorting and filtering on a collection. Returns items going through the sorted/filtered data.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TrackingSortFilterCollection<T> : INotifyCollectionChanged
        where T : IRowContent
    {
        private List<T> _sortedView;
        private List<T> _filteredView;
        private SctObservableCollection<T> _dataSource;
        /// <summary>
        /// Null means no filter, so every row passes; set by Filter and reused for incoming rows
        /// and by Sort.
        /// </summary>
        private IEnumerable<FilterDescription> _currentFilterDescriptions;
        /// <summary>
        /// Serializes Sort and Filter, which both replace the view lists.
        /// </summary>
        private object _collectionViewLock = new object();

        public TrackingSortFilterCollection(SctObservableCollection<T> dataSource)
        {
            _dataSource = dataSource;
            _sortedView = new List<T>(_dataSource);
            _filteredView = new List<T>(_dataSource);

            // A weak subscription, so the source collection's event does not keep this object
            // alive.
            WeakEventManager<SctObservableCollection<T>, NotifyCollectionChangedEventArgs>.AddHandler(dataSource, nameof(dataSource.CollectionChanged), DataSourceChanged);
        }

        private void DataSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    List<T> acceptedFiltered = new List<T>();
                    // New rows go to the end of both lists whatever the sort, so the Add index is
                    // the filtered count before the batch; e.g. with 4 visible rows and 3 added of
                    // which 2 pass, the event carries those 2 at index 4.
                    var startIndex = _filteredView.Count;

                    foreach (T added in e.NewItems)
                    {
                        _sortedView.Add(added);

                        if (FilterRow(added, _currentFilterDescriptions))
                        {
                            _filteredView.Add(added);
                            acceptedFiltered.Add(added);
                        }
                    }

                    // Raised even when no added row passes the filter, in which case its item list
                    // is empty.
                    OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(e.Action, acceptedFiltered, startIndex));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    List<T> removedFiltered = new List<T>();
                    int firstIndex = -1;

                    if (e.OldItems.Count > 0)
                    {
                        // Taken before anything is removed and from the first removed item only;
                        // if that item was not visible it is -1 and no event is raised for the
                        // batch.
                        firstIndex = _filteredView.IndexOf((T)e.OldItems[0]);
                    }

                    foreach(T removed in e.OldItems)
                    {
                        _sortedView.Remove(removed);

                        // Removed rows are re-tested against the current filter to pick out the
                        // ones that may be in the filtered list.
                        if (FilterRow(removed, _currentFilterDescriptions))
                        {
                            removedFiltered.Add(removed);
                        }
                    }

                    foreach(T removed in removedFiltered)
                    {
                        if (_filteredView.Contains(removed))
                        {
                            _filteredView.Remove(removed);
                        }
                    }

                    if (firstIndex >= 0)
                        OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(e.Action, removedFiltered, firstIndex));
                    break;
            }
        }

        public int Count => _filteredView.Count;

        /// <summary>
        /// Positions are in the filtered view, not in the source collection.
        /// </summary>
        public IRowContent this[int index] => _filteredView[index];

        public int IndexOf(IRowContent item)
        {
            return NationalInstruments.Restricted.EnumerableExtensions.IndexOf(_filteredView, item);
        }

        /// <summary>
        /// Sorts items in the collection.
        /// </summary>        
        public void Sort(IList<SortDescription> sortDescriptions)
        {
            lock(_collectionViewLock)
            {
                if (_sortedView.Count > 0)
                {
                    // Null entries are skipped; the first non-null description drives OrderBy or
                    // OrderByDescending and entries from its position onward are chained as ThenBy
                    // or ThenByDescending.
                    var firstSortDescription = sortDescriptions.FirstOrDefault(s => s != null);
                    if(firstSortDescription != null)
                    {
                        var currentIndex = sortDescriptions.IndexOf(firstSortDescription);

                        if (sortDescriptions.Count > 0)
                        {
                            var orderedcoll = firstSortDescription.Direction == ListSortDirection.Ascending ? _sortedView.OrderBy(row => row.GetValue(firstSortDescription.Column)) : _sortedView.OrderByDescending(row => row.GetValue(firstSortDescription.Column));

                            for (int i = currentIndex; i < sortDescriptions.Count; i++)
                            {
                                if (sortDescriptions[i] != null)
                                {
                                    // Copied to a loop-local so each lambda captures its own
                                    // index; the deferred ordering runs after the loop ends and
                                    // would otherwise read the final loop value.
                                    var count = i;
                                    orderedcoll = sortDescriptions[i].Direction == ListSortDirection.Ascending ? orderedcoll.ThenBy(row => row.GetValue(sortDescriptions[count].Column)) : orderedcoll.ThenByDescending(row => row.GetValue(sortDescriptions[count].Column));
                                }
                            }

                            // ToList forces the deferred ordering, so GetValue is called on the
                            // rows here.
                            _sortedView = orderedcoll.ToList();

                            if (_currentFilterDescriptions != null)
                            {
                                // Rebuilding from the new order keeps the filtered list sorted;
                                // the added and removed lists it outputs go unused here and no
                                // CollectionChanged is raised.
                                Filter(_currentFilterDescriptions, out var filteredRows, out var filteredIndexes, out var addedRows, out var addedIndexes);
                            }
                            else
                                _filteredView = new List<T>(_sortedView);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Given a list of filter descriptions, filter the table rows (including filtering the underlying view). Outputs the indexes of rows that have just been removed from the view.
        /// </summary>
        public void Filter(IEnumerable<FilterDescription> filterDescriptions, out IList<IRowContent> filteredRows, out IList<int> filteredIndexes, out IList<IRowContent> addedRows, out IList<int> addedIndexes)
        {
            lock (_collectionViewLock)
            {
                // Snapshot used to classify each row as newly shown or newly hidden relative to
                // the view before this call.
                var oldFilteredView = new List<T>(_filteredView);

                _filteredView = new List<T>();
                _currentFilterDescriptions = filterDescriptions;

                filteredIndexes = new List<int>();
                filteredRows = new List<IRowContent>();

                addedIndexes = new List<int>();
                addedRows = new List<IRowContent>();

                for (var i = 0; i < _sortedView.Count; i++)
                {
                    if (FilterRow(_sortedView[i], filterDescriptions))
                    {
                        if (!oldFilteredView.Contains(_sortedView[i]))
                        {
                            // Added indexes are positions in the new filtered list, removed ones
                            // in the old; e.g. old view [A,C] and a filter keeping B and C from
                            // sorted [A,B,C] report A removed at 0 and B added at 0.
                            addedIndexes.Add(_filteredView.Count);
                            addedRows.Add(_sortedView[i]);
                        }

                        _filteredView.Add(_sortedView[i]);
                    }
                    else if (oldFilteredView.Contains(_sortedView[i]))
                    {
                        filteredIndexes.Add(oldFilteredView.IndexOf(_sortedView[i]));
                        filteredRows.Add(_sortedView[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether or not a row satisfies all filters
        /// </summary>        
        private bool FilterRow(IRowContent row, IEnumerable<FilterDescription> filterDescriptions)
        {
            if (filterDescriptions == null)
                return true;

            // A description without a RowFilter passes every row, and an empty list passes all
            // rows because All is true on an empty sequence.
            return filterDescriptions.All(fd => fd.RowFilter?.Invoke(row) ?? true);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            // Forwards the caller's sender; the source handler passes this.
            handler?.Invoke(sender, e);
        }
    }
}
