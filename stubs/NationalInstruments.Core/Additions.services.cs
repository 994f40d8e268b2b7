// Stand-in for NI's editor framework (namespaces NationalInstruments, .Core, .DataTypes, .DataValues, .CBSCommon,
// .CBSCommon.DataFilesPane.Services, .SourceModel, .SourceModel.Persistence, .Shell, .Design, .Controls.Shell,
// .Hmi.Core.Controls.Models, .Restricted.Shell): members the gateway/run-time services, tool launcher and deploy commands
// of the plug-in call; written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments
{
    /// Collection helpers the run-time services call as extension methods.
    public static partial class ServicesAreaStubExtensions
    {
        /// The position of the first item equal to <paramref name="item"/>, or -1.
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            int index = 0;
            foreach (var candidate in items)
            {
                if (comparer.Equals(candidate, item)) return index;
                index++;
            }
            return -1;
        }

        /// Removes every entry whose key matches the predicate.
        public static void RemoveKeysWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> predicate)
        {
            foreach (var key in dictionary.Keys.Where(predicate).ToList())
            {
                dictionary.Remove(key);
            }
        }

        /// True when both sequences hold the same items the same number of times, in any order.
        public static bool UnorderedEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null) return ReferenceEquals(first, second);
            var counts = new Dictionary<T, int>();
            int nulls = 0;
            foreach (var item in first)
            {
                if (item == null) { nulls++; continue; }
                counts[item] = counts.TryGetValue(item, out var n) ? n + 1 : 1;
            }
            foreach (var item in second)
            {
                if (item == null) { if (--nulls < 0) return false; continue; }
                if (!counts.TryGetValue(item, out var n) || n == 0) return false;
                counts[item] = n - 1;
            }
            return nulls == 0 && counts.Values.All(n => n == 0);
        }
    }
}

namespace NationalInstruments.Core
{
    /// How text that does not fit is shortened.
    public sealed partial class SMTextTrimming
    {
        private SMTextTrimming(System.Windows.TextTrimming trimming)
        {
            Trimming = trimming;
        }

        public static SMTextTrimming CharacterEllipsis { get; } = new SMTextTrimming(System.Windows.TextTrimming.CharacterEllipsis);

        public static SMTextTrimming WordEllipsis { get; } = new SMTextTrimming(System.Windows.TextTrimming.WordEllipsis);

        /// The WPF trimming of the same kind.
        public System.Windows.TextTrimming Trimming { get; }

        /// Shortens the text (by characters or by words, ending it with an ellipsis) until it no longer overflows the size.
        public string TrimText(System.Windows.Size size, string text, Func<string, System.Windows.Size, bool> isOverflowing)
        {
            if (string.IsNullOrEmpty(text) || Trimming == System.Windows.TextTrimming.None || !isOverflowing(text, size)) return text;
            const string Ellipsis = "\u2026";
            var kept = text;
            while (kept.Length > 0)
            {
                if (Trimming == System.Windows.TextTrimming.WordEllipsis)
                {
                    var cut = kept.TrimEnd().LastIndexOfAny(new[] { ' ', '/', '\\', '.', '-', '_' });
                    kept = cut > 0 ? kept.Substring(0, cut) : kept.Substring(0, kept.Length - 1);
                }
                else
                {
                    kept = kept.Substring(0, kept.Length - 1);
                }
                if (!isOverflowing(kept + Ellipsis, size)) return kept + Ellipsis;
            }
            return Ellipsis;
        }
    }

    /// Activities run on the UI that are told when to stop.
    public static partial class ScheduledActivityManagerExtensions
    {
        public static Task RunUIActivityAsync(ScheduledActivityManager manager, AsyncTaskPriorityToken priority, string description, Func<System.Threading.CancellationToken, Task> action) =>
            manager.RunUIActivityAsync(priority, description, () => action(System.Threading.CancellationToken.None));
    }

