// Stand-in for NI's editor framework (namespaces NationalInstruments.Controls.Shell and NationalInstruments.Controls.Shell.Layout:
// the shell's WPF controls, filtered tree views, the node list view, visual factories): written from the plug-in's callers;
// not NI code. These are view types; they derive from the WPF controls the plug-in uses them as.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Controls.Shell
{
    #region Commands

    /// A shell command: handlers get the parameter, the composition host and the edit site the command runs in.
    public partial class ShellRelayCommand : RelayCommandEx
    {
        public delegate void ExecuteHandler(ICommandParameter parameter, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site);

        public delegate bool CanExecuteHandler(ICommandParameter parameter, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site);

        public delegate void AttachToVisualHandler(PlatformVisual visual, ICommandParameter parameter, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site);

        private readonly ExecuteHandler _execute;
        private readonly CanExecuteHandler _canExecute;

        public ShellRelayCommand()
        {
        }

        /// <summary>
        /// The attachToVisual handler is ignored in this stub: it is never stored or called, so
        /// nothing runs when the command is attached to a visual, unlike the NI class, which takes
        /// this handler for that step.
        /// </summary>
        public ShellRelayCommand(ExecuteHandler execute, CanExecuteHandler canExecute, AttachToVisualHandler attachToVisual)
            : this(execute, canExecute)
        {
        }

        public ShellRelayCommand(ExecuteHandler execute)
            : this(execute, null)
        {
        }

        public ShellRelayCommand(ExecuteHandler execute, CanExecuteHandler canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(ICommandParameter parameter)
        {
            var site = SiteOf(parameter);
            return _canExecute == null || _canExecute(parameter, HostOf(parameter, site), site);
        }

        public override void Execute(ICommandParameter parameter)
        {
            var site = SiteOf(parameter);
            _execute?.Invoke(parameter, HostOf(parameter, site), site);
        }

        /// The edit site the command runs in: given with the parameter, else the site of its visual.
        protected static DocumentEditSite SiteOf(ICommandParameter parameter) =>
            parameter?.QueryService<DocumentEditSite>().FirstOrDefault() ?? DocumentEditSite.GetEditSite(parameter?.AssociatedVisual);

        protected static NationalInstruments.Composition.ICompositionHost HostOf(ICommandParameter parameter, DocumentEditSite site) =>
            parameter?.QueryService<NationalInstruments.Composition.ICompositionHost>().FirstOrDefault() ?? site?.Host;
    }

    /// How a command treats a selection of several items.
    public enum MultipleSelectionSupport
    {
        SingleOrNoSelection,
        SingleSelectionOnly,
        Block,
        SelectWhenItemOrAnyItemsInParentSelected
    }

    /// A shell command on the selection: handlers also get the selected view models.
    public partial class ShellSelectionRelayCommand : ShellRelayCommand
    {
        public new delegate void ExecuteHandler(ICommandParameter parameter, IEnumerable<IViewModel> selection, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site);

        public new delegate bool CanExecuteHandler(ICommandParameter parameter, IEnumerable<IViewModel> selection, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site);

        private readonly ExecuteHandler _execute;
        private readonly CanExecuteHandler _canExecute;

        public ShellSelectionRelayCommand()
        {
        }

        public ShellSelectionRelayCommand(ExecuteHandler execute)
            : this(execute, null)
        {
        }

        public ShellSelectionRelayCommand(ExecuteHandler execute, CanExecuteHandler canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public MultipleSelectionSupport MultipleSelectionBehavior { get; set; }

        public bool SupportsMultipleSelection { get; set; } = true;

        public override bool CanExecute(ICommandParameter parameter)
        {
            var site = SiteOf(parameter);
            var selection = SelectionOf(site);
            if (!SupportsMultipleSelection && selection.Count > 1)
            {
                return false;
            }

            return _canExecute == null || _canExecute(parameter, selection, HostOf(parameter, site), site);
        }

        public override void Execute(ICommandParameter parameter)
        {
            var site = SiteOf(parameter);
            _execute?.Invoke(parameter, SelectionOf(site), HostOf(parameter, site), site);
        }

        private static IList<IViewModel> SelectionOf(DocumentEditSite site) => site?.ActiveSelection?.ToList() ?? new List<IViewModel>();
    }

    #endregion

    #region Simple controls

    public partial class ShellButton : Button
    {
    }

    public partial class ShellCheckBox : CheckBox
    {
    }

    public partial class ShellComboBox : ComboBox
    {
    }

    public partial class ShellTextBox : TextBox
    {
    }

    public partial class ShellTextBlock : TextBlock
    {
    }

    public partial class ShellDataGrid : DataGrid
    {
    }

    public partial class ShellContentControl : ContentControl
    {
    }

    public partial class ShellTreeView : TreeView
    {
    }

    public partial class ShellTreeViewItem : TreeViewItem
    {
    }

    /// The shell's list view.
    public partial class ListView : System.Windows.Controls.ListView
    {
    }

    /// A text box that edits a number: the text shows Value, and typing a number sets Value.
    public partial class ShellNumericTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(ShellNumericTextBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ShellNumericTextBox)d).ShowValue()));

        public ShellNumericTextBox()
        {
            Text = Value.ToString(CultureInfo.CurrentCulture);
            TextChanged += (s, e) => ReadValue();
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// The allowed range (a Range of double; kept as given).
        public object Range { get; set; }

        private void ShowValue()
        {
            var text = Value.ToString(CultureInfo.CurrentCulture);
            if (Text != text)
            {
                Text = text;
            }
        }

        private void ReadValue()
        {
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) && !value.Equals(Value))
            {
                Value = value;
            }
        }
    }

    /// A dialog text box that edits a number of type T.
    public abstract partial class DialogNumericTextBox<T> : TextBox where T : struct, IConvertible
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(DialogNumericTextBox<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DialogNumericTextBox<T>)d).ShowValue()));

        protected DialogNumericTextBox()
        {
            Text = Convert.ToString(Value, CultureInfo.CurrentCulture);
            TextChanged += (s, e) => ReadValue();
        }

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void ShowValue()
        {
            var text = Convert.ToString(Value, CultureInfo.CurrentCulture);
            if (Text != text)
            {
                Text = text;
            }
        }

        private void ReadValue()
        {
            try
            {
                var value = (T)Convert.ChangeType(Text, typeof(T), CultureInfo.CurrentCulture);
                if (!value.Equals(Value))
                {
                    Value = value;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }
    }

    public partial class DialogNumericTextBoxInt32 : DialogNumericTextBox<int>
    {
    }

    public partial class DialogNumericTextBoxUInt16 : DialogNumericTextBox<ushort>
    {
    }

    public partial class DialogNumericTextBoxUInt64 : DialogNumericTextBox<ulong>
    {
    }

    public partial class DialogNumericTextBoxDouble : DialogNumericTextBox<double>
    {
    }

    /// Multiple selection of a shell tree view (attached properties).
    public static partial class ShellTreeViewMultiSelectionBehavior
    {
        public static readonly DependencyProperty IsMultiSelectionEnabledProperty =
            DependencyProperty.RegisterAttached("IsMultiSelectionEnabled", typeof(bool), typeof(ShellTreeViewMultiSelectionBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(ShellTreeViewMultiSelectionBehavior), new PropertyMetadata(null));

        public static void SetIsMultiSelectionEnabled(DependencyObject treeView, bool value) => treeView.SetValue(IsMultiSelectionEnabledProperty, value);

        public static IList GetSelectedItems(DependencyObject treeView) => (IList)treeView.GetValue(SelectedItemsProperty);

        public static void SetSelectedItems(DependencyObject treeView, IEnumerable items) =>
            treeView.SetValue(SelectedItemsProperty, items?.Cast<object>().ToList());
    }

    /// The kind of selection a wire edit uses.
    public enum EditSelectionMode
    {
        Element,
        Segment
    }

    #endregion

    #region Filtered tree views

    /// An item of a filtered tree view: what it shows, what it holds and its children.
    public partial interface IFilteredTreeViewDataItem<T>
    {
        T Content { get; }
        string DisplayContent { get; }
        IEnumerable<IFilteredTreeViewDataItem<T>> ChildItems { get; }
    }

    public partial class FilteredTreeViewDataItem<T> : IFilteredTreeViewDataItem<T>
    {
        private readonly List<FilteredTreeViewDataItem<T>> _childItems = new List<FilteredTreeViewDataItem<T>>();
        private readonly List<string> _searchContent = new List<string>();

        public FilteredTreeViewDataItem(string displayName, string groupNameForSearch, T content, bool isLeafDataItem)
        {
            DisplayContent = displayName;
            GroupName = groupNameForSearch;
            Content = content;
            IsLeafDataItem = isLeafDataItem;
            if (!string.IsNullOrEmpty(displayName))
            {
                _searchContent.Add(displayName);
            }
        }

        public T Content { get; }
        public string DisplayContent { get; }
        public string GroupName { get; }
        public bool IsLeafDataItem { get; }
        public PlatformImage Icon { get; set; }
        public bool IsSelectedByDefault { get; set; }
        public bool IsSelectionStateUnchangeable { get; set; }
        public FilteredTreeViewDataItem<T> Parent { get; private set; }

        /// The children, in the order of Comparer (insertion order when it is null).
        public List<FilteredTreeViewDataItem<T>> ChildItems => _childItems;

        IEnumerable<IFilteredTreeViewDataItem<T>> IFilteredTreeViewDataItem<T>.ChildItems => _childItems;

        /// Orders the children; by display name unless a derived item says otherwise.
        protected virtual IComparer<FilteredTreeViewDataItem<T>> Comparer =>
            Comparer<FilteredTreeViewDataItem<T>>.Create((a, b) => string.Compare(a.DisplayContent, b.DisplayContent, StringComparison.CurrentCultureIgnoreCase));

        public void AddChild(FilteredTreeViewDataItem<T> child)
        {
            if (child == null)
            {
                return;
            }

            child.Parent = this;
            _childItems.Add(child);
            var comparer = Comparer;
            if (comparer != null)
            {
                _childItems.Sort(comparer);
            }
        }

        public void AddSearchContent(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                _searchContent.Add(content);
            }
        }

        public override string ToString() => DisplayContent;
    }

    /// A tree with a search box; selection of leaves raises SelectionChanged.
    public partial class FilteredTreeView : Control
    {
        public enum FilteredTreeViewSelectionMode
        {
            Leaf,
            Single,
            Multiple
        }

        public enum FilteredTreeViewLayoutMode
        {
            MaintainTreeViewUI,
            SingleTreeLevel,
            TreeViewOnly
        }

        private readonly List<object> _selectedItems = new List<object>();

        public event SelectionChangedEventHandler SelectionChanged;

        public IEnumerable ItemsSource { get; set; }
        public HierarchicalDataTemplate TreeViewItemTemplate { get; set; }
        public string GroupHeaderTemplate { get; set; }
        public FilteredTreeViewSelectionMode SelectionMode { get; set; }
        public FilteredTreeViewLayoutMode LayoutMode { get; set; }
        public bool AllNodesExpandedAtStartup { get; set; }
        public bool DisplayInitiallySelectedItems { get; set; } = true;
        public bool ShowGoToTreeItem { get; set; } = true;

        public IEnumerable<object> SelectedItems => _selectedItems.ToList();

        /// <summary>
        /// There is no search box in this stub, so focus goes to the control itself and no text
        /// field gets the keyboard, unlike the NI control, whose method moves focus into its search
        /// box.
        /// </summary>
        public void FocusOnSearchBox() => Focus();

        /// Sets the selection (leaves only in Leaf mode) and raises SelectionChanged.
        public void Select(IEnumerable items)
        {
            var newItems = (items ?? Enumerable.Empty<object>()).Cast<object>()
                .Where(i => SelectionMode != FilteredTreeViewSelectionMode.Leaf || IsLeaf(i)).ToList();
            var removed = _selectedItems.Except(newItems).ToList();
            var added = newItems.Except(_selectedItems).ToList();
            _selectedItems.Clear();
            _selectedItems.AddRange(newItems);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
        }

        private static bool IsLeaf(object item)
        {
            var property = item?.GetType().GetProperty("IsLeafDataItem");
            return property == null || (bool)property.GetValue(item);
        }
    }

    /// A dialog that shows a filtered tree view.
    public partial class FilteredTreeViewDialog : Window
    {
        public FilteredTreeViewDialog()
        {
            FilteredTreeView = new FilteredTreeView();
            Content = FilteredTreeView;
            Width = 400;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public FilteredTreeView FilteredTreeView { get; }
    }

    /// View model of a filtered tree view dialog: gets the items, shows the dialog, updates the model with the selected leaves.
    public abstract partial class FilteredTreeViewDialogViewModel<T>
    {
        private List<T> _selectedLeafItems = new List<T>();

        protected FilteredTreeViewDialogViewModel(DocumentEditSite site)
        {
            Site = site;
        }

        public DocumentEditSite Site { get; }

        public virtual string DialogTitle => string.Empty;

        /// The leaves the user selected.
        public IEnumerable<T> SelectedLeafItems => _selectedLeafItems;

        protected abstract Task<IEnumerable<IFilteredTreeViewDataItem<T>>> GetDialogItemsAsync();

        protected virtual bool ShouldShowDialog() => true;

        protected virtual void Initialize(FilteredTreeViewDialog dialog)
        {
            dialog.Title = DialogTitle;
        }

        protected virtual IEnumerable<T> GetAllSelectedItems(IEnumerable<T> selectedLeafItems) => selectedLeafItems;

        protected virtual void UpdateModel()
        {
        }

        /// Shows the dialog; when the user accepts it, the model is updated with the selection. True when accepted.
        public async Task<bool> ShowDialogAndUpdateItemsInModelAsync()
        {
            if (!ShouldShowDialog())
            {
                return false;
            }

            var items = (await GetDialogItemsAsync() ?? Enumerable.Empty<IFilteredTreeViewDataItem<T>>()).ToList();
            var dialog = new FilteredTreeViewDialog();
            dialog.FilteredTreeView.ItemsSource = items;
            Initialize(dialog);
            dialog.FilteredTreeView.Select(Flatten(items).Where(i => (i as FilteredTreeViewDataItem<T>)?.IsSelectedByDefault == true).ToList());

            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            var leaves = dialog.FilteredTreeView.SelectedItems.OfType<IFilteredTreeViewDataItem<T>>().Select(i => i.Content);
            _selectedLeafItems = (GetAllSelectedItems(leaves.ToList()) ?? Enumerable.Empty<T>()).ToList();
            UpdateModel();
            return true;
        }

        private static IEnumerable<IFilteredTreeViewDataItem<T>> Flatten(IEnumerable<IFilteredTreeViewDataItem<T>> items) =>
            items.SelectMany(i => new[] { i }.Concat(Flatten(i.ChildItems ?? Enumerable.Empty<IFilteredTreeViewDataItem<T>>())));
    }

    #endregion

    #region Visual factories

    /// Makes the visual that shows a command and attaches the command to it.
    public partial class VisualFactory : ICommandVisualFactory
    {
        public bool CreateLabel { get; set; } = true;

        protected virtual PlatformVisual CreateVisual() => PlatformVisual.NullVisual;

        public virtual bool CanReuse(ICommandVisualFactory other) => other != null && other.GetType() == GetType();

        public virtual void Attach(ICommandEx command, PlatformVisual visual, ICommandAttachContext context)
        {
            var source = GetCommandSourceForVisual(visual);
            if (source is ButtonBase button)
            {
                button.Command = command;
            }
        }

        public virtual void Detach(PlatformVisual visual)
        {
            if (GetCommandSourceForVisual(visual) is ButtonBase button)
            {
                button.Command = null;
            }
        }

        /// The element of a visual that carries the command.
        public object GetCommandSourceForVisual(PlatformVisual visual) => visual?.Visual;
    }

    #endregion

    #region Node list view

    /// A terminal as a node list view shows it.
    public partial interface IListViewTerminalViewModel
    {
        string Name { get; }
        Brush TextBrush { get; }
        FontWeight TextFontWeight { get; }
        SMRect BoundsForListView { get; }
        SMPoint Hotspot { get; }
        IEnumerable<NineGridData> Glyphs { get; }
        IEnumerable<ICommandEx> SwitchCommands { get; }
    }

    /// Base view model of a terminal (a node's or a list view's).
    public partial class TerminalViewModel : ViewModelBase
    {
    }

    /// A node drawn as a header and a list of terminals (one row each), terminals on the left or the right.
    public partial class NodeListViewControl : Control
    {
        public enum MouseState
        {
            None,
            Hover,
            Pressed,
            Dragging
        }

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(NodeListViewControl), new PropertyMetadata(false));

        private static readonly Typeface _defaultTypeface = new Typeface("Verdana");

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        /// The node's model and view model.
        public Element Model { get; set; }
        public object ViewModel { get; set; }

        /// The terminals shown in the list.
        public IEnumerable<IListViewTerminalViewModel> Terminals { get; set; } = Enumerable.Empty<IListViewTerminalViewModel>();

        public ImageSource ImageSource { get; set; }
        public float BorderSize { get; set; } = 1;
        public PlatformBrush DividerBrush { get; set; }
        public new PlatformBrush BorderBrush { get; set; }
        public Brush BackgroundBrush { get; set; } = Brushes.White;
        public double HeaderHeight { get; set; } = 40;
        public double ImageWidth { get; set; }
        public bool HeaderTextVisible { get; set; } = true;
        public MouseState State { get; set; }
        public IListViewTerminalViewModel MouseClickTerminal { get; set; }
        public IListViewTerminalViewModel HighlightTerminal { get; set; }

        public Rect HeaderContentRect => new Rect(BorderSize, BorderSize, Math.Max(0, ActualWidth - 2 * BorderSize), Math.Max(0, HeaderHeight - 2 * BorderSize));

        #region Layout and rendering

        protected override Size MeasureOverride(Size constraint)
        {
            double width = MeasureHeaderWidth();
            double height = HeaderHeight;
            foreach (var terminal in Terminals)
            {
                width = Math.Max(width, MeasureTerminalWidth(terminal));
                height = Math.Max(height, terminal.BoundsForListView.Bottom);
            }

            return new Size(width + 2 * BorderSize, height + BorderSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            RenderBorderAndBackground(drawingContext);
            RenderTerminalsBackground(drawingContext);
            RenderHeader(drawingContext);
            foreach (var terminal in Terminals)
            {
                RenderTerminal(drawingContext, terminal);
            }

            if (HighlightTerminal != null)
            {
                var bounds = (SMRect)GetTerminalBounds(HighlightTerminal);
                DrawMouseOverGlyph(HighlightTerminal, false, drawingContext, ExpandHighlightRect(bounds));
            }
        }

        private void RenderTerminal(DrawingContext drawingContext, IListViewTerminalViewModel terminal)
        {
            Rect bounds = GetTerminalBounds(terminal);
            bool left = IsTerminalOnLeft(terminal);
            bounds = UpdateBoundsForArrowAndHighlighting(bounds, terminal);
            bounds = DrawTerminalGlyphsAndUpdateBounds(drawingContext, bounds, terminal, out _, out bool showText);
            if (showText)
            {
                DrawText(drawingContext, terminal.Name, bounds, _defaultTypeface.FontFamily, GetTerminalTextAlignment(left), terminal.TextBrush, terminal.TextFontWeight);
            }
        }

        protected virtual double MeasureHeaderWidth() => 0;

        protected virtual double MeasureTerminalWidth(IListViewTerminalViewModel terminal) =>
            CreateFormattedText(terminal.Name, _defaultTypeface.FontFamily, terminal.TextBrush).Width;

        protected virtual void RenderBorderAndBackground(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(BackgroundBrush, BorderBrush == null ? null : new Pen(BorderBrush.Brush, BorderSize), new Rect(RenderSize));
        }

        protected virtual void RenderTerminalsBackground(DrawingContext drawingContext)
        {
        }

        protected virtual void RenderHeader(DrawingContext drawingContext)
        {
            if (ImageSource != null)
            {
                drawingContext.DrawImage(ImageSource, HeaderContentRect);
            }
        }

        protected virtual Rect GetTerminalBounds(IListViewTerminalViewModel terminal) => terminal.BoundsForListView;

        protected virtual Rect UpdateBoundsForArrowAndHighlighting(Rect bounds, IListViewTerminalViewModel terminal) => bounds;

        protected virtual Rect DrawTerminalGlyphsAndUpdateBounds(DrawingContext drawingContext, Rect bounds, IListViewTerminalViewModel terminal, out bool addSpace, out bool showText)
        {
            addSpace = false;
            showText = bounds.Width > 0;
            return bounds;
        }

        protected virtual void DrawArrowGlyph(DrawingContext drawingContext, NineGridData arrowGlyph, IListViewTerminalViewModel terminal, Rect bounds, bool drawLeft)
        {
        }

        protected virtual void DrawMouseOverGlyph(IListViewTerminalViewModel highlightTerminal, bool invertColors, DrawingContext drawingContext, SMRect highlightRect)
        {
            RenderHighlightTerminal(drawingContext, highlightTerminal);
        }

        protected virtual SMRect ExpandHighlightRect(SMRect highlightRect) => highlightRect;

        protected virtual SMRect ExpandInvertedHighlightRect(SMRect invertRect) => invertRect;

        protected void RenderHighlightTerminal(DrawingContext drawingContext, IListViewTerminalViewModel terminal)
        {
            var highlight = new SolidColorBrush(Color.FromArgb(40, 0, 120, 215));
            drawingContext.DrawRectangle(highlight, null, GetTerminalBounds(terminal));
        }

        /// The glyph of the drop-down arrow (from the terminal's switch commands).
        protected NineGridData GetDropDownArrow(bool invertColors) => _dropDownArrow ?? (_dropDownArrow = new NineGridData());

        private NineGridData _dropDownArrow;

        protected void DrawText(DrawingContext drawingContext, string text, Rect bounds, FontFamily fontFamily, TextAlignment alignment, Brush brush, FontWeight fontWeight)
        {
            if (string.IsNullOrEmpty(text) || bounds.Width <= 0)
            {
                return;
            }

            var formattedText = CreateFormattedText(text, fontFamily, brush ?? Brushes.Black);
            formattedText.SetFontWeight(fontWeight);
            formattedText.MaxTextWidth = bounds.Width;
            formattedText.TextAlignment = alignment;
            drawingContext.DrawText(formattedText, new Point(bounds.Left, bounds.Top + Math.Max(0, (bounds.Height - formattedText.Height) / 2)));
        }

        protected FormattedText CreateFormattedText(string text, FontFamily fontFamily, Brush brush) =>
            new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 12, brush ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                Trimming = System.Windows.TextTrimming.CharacterEllipsis,
                MaxLineCount = 1
            };

        protected static TextAlignment GetTerminalTextAlignment(bool terminalIsOnLeft) => terminalIsOnLeft ? TextAlignment.Left : TextAlignment.Right;

        /// Scales a size to fit a constraint, keeping its aspect ratio.
        protected static Size SizeToConstraintMaintainAspectRatio(Size size, Size constraint)
        {
            if (size.Width <= 0 || size.Height <= 0)
            {
                return new Size(0, 0);
            }

            double scale = Math.Min(constraint.Width / size.Width, constraint.Height / size.Height);
            if (double.IsInfinity(scale) || double.IsNaN(scale))
            {
                scale = 1;
            }

            return new Size(size.Width * scale, size.Height * scale);
        }

        #endregion

        #region Terminals and mouse

        /// Whether the terminal sits on the left side of the node (its hotspot is in the left half).
        public bool IsTerminalOnLeft(IListViewTerminalViewModel terminal) => terminal.Hotspot.X <= ActualWidth / 2;

        /// The terminal under a position (null if none).
        public IListViewTerminalViewModel HitTestTerminal(UIPosition position)
        {
            var point = position.GetPosition(this);
            return Terminals.FirstOrDefault(t => GetTerminalBounds(t).Contains(new Point(point.X, point.Y)));
        }

        /// Whether a drag may start at the position of the terminal.
        public virtual bool IsInDragArea(IListViewTerminalViewModel terminal, UIPosition position) => terminal != null;

        /// Handles a left click; true when handled (a click on a terminal with switch commands opens its popup).
        protected virtual bool ProcessMouseLeftButtonDown(UIPosition position)
        {
            var terminal = HitTestTerminal(position);
            MouseClickTerminal = terminal;
            State = terminal == null ? MouseState.None : MouseState.Pressed;
            var commands = terminal?.SwitchCommands?.ToList();
            if (commands != null && commands.Count > 0)
            {
                CreatePopupForCommands(commands);
                return true;
            }

            return terminal != null;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = ProcessMouseLeftButtonDown(new UIPosition(this, e));
        }

        protected virtual void CreatePopupForCommands(IEnumerable<ICommandEx> commands)
        {
        }

        protected virtual string GetNodeToolTip() => string.Empty;

        #endregion
    }

    #endregion
}

namespace NationalInstruments.Controls.Shell.Layout
{
    /// Lays out a group of command visuals in columns.
    public partial class NColumnLayoutFactory : ICommandVisualFactory
    {
        public IEnumerable<ColumnDefinition> ColumnDefinitions { get; set; } = Enumerable.Empty<ColumnDefinition>();
    }
}

namespace NationalInstruments.Controls.Shell.Diagram
{
    // The namespace the plug-in aliases (using Diagram = NationalInstruments.Controls.Shell.Diagram); it names no type of its own.
    internal static partial class DiagramNamespace
    {
    }
}
