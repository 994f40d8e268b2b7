// Stand-in for NI's controls (namespace NationalInstruments.Controls): written from the plug-in's callers; not NI code.
// The table controls of this namespace (CellPopup, DataViewer) are in NationalInstruments.SCT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls
{
    /// The view models placed by a drop or paste.
    public partial class PlacementReleaseEventArgs : EventArgs
    {
        public PlacementReleaseEventArgs(IEnumerable<NationalInstruments.Core.IViewModel> newItems)
        {
            NewItems = (newItems ?? Enumerable.Empty<NationalInstruments.Core.IViewModel>()).ToList();
        }

        public IReadOnlyList<NationalInstruments.Core.IViewModel> NewItems { get; }
    }

    /// An editor of a document that shows several editors side by side (its content is the layout grid).
    public partial class SplitEditControl : DocumentEditControl
    {
        public object Content { get; set; }
    }

    /// Brushes of LabVIEW diagrams.
    public static partial class LabVIEWBrushes
    {
    }

    /// A referenced file is about to be reloaded because it changed on disk.
    public partial class ReferencedFileRefreshingEventArgs : EventArgs
    {
    }

    /// A referenced file was reloaded.
    public partial class ReferencedFileRefreshedEventArgs : EventArgs
    {
    }

    /// The view model of the editor of a panel (screen) document.
    public partial class PanelDocumentEditControlViewModel : DocumentEditControlViewModel
    {
    }

    /// Which user interactions change a numeric text box's value.
    [Flags]
    public enum NumericTextBoxInteractionModes
    {
        None = 0,
        ArrowKeys = 1,
        ButtonClicks = 2,
        ScrollWheel = 4,
        TextInput = 8,
        EditAll = ArrowKeys | ButtonClicks | ScrollWheel | TextInput,
    }

    /// Formats values with a .NET format string.
    public partial class GeneralValueFormatter
    {
        public GeneralValueFormatter(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }

    /// A text box that edits a double.
    public partial class NumericTextBoxDouble : Control
    {
        public double Value { get; set; }
    }

    /// A value range.
    public partial class Range<T> : Primitives.IRange
        where T : IComparable<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }
        public T Maximum { get; }
        object Primitives.IRange.Minimum => Minimum;
        object Primitives.IRange.Maximum => Maximum;

        public override string ToString() => "[" + Minimum + ", " + Maximum + "]";
    }

    public static partial class Range
    {
        public static Range<T> Create<T>(T minimum, T maximum)
            where T : IComparable<T>
        {
            return new Range<T>(minimum, maximum);
        }
    }

    /// The index of an element of an array, one entry per dimension.
    public partial class ArrayElementIndex
    {
        public ArrayElementIndex(params int[] indexData)
        {
            IndexData = (indexData ?? new int[0]).ToList().AsReadOnly();
        }

        public IReadOnlyList<int> IndexData { get; }

        public override string ToString() => string.Join(",", IndexData);
    }
}
