using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.Shell;
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Row model for the Model Signals Viewer.
    /// </summary>
    public class ModelSignalRowModel : RowContent, IReceivePageNotifications, INotifyColumnValueChanged<IRowContent>
    {
        /// <summary>
        /// Row position within its group, set on PagedIn and sent as the Index of every
        /// ColumnValueChanged event.
        /// </summary>
        private int _rowIndexInGroup;
        /// <summary>
        /// True only between PagedIn and PagedOut. It starts false, so SetValue raises no change
        /// events until the row is first paged in.
        /// </summary>
        private bool _updateVisual;
        /// <summary>
        /// While false, the SignalValue setter ignores writes, so the last value stays shown.
        /// </summary>
        private bool _valid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSignalRowModel"/> class.
        /// </summary>
        /// <param name="targetName">target name.</param>
        /// <param name="modelName">model name.</param>
        /// <param name="signalPath">signal path.</param>
        /// <param name="signalIndex">signal index.</param>
        /// <param name="host">host.</param>
        public ModelSignalRowModel(string targetName, string modelName, string signalPath, int signalIndex, ICompositionHost host)
        {
            TargetName = targetName;
            ModelName = modelName;
            SignalPath = signalPath;
            SignalIndex = signalIndex;
            Host = host;
            var targetNameAndModelName = targetName + "/" + modelName;

            // Every column this row can hold is seeded here, because SetValue only writes keys
            // that already exist. The group cell joins target and model, e.g. "T1" and "M" give
            // "T1/M".
            ColumnValuePairSet = new Dictionary<IDataColumn, object>
            {
                [ModelSignalsDataSource.SignalPathColumnDescriptor.Column] = signalPath,
                [ModelSignalsDataSource.SignalValueColumnDescriptor.Column] = 0.0,
                [ModelSignalsDataSource.SignalGroupColumnDescriptor.Column] = targetNameAndModelName,
                [ModelSignalsDataSource.DetailsColumnDescriptor.Column] = string.Empty
            };
        }
        
        #region Propteries

        private ICompositionHost Host { get; set; }

        /// <summary>
        /// Gets or sets the details of the signal.
        /// </summary>
        internal string Details
        {
            get
            {
                return (string)GetValue(ModelSignalsDataSource.DetailsColumnDescriptor.Column);
            }

            set
            {
                // Raises a change only when the text really differs, so repeated Invalidate or
                // Validate calls do not flood the view.
                var existingValue = Details;
                if (value != existingValue)
                {
                    SetValue(ModelSignalsDataSource.DetailsColumnDescriptor.Column, value);
                    OnColumnValueChanged(ModelSignalsDataSource.DetailsColumnDescriptor.Column);
                }
            }
        }

        /// <summary>
        /// Gets the name of the target that instantiated the model.
        /// </summary>
        public string TargetName { get; }

        /// <summary>
        /// Gets the signal path.
        /// </summary>
        public string SignalPath { get; }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        public string ModelName { get; }

        /// <summary>
        /// Gets or sets the index of the signal in the model.
        /// </summary>
        public int SignalIndex { get; set; }

        /// <summary>
        /// Gets or sets the value of the signal
        /// </summary>
        public double SignalValue
        {
            get
            {
                return (double)GetValue(ModelSignalsDataSource.SignalValueColumnDescriptor.Column);
            }
            set
            {
                // Samples arriving for a signal marked invalid are dropped.
                if (_valid)
                {
                    var existingValue = SignalValue;
                    // Equal values skip the write and its notification. NaN never equals itself,
                    // so a NaN sample is always written.
                    if (value != existingValue)
                    {
                        SetValue(ModelSignalsDataSource.SignalValueColumnDescriptor.Column, value);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Raised when the value in a column has changed.
        /// </summary>
        public event EventHandler<ColumnValueChangedEventArgs<IRowContent>> ColumnValueChanged;

        /// <summary>
        /// Raises the <see cref="ColumnValueChanged"/> event.
        /// </summary>
        /// <param name="column">The column.</param>
        protected virtual void OnColumnValueChanged(IDataColumn column)
        {
            // Index tells the listener which row in the group changed.
            ColumnValueChanged?.Invoke(this, new ColumnValueChangedEventArgs<IRowContent>(this, column) { Index = _rowIndexInGroup });
        }

        internal Dictionary<IDataColumn, object> ColumnValuePairSet { get; }

        /// <summary>
        /// Gets the data that represents cell values.
        /// </summary>
        public override IReadOnlyDictionary<IDataColumn, object> Values => ColumnValuePairSet;

        /// <inheritdoc/>
        public override bool IsSet(IDataColumn column)
        {
            return ColumnValuePairSet.ContainsKey(column);
        }

        /// <inheritdoc/>
        public override bool IsEditable(IDataColumn column)
        {
            // All cells are read-only.
            return false;
        }

        /// <summary>
        /// Gets or sets if the model signal row model is registered for updates.
        /// </summary>
        private bool RegisteredForUpdates { get; set; }

        /// <inheritdoc/>
        public override object GetValue(IDataColumn column)
        {
            if (IsSet(column))
            {
                return ColumnValuePairSet[column];
            }
            else
            {
                // Unseeded columns read as null.
                return null;
            }
        }

        /// <inheritdoc/>
        public override bool SetValue(IDataColumn column, object newValue)
        {
            if (IsSet(column))
            {
                ColumnValuePairSet[column] = newValue;

                // Notification is reported on the value column and only while the row is paged in.
                // Rows outside the visible page update silently.
                if (_updateVisual)
                {
                    OnColumnValueChanged(ModelSignalsDataSource.SignalValueColumnDescriptor.Column);
                }

                return true;
            }

            // Returns false and stores nothing for a column not seeded in the constructor.
            return false;
        }

        /// <inheritdoc/>
        public void PagedOut(int index)
        {
            _updateVisual = false;
        }

        /// <inheritdoc/>
        public void PagedIn(int index)
        {
            _rowIndexInGroup = index;
            _updateVisual = true;
            // Refreshes at once so values written while paged out appear.
            OnColumnValueChanged(ModelSignalsDataSource.SignalValueColumnDescriptor.Column);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as ModelSignalRowModel;
            if (other == null)
            {
                return false;
            }

            // Identity is target, model, path and index; cell values and validity take no part.
            // SignalIndex is settable and feeds the hash, so it must not change while the row is a
            // key in a hashed collection.
            return this.TargetName == other.TargetName &&
                this.ModelName == other.ModelName &&
                this.SignalPath == other.SignalPath &&
                this.SignalIndex == other.SignalIndex;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCodeHelper.CombineHashCodes(TargetName.GetHashCode(), ModelName.GetHashCode(), SignalPath.GetHashCode(), SignalIndex.GetHashCode());
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="left">The left item.</param>
        /// <param name="right">The right item.</param>
        /// <returns>True if the items are equal, false otherwise.</returns>
        public static bool operator ==(ModelSignalRowModel left, ModelSignalRowModel right)
        {
            // Casting to object compares references and keeps this from calling the operator
            // again.
            if ((object)left == null)
            {
                return (object)right == (object)null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="left">The left item.</param>
        /// <param name="right">The right item.</param>
        /// <returns>True if the items are not equal, false otherwise.</returns>
        public static bool operator !=(ModelSignalRowModel left, ModelSignalRowModel right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Makes this signal invalid.
        /// </summary>
        public void Invalidate()
        {
            if (_valid)
            {
                _valid = false;
                // Only the valid-to-invalid transition sets the message; later calls do nothing.
                Details = LocalizedStrings.ModelSignalRowModel_SignalNotFound;
            }
        }

        /// <summary>
        /// Makes this signal valid.
        /// </summary>
        public void Validate()
        {
            if (!_valid)
            {
                _valid = true;
                // Clears the message only when leaving the invalid state.
                Details = string.Empty;
            }
        }
    }
}
