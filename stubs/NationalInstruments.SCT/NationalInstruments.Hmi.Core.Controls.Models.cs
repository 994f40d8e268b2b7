// Stand-in for NI's HMI framework control models (namespace NationalInstruments.Hmi.Core.Controls.Models), the part
// built on the table model of NationalInstruments.Controls.Tables (hence in this project): written from the plug-in's
// callers; not NI code.
using System;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables.Model;

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    /// <summary>A column of a channel table (name, path, units, value ...).</summary>
    public partial class ChannelDataColumn : DataColumn
    {
        public ChannelDataColumn(XName name, string displayName, Type type, bool isReadOnly, bool forceUpdate)
            : base(name, displayName, type, isReadOnly)
        {
        }

        /// <summary>Whether several rows of this column can be edited at once.</summary>
        public bool IsBatchEditable { get; set; } = true;
    }

    /// <summary>Event data of a changed cell: the row, its column and the row's index.</summary>
    public partial class ColumnValueChangedEventArgs<T> : EventArgs
    {
        public ColumnValueChangedEventArgs(T row, IDataColumn column)
        {
            Row = row;
            Column = column;
        }

        public T Row { get; }

        public IDataColumn Column { get; }

        public int Index { get; set; } = -1;
    }
}
