using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel
{
    #region SerializableChannelModel for persistence
    public class SerializableChannelModel : UIModel, IChannelModel
    {
        #region Xml Names
        /// <summary>
        /// The persisted element is named "LogChannelModel", not after the class. The parser
        /// factory is keyed on this name, so changing it stops existing files from loading.
        /// </summary>
        private const string ElementName = "LogChannelModel";

        /// <summary>
        /// The name for the property representing the group name for the channel
        /// </summary>
        public const string GroupNameName = "Group";

        /// <summary>
        /// The name for the property representing the indexed name for the channel
        /// </summary>
        public const string ChannelNameName = "ChannelName";

        /// <summary>
        /// The name for the property representing the channel's system definition path
        /// </summary>
        public const string ChannelPathName = "ChannelPath";

        /// <summary>
        /// The symbol for Group name
        /// </summary>
        public static readonly PropertySymbol GroupSymbol = ExposePropertySymbol<SerializableChannelModel>(GroupNameName, string.Empty);

        /// <summary>
        /// The symbol for channel name
        /// </summary>
        public static readonly PropertySymbol ChannelNameSymbol = ExposePropertySymbol<SerializableChannelModel>(ChannelNameName, string.Empty);

        /// <summary>
        /// The symbol for channel path
        /// </summary>
        public static readonly PropertySymbol ChannelPathSymbol = ExposePropertySymbol<SerializableChannelModel>(ChannelPathName, string.Empty);

        #endregion

        #region Factory

        /// <summary>
        /// Registered under the definition schema. The element must be written in that namespace to
        /// be parsed back.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSourceModelConstants.VeriStandDefinitionSchema)]
        public static Element CreateSerializableChannelModel(IElementCreateInfo info)
        {
            var item = new SerializableChannelModel();
            item.Initialize(info);
            return item;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The xml name for the element of the serialized file
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, VeriStandSourceModelConstants.VeriStandDefinitionSchema);

        /// <inheritdoc />
        public override System.Type GetPropertyType(PropertySymbol identifier)
        {
            // The case labels must match the names given to ExposePropertySymbol. A property left
            // out returns null here.
            switch (identifier.Name)
            {
                case GroupNameName:
                    return typeof(string);
                case ChannelNameName:
                    return typeof(string);
                case ChannelPathName:
                    return typeof(string);
                default:
                    return null;
            }
        }

        /// <inheritdoc />
        public override object DefaultValue(PropertySymbol identifier)
        {
            // Keep these in step with the defaults passed to ExposePropertySymbol, so an unset
            // property reads as an empty string either way.
            switch (identifier.Name)
            {
                case GroupNameName:
                    return string.Empty;
                case ChannelNameName:
                    return string.Empty;
                case ChannelPathName:
                    return string.Empty;
                default:
                    return base.DefaultValue(identifier);
            }
        }
        #endregion

        #region Serializable properties
        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        /// <value>The group name.</value>
        public string GroupName
        {
            get
            {
                // Returns the default, an empty string, when no immediate value is set.
                return ImmediateValueOrDefault<string>(GroupSymbol);
            }

            set
            {
                // Replaces any existing immediate value rather than adding a second one.
                SetOrReplaceImmediateValue(GroupSymbol, value);
            }
        }
        /// <summary>
        /// Gets or sets the channel name.
        /// </summary>
        /// <value>The channel name.</value>
        public string ChannelName
        {
            get
            {
                return ImmediateValueOrDefault<string>(ChannelNameSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ChannelNameSymbol, value);
            }
        }

        /// <summary>
        /// Gets or sets the path of the channel in the system dfn file
        /// </summary>
        public string ChannelPath
        {
            get
            {
                return ImmediateValueOrDefault<string>(ChannelPathSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ChannelPathSymbol, value);
            }
        }
        #endregion
    }
    #endregion
}
