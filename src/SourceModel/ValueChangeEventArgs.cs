using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Argument to a value change event.
    /// </summary>
    public class ValueChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">New value of the owner's UserValue property.</param>
        public ValueChangeEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>
        /// New value of the owner's UserValue property.
        /// </summary>
        public object Value { get; private set; }
    }
}
