using System.Windows;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Interaction logic for CustomCellTemplateProvider.xaml
    /// </summary>
    public partial class CustomCellTemplateProvider : ResourceDictionary, ISctCellTemplateProvider
    {
        /// <summary>
        /// Resource key for the <see cref="ChannelDataBundle"/> datatemplate.
        /// </summary>
        public static readonly string ChannelDataBundleTemplateKey = "ChannelDataBundleTemplate";

        /// <summary>
        /// Reesource key for the <see cref="AlarmDataBundle"/> dataTemplate.
        /// </summary>
        public static readonly string AlarmLimitTemplateKey = "AlarmLimitTemplate";

        /// <summary>
        /// Reesource key for the <see cref="TypedValueControl"/> dataTemplate.
        /// </summary>
        public static readonly string TypedValueTemplateKey = "TypedValueTemplate";

        /// <summary>
        /// Reesource key for the <see cref="Alarms.AlarmImage"/> dataTemplate.
        /// </summary>
        public static readonly string AlarmImageTemplateKey = "AlarmImageTemplate";

        /// <summary>
        /// Headers and any column not matched below are delegated to this default provider.
        /// </summary>
        private readonly DefaultCellTemplateProvider _defaultCellTemplateProvider = new DefaultCellTemplateProvider();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCellTemplateProvider"/> class.
        /// </summary>
        public CustomCellTemplateProvider()
        {
            // Loads the XAML resources. The static keys above must match the keys defined in that
            // file, or the lookups below return null.
            InitializeComponent();
        }
        #region ISctCellTemplateProvider

        /// <summary>
        /// Gets the header data template.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        /// The data template for the specific column.
        /// </returns>
        public DataTemplate GetHeaderTemplate(IDataColumn column)
        {
            return _defaultCellTemplateProvider.GetHeaderTemplate(column);
        }

        /// <summary>
        /// Gets the cell data template.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        /// The data template for the specific column.
        /// </returns>
        public DataTemplate GetCellTemplate(IDataColumn column)
        {
            // First match wins, so the order of these checks matters. The type checks use exact
            // equality, so columns of derived types do not match.
            if (column.Type == typeof (INotifyingTypedValueProvider))
            {
                // The cast throws if the resource under this key is not a DataTemplate.
                return (DataTemplate)this[TypedValueTemplateKey];
            }

            if (column.Type == typeof (ChannelDataBundle))
            {
                return (DataTemplate)this[ChannelDataBundleTemplateKey];
            }

            // The alarm limit columns are matched by reference to the two static AlarmModel
            // columns. Other columns of the same type go to the default provider.
            if (column == AlarmModel.HighLimitColumn || column == AlarmModel.LowLimitColumn)
            {
                return (DataTemplate) this[AlarmLimitTemplateKey];
            }

            if (column.Type == typeof(LiveAlarmStatus))
            {
                return (DataTemplate)this[AlarmImageTemplateKey];
            }

            return _defaultCellTemplateProvider.GetCellTemplate(column);
        }
        #endregion
    }
}
