using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.DataTypes.Deployment;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Type which stores the ChannelUserSettings
    /// </summary>
    public class ChannelUserSetting : UserSetting, IChannelModel
    {
        /// <summary>
        /// This name and the VeriStand namespace must match in both the factory attribute and
        /// XmlElementName, or saved settings will not be read back as ChannelUserSetting.
        /// </summary>
        private const string ElementName = "ChannelUserSetting";
        private string _channelPath;

        /// <summary>
        /// Gets a factory method for retrieving a new instance of ChannelUserSetting
        /// </summary>
        [XmlParserFactoryMethodAttribute(ElementName, "http://www.ni.com/VeriStand")]
        public static Element CreateChannelUserSetting(IElementCreateInfo info)
        {
            // Called by the XML parser for each ChannelUserSetting element it reads.
            ChannelUserSetting pane = new ChannelUserSetting();
            pane.Initialize(info);
            return pane;
        }

        /// <summary>
        /// Gets the user setting's XML element type
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        /// <summary>
        /// Creates an instance of the ChannelUserSetting class.
        /// </summary>
        public ChannelUserSetting()
        {
        }

        /// <summary>
        /// Property symbol for the channel path
        /// </summary>
        public static readonly NationalInstruments.DynamicProperties.PropertySymbol ChannelPathPropertySymbol = Element.ExposeStaticProperty<ChannelUserSetting>("ChannelPath", obj => obj.ChannelPath, (obj, value) => obj.ChannelPath = (string)value, PropertySerializers.StringSerializer, string.Empty);
        /// <summary>
        /// Gets or sets the channel path
        /// </summary>
        public string ChannelPath
        {
            get
            {
                return _channelPath;
            }
            set
            {
                // Assigning an equal path enlists nothing, so repeated sets add no
                // property-changed entry to the transaction.
                if (_channelPath != value)
                {
                    _channelPath = value;
                    // This name must match the "ChannelPath" name exposed by
                    // ChannelPathPropertySymbol.
                    TransactionRecruiter.EnlistPropertyChanged(this, "ChannelPath");
                }
            }
        }
    }
}
