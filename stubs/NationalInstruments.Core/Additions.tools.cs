// Stand-in for NI's editor framework, members and types the plug-in's tool windows (tools area) call: visual-tree and
// enumerable helpers (namespace NationalInstruments); host lookup, DragInformation (NationalInstruments.Design); service
// queries, DebugMessage, CsvWriter, PlatformDispatcher/PrecisionDateTime/DragDrop additions (NationalInstruments.Core);
// BusyDialog (NationalInstruments.Shell); EnumerableExtensions (NationalInstruments.Restricted); ConvertDataException
// (NationalInstruments.Restricted.DataTypes); PropertyDescriptorDataContext (NationalInstruments.Controls.Primitives.Tables);
// TagFactory addition (NationalInstruments.Hmi.Core.Services); MergeScript (NationalInstruments.SourceModel).
// Written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments
{
    /// Walks the WPF visual tree (logical tree where an element is not a visual).
    public static class ToolsAreaStubExtensions
    {
        /// The first descendant of type T (breadth first), or null.
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject =>
            parent.FindVisualChildren<T>().FirstOrDefault();

        /// Every descendant of type T, breadth first.
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            var pending = new Queue<DependencyObject>(Children(parent));
            while (pending.Count > 0)
            {
                var child = pending.Dequeue();
                if (child is T match)
                {
                    yield return match;
                }

                foreach (var grandChild in Children(child))
                {
                    pending.Enqueue(grandChild);
                }
            }
        }

        public static IEnumerable<T> FindVisualChildren<T>(this PlatformVisual parent) where T : DependencyObject =>
            parent?.Visual is DependencyObject visual ? visual.FindVisualChildren<T>() : Enumerable.Empty<T>();

        /// The nearest ancestor of type T, or null.
        public static T FindAncestorOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
            {
                if (parent is T match)
                {
                    return match;
                }
            }

            return null;
        }

        internal static DependencyObject Parent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            var parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element) ?? (element as FrameworkElement)?.TemplatedParent;
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject parent)
        {
            if (parent == null)
            {
                yield break;
            }

            int count = parent is Visual || parent is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (int i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }

            if (count == 0)
            {
                foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
                {
                    yield return child;
                }
            }
        }
    }

    /// Enumerable helpers, apart from the WPF helpers above so that callers without WPF can load them.
    public static class ToolsAreaEnumerableExtensions
    {
        /// Runs the action on every item.
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }
    }
}

namespace NationalInstruments.Design
{
    /// The composition host a UI element belongs to: an inherited attached property, set on a root element by whoever
    /// shows it; without one the element belongs to the only host of the process.
    public static class ToolsAreaHostExtensions
    {
        public static readonly DependencyProperty HostProperty = DependencyProperty.RegisterAttached(
            "Host", typeof(ICompositionHost), typeof(ToolsAreaHostExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static ICompositionHost GetHost(this DependencyObject element)
        {
            for (var current = element; current != null; current = ToolsAreaStubExtensions.Parent(current))
            {
                if (current.GetValue(HostProperty) is ICompositionHost host)
                {
                    return host;
                }
            }

            var hosts = new CompositionHostManager().Hosts.ToList();
            return hosts.Count == 1 ? hosts[0] : null;
        }
    }
}

namespace NationalInstruments.Core
{
    /// A message for the output window (the form some callers name with the NationalInstruments.Core namespace).

    public static class ToolsAreaQueryServiceExtensions
    {
        /// Asks any object for a service: an IQueryService answers itself, another object answers when it is the service.
        public static QueryResult<T> QueryService<T>(this object source) where T : class =>
            source is IQueryService queryService ? queryService.QueryService<T>() : new QueryResult<T>(source as T);
    }
}

namespace NationalInstruments.Shell
{
    /// Runs an activity while the edit site shows it is busy (no dialog is drawn here).
    public static class BusyDialog
    {
        public static void ShowIndeterminateBusyDialog(DocumentEditSite site, ScheduledActivity activity, string message, string caption)
        {
            var busy = site?.SetBusy();
            System.Threading.Tasks.Task run;
            try
            {
                run = activity?.RunAsync() ?? System.Threading.Tasks.Task.CompletedTask;
            }
            catch
            {
                busy?.Dispose();
                throw;
            }

            run.ContinueWith(_ => busy?.Dispose(), System.Threading.Tasks.TaskScheduler.Default);
        }
    }
}

namespace NationalInstruments.Restricted
{
    public static class EnumerableExtensions
    {
        /// The position of the first item equal to the given one, or -1.
        public static int IndexOf(this System.Collections.IEnumerable items, object item)
        {
            int index = 0;
            foreach (var candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// The position of the first item matching the predicate, or -1.
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var candidate in items)
            {
                if (predicate(candidate))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformDispatcher
    {
        public void BeginInvoke(PlatformDispatcherPriority priority, Func<bool> isValid, Action action, string description) => InvokeIfNecessary(isValid, action);
    }
}

namespace NationalInstruments.Core
{
    /// Writes delimited text lines (CSV by default); an element holding the delimiter, a quote or a line break is quoted.
    public sealed class CsvWriter : IDisposable
    {
        private readonly System.IO.TextWriter _writer;
        private readonly string _delimiter;

        public CsvWriter(System.IO.TextWriter writer, string delimiter = ",")
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _delimiter = string.IsNullOrEmpty(delimiter) ? "," : delimiter;
        }

        public void WriteSingleElementLine(string element) => _writer.WriteLine(Escape(element));

        public void WriteMultipleElementLine(IEnumerable<string> elements) =>
            _writer.WriteLine(string.Join(_delimiter, (elements ?? Enumerable.Empty<string>()).Select(Escape)));

        public void Dispose() => _writer.Dispose();

        private string Escape(string element)
        {
            element = element ?? string.Empty;
            bool needsQuotes = element.Contains(_delimiter) || element.Contains("\"") || element.Contains("\n") || element.Contains("\r");
            return needsQuotes ? "\"" + element.Replace("\"", "\"\"") + "\"" : element;
        }
    }
}

namespace NationalInstruments.Controls.Primitives.Tables
{
    /// The data context of a table cell that shows one property of a row object.
    public class PropertyDescriptorDataContext
    {
        public PropertyDescriptorDataContext(object component, System.ComponentModel.PropertyDescriptor propertyDescriptor)
        {
            Component = component;
            PropertyDescriptor = propertyDescriptor;
        }

