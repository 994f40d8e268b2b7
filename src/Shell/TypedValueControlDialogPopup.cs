using System;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;
using System.Windows;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Popup dialog for editing a TypedValueControl
    /// Overrides the default type inspector editors for System.Object
    /// </summary>
    public class TypedValueControlDialogPopup : DialogPopup
    {
        private NationalInstruments.Composition.ICompositionHost _host;
        private TypedValueControl _valueTextBox;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host">Host to allow composition of the dialog popup control contents.</param>
        /// <param name="table">Table the cell to edit in.</param>
        /// <param name="cell">Cell to edit by popup dialog.</param>
        public TypedValueControlDialogPopup(NationalInstruments.Composition.ICompositionHost host, IScalableConfigurationTable table, ICell cell) : base(table, cell)
        {
            this._host = host;
        }

        /// <summary>
        /// Is a given cell of a type that can be edited with a TypedValueEditor?
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static bool IsEditorFor(ICell cell)
        {
            var column = GetColumnIfEditable(cell);

            // Exact type match only: a column typed as a class or derived interface implementing
            // INotifyingTypedValueProvider is not matched.
            return column.Type == typeof(INotifyingTypedValueProvider);
        }

        /// <summary>
        /// Create the contents of the dialog popup
        /// </summary>
        /// <returns></returns>
        protected override FrameworkElement CreateDialogContents()
        {
            // Kept in a field so WriteValueToContents and ReadValueFromContents work on the same
            // control. Both require this method to have run first.
            _valueTextBox = new TypedValueControl
            {
                TemplateSelector = new ChannelTemplateSelector(),
                Host = _host,                
                Padding = new Thickness(2, 0, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            return _valueTextBox;
        }

        /// <summary>
        /// Write in a value from the cell to the popup dialog box
        /// </summary>
        /// <param name="cellValue"></param>
        protected override void WriteValueToContents(object cellValue)
        {            
            // Reads Cell.Value rather than the cellValue argument. The cast throws if the cell
            // does not hold an INotifyingTypedValueProvider.
            var typedValue = new BasicValueTypeViewModel(((INotifyingTypedValueProvider)Cell.Value));
            // DataContext and TypedValue are set to the same wrapper instance.
            _valueTextBox.DataContext = typedValue;
            _valueTextBox.TypedValue = typedValue;
        }

        /// <summary>
        /// Read the edited cell value from the popup dialog box
        /// </summary>
        /// <returns></returns>
        protected override object ReadValueFromContents()
        {
            // Returns whatever the control's TypedValue holds at read time, not the provider
            // originally taken from the cell.
            return _valueTextBox.TypedValue;
        }
    }
}
