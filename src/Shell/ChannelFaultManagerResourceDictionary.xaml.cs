/*
 * Code-behind for event handlers that the resource dictionary's XAML wires up. The two preview
 * mouse-down handlers finish an in-progress numeric edit before a click lands. The selection
 * handler passes the channel in the newly selected row to the view model of the enclosing
 * ChannelFaultManagerControl.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Interaction logic for ChannelFaultManagerResourceDictionary.xaml
    /// </summary>
    public partial class ChannelFaultManagerResourceDictionary : ResourceDictionary
    {
        public ChannelFaultManagerResourceDictionary()
        {
            InitializeComponent();
        }

        private void ApplyChangesOnPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Runs before the click reaches its target, so an open numeric editor is closed before
            // the apply action runs.
            CommitPendingChanges(sender);
        }

        private void UndoPendingChangesOnPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Uses the same commit step as the apply handler, so the focused numeric editor is
            // closed before the undo action runs.
            CommitPendingChanges(sender);
        }

        private static void CommitPendingChanges(object sender)
        {
            // Acts only when the focused element is a TextBox inside both a NumericTextBoxDouble
            // and a ChannelFaultManagerControl; any other focus leaves everything unchanged.
            var textbox = Keyboard.FocusedElement as TextBox;
            if (textbox == null)
            {
                return;
            }
            var itemBrowser = textbox.FindAncestorOfType<ChannelFaultManagerControl>();
            var numericTextBox = textbox.FindAncestorOfType<NumericTextBoxDouble>();
            if (itemBrowser == null || numericTextBox == null)
            {
                return;
            }
            // Focus is cleared before the editor is collapsed, so the text box loses focus while
            // it is still visible.
            Keyboard.ClearFocus();
            numericTextBox.Visibility = Visibility.Collapsed;
        }

        private void DataViewer_OnSelectedCellsChanged(object sender, NationalInstruments.Controls.SelectedCellsChangedEventArgs e)
        {
            // Only the first added row is used; if nothing was added or the row has another type,
            // the handler returns.
            var selectedRow = e.AddedRows.FirstOrDefault() as SctRowViewModel<IRowContent>;
            if (selectedRow == null)
            {
                return;
            }
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
            var browser = element.FindAncestorOfType<ChannelFaultManagerControl>();
            var viewModel = browser.ViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Rows whose content is not a ChannelDataModel do not change the selected channel.
            var channelDataModel = selectedRow.RowContent as ChannelDataModel;
            if (channelDataModel != null)
            {
                viewModel.SelectChannel(channelDataModel);
            }
        }
    }
}