        public object Component { get; }

        public System.ComponentModel.PropertyDescriptor PropertyDescriptor { get; }

        /// The property's value on the row object.
        public object Value
        {
            get => PropertyDescriptor?.GetValue(Component);
            set => PropertyDescriptor?.SetValue(Component, value);
        }
    }
}

namespace NationalInstruments.Restricted.DataTypes
{
    /// Thrown when a value cannot be converted to the data type asked for.
    public class ConvertDataException : Exception
    {
        public ConvertDataException(string message)
            : base(message)
        {
        }
    }
}

namespace NationalInstruments.Core
{
    public readonly partial struct PrecisionDateTime
    {
        /// The current time.
        public static PrecisionDateTime Now => new PrecisionDateTime(DateTime.UtcNow);
    }
}

namespace NationalInstruments.Hmi.Core.Services
{
    public static partial class TagFactory
    {
        /// A tag value taken at the given time (the time is not kept: values here carry no timestamp).
        public static ITagValue CreateTag(PrecisionDateTime timestamp, double value) => CreateTag(value);
    }
}

namespace NationalInstruments.Design
{
    /// What is being dragged in the editor: the dragged elements as XML strings.
    public class DragInformation
    {
        public DragInformation(IEnumerable<string> xmlElements)
        {
            XmlElements = (xmlElements ?? Enumerable.Empty<string>()).Where(xml => !string.IsNullOrEmpty(xml)).ToList();
        }

        public IList<string> XmlElements { get; }

        /// Reads the drag information of a drop: a DragInformation object, or the XML text stored under the format.
        public static DragInformation ExtractDragInformation(string dataFormat, IDataObject data)
        {
            if (data == null)
            {
                return new DragInformation(null);
            }

            if (data.GetDataPresent(typeof(DragInformation)) && data.GetData(typeof(DragInformation)) is DragInformation information)
            {
                return information;
            }

            var text = !string.IsNullOrEmpty(dataFormat) && data.GetDataPresent(dataFormat) ? data.GetData(dataFormat) as string : null;
            return new DragInformation(text == null ? null : new[] { text });
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// Reads elements from their XML text (as copied or dragged in the editor).
    public static class MergeScript
    {
        /// The elements the XML holds: the root element itself, or each child of a wrapping root that is not an element.
        public static IEnumerable<Element> ElementsFromString(string xml, ICompositionHost host)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return Enumerable.Empty<Element>();
            }

            var root = System.Xml.Linq.XElement.Parse(xml);
            var element = NationalInstruments.SourceModel.Persistence.ElementSerializer.Parse(root, host);
            if (!(element is NationalInstruments.SourceModel.Persistence.UnknownElement) || !root.HasElements)
            {
                return new[] { element };
            }

            var parsed = root.Elements().Select(child => NationalInstruments.SourceModel.Persistence.ElementSerializer.Parse(child, host));
            return parsed.Where(child => child != null).ToList();
        }
    }
}

namespace NationalInstruments.Core
{
    public static partial class DragDrop
    {
        public static void AddDragEnterHandler(DependencyObject element, DragEventHandler handler) => System.Windows.DragDrop.AddDragEnterHandler(element, handler);

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler) => System.Windows.DragDrop.AddDragOverHandler(element, handler);

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler) => System.Windows.DragDrop.AddDropHandler(element, handler);

        /// Lets the element accept drops (or not).
        public static void SetAllowDrop(DependencyObject element, bool allowDrop)
        {
            if (element is UIElement uiElement)
            {
                uiElement.AllowDrop = allowDrop;
            }
        }
    }
}
