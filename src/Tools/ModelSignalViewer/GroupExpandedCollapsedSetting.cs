using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Element stored in project.lvversion that holds user settings for group expansion
    /// </summary>
    public class GroupExpandedCollapsedSetting : UserSetting
    {
        /// <summary>
        /// Shared by the parser factory attribute and XmlElementName, so saved elements are read
        /// back as this type. Changing it breaks loading of existing settings.
        /// </summary>
        private const string ElementName = "GroupExpandedCollapsedSetting";

        /// <summary>
        /// The PropertySymbol identifier for <see cref="GroupLabel"/>.
        /// </summary>
        public static readonly PropertySymbol GroupLabelPropertySymbol = Element.ExposeStaticProperty<GroupExpandedCollapsedSetting>(nameof(GroupLabel),
            obj => obj.GroupLabel,
            (obj, value) => obj.GroupLabel = (string)value,
            NationalInstruments.SourceModel.Persistence.PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// Starts at the same default that is registered with GroupLabelPropertySymbol.
        /// </summary>
        private string _groupLabel = string.Empty;
        /// <summary>
        /// Name of the group (hardcoded)
        /// </summary>
        public string GroupLabel
        {
            get { return _groupLabel; }
            set
            {
                // Only a real change is enlisted, so assigning the same label records nothing in
                // the transaction.
                if (_groupLabel != value)
                {
                    _groupLabel = value;
                    TransactionRecruiter.EnlistPropertyChanged(this);
                }
            }
        }

        /// <summary>
        /// The PropertySymbol identifier for <see cref="IsExpanded"/>.
        /// </summary>
        public static readonly PropertySymbol IsExpandedPropertySymbol = Element.ExposeStaticProperty<GroupExpandedCollapsedSetting>(nameof(IsExpanded),
            obj => obj.IsExpanded,
            (obj, value) => obj.IsExpanded = (bool)value,
            NationalInstruments.SourceModel.Persistence.PropertySerializers.BooleanSerializer,
            true);

        /// <summary>
        /// Starts at true to match the default registered with IsExpandedPropertySymbol, so a group
        /// with no stored setting shows expanded.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// Flag to hold user settings for group expansion
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Only a real change is enlisted, so reassigning the current state leaves the
                // transaction untouched.
                if (_isExpanded != value)
                {
                    _isExpanded = value; 
                    TransactionRecruiter.EnlistPropertyChanged(this);
                }
            }
        }

        /// <summary>
        /// XML parser factory method for <see cref="GroupExpandedCollapsedSetting" />
        /// </summary>
        /// <param name="info">Element create info.</param>
        [XmlParserFactoryMethod(ElementName, NamespaceString.VeriStandNamespaceUri)]
        public static Element CreateGroupExpandedCollapsedSetting(IElementCreateInfo info)
        {
            GroupExpandedCollapsedSetting setting = new GroupExpandedCollapsedSetting();
            setting.Initialize(info);
            return setting;
        }

        /// <summary>
        /// <see cref="Element.XmlElementName" />
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, NamespaceString.VeriStandNamespaceUri);
    }
}
