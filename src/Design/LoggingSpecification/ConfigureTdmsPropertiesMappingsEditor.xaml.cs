/*
 * Shows a modal dialog for editing the TDMS properties a log file gets, listed in a grid. New
 * properties come from the embedded popup, whose callback is wired to the view model's
 * AddProperties. Deleting removes the grid's selected properties from the view model's collection.
 * OK closes the dialog with a true result, and Cancel closes it with the result unset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using static NationalInstruments.ContextualHelp.InfoTipProvider;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Interaction logic for ConfigureTdmsPropertiesMappingsEditor.xaml
    /// </summary>
    public partial class ConfigureTdmsPropertiesEditor
    {
        /// <summary>
        /// Kept so that the delete handler can reach the property collection.
        /// </summary>
        private readonly LoggingConfigurationViewModel _viewModel;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureTdmsPropertiesEditor"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ConfigureTdmsPropertiesEditor(LoggingConfigurationViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
            // Lets the type column offer every data type value.
            PropertiesTypeColumn.ItemsSource = Enum.GetValues(typeof(TdmsPropertyDataType));
            // This must happen before the popup's OK button can be pressed, because the popup
            // calls this callback to add each confirmed property.
            PropertyCreationPopup.SetAddPropertiesCallback(viewModel.AddProperties);
            SetupInfoTipForDialogElement(TdmsPropertiesGrid, "Log File Properties", "NI.LoggingCommands:LogFilePropertiesCommand");
        }

        private void DeletePropertiesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The selected items are copied first because removing from the collection can change
            // the grid's selection while it is being enumerated. Items that are not properties are
            // skipped.
            var selectedMappings = new List<WrappedTdmsProperty>();
            foreach (var selectedItem in TdmsPropertiesGrid.SelectedItems)
            {
                var selectedProperty = selectedItem as WrappedTdmsProperty;
                if (selectedProperty != null)
                {
                    selectedMappings.Add(selectedProperty);
                }
            }
            foreach (var mapping in selectedMappings)
            {
                _viewModel.TdmsProperties.Remove(mapping);
            }
        }

        private void AddPropertyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the popup and clears any error highlight it still shows.
            PropertyCreationPopup.ShowPopup();
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
