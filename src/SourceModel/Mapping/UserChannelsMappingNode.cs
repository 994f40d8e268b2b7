using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// UserChannelsMappingNode
    /// </summary>
    public class UserChannelsMappingNode : MappingDiagramNode
    {
        /// <summary>
        /// Determine whether the element can be deleted by the user. This includes both items that are directly deletable
        /// by the user and items that can be indirectly removed from the document via automatically changing configuration.
        /// </summary>
        public override bool CanDelete => BaseNode == null;

        /// <summary>
        /// See description for <see cref="DiagramBlock.CanRenameTerminal" />.
        /// </summary>
        public override bool CanRenameTerminal(MappingDiagramNodeTerminal nodeTerminal)
        {
            // We can rename all of the UserChannels terminals even when connected to a system definition.
            // VS will sync the BaseNode channel's Name property to the user specified terminal name.
            return true;
        }

        #region Constructor
        /// <summary>
        /// Initializes an instance of UserChannelsMappingNode
        /// </summary>
        protected UserChannelsMappingNode() : base()
        {
        }
        #endregion

        /// <summary>
        /// Name of XML element
        /// </summary>
        public override XName XmlElementName
        {
            get
            {
                // The name is qualified by the VeriStand namespace and must match the parser
                // factory attribute so saved nodes load back as this type.
                return XName.Get(ElementName, VeriStandSchemaDefinitions.XmlNamespace);
            }
        }

        /// <summary>
        /// Factory method to create an instance of the source model element that conforms to the provided element schema
        /// Must internal not be NotPublic due to restrictions on Reflection based obfuscator.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSchemaDefinitions.XmlNamespace)]
        public static UserChannelsMappingNode Create(IElementCreateInfo elementCreateInfo)
        {
            UserChannelsMappingNode userChannelsmappingNode = new UserChannelsMappingNode();
            // The constructor is protected, so the parser creates nodes only through this method,
            // which must initialize each node from the create info before returning it.
            userChannelsmappingNode.Initialize(elementCreateInfo);
            return userChannelsmappingNode;
        }

        /// <summary>
        /// Name of XML element
        /// </summary>
        public new const string ElementName = "UserChannelsMappingNode";
    }
}
