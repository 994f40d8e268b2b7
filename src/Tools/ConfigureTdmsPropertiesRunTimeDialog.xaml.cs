/*
 * Shows a dialog over a caller-owned collection of wrapped TDMS properties. OK sets DialogResult
 * to true and closes. Cancel closes without setting DialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Interaction logic for ConfigureTdmsPropertiesRunTimeDialog.xaml
    /// </summary>
    public partial class ConfigureTdmsPropertiesRunTimeDialog : BaseWindow
    {
        public ObservableCollection<WrappedTdmsProperty> Properties { get; }
        public ConfigureTdmsPropertiesRunTimeDialog(ObservableCollection<WrappedTdmsProperty> properties)
        {
            // Properties is assigned before InitializeComponent, so the collection exists when the
            // XAML is loaded.
            Properties = properties;
            InitializeComponent();
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancelButtonClicked(Object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
