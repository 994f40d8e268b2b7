using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Themes
{
    /// <summary>
    /// Interaction logic for VeriStandLauncherResourceDictionary.xaml
    /// </summary>
    public partial class VeriStandLauncherResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandLauncherResourceDictionary"/> class.
        /// </summary>
        public VeriStandLauncherResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
