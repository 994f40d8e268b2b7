/*
 * Defines a general mapping diagram node that serializes under a fixed element name, supplies
 * documentation carrying its own name, and picks a contextual help id from the type of its system
 * definition node; instances are built by a static factory registered with the XML parser.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.SourceModel.Persistence;
using System.Xml.Linq;
using NationalInstruments.ContextualHelp;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents the BasicMappingDiagramNode element.
    /// </summary>
    public class BasicMappingDiagramNode : MappingDiagramNode
    {
        #region Properties
        /// <summary>
        /// Gets the name of this XML element.
        /// </summary>
        public override XName XmlElementName
        {
            // The qualified name pairs ElementName with the VeriStand namespace, matching the name
            // and namespace given to the parser factory attribute on Create.
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        /// <summary>
        /// Constant element name for BasicMappingDiagramNode.
        /// </summary>
        public const string ElementName = "BasicMappingDiagramNode";

        #endregion

        #region Overrides

        protected override IDocumentation CreateDocumentation()
        {
            // Wraps the base documentation and replaces only its Name with this node's Name.
            return new Documentation(base.CreateDocumentation())
            {
                Name = Name
            };
        }

        /// <summary>
        /// Gets HelpId for BasicMappingDiagramNode for contextual help.
        /// </summary>
        public override string SpecificKind
        {
            get
            {
                // Defaults to the element name; the tests below are independent rather than
                // chained, so if more than one matched, the last matching test would set the
                // value.
                var specificKind = XmlElementName.LocalName;
                if (BaseNode is NationalInstruments.VeriStand.SystemDefinitionAPI.DAQDevice)
                {
                    specificKind = nameof(NationalInstruments.VeriStand.SystemDefinitionAPI.DAQDevice);
                }
                if (BaseNode is NationalInstruments.VeriStand.SystemDefinitionAPI.ReflectiveMemory)
                {
                    specificKind = "ReflectiveMemoryMappingNode";
                }
                if (BaseNode is NationalInstruments.VeriStand.SystemDefinitionAPI.SystemChannels)
                {
                    specificKind = "SystemChannelsMappingNode";
                }
                // For example, a DAQDevice base node yields a help id built from the domain name
                // and "DAQDevice", with an empty third part.
                return HelpCommonHelpers.CreateFullHelpId(DomainName, specificKind, string.Empty);
            }
        }
        #endregion

        #region Construction and Serialization

        /// <summary>
        /// Protected, so instances outside subclasses come from Create, which also runs Initialize.
        /// </summary>
        protected BasicMappingDiagramNode()
        {
        }

        /// <summary>
        /// Parses the BasicMappingDiagramNodeType element.
        /// </summary>
        /// <param name="elementCreateInfo">Provides additional information about how this element is being created.</param>
        [XmlParserFactoryMethod("BasicMappingDiagramNode", "http://www.ni.com/VeriStand")]
        public static BasicMappingDiagramNode Create(IElementCreateInfo elementCreateInfo)
        {
            var nodeInstance = new BasicMappingDiagramNode();
            // Initialize applies the create info before the node is returned to the caller.
            nodeInstance.Initialize(elementCreateInfo);
            return nodeInstance;
        }
        #endregion
    }
}
