/*
 * Wraps an INotifyingTypedValueProvider held in the TypedValue dependency property and implements
 * that same interface by forwarding Value and ValueType to it. When TypedValue is replaced, the
 * static change callback moves a weak PropertyChanged subscription from the old provider to the
 * new one and raises notifications for Value and ValueType. Later changes on the provider are
 * relayed the same way. A change of the provider's ValueType also resets TemplateSelector, so
 * bound editors pick a template again. With no provider, reads fall back to a Double type and
 * writes are dropped.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    using DataTypes = global::NationalInstruments.DataTypes;

    /// <summary>
    /// Interaction logic for the TypedValueControl class
    /// </summary>
#pragma warning disable CA1010 // Generic interface should also be implemented
    public class TypedValueControl : Control, INotifyingTypedValueProvider
#pragma warning restore CA1010 // Generic interface should also be implemented
    {
        /// <summary>
        /// DependencyProperty for TypedValue
        /// </summary>
        public static readonly DependencyProperty TypedValueProperty = DependencyProperty.Register("TypedValue",
                                                                                                   typeof(INotifyingTypedValueProvider),
                                                                                                   typeof(TypedValueControl),
                                                                                                   new PropertyMetadata(null,
                                                                                                   OnTypedValueChange));

        /// <summary>
        /// DependencyProperty for Host
        /// </summary>
        public static readonly DependencyProperty HostProperty = DependencyProperty.Register("Host",
                                                                                             typeof(ICompositionHost),
                                                                                             typeof(TypedValueControl));
        
        /// <summary>
        /// DependencyProperty for TemplateSelector
        /// </summary>
        public static readonly DependencyProperty TemplateSelectorProperty = DependencyProperty.Register(
                "TemplateSelector",
                typeof(DataTemplateSelector),
                typeof(TypedValueControl),
                new PropertyMetadata(new DefaultTypedValueControlDataTemplateSelector()));

        /// <summary>
        /// Initializes a new instance of the class TypedValueControl.
        /// </summary>
        public TypedValueControl()
        {
            // Setting DefaultStyleKey here makes WPF look up this control's style by its own type
            // instead of inheriting Control's.
            PlatformInitialize();
        }

        /// <summary>
        /// Gets the value provider to use to show a TypedValue.  Modifying the
        /// provider's Value and ValueType properties will update the control.  The
        /// provider can also be bound to in XAML.
        /// </summary>
        public INotifyingTypedValueProvider TypedValue
        {
            get
            {
                return this.GetValue(TypedValueProperty) as INotifyingTypedValueProvider;
            }

            set
            {
                this.SetValue(TypedValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the composition host.
        /// </summary>
        public ICompositionHost Host
        {
            get
            {
                return this.GetValue(HostProperty) as ICompositionHost;
            }

            set
            {
                this.SetValue(HostProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a DataTemplateSelector to select an appropriate editor based on TypedValue's type
        /// </summary>
        public DataTemplateSelector TemplateSelector
        {
            get
            {
                return this.GetValue(TemplateSelectorProperty) as DataTemplateSelector;
            }

            set
            {
                this.SetValue(TemplateSelectorProperty, value);
            }
        }

        /// <inheritdoc />
        public object Value
        {
            get
            {
                // With no provider, ValueType reads as Double, so this returns whatever
                // SequenceManager.GetDefaultValue gives for Double.
                if (TypedValue == null)
                {
                    return SequenceManager.GetDefaultValue(ValueType);
                }

                return TypedValue.Value;
            }

            set
            {
                // A write with no provider is discarded rather than stored, so a following read
                // still returns the Double default.
                if (TypedValue == null)
                {
                    return;
                }

                TypedValue.Value = value;
            }
        }

        /// <inheritdoc />
        public DataTypes.NIType ValueType
        {
            get
            {
                if (TypedValue == null)
                {
                    // Double is the fallback type and also decides which default value the Value
                    // getter returns when no provider is set.
                    return DataTypes.NITypes.Double;
                }

                return TypedValue.ValueType;
            }
        }

        /// <summary>
        /// PropertyChangedEventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes raising the event a no-op when nothing has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static void OnTypedValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TypedValueControl;

            if (control != null)
            {
                // The old provider is unsubscribed first so that a replaced provider can no longer
                // raise notifications on this control. WeakEventManager holds the control only
                // weakly, so a provider that outlives the control does not keep it alive.
                if (e.OldValue is INotifyPropertyChanged oldPropertyChanged)
                {
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(oldPropertyChanged, nameof(INotifyPropertyChanged.PropertyChanged), control.TypedValuePropertyChanged);
                }

                if (e.NewValue is INotifyPropertyChanged newPropertyChanged)
                {
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(newPropertyChanged, nameof(INotifyPropertyChanged.PropertyChanged), control.TypedValuePropertyChanged);
                }
                    
                // Both names are raised because the new provider, or the null fallback, can change
                // the value and the type together. For example, going from an Int32 provider to
                // null makes ValueType read as Double.
                control.OnPropertyChanged(nameof(Value));
                control.OnPropertyChanged(nameof(ValueType));
            }
        }

        private void TypedValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change on the provider is relayed as both Value and ValueType,
            // whatever name it carries, so listeners always re-read both.
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(ValueType));

            if (e.PropertyName == nameof(ValueType))
            {
                // A dependency property raises no change when it is set to an equal value.
                // Clearing the selector to null and then restoring the same instance forces two
                // real changes, so anything bound to TemplateSelector picks a template again for
                // the new type. Without this step, the old editor would stay in place after the
                // type changed.
                var selector = TemplateSelector;
                TemplateSelector = null;
                TemplateSelector = selector;
            }
        }
        
        private void PlatformInitialize()
        {
            // Lets a style keyed on TypedValueControl supply the control's template, which is
            // where TemplateSelector is expected to be consumed.
            DefaultStyleKey = typeof(TypedValueControl);
        }
    }
}
