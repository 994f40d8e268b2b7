// Stand-in for NI's editor framework (namespace NationalInstruments.Core, platform abstractions: visuals, brushes, images, geometry,
// dispatcher, message box, base window): written from the plug-in's callers; not NI code.
// The WPF types appear only where the plug-in converts to/from them; nothing here touches WPF until such a conversion is used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NationalInstruments.Core
{
    /// A visual of the platform's UI toolkit (here: a WPF object), or none.
    public sealed partial class PlatformVisual : IEquatable<PlatformVisual>
    {
        public PlatformVisual(object visual) { Visual = visual; }

        public static PlatformVisual NullVisual { get; } = new PlatformVisual(null);

        /// The wrapped toolkit object (null for NullVisual).
        public object Visual { get; }
        public bool IsEmpty => Visual == null;

        public UIElement AsUIElement => Visual as UIElement;

        public T AsType<T>() where T : class => Visual as T;

        public Window Window => Visual as Window ?? (Visual is DependencyObject d ? Window.GetWindow(d) : null);

        public static PlatformVisual CastToVisual(object visual) => visual == null ? NullVisual : visual as PlatformVisual ?? new PlatformVisual(visual);

        public static implicit operator PlatformVisual(DependencyObject visual) => visual == null ? NullVisual : new PlatformVisual(visual);
        public static implicit operator DependencyObject(PlatformVisual visual) => visual?.Visual as DependencyObject;
        public static implicit operator UIElement(PlatformVisual visual) => visual?.Visual as UIElement;
        public static implicit operator FrameworkElement(PlatformVisual visual) => visual?.Visual as FrameworkElement;

        public bool Equals(PlatformVisual other) => other is not null && ReferenceEquals(Visual, other.Visual);
        public override bool Equals(object obj) => Equals(obj as PlatformVisual);
        public override int GetHashCode() => Visual == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Visual);
        public static bool operator ==(PlatformVisual a, PlatformVisual b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(PlatformVisual a, PlatformVisual b) => !(a == b);
        public override string ToString() => Visual?.ToString() ?? "NullVisual";
    }

    /// A solid colour brush (ARGB); the WPF brush is made on first use.
    public sealed partial class PlatformBrush
    {
        private Brush _brush;

        private PlatformBrush(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static PlatformBrush FromArgb(byte a, byte r, byte g, byte b) => new PlatformBrush(a, r, g, b);

        /// Parses "#RRGGBB" or "#AARRGGBB".
        public static PlatformBrush Parse(string text)
        {
            var hex = (text ?? string.Empty).Trim().TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8) throw new FormatException("Invalid colour: " + text);
            var v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6) v |= 0xFF000000;
            return new PlatformBrush((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public Brush Brush
        {
            get
            {
                if (_brush == null)
                {
                    var brush = new SolidColorBrush(Color.FromArgb(A, R, G, B));
                    brush.Freeze();
                    _brush = brush;
                }
                return _brush;
            }
        }

        public static implicit operator Brush(PlatformBrush brush) => brush?.Brush;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
    }

    /// An ARGB colour.
    public readonly struct PlatformColor : IEquatable<PlatformColor>
    {
        private PlatformColor(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public static PlatformColor FromArgb(byte a, byte r, byte g, byte b) => new PlatformColor(a, r, g, b);
        public bool Equals(PlatformColor o) => A == o.A && R == o.R && G == o.G && B == o.B;
        public override bool Equals(object obj) => obj is PlatformColor c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(A, R, G, B);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
    }

    /// The framework's named colours.
    public static partial class PlatformBrushes
    {
        public static PlatformBrush Text { get; } = PlatformBrush.FromArgb(0xFF, 0x32, 0x32, 0x32);
        public static PlatformBrush NITrueBlack { get; } = PlatformBrush.FromArgb(0xFF, 0x00, 0x00, 0x00);
        public static PlatformBrush NIGray { get; } = PlatformBrush.FromArgb(0xFF, 0x8A, 0x8D, 0x8F);
        public static PlatformBrush NIBackdropGray { get; } = PlatformBrush.FromArgb(0xFF, 0xE8, 0xE8, 0xE8);
    }

    /// An image: a resource location (pack URI) or an already made toolkit image, or none.
    public sealed partial class PlatformImage
    {
        private ImageSource _image;

        public PlatformImage(object image)
        {
            if (image is Uri uri) Uri = uri;
            else Image = image;
        }

        public static PlatformImage NullImage { get; } = new PlatformImage(null);

        public Uri Uri { get; }

        /// The toolkit image given at construction, if any.
        public object Image { get; }

        public static PlatformImage FromUri(Uri uri) => new PlatformImage(uri);

        public ImageSource ToImageSource()
        {
            if (_image == null)
            {
                if (Image is ImageSource source) _image = source;
                else if (Uri != null) _image = new BitmapImage(Uri);
            }
            return _image;
        }

        public static implicit operator ImageSource(PlatformImage image) => image?.ToImageSource();
        public static implicit operator PlatformImage(ImageSource image) => image == null ? null : new PlatformImage(image);

        public override string ToString() => Uri?.ToString() ?? Image?.ToString() ?? "NullImage";
    }

    /// A point of the source model (single precision, like the model's coordinates; mutable like NI's).
    public struct SMPoint : IEquatable<SMPoint>
    {
        public SMPoint(double x, double y) { X = (float)x; Y = (float)y; }
        public float X { get; set; }
        public float Y { get; set; }

        public static SMPoint Parse(string text)
        {
            var p = SMGeometry.ParseNumbers(text, 2);
            return new SMPoint(p[0], p[1]);
        }

        public string ToXmlString() => ToString();
        public static implicit operator SMPoint(Point p) => new SMPoint(p.X, p.Y);

        public bool Equals(SMPoint other) => X.Equals(other.X) && Y.Equals(other.Y);
        public override bool Equals(object obj) => obj is SMPoint p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct SMSize : IEquatable<SMSize>
    {
        public SMSize(double width, double height) { Width = (float)width; Height = (float)height; }
        public float Width { get; set; }
        public float Height { get; set; }
        public static implicit operator SMSize(Size s) => new SMSize(s.Width, s.Height);
        public bool Equals(SMSize other) => Width.Equals(other.Width) && Height.Equals(other.Height);
        public override bool Equals(object obj) => obj is SMSize s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height);
    }

    public readonly struct SMThickness : IEquatable<SMThickness>
    {
        public SMThickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public SMThickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static bool TryParse(string text, out SMThickness thickness)
        {
            thickness = default(SMThickness);
            try
            {
                var n = SMGeometry.ParseNumbers(text, 1, 4);
                thickness = n.Length == 1 ? new SMThickness(n[0]) : new SMThickness(n[0], n[1], n[2], n[3]);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static SMThickness Parse(string text) =>
            TryParse(text, out var t) ? t : throw new FormatException("Invalid thickness: " + text);

        public static explicit operator SMThickness(Thickness t) => new SMThickness(t.Left, t.Top, t.Right, t.Bottom);

        public bool Equals(SMThickness o) => Left.Equals(o.Left) && Top.Equals(o.Top) && Right.Equals(o.Right) && Bottom.Equals(o.Bottom);
        public override bool Equals(object obj) => obj is SMThickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    /// A rectangle of the source model (single precision, like the model's coordinates; mutable like NI's).
    public struct SMRect : IEquatable<SMRect>
    {
        public SMRect(double x, double y, double width, double height)
        {
            X = (float)x; Y = (float)y; Width = (float)Math.Max(0, width); Height = (float)Math.Max(0, height);
        }

        public SMRect(SMPoint topLeft, SMPoint bottomRight)
            : this(Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y), Math.Abs(bottomRight.X - topLeft.X), Math.Abs(bottomRight.Y - topLeft.Y)) { }

        public SMRect(SMPoint location, SMSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public static SMRect Zero => new SMRect(0, 0, 0, 0);

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Left => X;
        public float Top => Y;
        public float Right => X + Width;
        public float Bottom => Y + Height;

        public bool Contains(SMPoint p) => p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom;

        /// The rectangle shrunk by a margin (grown by a negative one).
        public static SMRect ComputeMarginRect(SMRect rect, SMThickness margin) =>
            new SMRect(rect.X + margin.Left, rect.Y + margin.Top, rect.Width - margin.Left - margin.Right, rect.Height - margin.Top - margin.Bottom);

        public static SMRect Parse(string text)
        {
            var n = SMGeometry.ParseNumbers(text, 4);
            return new SMRect(n[0], n[1], n[2], n[3]);
        }

        public string ToXmlString() => ToString();

        public static implicit operator Rect(SMRect r) => new Rect(r.X, r.Y, r.Width, r.Height);
        public static explicit operator SMRect(Rect r) => r.IsEmpty ? Zero : new SMRect(r.X, r.Y, r.Width, r.Height);

        public bool Equals(SMRect o) => X.Equals(o.X) && Y.Equals(o.Y) && Width.Equals(o.Width) && Height.Equals(o.Height);
        public override bool Equals(object obj) => obj is SMRect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(SMRect a, SMRect b) => a.Equals(b);
        public static bool operator !=(SMRect a, SMRect b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
    }

    internal static partial class SMGeometry
    {
        public static double[] ParseNumbers(string text, params int[] allowedCounts)
        {
            if (text == null) throw new FormatException("No value");
            var parts = text.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.IndexOf(allowedCounts, parts.Length) < 0) throw new FormatException("Unexpected number of values: " + text);
            var result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                result[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            return result;
        }
    }

    public enum SMOrientation
    {
        Horizontal,
        Vertical
    }

    [Flags]
    public enum PlatformModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    /// A keyboard shortcut of a command.
    public sealed partial class ShellKeyGesture
    {
        private readonly int _key;

        public ShellKeyGesture(Key key) : this(key, PlatformModifierKeys.None) { }

        public ShellKeyGesture(Key key, PlatformModifierKeys modifiers)
        {
            _key = (int)key;
            Modifiers = modifiers;
        }

        public Key Key => (Key)_key;
        public PlatformModifierKeys Modifiers { get; }
    }

    public enum PlatformDispatcherPriority
    {
        Background,
        Normal,
        AboveNormal,
        Send
    }

    /// Runs work for the UI. There is no UI thread here: work runs on the caller's thread, in order.
    public sealed partial class PlatformDispatcher
    {
        public static PlatformDispatcher UIDispatcher { get; } = new PlatformDispatcher();

        /// The validity guard of operations that never go stale.
        public static Func<bool> AsyncOperationAlwaysValid { get; } = () => true;

        /// <summary>
        /// Always true in this stub, so a caller never sees itself as off the UI thread; a UI
        /// dispatcher's check instead answers whether the calling thread is the UI thread.
        /// </summary>
        public bool CheckAccess() => true;

        public void Invoke(Action action) => action?.Invoke();

        public void InvokeIfNecessary(Func<bool> isValid, Action action)
        {
            if (isValid == null || isValid()) action?.Invoke();
        }

        /// <summary>
        /// Runs the action at once on the caller's thread and returns only after it finishes,
        /// rather than queueing it as a dispatcher's BeginInvoke does; the description of the next
        /// overload is ignored.
        /// </summary>
        public void BeginInvoke(Func<bool> isValid, Action action) => InvokeIfNecessary(isValid, action);

        public void BeginInvoke(Func<bool> isValid, Action action, string description) => InvokeIfNecessary(isValid, action);

        public void BeginInvokeIfNecessary(Func<bool> isValid, Action action) => InvokeIfNecessary(isValid, action);
    }

    /// A timer calling back at an interval while enabled.
    public sealed partial class PlatformDispatcherTimer : IDisposable
    {
        private readonly EventHandler _callback;
        private Timer _timer;

        public PlatformDispatcherTimer(TimeSpan interval, PlatformDispatcher dispatcher, PlatformDispatcherPriority priority, EventHandler callback)
        {
            Interval = interval;
            Dispatcher = dispatcher;
            Priority = priority;
            _callback = callback;
        }

        public TimeSpan Interval { get; set; }
        public PlatformDispatcher Dispatcher { get; }
        public PlatformDispatcherPriority Priority { get; }

        /// <summary>
        /// The callback runs on a thread-pool thread of System.Threading.Timer, not through the
        /// given dispatcher, and Dispatcher and Priority are stored but never used; changing
        /// Interval after Start does not change the running timer, and a second Start while running
        /// does nothing.
        /// </summary>
        public void Start()
        {
            if (_timer == null) _timer = new Timer(_ => _callback?.Invoke(this, EventArgs.Empty), null, Interval, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose() => Stop();
    }

    public enum NIMessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
        OKCustom = 100
    }

    public enum NIMessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public enum NIMessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    public enum NIMessageBoxModes
    {
        ShowMessageBox,
        SupressMessageBox
    }

    /// A message box. No one can answer it here: every message is recorded (LastMessage, Messages) and the answer is the
    /// cautious one (OK for OK-only boxes, otherwise Cancel or No), so nothing destructive is confirmed on the user's behalf.
    public partial class NIMessageBox
    {
        private static readonly List<string> _messages = new List<string>();

        public static NIMessageBoxModes Mode { get; set; }
        public static string LastMessage { get; set; }
        public static int TestNoOpHitCount { get; set; }

        public static IReadOnlyList<string> Messages
        {
            get { lock (_messages) return _messages.ToArray(); }
        }

        public string MessageBoxText { get; set; }
        public string Caption { get; set; }
        public NIMessageBoxButton Button { get; set; }
        public NIMessageBoxImage Icon { get; set; }
        public bool HideCloseButton { get; set; }
        public Type DoNotShowKeyType { get; set; }
        public string DoNotShowKey { get; set; }

        public MessageBoxResult Show() => (MessageBoxResult)Answer(MessageBoxText, Caption, Button);

        private static NIMessageBoxResult Answer(string text, string caption, NIMessageBoxButton button)
        {
            var message = string.IsNullOrEmpty(caption) ? text : caption + ": " + text;
            LastMessage = message;
            lock (_messages) _messages.Add(message);
            if (Mode == NIMessageBoxModes.SupressMessageBox) TestNoOpHitCount++;
            if (UserAnswer.Value is NIMessageBoxResult given) return given;
            switch (button)
            {
                case NIMessageBoxButton.OK:
                case NIMessageBoxButton.OKCustom:
                    return NIMessageBoxResult.OK;
                case NIMessageBoxButton.YesNo:
                    return NIMessageBoxResult.No;
                default:
                    return NIMessageBoxResult.Cancel;
            }
        }

        public static NIMessageBoxResult Show(string text) => Answer(text, null, NIMessageBoxButton.OK);
        public static NIMessageBoxResult Show(string text, string caption) => Answer(text, caption, NIMessageBoxButton.OK);
        public static NIMessageBoxResult Show(string text, string caption, NIMessageBoxButton button) => Answer(text, caption, button);

        /// <summary>
        /// The image is ignored here, as are the owner, do-not-show key, detail and button texts of
        /// the overloads below: no box is shown, only the caption and text are recorded and the
        /// answer depends on the button kind alone.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, NIMessageBoxButton button, MessageBoxImage image) =>
            (MessageBoxResult)Answer(text, caption, button);

        public static NIMessageBoxResult Show(string text, string caption, NIMessageBoxButton button, NIMessageBoxImage image) =>
            Answer(text, caption, button);

        public static NIMessageBoxResult Show(object owner, string text, string caption, NIMessageBoxButton button,
            string doNotShowKey, string detail, string cancelButtonText, string okButtonText) =>
            Answer(text, caption, button);

        public static NIMessageBoxResult Show(object owner, string text, string caption, NIMessageBoxButton button,
            string yesButtonText, string noButtonText, string cancelButtonText) =>
            Answer(text, caption, button);
    }

    /// Base class of the framework's dialog windows.
    public partial class BaseWindow : Window
    {
        public bool? ShowModal(DependencyObject owner)
        {
            var ownerWindow = owner as Window ?? (owner != null ? Window.GetWindow(owner) : null);
            if (ownerWindow != null && !ReferenceEquals(ownerWindow, this)) Owner = ownerWindow;
            return ShowDialog();
        }

        public void ShowModal(DependencyObject owner, Action<BaseWindow, bool?> closed)
        {
            var result = ShowModal(owner);
            closed?.Invoke(this, result);
        }
    }

    /// Sets a control's data context.
    public static partial class DataContext
    {
        public static void SetDataContext(this FrameworkElement element, object value)
        {
            if (element != null) element.DataContext = value;
        }
    }
}

namespace NationalInstruments.Core
{
    /// <summary>Where a visual is placed next to another.</summary>
    public enum Placement
    {
        LeftCenter,
        Right,
        BottomRight
    }

    /// <summary>Scroll bar visibility, independent of the UI toolkit.</summary>
    public enum SMScrollBarVisibility
    {
        Hidden,
        Visible,
        Collapsed
    }
}
