using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Table row view model for displaying serialized VeriStand channel definitions in a virtual table.
    /// </summary>
    public class SerializableChannelViewModel : NonVisualUIViewModel, IRowContent
    {
        private readonly SerializableChannelModel _model;
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableChannelViewModel"/> class.
        /// </summary>
        /// <param name="model">The channel model.</param>
        public SerializableChannelViewModel(SerializableChannelModel model)
            : base(model)
        {
            _model = model;
        }

        /// <summary>
        /// Creates the view onto this viewmodel. Part of the <see cref="ViewModelBase"/> interface.
        /// </summary>
        /// <returns>A UI object representing this channel.</returns>
        public override object CreateView()
        {
            // No view of its own. The row is shown by the table through Values and GetValue.
            return null;
        }

        #region IRowContent Members
        /// <summary>
        /// Gets the values of the properties of this row for display in the data grid.
        /// </summary>
        /// <value>
        /// The dictionary which contains the columns and their corresponding values which are displayed in the data grid
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public IReadOnlyDictionary<IDataColumn, object> Values
        {
            get
            {
                // A new dictionary is built on every read. It holds the model's values at that
                // moment and is not a live view.
                return new Dictionary<IDataColumn, object>
                {
                    {GroupColumn, _model.GroupName},
                    {PathColumn, _model.ChannelPath},
                    {ChannelNameColumn, _model.ChannelName}
                };
            }
        }

        /// <summary>
        /// Gets or sets whether this row is locked.  Locked rows may not be edited.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Determines whether or not a cell has a set or is empty
        /// </summary>
        /// <param name="column"> The column that we are trying to determine if the cell is set</param>
        /// <returns> true if the cell has a set, otherwise false</returns>
        public bool IsSet(IDataColumn column)
        {
            //this can be used if the row doesnt display the whole row, but only displays a certain number of cells
            //if the cell is not set, we should throw out the entire row
            return true;
        }

        /// <summary>
        /// Determines whether or not a cell is editable
        /// </summary>
        /// <param name="column"> The column that we are trying to determine if the cell is set</param>
        /// <returns> true if the cell is editable, otherwise false</returns>
        public bool IsEditable(IDataColumn column)
        {
            // Editability depends only on the column, so it is the same for every row.
            return !column.IsReadOnly;
        }

        /// <summary>
        /// Gets the value of the cell at the column specified from the row that this class represents.
        /// </summary>
        /// <param name="column">The column whose value we want to retrieve.</param>
        /// <returns>
        /// The object retrieved from the cell during row and column indexing.
        /// </returns>
        public object GetValue(IDataColumn column)
        {
            // Columns are compared by reference, so only the static instances declared below
            // match. Any other column yields null.
            if (column == GroupColumn)
            {
                return _model.GroupName;
            }

            if (column == ChannelNameColumn)
            {
                return _model.ChannelName;
            }

            if (column == PathColumn)
            {
                return _model.ChannelPath;
            }

            return null;
        }

        /// <summary>
        /// Gets the default value for a given column.
        /// </summary>
        /// <param name="column">The column whose default value we want to acquire.</param>
        /// <returns>The default value of the column.</returns>
        public object GetDefaultValue(IDataColumn column)
        {
            return column.DefaultValue;
        }

        /// <summary>
        /// Return all of the non-conflicting options for the cell.  If you only want to return master values see the method MasterValues.
        /// </summary>
        /// <returns>
        /// All the available values for this cell.
        /// </returns>
        public IEnumerable<object> AvailableValues(IDataColumn column)
        {
            // No choice list is offered for any column.
            return new string[0];
        }

        /// <summary>
        /// Sets the value of the cell at the column specified to the object provided from the row that this class represents.
        /// </summary>
        /// <param name="column">The column whose value we want to set.</param>
        /// <param name="newValue">The new cell value.</param>
        /// <returns>
        /// Whether or not the value was successfully set.  If the set fails, any number of reasons could be the cause (validation
        /// fails, the value is identical, etc.).
        /// </returns>
        public bool SetValue(IDataColumn column, object newValue)
        {
            // Read-only columns are skipped, yet the method returns true in every case, including
            // columns this row does not store.
            if (!column.IsReadOnly)
            {
                // This may return null, as the check below shows. Only a transaction started here
                // is committed here.
                using (var t = TransactionManager.BeginTransactionIfNecessary("Update model"))
                {
                    if (column == ChannelNameColumn)
                    {
                        // The cast throws InvalidCastException for a value that is neither a
                        // string nor null.
                        _model.ChannelName = (string)newValue;
                    }
                    if (column == GroupColumn)
                    {
                        _model.GroupName = (string)newValue;
                    }
                    if (t != null)
                    {
                        // Commits after both assignments, so the name and group changes land in a
                        // single transaction.
                        t.Commit();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Event fired when data within the row has changed.
        /// </summary>
        public event EventHandler<ColumnValueChangedEventArgs<IRowContent>> ColumnValueChanged;
        #pragma warning disable 1591
        protected virtual void OnColumnValueChanged(IDataColumn column)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            var handler = ColumnValueChanged;
            if (handler != null)
            {
                handler(this, new ColumnValueChangedEventArgs<IRowContent>(this, column));
            }
        }
        #pragma warning restore 1591
        #endregion

        #region IMessageProvider Members
        /// <summary>
        /// The collection of messages for this row.  Messages should be based upon errors acquired from validation.
        /// </summary>
        public virtual IEnumerable<IMessage<IRowContent>> Messages
        {
            get
            {
                return new IMessage<IRowContent>[0];
            }
        }
        #endregion

        #region Overrides and Event Handlers
        /// <summary>
        /// Called when the BusinessComponent property changes.
        /// </summary>
        /// <param name="modelElement">The element whose property changed.</param>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="transactionItem">The transaction item.</param>
        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // Model property names are compared with the column name constants. Changes to the
            // channel path raise no column event.
            if (propertyName == ChannelColumnName)
            {
                OnColumnValueChanged(ChannelNameColumn);
            }
            if (propertyName == GroupColumnName)
            {
                OnColumnValueChanged(GroupColumn);
            }
            // Column events are raised before the base handling runs.
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);
        }
        #endregion

        /// <summary>
        /// These strings serve both as the model property names matched in ModelPropertyChanged and
        /// as the local names of the column XNames. Renaming one changes both.
        /// </summary>
        private const string ChannelColumnName = "ChannelName";
        private const string GroupColumnName = "Group";

        /// <summary>
        /// static representation of column that displays the group to which the log spec channel belongs
        /// </summary>
        public static readonly ChannelDataColumn GroupColumn =
            new ChannelDataColumn(XName.Get(GroupColumnName, "http://www.ni.com/VeriStand"), LocalizedStrings.LogSpecGroupColumn, typeof(string), false, true);

        /// <summary>
        /// static representation of column that displays the log spec channel name
        /// </summary>
        public static readonly ChannelDataColumn ChannelNameColumn =
            new ChannelDataColumn(XName.Get(ChannelColumnName, "http://www.ni.com/VeriStand"), LocalizedStrings.LogSpecChannelNameColumn, typeof(string), false, true);

        /// <summary>
        /// static representation of the column the displays the entire path for the log spec channel
        /// </summary>
        public static readonly ChannelDataColumn PathColumn =
            new ChannelDataColumn(XName.Get("ChannelPath", "http://www.ni.com/VeriStand"), LocalizedStrings.LogSpecChannelPathColumn, typeof(string), true, true);
    }
}
