/*
 * Maps a LIN port into the mapping diagram as a LINPort element in the VeriStand namespace, and
 * exposes the database linked to the matching system definition LIN port.
 */
using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class LINPort : XNETDeviceMappingNode
    {
        public const string ElementName = "LINPort";
        private const string VeriStandNamespace = "http://www.ni.com/VeriStand";

        protected LINPort()
        {
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandNamespace);

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace)]
        public static LINPort Create(IElementCreateInfo elementCreateInfo)
        {
            var result = new LINPort();
            result.Initialize(elementCreateInfo);
            return result;
        }

        /// <summary>
        /// This is null when the base node is not a system definition LIN port, or when its linked
        /// database is not a Database.
        /// </summary>
        public override Database LinkedDatabase => (BaseNode as NationalInstruments.VeriStand.SystemDefinitionAPI.LINPort)?.LinkedDatabase as Database;
    }
}
