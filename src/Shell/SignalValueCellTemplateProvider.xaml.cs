using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Interaction logic for SignalValueCellTemplateProvider.xaml
    /// </summary>
    public partial class SignalValueCellTemplateProvider : ResourceDictionary, ISctCellTemplateProvider
    {
        /// <summary>
        /// Creates a new instance of <see cref="SignalValueCellTemplateProvider" />
        /// </summary>
        public SignalValueCellTemplateProvider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A key used to look up the cell template for signal values in XAML.
        /// </summary>
        public static readonly string SignalValueCellTemplateProviderKey = "SignalValueCellTemplateProviderKey";

        private readonly DefaultCellTemplateProvider _defaultCellTemplateProvider = new DefaultCellTemplateProvider();

        /// <inheritdoc />
        public DataTemplate GetHeaderTemplate(IDataColumn column)
        {
            return _defaultCellTemplateProvider.GetHeaderTemplate(column);
        }

        /// <inheritdoc />
        /// <remarks>We customize the cell template only for columns of type double.</remarks>
        public DataTemplate GetCellTemplate(IDataColumn column)
        {
            // Only an exact double column type matches; nullable double, float and other types
            // fall back to the default provider.
            if (column.Type == typeof(double))
            {
                // The template is looked up by key in this dictionary's own XAML, which
                // InitializeComponent loads, so the key string must match the x:Key there.
                return (DataTemplate)this[SignalValueCellTemplateProviderKey];
            }

            return _defaultCellTemplateProvider.GetCellTemplate(column);
        }
    }
}
