using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SourceModel;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// FPGADevice is a source model that mirrors the mapping view in VeriStand's Project Explorer.
    /// </summary>
    public class FPGADevice : MappingDiagramNode
    {
        /// <summary>
        /// The element name for this type.
        /// </summary>
        public const string ElementName = "FPGADevice";

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandConstants.XmlNamespace)]
        public static FPGADevice Create(IElementCreateInfo elementCreateInfo)
        {
            // The protected constructor leaves this factory as the parser's way to create the
            // node.
            FPGADevice fpgaDeviceMappingNode = new FPGADevice();
            // Initialize runs on the creation info before the parser receives the node.
            fpgaDeviceMappingNode.Initialize(elementCreateInfo);
            return fpgaDeviceMappingNode;
        }

        #region Overrides

        /// <summary>
        /// Don't create a new instance.
        /// </summary>
        protected FPGADevice()
        {
        }

        /// <summary>
        /// Gets the <see cref="System.Xml.Linq.XName"/> for this element.
        /// </summary>
        public override XName XmlElementName
        {
            // Uses the same name and namespace as the factory attribute, so the element written
            // here is read back as this type.
            get { return XName.Get(ElementName, VeriStandConstants.XmlNamespace); }
        }
        #endregion
    }
}
