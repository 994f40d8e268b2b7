using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.MocCommon;
using NationalInstruments.MocCommon.LegacyTypeSerialization;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Maps base node identifier strings to content identifier text. It is used to find content for
    /// base nodes whose type gives no ContentIdentifier.
    /// </summary>
    public class LegacyBaseNodeToContentTable : Element, IParseTable, IParsable
    {
        /// <summary>
        /// Outer element name
        /// </summary>
        public const string ElementName = "BaseNodeToContentTable";

        /// <summary>
        /// The key-value lookup table used to store references
        /// to legacy Source Model elements.
        /// </summary>
        private SerializableDictionary<string,string> _dictionary = new SerializableDictionary<string,string>();
		
        /// <summary>
        /// Constructor for LegacyBaseNodeToContentTable. 
        /// </summary>
        protected LegacyBaseNodeToContentTable()
        {
        }

        /// <summary>
        /// Exposes element name
        /// </summary>
        public override System.Xml.Linq.XName XmlElementName => System.Xml.Linq.XName.Get(ElementName, SystemDiagramNamespaceLookup.Namespace);

        /// <summary>
        /// Create parser
        /// </summary>
        /// <param name="elementCreateInfo">The create info.</param>
        /// <returns>The parser</returns>
        [XmlParserFactoryMethod(ElementName, SystemDiagramNamespaceLookup.Namespace)]
        public static LegacyBaseNodeToContentTable Create(IElementCreateInfo elementCreateInfo )
        {
            LegacyBaseNodeToContentTable me = new LegacyBaseNodeToContentTable();
            me.Initialize(elementCreateInfo);
            return me;
        }


        /// <summary>
        /// Used to merge two <see cref="IParseTable"/>'s.
        /// </summary>
        /// <param name="other">The parse table being merged into this <see cref="IParseTable"/> instance</param>
        public void Merge(IParseTable other)
        {
            // Merge these two instances. When there are collisions with the entries
            // in the two dictionaries, Overwrite them with the value from the other instance.
            foreach (var otherKeyValuePair in ((LegacyBaseNodeToContentTable)other)._dictionary)
            {
                // Merging is last-wins: an entry from other replaces the existing value under the
                // same key. other must be a LegacyBaseNodeToContentTable, or the cast throws.
                _dictionary[otherKeyValuePair.Key] = otherKeyValuePair.Value;
            }
        }

        /// <summary>
        /// Gets whether the table contents are serialized.
        /// </summary>
        public bool SerializeTableContents => true;

        /// <summary>
        /// Gets whether the table is retained after parsing.
        /// </summary>
        public bool RetainAfterParse => true;

        private string GetBaseNodeIdentifier(BaseNode baseNode)
        {
            // Concatenating null strings gives "", so a null node yields an empty identifier,
            // which the lookup rejects. Calculated channels also append their type, so entries
            // that share a path and type GUID but differ in type are kept apart.
            string identifier = baseNode?.NodePath + baseNode?.TypeGUID;
            var calculatedChannel = baseNode as SystemDefinitionAPI.CalculatedChannel;
            if (calculatedChannel != null)
            {
                identifier += calculatedChannel.CalculatedChannelType;
            }
            return identifier;
        }

        private string GetContentIdentifier(Content content)
        {
            return content?.Identifier.ToParsableString();
        }

        /// <summary>
        /// Finds the content that corresponds to the given base node.
        /// </summary>
        /// <param name="baseNode">The base node to look up.</param>
        /// <param name="forWho">The element that requests the content.</param>
        /// <returns>The matching content, or <see langword="null"/> if none is found.</returns>
        public static Content GetContentFromDictionary(BaseNode baseNode, Element forWho)
        {
            Content content;
            ContentId identifier;
            // Lookup order: first the ContentIdentifier property of the node type, then the
            // Aliases special case, then this file's table. baseNode must not be null, because
            // BaseNodeType is read from it without a check.
            if (GetContentIdentifier(baseNode, out identifier) && forWho.TryGetContentFromIdentifier(identifier, out content))
            {
                return content;
            }
            if (IsKnownContentWithoutIdentifier(baseNode, forWho, out content))
            {
                return content;
            }
            // Returns null when the file has no table.
            return GetBaseNodeToContentTable(forWho)?.GetContentFromDictionary(baseNode, forWho.File);
        }

        private static bool IsKnownContentWithoutIdentifier(BaseNode baseNode, Element forWho, out Content content)
        {
            content = null;
            if (baseNode is SystemDefinitionAPI.Aliases)
            {
                // An Aliases node resolves to the first AliasMappingNode of the nearest
                // ChannelMappingDiagram, searching from forWho itself upward.
                content = forWho?.GetFirstSelfAndAncestorOfType<ChannelMappingDiagram>()?.Nodes.OfType<AliasMappingNode>().FirstOrDefault();
            }
            return content != null;
        }

        private static LegacyBaseNodeToContentTable GetBaseNodeToContentTable(Element forWho)
        {
            // Only the first table registered on the file is used.
            return forWho?.File?.QueryService<LegacyBaseNodeToContentTable>().FirstOrDefault();
        }

        private static bool GetContentIdentifier(BaseNode baseNode, out ContentId identifier)
        {
            return GetContentIdentifier(baseNode.BaseNodeType, out identifier);
        }

        private static bool GetContentIdentifier(BaseNodeType baseNodeType, out ContentId identifier)
        {
            // Starts as EmptyId so that every false path leaves an empty identifier. A missing
            // property, unparsable text and an empty id all return false.
            identifier = ContentId.EmptyId;
            string identifierText;
            return baseNodeType.GetStringProperty("ContentIdentifier", out identifierText)
                && ContentId.TryParse(identifierText, out identifier)
                && identifier != ContentId.EmptyId;
        }

        private Content GetContentFromDictionary(BaseNode baseNode, SourceFileBase sourceFile)
        {
            // An empty table cannot match, so the return skips building the identifier.
            if (_dictionary.Count == 0)
            {
                return null;
            }
            string baseNodeIdentifier = GetBaseNodeIdentifier(baseNode);
            Content content = null;
            string contentIdentifierText;
            ContentId contentIdentifier;
            if (!string.IsNullOrEmpty(baseNodeIdentifier)
                && _dictionary.TryGetValue(baseNodeIdentifier, out contentIdentifierText)
                && ContentId.TryParse(contentIdentifierText, out contentIdentifier))
            {
                // The id resolves only to content known to this file's identifier dictionary;
                // otherwise content stays null.
                sourceFile.TransactionRecruiter.IdentifierDictionary.TryGetValue(contentIdentifier, out content);
            }
            return content;
        }

        /// <summary>
        /// The serializer for the <see cref="TablePropertySymbol"/>. This serializer doesn't actually do any persistence; it's just used for loading types from a file.
        /// </summary>
        private static readonly BaseNodeToContentTableSerializer _serializer = new BaseNodeToContentTableSerializer();

        /// <summary>
        /// The property symbol for the table.
        /// </summary>
        public static readonly PropertySymbol TablePropertySymbol = Element.ExposeStaticProperty<LegacyBaseNodeToContentTable>(
            "Table",
            (obj) => obj._dictionary.Any(),
            (obj, value) => { },
            _serializer,
            false,
            PropertySymbolAttributes.CannotRenderWithDot);

        /// <summary>
        /// This class is used to load types from a file which contains <see cref="LegacyBaseNodeToContentTable"/> serialized in it.
        /// This serializer intentionally does not do any persistence to disk.
        /// </summary>
        internal sealed class BaseNodeToContentTableSerializer : BaseVeriStandPropertySerializer
        {
            /// <summary>
            /// Write the contents of the serializable dictionary to the output.
            /// </summary>
            /// <param name="symbol">The serializable property symbol.</param>
            /// <param name="generator">The property generator.</param>
            /// <param name="value">The value of the property to be generated, or <see langword="null"/> if no value exists currently for this property.</param>
            public override void Generate(SerializablePropertySymbol symbol, IElementPropertyGenerator generator, object value)
            {
                // Reads the dictionary from the owner. The value argument is only the Any() result
                // from the property getter.
                LegacyBaseNodeToContentTable baseNodeToContentTable = (LegacyBaseNodeToContentTable)generator.Owner;
                XmlWriter writer = generator.Generator.XmlWriter;
                using (var ms = new MemoryStream())
                {
                    // The dictionary is serialized to memory and then written as a single text
                    // value, so its XML is stored inside the property value rather than as child
                    // elements.
                    XmlWriter contentWriter = ms.CreatePersistenceWriter();
                    XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
                    serializer.Serialize(contentWriter, baseNodeToContentTable._dictionary);
                    // Rewinds so the reader starts at the beginning of the serialized XML.
                    ms.Position = 0;
                    StreamReader reader = new StreamReader(ms);
                    writer.WriteValue(reader.ReadToEnd());
                }
            }

            /// <summary>
            /// Constructs a serializable dictionary from the given <see cref="IElementPropertyParser"/>, adds it to the table property symbol value, and returns <see langword="true" /> if parsing succeeds.
            /// </summary>
            /// <param name="symbol">The serializable property symbol.</param>
            /// <param name="parser">The <see cref="IElementPropertyParser"/> that identifies the property instance.</param>
            /// <param name="value">The value of the property to be parsed.</param>
            /// <returns>
            /// <see langword="true" /> if the value could be parsed; otherwise, <see langword="false" />.
            /// </returns>
            public override bool TryParse(SerializablePropertySymbol symbol, IElementPropertyParser parser, out object value)
            {
                value = null;
                LegacyBaseNodeToContentTable baseNodeToContentTable = (LegacyBaseNodeToContentTable)parser.Owner;
                var parserValue = ((IPropertyParser)parser).PropertyValue;

                // An empty value leaves the current dictionary unchanged.
                if (!string.IsNullOrEmpty(parserValue))
                {
                    using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parserValue)))
                    {
                        XmlReader reader = ms.CreateReader();
                        if (ms.Length > 0)
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
                            // If the root element is not a serialized dictionary, the existing
                            // dictionary is kept.
                            if (serializer.CanDeserialize(reader))
                            {
                                baseNodeToContentTable._dictionary = serializer.Deserialize(reader) as SerializableDictionary<string, string>;
                            }
                        }
                    }
                }

                // Always returns true with a null value. The table is filled as a side effect on
                // the owner, not through value.
                return true;
            }
        }
    }
}
