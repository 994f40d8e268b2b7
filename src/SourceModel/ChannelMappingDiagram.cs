using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Represents a channel mapping diagram within a source file or engine
    /// </summary>
    public class ChannelMappingDiagram : RootDiagram, IMergeTarget, IBaseNodeToContentTableOwner
    {
        /// <summary>
        /// The ChannelMappingDiagram element name
        /// </summary>
        public new const string ElementName = "ChannelMappingDiagram";

        /// <summary>
        /// Initializes a new instance of the ChannelMappingDiagram class
        /// </summary>
        protected ChannelMappingDiagram()
        {
        }

        /// <summary>
        /// Get the language-level element name.
        /// </summary>
        public override XName XmlElementName
        {
            // Keep this namespace and name in step with the XmlParserFactoryMethod attribute on
            // Create.
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        /// <summary>
        /// The BaseNodeToContentTable the diagram has
        /// </summary>
        public BaseNodeToContentTable BaseNodeToContentTable => Components.FirstOrDefault() as BaseNodeToContentTable;

        /// <summary>
        /// Creates a new or clone instance of ChannelMappingDiagram based on the configuration data input;
        /// use it for both new instance creation and parsing.
        /// </summary>
        /// <param name="elementCreateInfo">The element creating info data</param>
        /// <returns>ChannelMappingDiagram instance</returns>
        [XmlParserFactoryMethod("ChannelMappingDiagram", "http://www.ni.com/VeriStand")]
        public static ChannelMappingDiagram Create(IElementCreateInfo elementCreateInfo)
        {
            var maps = new ChannelMappingDiagram();
            maps.Initialize(elementCreateInfo);
            if (elementCreateInfo.ForParse)
            {
                // When parsing, the table may arrive as a parsed child, so the check waits until
                // parsing completes and adds one only if none was read.
                elementCreateInfo.FixupRegistrar.RegisterParseCompleteFixup(maps, EnsureBaseNodeToContentTable);
            }
            else
            {
                // A fresh diagram has no components yet, so the table added here becomes the first
                // component.
                maps.AddComponent(BaseNodeToContentTable.Create(ElementCreateInfo.ForNew));
            }
            return maps;
        }

        private static void EnsureBaseNodeToContentTable(NationalInstruments.SourceModel.Element element, IElementServices elementServices)
        {
            var cmd = (ChannelMappingDiagram)element;
            if (cmd.BaseNodeToContentTable == null)
            {
                // Prefer a table the file already exposes over creating a separate one.
                BaseNodeToContentTable baseNodeToContentTable = cmd.File?.QueryService<BaseNodeToContentTable>().FirstOrDefault();
                if (baseNodeToContentTable == null)
                {
                    baseNodeToContentTable = BaseNodeToContentTable.Create(ElementCreateInfo.ForNew);
                }
                // Insert at index 0 because the BaseNodeToContentTable property only looks at the
                // first component; appending would leave the table unfound.
                cmd.InsertComponent(0, baseNodeToContentTable);
            }
        }

        /// <inheritdoc/>
        public override QueryResult<T> QueryService<T>()
        {
            if (typeof(T) == typeof(ISearchable))
            {
                ISearchable searchableService = base.QueryService<ISearchable>().FirstOrDefault();
                if (searchableService == null)
                {
                    searchableService = new DefaultSearchableService(this);
                }
                // These settings are reapplied on every query, overwriting whatever the base
                // service held.
                searchableService.IsRootElementForEditor = true;
                searchableService.Searchable = false;
                searchableService.EditorRootDisplayName = "Channel Mapping Diagram";
                searchableService.SearchStyle = SearchStyleTypes.XmlElementName | SearchStyleTypes.XmlInnerText;
                // T is ISearchable here, so the cast always succeeds.
                return new QueryResult<T>(searchableService as T);
            }

            return base.QueryService<T>();
        }
    }
}
