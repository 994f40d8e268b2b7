using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{

    /// <summary>
    /// Table row for one sequence parameter. While DelayedCommit is set, edits are held in
    /// _intermediateValueDictionary until Commit or Cancel. Otherwise each edit goes straight to
    /// the model inside a transaction.
    /// </summary>
    public class SequenceParameterViewModel : NonVisualUIViewModel, INotifyingTypedValueProvider, IRowContent

    {
        /// <summary>
        /// Creates an instance of the SequenceParameterViewModel class
        /// </summary>
        /// <param name="model"></param>
        public SequenceParameterViewModel(Element model)
            : base(model)
        {
            // Any Element that is not a SequenceParameterModel makes this cast throw, so the view
            // model can only wrap sequence parameters.
            _sequenceModel = (SequenceParameterModel)model;
        }

        /// <summary>
        /// Column definition for the parameter name.
        /// </summary>
        public static readonly ChannelDataColumn ParameterNameColumn = new ChannelDataColumn(
            XName.Get("ParameterName", "http://www.ni.com/VeriStand"), LocalizedStrings.ParameterNameColumnName, typeof(string), true, false);

        /// <summary>
        /// Column definition for the parameter type.
        /// </summary>
        public static readonly ChannelDataColumn ParameterTypeColumn = new ChannelDataColumn(
            XName.Get("ParameterType", "http://www.ni.com/VeriStand"), LocalizedStrings.ParameterTypeColumnName, typeof(NIType), true, false);

        /// <summary>
        /// Column definition for the parameter value.
        /// </summary>
        public static readonly ChannelDataColumn ParameterValueColumn = new ChannelDataColumn(
            XName.Get("ParameterValue", "http://www.ni.com/VeriStand"), LocalizedStrings.ParameterValueColumnName, typeof(INotifyingTypedValueProvider), false, true);

        /// <summary>
        /// Column definition for the parameter mode
        /// </summary>
        public static readonly ChannelDataColumn ParameterModeColumn = new ChannelDataColumn(
            XName.Get("ParameterMode", "http://www.ni.com/VeriStand"), LocalizedStrings.ParameterModeColumnName, typeof(SequenceParameterMode), false, true);

        /// <summary>
        /// This string key shares the pending-edit dictionary with IDataColumn keys, and Commit
        /// tells the two apart by type. It must not match any column object.
        /// </summary>
        private const string ValueKey = "ValueKey";

        private readonly SequenceParameterModel _sequenceModel;
        /// <summary>
        /// Keys are IDataColumn instances or ValueKey. An empty dictionary means there are no
        /// pending edits.
        /// </summary>
        private readonly Dictionary<object, object> _intermediateValueDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Gets the Parameter Name.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return (string)GetValue(ParameterNameColumn);
            }
        }

        internal bool DelayedCommit { get; set; }

        /// <summary>
        /// Applies all the current unsaved changes to the model.
        /// </summary>
        public void Commit()
        {
            // The flag is cleared before the loop so that SetValue and Value write through to the
            // model. If it stayed set, they would buffer back into the dictionary being
            // enumerated, and enumeration would throw.
            DelayedCommit = false;
            foreach (var pair in _intermediateValueDictionary)
            {
                var column = pair.Key as IDataColumn;
                if (column != null)
                {
                    // On this write-through path SetValue only changes the mode and value columns.
                    SetValue(column, pair.Value);
                }
                else if(pair.Key.Equals(ValueKey))
                {
                    Value = pair.Value;
                }
            }

            // Cleared after the loop, because the dictionary cannot be changed while it is being
            // enumerated.
            _intermediateValueDictionary.Clear();
        }

        /// <summary>
        /// Discards all the current unsaved changes.
        /// </summary>
        public void Cancel()
        {
            // Pending edits are dropped without touching the model or raising change
            // notifications.
            DelayedCommit = false;
            _intermediateValueDictionary.Clear();
        }

        /// <summary>
        /// Gets the current type of this parameter.
        /// </summary>
        public NIType ValueType
        {
            get
            {
                //If the mode is channel give this back as a string.
                var mode = _sequenceModel.ParameterMode;
                // A pending mode is only honoured while edits are deferred. Otherwise the
                // committed model mode decides.
                if (DelayedCommit && _intermediateValueDictionary.ContainsKey(ParameterModeColumn))
                {
                    mode = (SequenceParameterMode)_intermediateValueDictionary[ParameterModeColumn];
                }

                if (SequenceParameterMode.Channel == mode)
                {
                    // In Channel mode the value is edited as a string, whatever ParameterType
                    // holds.
                    return NITypes.String;
                }

                return _sequenceModel.ParameterType;
            }
        }

        /// <summary>
        /// Gets or sets the current value of this parameter.
        /// </summary>
        public object Value
        {
            get
            {
                // A pending value wins over the model value. After Commit or Cancel the dictionary
                // is empty, so the model value is returned.
                return _intermediateValueDictionary.ContainsKey(ValueKey) ? _intermediateValueDictionary[ValueKey] : _sequenceModel.Value;
            }
            set
            {
                if (DelayedCommit)
                {
                    // Repeated edits overwrite one entry, so only the last value is applied on
                    // Commit.
                    if (_intermediateValueDictionary.ContainsKey(ValueKey))
                    {
                        _intermediateValueDictionary[ValueKey] = value;
                    }
                    else
                    {
                        _intermediateValueDictionary.Add(ValueKey, value);
                    }
                }
                else
                {
                    // The null-conditional Commit below covers the case where no new transaction
                    // is started here.
                    using (var transaction = TransactionManager.BeginTransactionIfNecessary(
                            "Update model", TransactionPurpose.UserInterfaceStateUpdate))
                    {
                        _sequenceModel.Value = value;
                        transaction?.Commit();
                    }
                }

                // Raised on both paths so bound editors refresh whether the value is pending or
                // committed.
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Returns a dictionary of all the values of this row.
        /// </summary>
        public IReadOnlyDictionary<IDataColumn, object> Values
        {
            get
            {
                // A fresh snapshot is built on every call. The Value column yields this view
                // model, not the raw value.
                return new Dictionary<IDataColumn, object>
                {
                    { ParameterNameColumn, GetValue(ParameterNameColumn) },
                    { ParameterModeColumn, GetValue(ParameterModeColumn) },
                    { ParameterTypeColumn, GetValue(ParameterTypeColumn) },
                    { ParameterValueColumn, GetValue(ParameterValueColumn) }
                };
            }
        }

        /// <summary>
        /// Unused.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Whether the cell in the table is self-populated or populated with a default value.
        /// </summary>
        /// <param name="column">Column to evaluate.</param>
        /// <returns>true if the value in the cell changed because of the user editing it; false, otherwise.</returns>
        public bool IsSet(IDataColumn column)
        {
            // Every cell is reported as user-set for every column.
            return true;
        }

        /// <summary>
        /// Whether data in a cell can be edited or not.
        /// </summary>
        /// <param name="column"></param>
        /// <returns>True if the cell in the column can be edited, false otherwise.</returns>
        public bool IsEditable(IDataColumn column)
        {
            return !column.IsReadOnly;
        }
        
        /// <summary>
        /// Gets the data value for the row for the specified column.
        /// </summary>
        /// <param name="column">Column to query.</param>
        /// <returns>Data value for the row.</returns>
        public object GetValue(IDataColumn column)
        {
            // Pending edits shadow model values, so the table shows uncommitted changes.
            if (_intermediateValueDictionary.ContainsKey(column))
            {
                return _intermediateValueDictionary[column];
            }

            if (column == ParameterValueColumn)
            {
                // The value column's type is INotifyingTypedValueProvider, so the row itself is
                // the cell content. Its Value and ValueType feed the editor.
                return this;
            }

            if (column == ParameterNameColumn)
            {
                return _sequenceModel.ParameterName;
            }

            if (column == ParameterModeColumn)
            {
                return _sequenceModel.ParameterMode;
            }

            if (column == ParameterTypeColumn)
            {
                return _sequenceModel.ParameterType;
            }

            // Columns not defined by this class have no value.
            return null;
        }

        /// <summary>
        /// Gets the default value associated with a column.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public object GetDefaultValue(IDataColumn column)
        {
            return column.DefaultValue;
        }

        /// <summary>
        /// Gets the values that the column may have.
        /// </summary>
        /// <param name="column">Column to query.</param>
        /// <returns>The values based on the column definition and the availability of items</returns>
        public IEnumerable<object> AvailableValues(IDataColumn column)
        {
            // No column offers a fixed list of choices.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Sets the data value at the location specified by the indexes.
        /// </summary>
        /// <param name="column">Column where the data will be set.</param>
        /// <param name="newValue">Value to set in the cell.</param>
        /// <returns>true if value was changed, false otherwise.</returns>
        public bool SetValue(IDataColumn column, object newValue)
        {
            // Read-only columns are ignored, but the method still returns true.
            if (!column.IsReadOnly)
            {
                if (DelayedCommit)
                {
                    // A value edit is stored through the Value setter under ValueKey, never under
                    // the column key. A new value that is not an ITypedValueProvider is dropped.
                    if (column == ParameterValueColumn)
                    {
                        if (newValue is ITypedValueProvider provider)
                        {
                            Value = provider.Value;
                        }
                    }
                    else if (_intermediateValueDictionary.ContainsKey(column))
                    {
                        _intermediateValueDictionary[column] = newValue;
                    }
                    else
                    {
                        _intermediateValueDictionary.Add(column, newValue);
                    }
                }
                else
                {
                    using (var transaction = TransactionManager.BeginTransactionIfNecessary(
                            "Update model", TransactionPurpose.UserInterfaceStateUpdate))
                    {
                        // Only the mode and value columns are written to the model on this path.
                        if (column == ParameterModeColumn)
                        {
                            _sequenceModel.ParameterMode = (SequenceParameterMode)newValue;
                        }

                        if (column == ParameterValueColumn)
                        {
                            if (newValue is ITypedValueProvider provider)
                            {
                                Value = provider.Value;
                            }
                        }

                        transaction?.Commit();
                    }
                }
              

                // ValueType is raised as well, because a mode change can switch the value between
                // string and ParameterType.
                NotifyPropertyChanged("ValueType");
                NotifyPropertyChanged("Value");
            }

            return true;
        }

        /// <inheritdoc/>
        public override object CreateView()
        {
            // This view model is non-visual, so it has no view of its own.
            return null;
        }

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}" /> of the messages added to this object.
        /// </summary>
        public virtual IEnumerable<IMessage<IRowContent>> Messages => Enumerable.Empty<IMessage<IRowContent>>();

    }
}
