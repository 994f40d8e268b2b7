// Stand-in for NI's controls (namespace NationalInstruments.Controls.Primitives): written from the plug-in's callers; not NI code.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NationalInstruments.Controls.Primitives
{
    /// A flag that is set for the lifetime of a scope (using (flag.SetFlag()) { ... }); scopes nest.
    public sealed partial class ScopedFlag
    {
        private int _count;

        public ScopedFlag(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsSet => Volatile.Read(ref _count) > 0;

        public IDisposable SetFlag()
        {
            Interlocked.Increment(ref _count);
            return new Scope(this);
        }

        public override string ToString() => Name + (IsSet ? " (set)" : string.Empty);

        private sealed partial class Scope : IDisposable
        {
            private ScopedFlag _flag;

            public Scope(ScopedFlag flag)
            {
                _flag = flag;
            }

            public void Dispose()
            {
                var flag = Interlocked.Exchange(ref _flag, null);
                if (flag != null)
                {
                    Interlocked.Decrement(ref flag._count);
                }
            }
        }
    }

    /// A range of values (see NationalInstruments.Controls.Range).
    public partial interface IRange
    {
        object Minimum { get; }
        object Maximum { get; }
    }

    /// A numeric text box used in table cells.
    public partial class SctNumericTextBox<T> : Control
    {
        public event EventHandler Committed;

        public T Value { get; set; }

        public bool SelectOnFocus { get; set; }

        public NumericTextBoxInteractionModes InteractionMode { get; set; }

        public GeneralValueFormatter ValueFormatter { get; set; }

        public TextAlignment TextAlignment { get; set; }

        /// Accepts the edited value.
        public void Commit()
        {
            Committed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// While a popup edits a text box: a click outside the text box commits the edit and closes the popup.
    public partial class PopupMouseCaptureHandler
    {
        private readonly Popup _popup;
        private TextBox _textBox;

        public PopupMouseCaptureHandler(Popup popup)
        {
            _popup = popup;
        }

        public Action CommitAction { get; set; }

        public void CaptureMouseForTextBox(TextBox textBox)
        {
            _textBox = textBox;
            Mouse.Capture(textBox, CaptureMode.SubTree);
            textBox.PreviewMouseDown += OnPreviewMouseDown;
            _popup.Closed += (s, e) =>
            {
                textBox.PreviewMouseDown -= OnPreviewMouseDown;
                if (Mouse.Captured == textBox)
                {
                    Mouse.Capture(null);
                }
            };
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(_textBox);
            if (position.X < 0 || position.Y < 0 || position.X > _textBox.ActualWidth || position.Y > _textBox.ActualHeight)
            {
                CommitAction?.Invoke();
                _popup.IsOpen = false;
            }
        }
    }
}
