// Stand-in for NI's controls (namespace NationalInstruments.Controls.Internal): written from the plug-in's callers; not NI code.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Controls.Internal
{
    public partial class DependencyPropertyListenerChangedEventArgs : EventArgs
    {
        public DependencyPropertyListenerChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// Reports the changes of a dependency property of an object.
    public sealed partial class DependencyPropertyListener : IDisposable
    {
        private readonly DependencyObject _target;
        private readonly DependencyPropertyDescriptor _descriptor;
        private object _lastValue;

        public DependencyPropertyListener(DependencyObject target, DependencyProperty property)
        {
            _target = target ?? throw new ArgumentNullException(nameof(target));
            _descriptor = DependencyPropertyDescriptor.FromProperty(property, target.GetType());
            _lastValue = target.GetValue(property);
            _descriptor?.AddValueChanged(target, OnValueChanged);
        }

        public event EventHandler<DependencyPropertyListenerChangedEventArgs> Changed;

        private void OnValueChanged(object sender, EventArgs e)
        {
            var newValue = _descriptor.GetValue(_target);
            var oldValue = _lastValue;
            _lastValue = newValue;
            Changed?.Invoke(this, new DependencyPropertyListenerChangedEventArgs(oldValue, newValue));
        }

        public void Dispose()
        {
            _descriptor?.RemoveValueChanged(_target, OnValueChanged);
        }
    }

    /// Shows the elements of an array value in a grid of visible rows and columns starting at a first index.
    public partial class ArrayViewer : Control
    {
        /// <summary>
        /// In this stub the control only registers these properties and their defaults; it has no
        /// template or layout code, so it draws nothing for Value, unlike the NI ArrayViewer, which
        /// lays out the elements of the array in rows and columns from the first index.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(Array), typeof(ArrayViewer), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty FirstIndexProperty =
            DependencyProperty.Register(nameof(FirstIndex), typeof(ArrayElementIndex), typeof(ArrayViewer), new FrameworkPropertyMetadata(new ArrayElementIndex(0, 0)));

        public static readonly DependencyProperty VisibleRowsProperty =
            DependencyProperty.Register(nameof(VisibleRows), typeof(int), typeof(ArrayViewer), new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty VisibleColumnsProperty =
            DependencyProperty.Register(nameof(VisibleColumns), typeof(int), typeof(ArrayViewer), new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty IndexVisibilityProperty =
            DependencyProperty.Register(nameof(IndexVisibility), typeof(Visibility), typeof(ArrayViewer), new FrameworkPropertyMetadata(Visibility.Visible));

        public Array Value
        {
            get => (Array)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public ArrayElementIndex FirstIndex
        {
            get => (ArrayElementIndex)GetValue(FirstIndexProperty);
            set => SetValue(FirstIndexProperty, value);
        }

        public int VisibleRows
        {
            get => (int)GetValue(VisibleRowsProperty);
            set => SetValue(VisibleRowsProperty, value);
        }

        public int VisibleColumns
        {
            get => (int)GetValue(VisibleColumnsProperty);
            set => SetValue(VisibleColumnsProperty, value);
        }

        public Visibility IndexVisibility
        {
            get => (Visibility)GetValue(IndexVisibilityProperty);
            set => SetValue(IndexVisibilityProperty, value);
        }
    }
}