    /// Fire-and-forget as named from the NationalInstruments.Core namespace (same as NationalInstruments.AsyncHelpers).
    public static partial class AsyncHelpers
    {
        public static void IgnoreAwait(Task task) => NationalInstruments.AsyncHelpers.IgnoreAwait(task);
    }

    /// Facts about the running application's assemblies.
    public static partial class AssemblyExtensions
    {
        /// The folder of the running application.
        public static string ApplicationDirectory => AppContext.BaseDirectory;
    }

    /// List helpers called as static methods.
    public static partial class ListHelper
    {
        public static int IndexOf<T>(IEnumerable<T> items, T item) => items == null ? -1 : items.IndexOf(item);
    }

    /// Index kinds of Get/SetWindowLongPtr.
    public enum GetWindowLongType
    {
        GWLP_HWNDPARENT = -8,
        HWndParent = -8,
    }

    /// Commands of ShowWindow.
    public enum ShowWindowCommand
    {
        Hide = 0,
        Normal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
        ShowNoActivate = 4,
        Show = 5,
        Minimize = 6,
        Restore = 9,
    }

    /// Win32 window functions. Where there is no Win32 windowing (not Windows) there are no windows: queries answer
    /// "no window" and changes do nothing.
    public static partial class NativeWindowMethods
    {
        private static bool HasWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static string GetWindowText(IntPtr hwnd)
        {
            if (!HasWindows || hwnd == IntPtr.Zero) return null;
            var text = new StringBuilder(Math.Max(User32.GetWindowTextLength(hwnd), 0) + 1);
            User32.GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }

        public static string GetClassName(IntPtr hwnd)
        {
            if (!HasWindows || hwnd == IntPtr.Zero) return string.Empty;
            var name = new StringBuilder(256);
            User32.GetClassName(hwnd, name, name.Capacity);
            return name.ToString();
        }

        public static bool IsWindow(IntPtr hwnd) => HasWindows && hwnd != IntPtr.Zero && User32.IsWindow(hwnd);

        public static bool IsWindowVisible(IntPtr hwnd) => HasWindows && hwnd != IntPtr.Zero && User32.IsWindowVisible(hwnd);

        public static IntPtr GetWindowLongPtr(IntPtr hwnd, GetWindowLongType index) =>
            HasWindows ? User32.GetWindowLongPtr(hwnd, (int)index) : IntPtr.Zero;

        public static IntPtr SetWindowLongPtr(IntPtr hwnd, GetWindowLongType index, IntPtr value) =>
            HasWindows ? User32.SetWindowLongPtr(hwnd, (int)index, value) : IntPtr.Zero;

        public static bool SetWindowPosition(IntPtr hwnd, IntPtr insertAfter, int x, int y, int width, int height, uint flags) =>
            HasWindows && User32.SetWindowPos(hwnd, insertAfter, x, y, width, height, flags);

        public static bool SetForegroundWindow(IntPtr hwnd) => HasWindows && User32.SetForegroundWindow(hwnd);

        public static bool EnableWindow(IntPtr hwnd, bool enable) => HasWindows && User32.EnableWindow(hwnd, enable);

        public static bool ShowWindow(IntPtr hwnd, ShowWindowCommand command) => HasWindows && User32.ShowWindow(hwnd, (int)command);

        private static class User32
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

