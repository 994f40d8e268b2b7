using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Displays a popup editor for the <see cref="AlarmLimitTextBox"/> control
    /// </summary>
    public class AlarmLimitTextBoxDialogPopup : DialogPopup
    {
        private ICompositionHost _host;
        private AlarmLimitTextBox _alarmTextBox;

        /// <summary>
        /// Initializes a new instance of <see cref="AlarmLimitTextBoxDialogPopup"/>.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="table">The owning table</param>
        /// <param name="cell">The cell hosting the popup</param>
        public AlarmLimitTextBoxDialogPopup(ICompositionHost host, IScalableConfigurationTable table, ICell cell)
            : base(table, cell)
        {
            _host = host;
        }

        /// <summary>
        /// Determines if the given cell has an editor appropriate for this popup type
        /// </summary>
        /// <param name="cell">The cell to check</param>
        /// <returns>True if an editor is available for this cell's type</returns>
        public static bool IsEditorFor(ICell cell)
        {
            // Matches only columns whose declared type is exactly AlarmDataBundle. Derived types
            // fall through to the next popup check in CustomDataViewerBehavior.
            return GetColumnIfEditable(cell).Type == typeof(AlarmDataBundle);
        }

        /// <summary>
        /// Creates the typed value control for getting a value from the user
        /// </summary>
        /// <returns>A <see cref="AlarmLimitTextBox"/> for binding to a grid cell</returns>
        protected override FrameworkElement CreateDialogContents()
        {
            // _alarmTextBox is only assigned here, so the base class must call this before
            // WriteValueToContents or ReadValueFromContents. The host is handed in because this
            // control is built outside the DataViewer visual tree.
            _alarmTextBox = new AlarmLimitTextBox{ FullDisplayMode = true, IsReadOnly = false, Host = _host};
            return _alarmTextBox;
        }

        /// <summary>
        /// Writes the value to the dialog contents.
        /// </summary>
        /// <param name="cellValue">The value to write.</param>
        protected override void WriteValueToContents(object cellValue)
        {
            // The editor gets a new bundle built from the cell value, not the cell's own instance,
            // so edits go to a separate object until read back.
            _alarmTextBox.ValueBundle = new AlarmDataBundle((AlarmDataBundle)cellValue);
        }

        /// <summary>
        /// Reads the value from the dialog cotnents.
        /// </summary>
        /// <returns>The value read from the contents.</returns>
        protected override object ReadValueFromContents()
        {
            // Returns the bundle the text box currently holds, including any edits.
            return _alarmTextBox.ValueBundle;
        }
    }
}
