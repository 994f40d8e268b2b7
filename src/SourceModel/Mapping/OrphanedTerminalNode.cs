using System.Xml.Linq;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.ConfigurationUI;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A representation of the orphaned terminal node.
    /// </summary>
    public class OrphanedTerminalNode : MappingDiagramNode
    {
        #region XmlStuff
        /// <summary> 
        /// Element name without namespace prefix 
        /// </summary> 
        public new const string ElementName = "OrphanedTerminalNode";

        /// <summary>
        /// Overriding the element name
        /// </summary>
        /// <remarks>This method is called when an element gets serialized. The XmlElementName
        /// will be added to the minidom node as the node's name. The name supplied can be relative
        /// or fully qualified XML name.</remarks>
        public override XName XmlElementName
        {
            // This namespace must match the one in the XmlParserFactoryMethod attribute on Create,
            // or saved nodes are not parsed back into this type.
            get { return XName.Get(ElementName, ApplicationDefinition.XmlNamespace); }
        }

        /// <summary> 
        /// The method for XML parser 
        /// </summary> 
        /// <param name="elementCreateInfo">system defined element create info (preferred sub element, attribute)</param> 
        /// <returns></returns> 
        [XmlParserFactoryMethod(ElementName, ApplicationDefinition.XmlNamespace)]
        public static OrphanedTerminalNode Create(IElementCreateInfo elementCreateInfo)
        {
            // The parser creates instances only through this factory; Initialize fills the node
            // from the create info.
            var refElement = new OrphanedTerminalNode();
            refElement.Initialize(elementCreateInfo);
            return refElement;
        }

        /// <summary> 
        /// This constructor can be used to create a new element
        /// </summary> 
        protected OrphanedTerminalNode()
        {
        }
        #endregion

    }
}
