/*
 * Marker user setting with no data of its own: its presence on an element is what marks the
 * element as new content. The public constructor attaches it to an element, while the XML factory
 * uses the protected parameterless constructor followed by Initialize when the setting is read
 * back.
 */
using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class NewContentUserSetting : UserSetting
    {
        public const string ElementName = "NewContentUserSetting";

        public NewContentUserSetting(Element element) : base(element)
        {
        }

        protected NewContentUserSetting()
        {
        }

        public override XName XmlElementName => XName.Get(ElementName, XmlNamespaces.VeriStandNamespace);

        [XmlParserFactoryMethod(ElementName, XmlNamespaces.VeriStandNamespace)]
        public static NewContentUserSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var newContentUserSetting = new NewContentUserSetting();
            newContentUserSetting.Initialize(elementCreateInfo);
            return newContentUserSetting;
        }
    }
}
