/*
 * Modal warning window showing the localized DifferentSysDef text. Its IsChecked property starts
 * false, binds two-way by default, and is returned by ShowMessageBox once the window closes.
 */
using NationalInstruments.Core;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Shell
{
    public partial class VeriStandWarningBox : BaseWindow
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(VeriStandWarningBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } } 
        public VeriStandWarningBox(Window owner)
        {
            IsChecked = false;
            if (owner != null)
            {
                Owner = owner;
            }
            else
            {
                // Without an explicit owner the first active application window is used, and if
                // none is active the owner stays null.
                var activeWindow = System.Windows.Application.Current.Windows.Cast<Window>().FirstOrDefault(x => x.IsActive);
                Owner = activeWindow;
            }
            // Must run before _text is used, since it builds the elements declared in the markup.
            InitializeComponent();
            _text.Text = LocalizedStrings.DifferentSysDef;
        }
        public bool ShowMessageBox()
        {
            // Blocks until the window closes, for example through OnOk, so the returned IsChecked
            // is its value at close.
            ShowModal(Owner);
            return IsChecked;
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
