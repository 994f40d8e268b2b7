/*
 * Maps a FlexRay port into the mapping diagram as a FlexRayPort element in the VeriStand
 * namespace, and exposes the database linked to the matching system definition FlexRay port.
 */
using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class FlexRayPort : XNETDeviceMappingNode
    {
        public const string ElementName = "FlexRayPort";
        private const string VeriStandNamespace = "http://www.ni.com/VeriStand";

        protected FlexRayPort()
        {
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandNamespace);

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace)]
        public static FlexRayPort Create(IElementCreateInfo elementCreateInfo)
        {
            var result = new FlexRayPort();
            result.Initialize(elementCreateInfo);
            return result;
        }

        /// <summary>
        /// This is null when the base node is not a system definition FlexRay port, or when its
        /// linked database is not a Database.
        /// </summary>
        public override Database LinkedDatabase => (BaseNode as NationalInstruments.VeriStand.SystemDefinitionAPI.FlexRayPort)?.LinkedDatabase as Database;
    }
}
