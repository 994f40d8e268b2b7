// Stand-in for NI's Scalable Configuration Table (namespace NationalInstruments.Controls.Tables.ViewModel): written from the plug-in's callers; not NI code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using GroupDescription = NationalInstruments.Controls.Tables.Model.GroupDescription;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.Controls.Tables.ViewModel
{
    /// The rows behind a table: the underlying rows in insertion order and the visible view of them
    /// (filtered by the filter descriptions, ordered by the group and sort descriptions).
    public partial class DataSource<T> : IEnumerable<T>, IDataNotificationManager<T>
        where T : class, IRowContent
    {
        private readonly List<T> _rows = new List<T>();
        private List<T> _view = new List<T>();
        private readonly List<FilterDescription> _filterDescriptions = new List<FilterDescription>();
        private readonly List<SortDescription> _sortDescriptions = new List<SortDescription>();
        private readonly List<SctViewModel<T>> _observers = new List<SctViewModel<T>>();
        private readonly ColumnDescriptorCollection _allColumns = new ColumnDescriptorCollection();
        private readonly List<GroupDescription> _groupDescriptions = new List<GroupDescription>();

        /// The columns this data source exposes.
        public virtual ColumnDescriptorCollection AllColumns => _allColumns;

        /// The descriptor of the hierarchy column.
        public ColumnDescriptor TreeColumnDescriptor { get; } = new ColumnDescriptor(new TreeColumn());

        public void AddColumn(ColumnDescriptor column) => AllColumns.Add(column);

        /// All rows, whether filtered out or not, in insertion order.
        public IEnumerable<T> UnderlyingRows => _rows;

        /// The number of visible rows.
        public int Count => _view.Count;

        /// The visible row at the given index.
        public T this[int index] => _view[index];

        public IEnumerator<T> GetEnumerator() => _view.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int IndexOf(T row) => _view.IndexOf(row);

        /// Index of the first visible row matching the predicate (-1 if none), and that row.
        public int FindItem(Func<T, bool> predicate, out T row)
        {
            for (int i = 0; i < _view.Count; i++)
            {
                if (predicate(_view[i]))
                {
                    row = _view[i];
                    return i;
                }
            }
            row = null;
            return -1;
        }

        public object GetValue(IDataColumn column, int rowIndex) => _view[rowIndex].GetValue(column);

        public void Add(T row) => AddItems(new[] { row });

        public void AddItems(IEnumerable<T> rows)
        {
            var added = rows.Where(r => r != null).ToList();
            if (added.Count == 0)
            {
                return;
            }
            _rows.AddRange(added);
            Refresh();
            var visible = added.Where(r => _view.Contains(r)).ToArray();
            if (!SuppressNotifications)
            {
                var indices = visible.Select(r => _view.IndexOf(r)).ToArray();
                foreach (var observer in _observers.ToList())
                {
                    observer.RowsAdded(visible, indices);
                }
            }
        }

        public void Remove(IEnumerable<T> rows)
        {
            var toRemove = new HashSet<T>(rows.Where(r => r != null));
            RemoveWhere(toRemove.Contains);
        }

        public int RemoveWhere(Func<T, bool> predicate) => RemoveWhere(predicate, false, out _);

        public int RemoveWhere(Func<T, bool> predicate, bool suppressNotifications, out List<T> rowsRemoved)
        {
            rowsRemoved = _rows.Where(predicate).ToList();
            if (rowsRemoved.Count == 0)
            {
                return 0;
            }
            foreach (var row in rowsRemoved)
            {
                _rows.Remove(row);
            }
            Refresh();
            if (!suppressNotifications)
            {
                NotifyReset();
            }
            return rowsRemoved.Count;
        }

        public void Clear()
        {
            _rows.Clear();
            Refresh();
            NotifyReset();
        }

        #region Filtering
        public IEnumerable<FilterDescription> FilterDescriptions => _filterDescriptions;

        public virtual bool IsFiltered => _filterDescriptions.Count > 0;

        public void AddFilterDescription(FilterDescription filterDescription)
        {
            if (filterDescription != null)
            {
                _filterDescriptions.Add(filterDescription);
            }
        }

        public void ClearFilters()
        {
            _filterDescriptions.Clear();
            Filter();
        }

        /// Applies the filter descriptions to the rows.
        public void Filter()
        {
            Refresh();
            NotifyReset();
        }
        #endregion

        #region Sorting and grouping
        /// The sort description the rows are grouped by (sorted first), or null.
        public SortDescription GroupSortDescription { get; set; }

        /// While true, changes are not reported to the observing table view models.
        public bool SuppressNotifications { get; set; }

        public void ClearSortDescriptions() => _sortDescriptions.Clear();

        /// Orders the rows by the group and sort descriptions.
        public void Sort()
        {
            Refresh();
            NotifyReset();
        }

        /// The range of all visible rows.
        public DataRowRange AllRowRange => new DataRowRange(0, _view.Count);

        public List<GroupInfo> GroupInfos { get; } = new List<GroupInfo>();

        /// The groups produced by the last call to GroupBy.
        public IEnumerable<GroupDescription> GroupDescriptions => _groupDescriptions;

        public GroupDescription CreateAllItemsGroupDescription() => new GroupDescription(string.Empty, null, AllRowRange);

        public GroupDescription CreateGroupDescription(string label, object key, DataRowRange rowRange) => new GroupDescription(label, key, rowRange);

        /// Groups the visible rows by the values of the sort description's column (one group of all rows when null).
        public virtual IEnumerable<GroupDescription> GroupBy(SortDescription sortDescription)
        {
            GroupSortDescription = sortDescription;
            Refresh();
            GroupInfos.Clear();
            var groups = new List<GroupDescription>();
            if (sortDescription == null || sortDescription.Column == null)
            {
                groups.Add(CreateAllItemsGroupDescription());
            }
            else
            {
                int start = 0;
                while (start < _view.Count)
                {
                    var key = _view[start].GetValue(sortDescription.Column);
                    int length = 1;
                    while (start + length < _view.Count && Equals(_view[start + length].GetValue(sortDescription.Column), key))
                    {
                        length++;
                    }
                    var group = CreateGroupDescription(key?.ToString() ?? string.Empty, key, DataRowRange.CreateWithLength(start, length));
                    GroupInfos.Add(new GroupInfo(group));
                    groups.Add(group);
                    start += length;
                }
            }
            return groups;
        }

        internal IList<GroupDescription> ComputeGroups(SortDescription sortDescription)
        {
            var groups = GroupBy(sortDescription).ToList();
            _groupDescriptions.Clear();
            _groupDescriptions.AddRange(groups);
            return groups;
        }
        #endregion

        public virtual IEnumerable<object> AvailableValues(IDataColumn column, int index) => Enumerable.Empty<object>();

        public virtual bool RowsHaveIds => false;

        public virtual object RowId(int rowIndex) => rowIndex;

        public void AddObserver(SctViewModel<T> observer)
        {
            if (observer != null && !_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        public void NotifyRowColumnValueChanged(T row, int index, IDataColumn column, object oldValue, object newValue)
        {
            if (SuppressNotifications)
            {
                return;
            }
            foreach (var observer in _observers.ToList())
            {
                observer.RowColumnValueChanged(row, column);
            }
        }

        private void NotifyReset()
        {
            if (SuppressNotifications)
            {
                return;
            }
            foreach (var observer in _observers.ToList())
            {
                observer.DataSourceReset();
            }
        }

        /// Recomputes the visible rows from the underlying rows.
        private void Refresh()
        {
            IEnumerable<T> rows = _rows.Where(r => _filterDescriptions.All(f => f.Accepts(r)));
            var orderings = new List<SortDescription>();
            if (GroupSortDescription?.Column != null)
            {
                orderings.Add(GroupSortDescription);
            }
            orderings.AddRange(_sortDescriptions.Where(s => s?.Column != null));
            IOrderedEnumerable<T> ordered = null;
            foreach (var sort in orderings)
            {
                Func<T, object> key = r => r.GetValue(sort.Column);
                if (ordered == null)
                {
                    ordered = sort.Direction == ListSortDirection.Ascending ? rows.OrderBy(key, ValueComparer.Instance) : rows.OrderByDescending(key, ValueComparer.Instance);
                }
                else
                {
                    ordered = sort.Direction == ListSortDirection.Ascending ? ordered.ThenBy(key, ValueComparer.Instance) : ordered.ThenByDescending(key, ValueComparer.Instance);
                }
            }
            _view = (ordered ?? rows).ToList();
        }

        private sealed partial class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }
                if (x is IComparable comparable && x.GetType() == y.GetType())
                {
                    return comparable.CompareTo(y);
                }
                return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
            }
        }
    }

    /// Base of the table view models: what tools use without knowing the row type.
    public abstract partial class SctViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// The data source the table shows.
        public abstract object DataSource { get; }

        /// The number of visible rows.
        public abstract int TotalRowCount { get; }

        /// The view model of the visible row at the given index (created on demand), or null.
        public abstract SctRowViewModel GetRowViewModel(int index);

        /// The selected rows, as ranges of visible row indices.
        public IList<DataRowRange> SelectedRowRanges { get; } = new ObservableCollection<DataRowRange>();

        /// All groups, expanded or not.
        public abstract IEnumerable<SctGroupViewModel> AllGroupViewModels { get; }

        /// The expanded groups.
        public IEnumerable<SctGroupViewModel> VisibleGroups => AllGroupViewModels.Where(g => g.IsExpanded);

        /// The number of rows in expanded groups.
        public int ExpandedRowCount => VisibleGroups.Sum(g => g.RowCount);

        public abstract void AddFilterDescription(FilterDescription filterDescription, bool replaceExisting);

        /// Applies the filter descriptions and regroups the rows.
        public abstract void Filter();

        /// Writes a value into the given column of every row of the given ranges.
        public abstract void SetValue(IDataColumn column, object value, IEnumerable<DataRowRange> rowRanges);

        /// Called after the set of realized (active) rows changed.
        public virtual void OnActiveRowsChanged()
        {
        }

        internal abstract IEnumerable<SctRowViewModel> ActiveRows { get; }

        internal abstract SctRowViewModel GetRealizedRow(int index);

        internal void OnGroupExpandedChanged() => OnPropertyChanged(nameof(ExpandedRowCount));

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// A table view model over a data source of rows of type T; row view models are created by a generator.
    public partial class SctViewModel<T> : SctViewModel
        where T : class, IRowContent
    {
        private readonly Func<SctViewModel<T>, T, SctRowViewModel<T>> _rowViewModelGenerator;
        private readonly bool _createAllRowViewModels;
        private readonly List<SctGroupViewModel> _groups = new List<SctGroupViewModel>();
        private readonly Dictionary<T, SctRowViewModel<T>> _rowViewModels = new Dictionary<T, SctRowViewModel<T>>();
        private SortDescription _groupByDescription;

        public SctViewModel(DataSource<T> dataSource, Func<SctViewModel<T>, T, SctRowViewModel<T>> rowViewModelGenerator)
            : this(dataSource, rowViewModelGenerator, true)
        {
        }

        public SctViewModel(DataSource<T> dataSource, Func<SctViewModel<T>, T, SctRowViewModel<T>> rowViewModelGenerator, bool createAllRowViewModels)
        {
            Source = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _rowViewModelGenerator = rowViewModelGenerator ?? ((table, row) => new SctRowViewModel<T>(row, table));
            _createAllRowViewModels = createAllRowViewModels;
            dataSource.AddObserver(this);
            Regroup();
        }

        public DataSource<T> Source { get; }

        public override object DataSource => Source;

        public override int TotalRowCount => Source.Count;

        public override IEnumerable<SctGroupViewModel> AllGroupViewModels => _groups;

        internal override IEnumerable<SctRowViewModel> ActiveRows => _rowViewModels.Values.Where(r => Source.IndexOf(r.RowContent) >= 0);

        public override SctRowViewModel GetRowViewModel(int index) => GetOrCreateRowViewModel(index, true);

        internal override SctRowViewModel GetRealizedRow(int index) => GetOrCreateRowViewModel(index, false);

        /// Groups the rows by the given description (one group of all rows when null).
        public void GroupBy(SortDescription sortDescription)
        {
            _groupByDescription = sortDescription;
            Regroup();
        }

        /// Called by the data source after rows were added.
        public virtual void RowsAdded(T[] addedRows, int[] indices)
        {
            Regroup();
        }

        public override void AddFilterDescription(FilterDescription filterDescription, bool replaceExisting)
        {
            if (replaceExisting)
            {
                Source.SuppressNotifications = true;
                try
                {
                    Source.ClearFilters();
                }
                finally
                {
                    Source.SuppressNotifications = false;
                }
            }
            Source.AddFilterDescription(filterDescription);
        }

        public override void Filter()
        {
            Source.Filter();
        }

        public override void SetValue(IDataColumn column, object value, IEnumerable<DataRowRange> rowRanges)
        {
            foreach (var index in rowRanges.SelectMany(r => r.Indices).Distinct().ToList())
            {
                if (index < 0 || index >= Source.Count)
                {
                    continue;
                }
                var row = Source[index];
                if (!row.IsEditable(column))
                {
                    continue;
                }
                var oldValue = row.GetValue(column);
                if (row.SetValue(column, value))
                {
                    Source.NotifyRowColumnValueChanged(row, index, column, oldValue, value);
                }
            }
        }

        /// Creates the view model of a group; override to adjust its layout.
        protected virtual SctGroupViewModel CreateGroupViewModel(GroupDescription groupDescription)
        {
            return new SctGroupViewModel(this, groupDescription);
        }

        internal void RowColumnValueChanged(T row, IDataColumn column)
        {
            if (row != null && _rowViewModels.TryGetValue(row, out var rowViewModel))
            {
                rowViewModel.RaiseCellChanged(column);
            }
        }

        internal void DataSourceReset() => Regroup();

        internal SctRowViewModel GetOrCreateRowViewModel(int index, bool create)
        {
            if (index < 0 || index >= Source.Count)
            {
                return null;
            }
            var row = Source[index];
            if (_rowViewModels.TryGetValue(row, out var rowViewModel))
            {
                return rowViewModel;
            }
            if (!create)
            {
                return null;
            }
            rowViewModel = _rowViewModelGenerator(this, row);
            _rowViewModels[row] = rowViewModel;
            OnActiveRowsChanged();
            return rowViewModel;
        }

        private void Regroup()
        {
            var expandedStates = _groups.ToDictionary(g => g.Label, g => g.IsExpanded);
            _groups.Clear();
            foreach (var group in Source.ComputeGroups(_groupByDescription))
            {
                var groupViewModel = CreateGroupViewModel(group);
                if (expandedStates.TryGetValue(groupViewModel.Label, out var expanded))
                {
                    groupViewModel.SetExpandedSilently(expanded);
                }
                _groups.Add(groupViewModel);
            }

            // Forget view models of rows that are gone.
            foreach (var stale in _rowViewModels.Keys.Where(r => Source.IndexOf(r) < 0).ToList())
            {
                _rowViewModels.Remove(stale);
            }
            if (_createAllRowViewModels)
            {
                for (int i = 0; i < Source.Count; i++)
                {
                    var row = Source[i];
                    if (!_rowViewModels.ContainsKey(row))
                    {
                        _rowViewModels[row] = _rowViewModelGenerator(this, row);
                    }
                }
            }
            OnActiveRowsChanged();
            OnPropertyChanged(nameof(AllGroupViewModels));
            OnPropertyChanged(nameof(TotalRowCount));
        }
    }

    /// A table view model over content rows.
    public partial class ContentSctViewModel : SctViewModel<IRowContent>
    {
        public ContentSctViewModel(DataSource<IRowContent> dataSource)
            : base(dataSource, null)
        {
        }
    }

    /// The rows of a group, by group-local index; an entry is null until its row view model is created.
    public partial interface ISctRowViewModelCollection : IList
    {
    }

    internal sealed partial class SctRowViewModelCollection : ISctRowViewModelCollection
    {
        private readonly SctGroupViewModel _group;

        public SctRowViewModelCollection(SctGroupViewModel group)
        {
            _group = group;
        }

        public int Count => _group.RowCount;

        public object this[int index]
        {
            get => index >= 0 && index < Count ? _group.Table.GetRealizedRow(_group.LocalToGlobalIndex(index)) : throw new ArgumentOutOfRangeException(nameof(index));
            set => throw new NotSupportedException();
        }

        public bool IsReadOnly => true;
        public bool IsFixedSize => true;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public int Add(object value) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public bool Contains(object value) => IndexOf(value) >= 0;

        public int IndexOf(object value)
        {
            for (int i = 0; i < Count; i++)
            {
                if (ReferenceEquals(this[i], value))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, object value) => throw new NotSupportedException();
        public void Remove(object value) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }
    }

    /// A group of rows in a table view model.
    public partial class SctGroupViewModel : INotifyPropertyChanged
    {
        private bool _isExpanded = true;

        public SctGroupViewModel(SctViewModel table, GroupDescription groupDescription)
        {
            Table = table;
            GroupDescription = groupDescription;
            Rows = new SctRowViewModelCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SctViewModel Table { get; }
        public GroupDescription GroupDescription { get; }
        public string Label => GroupDescription.Label;
        public int RowCount => GroupDescription.RowRange.Length;
        public ISctRowViewModelCollection Rows { get; }

        /// Extra height of the group's header and footer.
        public double CustomHeaderFooterHeight { get; set; } = double.NaN;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                    Table.OnGroupExpandedChanged();
                }
            }
        }

        /// The group-local indices of the rows whose view models exist (the rows a view has realized).
        public IEnumerable<int> VisibleRowIndices
        {
            get
            {
                if (!IsExpanded)
                {
                    yield break;
                }
                for (int i = 0; i < RowCount; i++)
                {
                    if (Table.GetRealizedRow(LocalToGlobalIndex(i)) != null)
                    {
                        yield return i;
                    }
                }
            }
        }

        public int LocalToGlobalIndex(int localIndex) => GroupDescription.RowRange.StartIndex + localIndex;

        internal void SetExpandedSilently(bool expanded) => _isExpanded = expanded;
    }

    /// Base of the row view models.
    public abstract partial class SctRowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// The messages (errors, warnings) shown on the row.
        public ObservableCollection<MessageViewModel> Messages { get; } = new ObservableCollection<MessageViewModel>();

        internal abstract IRowContent Content { get; }
        internal abstract object GetCellValueCore(IDataColumn column);
        internal abstract void SetCellValueCore(IDataColumn column, object value);
        internal abstract bool IsCellEditable(IDataColumn column);

        internal void RaiseCellChanged(IDataColumn column)
        {
            var name = column is DataColumn dataColumn && dataColumn.Name != null ? dataColumn.Name.LocalName : null;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// The view model of one row: reads and writes the cells of its row content.
    public partial class SctRowViewModel<T> : SctRowViewModel, ICustomTypeDescriptor, IQueryService
        where T : class, IRowContent
    {
        public SctRowViewModel(T rowContent, SctViewModel<T> tableViewModel)
        {
            RowContent = rowContent;
            SctViewModel = tableViewModel;
        }

        public T RowContent { get; }

        public SctViewModel<T> SctViewModel { get; }

        internal override IRowContent Content => RowContent;

        public virtual bool IsSet(IDataColumn column) => RowContent?.IsSet(column) ?? false;

        public virtual bool IsEditable(IDataColumn column) => RowContent?.IsEditable(column) ?? false;

        public virtual object GetCellValue(IDataColumn column) => RowContent?.GetValue(column);

        public virtual object GetCellDefaultValue(IDataColumn column) => RowContent?.GetDefaultValue(column);

        public virtual void SetCellValue(IDataColumn column, object value)
        {
            if (RowContent == null || !RowContent.IsEditable(column))
            {
                return;
            }
            var oldValue = RowContent.GetValue(column);
            if (RowContent.SetValue(column, value))
            {
                SctViewModel?.Source.NotifyRowColumnValueChanged(RowContent, SctViewModel.Source.IndexOf(RowContent), column, oldValue, value);
            }
        }

        /// The columns of the row, as properties.
        public virtual PropertyDescriptorCollection GetProperties()
        {
            return SctViewModel?.Source.AllColumns ?? new PropertyDescriptorCollection(null);
        }

        internal override object GetCellValueCore(IDataColumn column) => GetCellValue(column);

        internal override void SetCellValueCore(IDataColumn column, object value) => SetCellValue(column, value);

        internal override bool IsCellEditable(IDataColumn column) => IsEditable(column);

        /// Services of the row: the row view model itself or its row content.
        public QueryResult<TService> QueryService<TService>() where TService : class
        {
            if (this is TService self)
            {
                return new QueryResult<TService>(self);
            }
            return new QueryResult<TService>(RowContent as TService);
        }

        public override string ToString() => RowContent?.ToString() ?? base.ToString();

        #region ICustomTypeDescriptor
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => null;
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => GetProperties();
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) => GetProperties();
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;
        #endregion
    }

    /// A message shown on a row.
    public partial class MessageViewModel
    {
        public MessageViewModel(Message<IRowContent> message)
        {
            Message = message;
        }

        public Message<IRowContent> Message { get; }
        public string Text => Message?.Text;

        public override string ToString() => Text;
    }
}
