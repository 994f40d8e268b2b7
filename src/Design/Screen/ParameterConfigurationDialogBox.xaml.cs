using NationalInstruments.Core;
using System.Windows;
using System.Windows.Controls;

using ComponentResourceLoader = NationalInstruments.Restricted.ComponentResourceLoader;
namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class to interact with the code behind of the parameter configuration dialog XAML for changing the parameters of a sequence task control.
    /// </summary>
    public partial class ParameterConfigurationDialogBox : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterConfigurationDialogBox"/> class.
        /// </summary>
        public ParameterConfigurationDialogBox()
        {
            InitializeComponent();
        }
    }
}