            [DllImport("user32.dll")]
            public static extern int GetWindowTextLength(IntPtr hwnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetClassName(IntPtr hwnd, StringBuilder name, int maxCount);

            [DllImport("user32.dll")]
            public static extern bool IsWindow(IntPtr hwnd);

            [DllImport("user32.dll")]
            public static extern bool IsWindowVisible(IntPtr hwnd);

            [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
            public static extern IntPtr GetWindowLongPtr(IntPtr hwnd, int index);

            [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
            public static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr value);

            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hwnd);

            [DllImport("user32.dll")]
            public static extern bool EnableWindow(IntPtr hwnd, bool enable);

            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hwnd, int command);
        }
    }

    /// The screen area of a visual.
    public partial class UIRectangle
    {
        private readonly System.Windows.FrameworkElement _element;

        public UIRectangle(System.Windows.FrameworkElement element)
        {
            _element = element;
        }

        /// The element's bounds in screen coordinates (Zero when it is not shown).
        public SMRect GetRectangleOnScreen()
        {
            if (_element == null || System.Windows.PresentationSource.FromVisual(_element) == null) return SMRect.Zero;
            var topLeft = _element.PointToScreen(new System.Windows.Point(0, 0));
            return new SMRect(topLeft.X, topLeft.Y, _element.ActualWidth, _element.ActualHeight);
        }
    }

    public enum PlatformMonitorDefaultBehavior
    {
        ReturnNullIfNoMonitorInformationAvailable,
        ReturnPrimaryScreenIfNoMonitorInformationAvailable,
    }

    /// A monitor. WPF gives no per-monitor information, so a visual is on the primary screen.
    public partial class PlatformScreen
    {
        private PlatformScreen(SMRect bounds)
        {
            Bounds = bounds;
        }

        public SMRect Bounds { get; }

        public static PlatformScreen ScreenFromVisual(System.Windows.Media.Visual visual, PlatformMonitorDefaultBehavior behavior) =>
            behavior == PlatformMonitorDefaultBehavior.ReturnPrimaryScreenIfNoMonitorInformationAvailable
                ? new PlatformScreen(new SMRect(0, 0, System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight))
                : null;
    }

    public partial class NIMessageBox
    {
        public static NIMessageBoxResult Show(object owner, string text, string caption, NIMessageBoxButton button,
            string doNotShowKey, string detail, string cancelButtonText, string okButtonText, NIMessageBoxImage image) =>
            Answer(text, caption, button);
    }
}

namespace NationalInstruments.DataTypes
{
    /// Converts values to the .NET representation of an NI type.
    public static partial class ConversionHelper
    {
        /// Timestamps (seconds since 1904, a DateTime or a PrecisionDateTime) become PrecisionDateTime; other scalars
        /// the .NET type of the NI type; anything else stays as it is.
        public static object ConvertToRepresentationType(object value, NIType type)
        {
            if (value == null || type == null) return value;
            if (type.Kind == NITypeKind.Timestamp)
            {
                switch (value)
                {
                    case PrecisionDateTime p: return p;
                    case DateTime d: return new PrecisionDateTime(d);
                    default: return new PrecisionDateTime(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            var target = PFTypes.NITypeToRuntimeType(type);
            if (target == typeof(object) || target.IsInstanceOfType(value)) return value;
            return value is IConvertible ? Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture) : value;
        }
    }

    /// NI types of .NET values.
    public static partial class ServicesAreaDataTypesExtensions
    {
        private static readonly Dictionary<Type, NIType> _niTypes = new Dictionary<Type, NIType>
        {
            [typeof(bool)] = NITypes.Boolean,
            [typeof(sbyte)] = NITypes.Int8,
            [typeof(short)] = NITypes.Int16,
            [typeof(int)] = NITypes.Int32,
            [typeof(long)] = NITypes.Int64,
            [typeof(byte)] = NITypes.UInt8,
            [typeof(ushort)] = NITypes.UInt16,
            [typeof(uint)] = NITypes.UInt32,
            [typeof(ulong)] = NITypes.UInt64,
            [typeof(float)] = NITypes.Single,
            [typeof(double)] = NITypes.Double,
            [typeof(string)] = NITypes.String,
            [typeof(DateTime)] = NITypes.Timestamp,
        };

        /// The NI type of a value: a scalar kind, or an array of one with the value's rank; Unknown for anything else.
        public static NIType GetNIType(this object value)
        {
            if (value == null) return NITypes.Void;
            var type = value.GetType();
            if (type.IsArray)
            {
                var element = type.GetElementType();
                return (_niTypes.TryGetValue(element, out var e) ? e : NITypes.Unknown).MakeArray(type.GetArrayRank());
            }
            return _niTypes.TryGetValue(type, out var t) ? t : NITypes.Unknown;
        }

