using NationalInstruments.ConfigurationUI;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// View model for basic value types - this wraps a view for BasicValueTypeModel.
    /// </summary>
    public class BasicValueTypeViewModel : ViewModelBase, INotifyingTypedValueProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicValueTypeViewModel"/> class.
        /// </summary>
        /// <param name="type">The NI type.</param>
        /// <param name="value">The value.</param>
        public BasicValueTypeViewModel(NIType type, object value)
        {
            _type = type;
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicValueTypeViewModel"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public BasicValueTypeViewModel(ITypedValueProvider provider)
        {
            // Type and value are read once here. Later changes on the provider are not reflected
            // in this view model.
            _type = provider.ValueType;
            _value = provider.Value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get { return _value; }
            set
            {
                // Raises the change notification on every set, even when the new value equals the
                // old one.
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
        private object _value;

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <value>
        /// The type of the value.
        /// </value>
        public NIType ValueType { get { return _type; } }
        /// <summary>
        /// Set only by the constructors, so ValueType never raises a change notification.
        /// </summary>
        private NIType _type;
    }
}
