// Stand-in for NI's Scalable Configuration Table (namespace NationalInstruments.Controls.Tables.Model): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Controls.Tables.Model
{
    /// A column of a table: its identity, value type and editing rules.
    public partial interface IDataColumn
    {
        Type Type { get; }
        bool IsReadOnly { get; }
        object DefaultValue { get; }
    }

    /// The content of one table row: a value per column.
    public partial interface IRowContent
    {
        IReadOnlyDictionary<IDataColumn, object> Values { get; }
        bool IsSet(IDataColumn column);
        bool IsEditable(IDataColumn column);
        object GetValue(IDataColumn column);
        object GetDefaultValue(IDataColumn column);
        bool SetValue(IDataColumn column, object newValue);
    }

    /// Receives change notifications about the rows of a data source.
    public partial interface IDataNotificationManager<T>
    {
        void NotifyRowColumnValueChanged(T row, int index, IDataColumn column, object oldValue, object newValue);
    }

    /// A plain column identified by an XML name.
    public partial class DataColumn : IDataColumn
    {
        private static readonly DataColumn _blankColumn = new DataColumn(XName.Get("Blank", "http://www.ni.com/Controls/Tables"), string.Empty, typeof(object), isReadOnly: true);

        public DataColumn(XName name, string displayName, Type type, bool isReadOnly = false, bool isSerializable = false)
        {
            Name = name;
            DisplayName = displayName;
            Type = type ?? typeof(object);
            IsReadOnly = isReadOnly;
        }

        /// A read-only column without content, added last so that the last real column does not stretch.
        public static ColumnDescriptor BlankDataColumnDescriptor { get; } = new ColumnDescriptor(_blankColumn);

        public XName Name { get; }
        public string DisplayName { get; }
        public Type Type { get; }
        public bool IsReadOnly { get; }
        public bool LiveDataColumn { get; set; }
        public virtual object DefaultValue => Type.IsValueType && Type != typeof(void) ? Activator.CreateInstance(Type) : null;

        public override string ToString() => DisplayName ?? Name?.LocalName;
    }

    /// The hierarchy (tree) column of a table; its cell shows the row itself.
    public partial class TreeColumn : DataColumn
    {
        public TreeColumn() : base(XName.Get("Tree", "http://www.ni.com/Controls/Tables"), string.Empty, typeof(object), isReadOnly: true)
        {
        }
    }

    /// Exposes a column as a property of the rows, so that WPF bindings and sorting can reach the cell values.
    public partial class ColumnDescriptor : PropertyDescriptor
    {
        public ColumnDescriptor(IDataColumn column)
            : base(NameOf(column), null)
        {
            Column = column ?? throw new ArgumentNullException(nameof(column));
        }

        public IDataColumn Column { get; }

        public override string DisplayName => (Column as DataColumn)?.DisplayName ?? base.DisplayName;
        public override Type ComponentType => typeof(IRowContent);
        public override bool IsReadOnly => Column.IsReadOnly;
        public override Type PropertyType => Column.Type;
        public override bool CanResetValue(object component) => !Column.IsReadOnly;
        public override bool ShouldSerializeValue(object component) => false;

        public override object GetValue(object component)
        {
            switch (component)
            {
                case IRowContent row:
                    return row.GetValue(Column);
                case SctRowViewModel rowViewModel:
                    return Column is TreeColumn ? rowViewModel.Content?.ToString() : rowViewModel.GetCellValueCore(Column);
                default:
                    return null;
            }
        }

        public override void SetValue(object component, object value)
        {
            switch (component)
            {
                case IRowContent row:
                    row.SetValue(Column, value);
                    break;
                case SctRowViewModel rowViewModel:
                    rowViewModel.SetCellValueCore(Column, value);
                    break;
            }
            OnValueChanged(component, EventArgs.Empty);
        }

        public override void ResetValue(object component) => SetValue(component, Column.DefaultValue);

        private static string NameOf(IDataColumn column)
        {
            if (column is DataColumn dataColumn && dataColumn.Name != null)
            {
                return dataColumn.Name.LocalName;
            }
            return column?.GetType().Name ?? "Column";
        }
    }

    /// The columns a data source exposes, in display order.
    public partial class ColumnDescriptorCollection : PropertyDescriptorCollection
    {
        public ColumnDescriptorCollection()
            : base(null, false)
        {
        }

        public int Add(ColumnDescriptor column) => base.Add(column);

        public void AddItems(IEnumerable<ColumnDescriptor> columns)
        {
            foreach (var column in columns)
            {
                Add(column);
            }
        }
    }

    /// A row of a table that holds its values in a dictionary keyed by column.
    public abstract partial class RowContent : IRowContent
    {
        private readonly Dictionary<IDataColumn, object> _values = new Dictionary<IDataColumn, object>();

        public virtual IReadOnlyDictionary<IDataColumn, object> Values => _values;

        public virtual bool IsSet(IDataColumn column) => column != null && Values.ContainsKey(column);

        public virtual bool IsEditable(IDataColumn column) => column != null && !column.IsReadOnly;

        public virtual object GetValue(IDataColumn column)
        {
            return column != null && Values.TryGetValue(column, out var value) ? value : null;
        }

        public virtual object GetDefaultValue(IDataColumn column) => column?.DefaultValue;

        public virtual bool SetValue(IDataColumn column, object newValue)
        {
            if (column == null || column.IsReadOnly)
            {
                return false;
            }
            _values[column] = newValue;
            return true;
        }
    }

    /// The rows of a table: a list of row contents that can be filtered, sorted and grouped.
    public partial class ContentDataSource : DataSource<IRowContent>
    {
    }

    /// Sort order of one column.
    public partial class SortDescription
    {
        public SortDescription(ColumnDescriptor columnDescriptor, ListSortDirection direction)
            : this(columnDescriptor?.Column, direction)
        {
        }

        public SortDescription(IDataColumn column, ListSortDirection direction)
        {
            Column = column;
            Direction = direction;
        }

        public IDataColumn Column { get; }
        public ListSortDirection Direction { get; }

        public static explicit operator SortDescription(DataColumn column)
        {
            return column == null ? null : new SortDescription(column, ListSortDirection.Ascending);
        }
    }

    /// A row filter: rows for which the predicate answers false are hidden.
    public partial class FilterDescription
    {
        public FilterDescription(Func<object, bool> rowFilter, IDataColumn column = null)
        {
            RowFilter = rowFilter;
            Column = column;
        }

        public Func<object, bool> RowFilter { get; }
        public IDataColumn Column { get; }

        public bool Accepts(object row) => RowFilter?.Invoke(row) ?? true;
    }

    /// A contiguous range of row indices.
    public partial class DataRowRange
    {
        public DataRowRange(int startIndex, int length)
        {
            StartIndex = Math.Max(0, startIndex);
            Length = Math.Max(0, length);
        }

        public static DataRowRange CreateWithLength(int startIndex, int length) => new DataRowRange(startIndex, length);

        public int StartIndex { get; }
        public int Length { get; }
        public IEnumerable<int> Indices => Enumerable.Range(StartIndex, Length);

        public override string ToString() => $"[{StartIndex}..{StartIndex + Length})";
    }

    /// A group of consecutive rows sharing a label.
    public partial class GroupDescription
    {
        public GroupDescription(string label, object key, DataRowRange rowRange)
        {
            Label = label ?? string.Empty;
            Key = key;
            RowRange = rowRange ?? new DataRowRange(0, 0);
        }

        public string Label { get; }
        public object Key { get; }
        public DataRowRange RowRange { get; }
    }

    /// Book-keeping for a group produced by a data source.
    public partial class GroupInfo
    {
        public GroupInfo(GroupDescription groupDescription)
        {
            GroupDescription = groupDescription;
        }

        public GroupDescription GroupDescription { get; }
    }

    /// The view model of a model element that is not drawn itself (e.g. a row of a table).
    public partial class NonVisualUIViewModel : ViewElementViewModel
    {
        public NonVisualUIViewModel(Element model)
            : base(model)
        {
        }
    }

    /// A message (error, warning) attached to a row, optionally to one of its cells.
    public partial class Message<T>
    {
        public Message(T row, IDataColumn column, MessageSeverity severity, string text)
        {
            Row = row;
            Column = column;
            Severity = severity;
            Text = text;
        }

        public T Row { get; }
        public IDataColumn Column { get; }
        public MessageSeverity Severity { get; }
        public string Text { get; }

        public override string ToString() => Text;
    }
}
