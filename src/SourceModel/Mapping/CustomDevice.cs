using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SourceModel;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// CustomDevice is a source model that mirrors the mapping view in VeriStand's Project Explorer.
    /// </summary>
    public class CustomDevice : MappingDiagramNode
    {
        /// <summary>
        /// The element name for this type.
        /// </summary>
        public const string ElementName = "CustomDevice";

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandConstants.XmlNamespace)]
        public static CustomDevice Create(IElementCreateInfo elementCreateInfo)
        {
            // The parser reaches this type only through this factory, because the constructor is
            // protected.
            CustomDevice customDeviceMappingNode = new CustomDevice();
            // The node is initialized from the creation info before it is returned to the parser.
            customDeviceMappingNode.Initialize(elementCreateInfo);
            return customDeviceMappingNode;
        }

        #region Overrides

        /// <summary>
        /// Don't create a new instance.
        /// </summary>
        protected CustomDevice()
        {
        }

        /// <summary>
        /// Gets the <see cref="System.Xml.Linq.XName"/> for this element.
        /// </summary>
        public override XName XmlElementName
        {
            // Keep in step with the factory attribute's name and namespace, or saved elements will
            // not load back as this type.
            get { return XName.Get(ElementName, VeriStandConstants.XmlNamespace); }
        }
        #endregion
    }
}
