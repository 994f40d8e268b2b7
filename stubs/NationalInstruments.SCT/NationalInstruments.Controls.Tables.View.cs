// Stand-in for NI's Scalable Configuration Table (namespace NationalInstruments.Controls.Tables.View): written from the plug-in's callers; not NI code.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.Controls.Tables.View
{
    /// A cell of a table: one column of one row.
    public partial interface ICell
    {
        IDataColumn Column { get; }
        bool IsEditable { get; }
        object Value { get; set; }
        Rect Bounds { get; }
    }

    /// A popup editor opened on a cell.
    public partial interface ICellPopup
    {
        void Edit();
        void Cancel();
    }

    /// A table control.
    public partial interface IScalableConfigurationTable
    {
    }

    /// Supplies the templates of column headers and cells.
    public partial interface ISctCellTemplateProvider
    {
        DataTemplate GetHeaderTemplate(IDataColumn column);
        DataTemplate GetCellTemplate(IDataColumn column);
    }

    /// The table control: a data viewer bound (through its DataContext) to a table view model.
    public partial class ScalableConfigurationTable : DataViewer, IScalableConfigurationTable
    {
    }

    /// A cell popup that shows an editor with OK and Cancel buttons; OK writes the edited value into the cell.
    public abstract partial class DialogPopup : CellPopup
    {
        protected DialogPopup(IScalableConfigurationTable table, ICell cell)
            : base(table, cell)
        {
        }

        protected abstract FrameworkElement CreateDialogContents();

        protected abstract object ReadValueFromContents();

        protected abstract void WriteValueToContents(object cellValue);

        public override void Edit()
        {
            var contents = CreateDialogContents();
            WriteValueToContents(Cell?.Value);

            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 60, Margin = new Thickness(0, 0, 4, 0) };
            ok.Click += (s, e) =>
            {
                Cell.Value = ReadValueFromContents();
                IsOpen = false;
            };
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 60 };
            cancel.Click += (s, e) => Cancel();

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(contents);
            panel.Children.Add(buttons);
            Child = new Border { Child = panel, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.SystemColors.WindowBrush };

            IsOpen = true;
            SetPositionOverCell(0);
        }
    }

    /// The view model of a layout control (a panel control that contains other controls).
    public partial class LayoutControlViewModel : NationalInstruments.SourceModel.ViewElementViewModel
    {
        public LayoutControlViewModel(NationalInstruments.SourceModel.Element model)
            : base(model)
        {
        }
    }

    /// Customizes a data viewer: cell templates and cell popups.
    public partial class SctDataViewerBehavior : DependencyObject
    {
        private static readonly ISctCellTemplateProvider _defaultTemplates = new DefaultCellTemplateProvider();

        /// The data viewer this behavior is attached to.
        public DataViewer DataViewer { get; internal set; }

        protected virtual bool ExtendLastColumnToEdge => false;

        public virtual ISctCellTemplateProvider CellTemplateProvider => _defaultTemplates;

        /// The popup that edits the cell, or null if the cell is edited in place.
        public virtual ICellPopup CreateCellPopup(IScalableConfigurationTable table, ICell cell) => null;

        public virtual bool CellHasPopup(ICell cell) => false;
    }

    /// Plain templates: the column name as header, the cell value as text.
    public partial class DefaultCellTemplateProvider : ISctCellTemplateProvider
    {
        public DataTemplate GetHeaderTemplate(IDataColumn column)
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(TextBlock.TextProperty, column?.ToString() ?? string.Empty);
            return new DataTemplate { VisualTree = text };
        }

        public DataTemplate GetCellTemplate(IDataColumn column)
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            var name = column is DataColumn dataColumn && dataColumn.Name != null ? dataColumn.Name.LocalName : null;
            text.SetBinding(TextBlock.TextProperty, name == null ? new Binding() : new Binding(name) { Mode = BindingMode.OneWay });
            return new DataTemplate { VisualTree = text };
        }
    }

    public static partial class BehaviorHelpers
    {
        /// Makes a data viewer re-read its rows and re-measure its columns.
        public static void ResetDataViewer(DataViewer dataViewer)
        {
            if (dataViewer == null)
            {
                return;
            }
            dataViewer.Refresh();
        }
    }
}
