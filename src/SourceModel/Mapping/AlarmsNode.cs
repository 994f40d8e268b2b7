using NationalInstruments.SourceModel;
using System.Xml.Linq;
using NationalInstruments.SourceModel.Persistence;


namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// AlarmsMappingNode is a source model that mirrors the alarms mapping view in VeriStand's Mapping diagram.
    /// </summary>
    public class AlarmsMappingNode : MappingDiagramNode
    {  
        /// <summary>
        /// The element name for this type.
        /// </summary>
        public const string ElementName = "AlarmsMappingNode";

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandConstants.XmlNamespace)]
        public static AlarmsMappingNode Create(IElementCreateInfo elementCreateInfo)
        {
            // The constructor is protected, so this factory is how the XML parser gets instances
            // of this element.
            AlarmsMappingNode alarmsMappingNode = new AlarmsMappingNode();            
            // Initialize applies the creation info before the node is handed back to the parser.
            alarmsMappingNode.Initialize(elementCreateInfo);
            return alarmsMappingNode;
        }

        #region Overrides

        /// <summary>
        /// Don't create a new instance.
        /// </summary>
        protected AlarmsMappingNode()
        {
        }

        /// <summary>
        /// Gets the <see cref="System.Xml.Linq.XName"/> for this element.
        /// </summary>
        public override XName XmlElementName
        {
            // Must match the name and namespace in the factory attribute above, so a saved element
            // maps back to this type.
            get { return XName.Get(ElementName, VeriStandConstants.XmlNamespace); }
        }

        #endregion
    }
}
