using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Interaction logic for SharedDataGridStyleDictionary.xaml
    /// </summary>
    public partial class SharedDataGridStyleDictionary
    {
    }
}
