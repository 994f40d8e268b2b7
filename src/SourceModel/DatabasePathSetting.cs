/*
 * Persists a file path as a user setting, and adds extension methods that store or read that path
 * on a mapping diagram node. The setter reuses any setting already found on the node's user
 * settings manager and only creates and attaches one when none exists.
 */
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// A setting associated with a XNET device mapping that records the last database path we found.
    /// </summary>
    public class DatabasePathSetting : UserSetting
    {
        /// <summary>
        /// Registers Path as a string-serialized property so it is saved and loaded with the
        /// setting's XML.
        /// </summary>
        public static readonly PropertySymbol PathPropertySymbol = Element.ExposeStaticProperty<DatabasePathSetting>("Path", 
            obj => obj.Path,
            (obj, value) => obj.Path = (string)value, 
            PropertySerializers.StringSerializer);

        public const string ElementName = "DatabasePathSetting";

        protected DatabasePathSetting()
        {
        }

        /// <summary>
        /// The XML name uses the same element name and namespace as the parser factory attribute on
        /// Create, so saved settings are read back through Create.
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, VeriStandSourceModelConstants.ConfigurationNamespace);

        [XmlParserFactoryMethod(ElementName, VeriStandSourceModelConstants.ConfigurationNamespaceString)]
        public static DatabasePathSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var setting = new DatabasePathSetting();
            setting.Initialize(elementCreateInfo);
            return setting;
        }

        public string Path { get; set; }
    }

    public static class DatabasePathExtensions
    {
        public static DatabasePathSetting SetDatabasePathSetting(this MappingDiagramNode node, string databasePath)
        {
            // A node keeps at most one such setting here, because an existing one is updated
            // rather than replaced.
            var setting = GetFrom(node);
            if (setting == null)
            {
                setting = DatabasePathSetting.Create(ElementCreateInfo.ForNew);
                node.SetUserSetting(setting);
            }
            setting.Path = databasePath;
            return setting;
        }

        public static string GetDatabasePathSetting(this MappingDiagramNode node)
        {
            // Gives null when the node has no settings manager or no setting of this type.
            return GetFrom(node)?.Path;
        }

        private static DatabasePathSetting GetFrom(MappingDiagramNode node)
        {
            // The lookup is by element name, and the as cast returns null for any setting under
            // that name that is not a DatabasePathSetting.
            return node.GetUserSettingsManager()?.GetUserSetting(DatabasePathSetting.ElementName) as DatabasePathSetting;
        }
    }
}