        /// True for arrays of more than one dimension.
        public static bool IsMultiDimensional(this NIType type) => type != null && type.IsArray() && type.Rank > 1;
    }
}

namespace NationalInstruments.DataValues
{
    /// The samples of one stream item (a channel or a waveform): equally spaced values from a start time.
    public partial class WaveformStreamData : IStreamItemData
    {
        public WaveformStreamData(string name, double[] data, double t0, double dt)
        {
            Name = name;
            Data = data ?? new double[0];
            T0 = t0;
            Dt = dt;
        }

        public string Name { get; }

        public double[] Data { get; }

        /// Time of the first sample (seconds).
        public double T0 { get; }

        /// Time between samples (seconds).
        public double Dt { get; }
    }
}

namespace NationalInstruments.CBSCommon
{
    /// Folders of the application.
    [System.ComponentModel.Composition.Export(typeof(SpecialFolders))]
    public partial class SpecialFolders
    {
        /// The application's folder under the common application data folder.
        public string ProgramDataDirectory { get; } = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) is { Length: > 0 } d ? d : System.IO.Path.GetTempPath(),
            "National Instruments", "VeriStand");
    }
}

namespace NationalInstruments.CBSCommon.DataFilesPane.Services
{
    /// Opens TDMS files in the TDMS file viewer application.
    public static partial class FileViewerService
    {
        /// The viewer's executable name, looked for in the program data folder and then beside the application.
        public const string TdmsViewerFileName = "TDMS File Viewer.exe";

        /// Extra command-line parameter passed to the viewer before the files.
        public static string TdmsViewerCommandLineParameter { get; set; }

        public static void OpenTdmsFilesInFileViewer(string programDataDirectory, string applicationName, IEnumerable<string> files)
        {
            var candidates = new[]
            {
                System.IO.Path.Combine(programDataDirectory ?? string.Empty, TdmsViewerFileName),
                System.IO.Path.Combine(AppContext.BaseDirectory, TdmsViewerFileName),
            };
            var viewer = candidates.FirstOrDefault(System.IO.File.Exists);
            if (viewer == null)
            {
                throw new System.IO.FileNotFoundException("The TDMS file viewer of " + applicationName + " is not installed.", candidates[0]);
            }
            var arguments = string.Join(" ", new[] { TdmsViewerCommandLineParameter }.Concat((files ?? Enumerable.Empty<string>()).Select(f => "\"" + f + "\""))
                .Where(a => !string.IsNullOrEmpty(a)));
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(viewer, arguments));
        }
    }
}

namespace NationalInstruments.SourceModel.Persistence
{
    /// Saves the user settings of the files an envoy manager holds. In this stand-in user settings stay with their
    /// elements in memory (no per-user file is written), so saving only has to wait for pending work: none here.
    public partial class UserSettingsSerializer : NationalInstruments.SourceModel.Envoys.EnvoyService
    {
        public System.Threading.Tasks.Task SaveUserSettingsAsync() => System.Threading.Tasks.Task.CompletedTask;
    }
}

namespace NationalInstruments.Shell
{
    /// Look of the drop-down button that shows the gateway status in the title bar.
    public partial class DropDownButtonLayoutFactory
    {
        public bool ShowContentLabel { get; set; }

        public System.Windows.Thickness Margin { get; set; }

        public SMThickness Padding { get; set; }

        public bool ShowToolTip { get; set; }

        public bool RenderImageAsMask { get; set; } = true;

        public System.Windows.Style Style { get; set; }
    }

    /// The view model of the output window: whether it follows new lines.
    public partial class OutputWindowViewModel
    {
        public bool AutoScroll { get; set; }
    }

    /// Groups of the application's title bar and tool launcher.
    public static partial class ServicesAreaShellStubExtensions
    {
        public static readonly ICommandEx TitleBarContentCommand = new NationalInstruments.Controls.Shell.ShellRelayCommand { UniqueId = "NI.Shell:TitleBarContent" };

