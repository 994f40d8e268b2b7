/*
 * Maps a CAN port into the mapping diagram as a CANPort element in the VeriStand namespace, and
 * exposes the database linked to the matching system definition CAN port.
 */
using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class CANPort : XNETDeviceMappingNode
    {
        public const string ElementName = "CANPort";
        private const string VeriStandNamespace = "http://www.ni.com/VeriStand";

        protected CANPort()
        {
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandNamespace);

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace)]
        public static CANPort Create(IElementCreateInfo elementCreateInfo)
        {
            var result = new CANPort();
            result.Initialize(elementCreateInfo);
            return result;
        }

        /// <summary>
        /// This is null when the base node is not a system definition CAN port, or when its linked
        /// database is not a Database.
        /// </summary>
        public override Database LinkedDatabase => (BaseNode as NationalInstruments.VeriStand.SystemDefinitionAPI.CANPort)?.LinkedDatabase as Database;
    }
}
