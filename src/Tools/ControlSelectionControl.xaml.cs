/*
 * Shows a popup list of palette controls bound to a palette view model. Releasing the mouse on a
 * list item stores that item's name as the selected control type and starts a drop operation; the
 * popup then closes whether or not an item was taken.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Interaction logic for ControlSelectionControl.xaml
    /// </summary>
    public partial class ControlSelectionControl : Popup
    {
        private readonly SystemDefinitionPaletteControlViewModel _viewModel;

        public ControlSelectionControl(SystemDefinitionPaletteControlViewModel viewModel)
        {           
            InitializeComponent();
            NationalInstruments.Core.DataContext.SetDataContext(this, viewModel);
            _viewModel = viewModel;
        }

        private void ControlSelectionListBox_OnMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The direct cast means this handler must only be attached to ListBoxItem elements,
            // since any other sender throws.
            var listBoxItem = (ListBoxItem)sender;
                        
            var item = listBoxItem.Content as IPaletteItemViewModel;
            if (item != null)
            {
                _viewModel.SelectedControlType = item.Name;

                _viewModel.StartDropOperationWithCurrentControls();
            }

            // Closes even when the item's content is not a palette item.
            IsOpen = false;
        }

        public void Open(FrameworkElement targetElement, PlacementMode mode)
        {
            Placement = mode;
            PlacementTarget = targetElement;
            IsOpen = true;
        }
    }
}
