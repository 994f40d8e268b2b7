/*
 * Hosts one replaceable UI element inside this grid. Setting Content takes the previous element
 * out of the grid's children, then adds the new one and places it in row 1, column 1. Assigning
 * null only clears the slot.
 */
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Interaction logic for LoggingConfigurationGrid.xaml
    /// </summary>
    public partial class LoggingConfigurationGrid : Grid
    {
        UIElement _content;
        ///<summary>
        ///Constructor
        ///</summary>
        public LoggingConfigurationGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The content hosted in the item
        /// </summary>
        public UIElement Content 
        {
            get
            {
                return _content;
            }
            set
            {
                if (_content != null)
                {
                    // Removing the old element first keeps at most one hosted child in the grid.
                    this.Children.Remove(_content);
                }

                _content = value;

                if (_content != null)
                {
                    this.Children.Add(_content);
                    // Grid rows and columns are zero-based, so the content lands in the second row
                    // and second column.
                    Grid.SetRow(_content, 1);
                    Grid.SetColumn(_content, 1);
                }
            }
        } 

    }
}