        public static readonly ICommandEx ToolLauncherContentCommand = new NationalInstruments.Controls.Shell.ShellRelayCommand { UniqueId = "NI.Shell:ToolLauncherContent" };

        /// Opens the group of commands shown in the application's title bar.
        public static IDisposable AddTitleBarContentBuilder(this ICommandPresentationContext context) => context.AddGroup(TitleBarContentCommand);

        /// Opens the group of commands shown in the tool launcher.
        public static IDisposable AddToolLauncherContent(this ICommandPresentationContext context) => context.AddGroup(ToolLauncherContentCommand);
    }
}

namespace NationalInstruments.Design
{
    /// Text settings of a static text visual.
    public partial class StaticTextFactory
    {
        public bool CreateLabel { get; set; } = true;

        public SMThickness Margin { get; set; }

        public System.Windows.TextAlignment TextAlignment { get; set; } = System.Windows.TextAlignment.Left;

        public System.Windows.VerticalAlignment TextVerticalAlignment { get; set; } = System.Windows.VerticalAlignment.Top;
    }
}

namespace NationalInstruments.Controls.Shell
{
    /// Shows a command as a button.
    public partial class ButtonFactory : ICommandVisualFactory
    {
        public bool ShowContentLabel { get; set; } = true;

        public bool ShowToolTip { get; set; }

        public bool InitializeToolTipTitleFromCommand { get; set; }

        public System.Windows.Style Style { get; set; }

        public bool RenderImageAsMask { get; set; } = true;

        public SMThickness Margin { get; set; }
    }

    /// Lays out a group of command visuals in a grid: each child visual goes to its cell.
    public partial class GridLayoutFactory : VisualFactory
    {
        public System.Windows.Controls.Orientation LabelOrientation { get; set; } = System.Windows.Controls.Orientation.Horizontal;

        public int NumberOfColumns { get; set; } = 1;

        public int NumberOfRows { get; set; } = 1;

        public IEnumerable<System.Windows.Controls.ColumnDefinition> ColumnDefinitions { get; set; } = Enumerable.Empty<System.Windows.Controls.ColumnDefinition>();

        public IEnumerable<GridLayoutFactoryChild> ChildrenDefinition { get; set; } = Enumerable.Empty<GridLayoutFactoryChild>();

        public SMThickness Margin { get; set; }
    }

    /// The cell of one child visual of a grid layout.
    public partial class GridLayoutFactoryChild
    {
        public GridLayoutFactoryChild(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    /// Run types of action controls (the value of ActionRunType) that the plug-in tests for.
    public static partial class ActionRunType
    {
        /// Runs a real-time sequence file.
        public const int SequenceFile = 3;
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformVisual
    {
        /// The data context of the visual (null when it is not a framework element).
        public object DataContext => (Visual as System.Windows.FrameworkElement)?.DataContext;
    }
}

namespace NationalInstruments.Restricted.Shell
{
    /// The message list tool window of source files: it can point out one message.
    public partial class SourceFileMessageControl : System.Windows.Controls.ContentControl
    {
        public void HighlightMessage(NationalInstruments.SourceModel.IMessage message)
        {
        }
    }
}

namespace NationalInstruments.Shell
{
    /// A document that edits the definition of a source file (its Definition, Editors and commands are the Document's).
    public partial class DefinitionDocument : SourceFileDocument
    {
    }
}

namespace NationalInstruments.SourceModel
{
    public abstract partial class Element
    {
        /// The element, then (when the predicate lets the walk go into it) its descendants breadth-first; children of an
        /// element that fails the predicate are not visited.
        public IEnumerable<Element> GetSelfAndDescendantsBreadthFirst(Func<Element, bool> recursePredicate)
        {
            yield return this;
            if (recursePredicate == null || recursePredicate(this))
            {
                foreach (var descendant in GetDescendantsBreadthFirst(recursePredicate))
                {
                    yield return descendant;
                }
            }
        }
    }
}
