/*
 * Stores whether the channel mapping table is collapsed, as a user setting on a target definition
 * envoy. The setting persists under its element name. The extension methods find it through the
 * envoy's user settings manager and create and attach one on the first write. Reads fall back to
 * collapsed when no setting exists.
 */
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class ChannelMappingTableLayoutSetting : UserSetting
    {
        public const string ElementName = "ChannelMappingTableLayoutSetting";
        private const string VeriStandNamespace = "http://www.ni.com/VeriStand";
        /// <summary>
        /// Defaults to true, matching the default given to the property symbol below and the
        /// fallback in the read extension.
        /// </summary>
        public bool IsCollapsed { get; set; } = true;

        protected ChannelMappingTableLayoutSetting()
        {
        }

        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, VeriStandNamespace); }
        }

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace)]
        public static ChannelMappingTableLayoutSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var setting = new ChannelMappingTableLayoutSetting();
            setting.Initialize(elementCreateInfo);
            return setting;
        }

        /// <summary>
        /// Exposes IsCollapsed as a boolean dynamic property with default true, using the boolean
        /// serializer.
        /// </summary>
        public static readonly PropertySymbol IsCollapsedPropertySymbol = ExposeStaticProperty<ChannelMappingTableLayoutSetting>(
            nameof(IsCollapsed),
            obj => obj.IsCollapsed,
            (obj, value) => obj.IsCollapsed = (bool)value,
            PropertySerializers.BooleanSerializer,
            true);
    }

    public static class ChannelMappingTableLayoutExtensions
    {
        public static ChannelMappingTableLayoutSetting SetChannelMappingTableCollapsedSetting(this Envoy targetDefinitionEnvoy, bool isCollapsed)
        {
            var setting = GetFrom(targetDefinitionEnvoy);
            // With no existing setting, a new one is attached before the value is written, so
            // later reads find it.
            if (setting == null)
            {
                setting = ChannelMappingTableLayoutSetting.Create(ElementCreateInfo.ForNew);
                targetDefinitionEnvoy.SetUserSetting(setting);
            }

            setting.IsCollapsed = isCollapsed;
            return setting;
        }

        public static bool GetChannelMappingTableCollapsedSetting(this Envoy targetDefinitionEnvoy)
        {
            // Returns true when the envoy has no settings manager or holds no setting of this
            // type.
            return GetFrom(targetDefinitionEnvoy)?.IsCollapsed ?? true;
        }

        private static ChannelMappingTableLayoutSetting GetFrom(Envoy targetDefinitionEnvoy)
        {
            // Looks the setting up by element name and then casts it, so a setting under that name
            // of another type gives null.
            return targetDefinitionEnvoy.GetUserSettingsManager()
                ?.GetUserSetting(ChannelMappingTableLayoutSetting.ElementName) as
                ChannelMappingTableLayoutSetting;
        }
    }
}
