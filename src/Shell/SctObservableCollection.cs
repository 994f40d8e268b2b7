/*
 * Wraps Collection<T> so that inserts, removals, bulk appends through AddRange and item-by-item
 * clearing each raise CollectionChanged with the affected items and index. The InsertItem and
 * RemoveItem overrides change the backing Items list first and only then notify, so handlers see
 * the updated contents.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace NationalInstruments.VeriStand.Shell
{
    public class SctObservableCollection<T> : Collection<T>
    {
        public SctObservableCollection()
        {

        }

        public SctObservableCollection(IList<T> list) : base(list)
        {

        }

        /// <summary>
        /// Appends straight to Items, bypassing InsertItem, so listeners get one Add event with all
        /// new items at the old count; e.g. 3 items appended to 5 are reported at index 5.
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            var startPosition = Items.Count;
            var objRang = range.ToList();
            foreach (var item in objRang)
                Items.Add(item);
            OnCollectionChanged(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                    objRang, startPosition));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler != null) handler(this, e);
        }

        public new void Clear()
        {
            // Hides the base Clear and removes from the last index down, so each Remove event
            // carries an index valid at that moment and no Reset is raised.
            if (Count > 0)
            {
                for (int i = Count - 1; i >= 0; i--)
                {
                    RemoveItem(i);
                }
            }
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal because the event must carry the removed item.
            var item = this[index];
            Items.RemoveAt(index);

            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        protected override void InsertItem(int index, T item)
        {
            Items.Insert(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, index));
        }
    }
}
