using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using BaseNode = NationalInstruments.VeriStand.SystemDefinitionAPI.BaseNode;
using Utilities = NationalInstruments.VeriStand.SystemDefinitionAPI.Utilities;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This is a singleton general element that servies to map all our base nodes in the single
    /// system definition to the source model elements that represent them - since there is no 
    /// single one-to-one mapping.
    /// </summary>
    public class BaseNodeToContentTable : Element
    {
        #region Members

        /// <summary>
        /// The name under which the element is persisted.
        /// </summary>
        public const string ElementName = "BaseNodeToContentTable2";

        /// <summary>
        /// Maps string keys (identifier strings, plus node paths for pre-2020 files) to parsable
        /// content identifiers. It is rebuilt from _dictionary on save and filled from the XML on
        /// load.
        /// </summary>
        private SerializableDictionary<string, string> _serializedDictionary =
            new SerializableDictionary<string, string>();

        /// <summary>
        /// The live map, keyed by BaseNodeType. It is consulted before _serializedDictionary.
        /// </summary>
        private Dictionary<BaseNodeType, BaseNodeWrapper> _dictionary =
            new Dictionary<BaseNodeType, BaseNodeWrapper>();

        #endregion

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected BaseNodeToContentTable()
        {
        }

        /// <summary>
        /// Gets the <see cref="XName"/> under which this all instances of this class will persist themselves.
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, VeriStandSchemaVersion.NamespaceString);

        /// <summary>
        /// Factory method used for creating instances of this class when being parsed.
        /// </summary>
        /// <param name="elementCreateInfo">Information about the element that doesn't change during its
        /// lifetime.</param>
        /// <returns>Created class instance.</returns>
        [XmlParserFactoryMethod(ElementName, VeriStandSchemaVersion.NamespaceString)]
        public static BaseNodeToContentTable Create(IElementCreateInfo elementCreateInfo)
        {
            BaseNodeToContentTable element = new BaseNodeToContentTable();
            element.Initialize(elementCreateInfo);

            // there is no parsing needed, since there are no children nor properties
            return element;
        }

        #region helper functions for adding/removing base node to content table pairs

        internal static void AddToTable(BaseNode baseNode, BaseNodeWrapper wrapper)
        {
            // Null arguments are ignored. If neither the wrapper nor its ancestors own a table,
            // nothing is recorded.
            if (baseNode == null || wrapper == null)
            {
                return;
            }

            var baseNodeToContentTable = GetBaseNodeToContentTable(wrapper);
            baseNodeToContentTable?.Add(baseNode, wrapper);
        }

        /// <summary>
        /// Add the base node to content pair to the table.
        /// If the mapping exists, then update the pair to the latest reference.
        /// </summary>
        /// <param name="baseNode">Source for index of the pair to add.</param>
        /// <param name="wrapper">Content to associate with the node for the pair to add.</param>
        private void Add(BaseNode baseNode, BaseNodeWrapper wrapper)
        {
            // Calculated channels are never recorded.
            if (wrapper.Owner is NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel)
            {
                return;
            }

            var baseNodeType = baseNode.BaseNodeType;
            var changeType = DictionaryChangeType.Add;
            BaseNodeWrapper old;
            if (_dictionary.TryGetValue(baseNodeType, out old))
            {
                // Marked as Write and given the old wrapper, so undoing the transaction restores
                // the previous wrapper instead of removing the key.
                changeType = DictionaryChangeType.Write;
            }
            TransactionRecruiter.EnlistDictionaryItem(
                wrapper,
                e => _dictionary,
                changeType,
                old,
                wrapper,
                baseNodeType,
                TransactionHints.Semantic);
            _dictionary[baseNodeType] = wrapper;
        }
        #endregion

        private void SerializeDictionary()
        {
            // Cleared first so the saved table matches _dictionary exactly. Keys loaded from file
            // that have no live entry are dropped on save.
            _serializedDictionary.Clear();
            var veristandSystemDefinition = this.GetSystemDefinitionWrapper();
            // If there is no system definition wrapper, the version counts as 0, so node-path keys
            // are also written.
            bool requiresTagPathAndNodePath = (veristandSystemDefinition?.VersionOnDisk.Major??0) < 2020;
            foreach (var keyValuePair in _dictionary)
            {
                AddToSerializedTable(Utilities.CreateBaseNodeFromSystemStorageNode(keyValuePair.Key), keyValuePair.Value);
                if (requiresTagPathAndNodePath)
                {
                    // Legacy behavior prior to using Tag Path as the System Definition Unique ID.
                    // Previously path was both the System Definition Unique ID and Postion
                    // Save the node path as a fallback unique ID to support legacy systems.
                    AddToSerializedTable(keyValuePair.Key.NodePath, keyValuePair.Value);
                }
            }
        }

        private void AddToSerializedTable(BaseNode baseNode, Content content)
        {
            var key = baseNode.BaseNodeType.Identifier.ToString();
            AddToSerializedTable(key, content);
        }

        private void AddToSerializedTable(string key, Content content)
        {
            var contentIdentifierValue = GetContentIdentifier(content);
            // Content without an identifier, or an empty key, is skipped. A later entry with the
            // same key overwrites an earlier one.
            if (string.IsNullOrEmpty(contentIdentifierValue))
            {
                return;
            }

            if (!String.IsNullOrEmpty(key))
            {
                _serializedDictionary[key] = contentIdentifierValue;
            }
        }

        #region helper functions for removing base node to content table pairs

        /// <summary>
        /// Finds the index for the base node and removes the matching pair from the table.
        /// </summary>
        /// <param name="baseNode">Source for index of the pair to remove.</param>
        /// <param name="wrapper">Pair to remove.</param>
        /// <returns>True if the mapping is found and removed, false otherwise.</returns>
        public static bool RemoveFromTable(BaseNode baseNode, BaseNodeWrapper wrapper)
        {
            var baseNodeToContentTable = GetBaseNodeToContentTable(wrapper);
            var retval = baseNodeToContentTable?.Remove(baseNode, wrapper);
            return retval ?? false;
        }

        /// <summary>
        /// Finds the index for the base node and removes the matching pair from the table.
        /// </summary>
        /// <param name="baseNode">Source for index of the pair to remove.</param>
        /// <param name="wrapper">Pair to remove.</param>
        /// <returns>True if the mapping is found and removed, false otherwise.</returns>
        private bool Remove(BaseNode baseNode, BaseNodeWrapper wrapper)
        {
            var retValue = _dictionary.Remove(baseNode.BaseNodeType);
            wrapper.TransactionRecruiter.EnlistDictionaryItem(
                wrapper,
                e => _dictionary,
                DictionaryChangeType.Remove,
                wrapper,
                null,
                baseNode.BaseNodeType,
                TransactionHints.Semantic);

            // Only the identifier key is removed here. A node-path key disappears at the next
            // save, because SerializeDictionary clears the table first.
            var key = baseNode.BaseNodeType.Identifier.ToString();
            RemoveSerializedKey(key, wrapper);

            return retValue;
        }

        private bool RemoveSerializedKey(string key, BaseNodeWrapper wrapper)
        {
            string value;
            if (!_serializedDictionary.TryGetValue(key, out value))
            {
                return false;
            }

            _serializedDictionary.Remove(key);
            // The removed value is passed so the removal can be undone.
            TransactionRecruiter.EnlistDictionaryItem(
                wrapper,
                e => _serializedDictionary,
                DictionaryChangeType.Remove,
                value,
                null,
                key, 
                TransactionHints.Semantic);
            return true;
        }
        #endregion

        private string GetContentIdentifier(Content content)
        {
            if (content == null)
            {
                return null;
            }

            // ContentId.TryParse in TryGetContentFromIdentifier reads this form back.
            return content.Identifier.ToParsableString();
        }

        #region helper functions for looking up content from table

        private static readonly BaseNodeToContentTableSerializer _serializer =
            new BaseNodeToContentTableSerializer();

        /// <summary>
        /// The property value is only a flag for whether there are entries, and the setter ignores
        /// it. The real data goes through BaseNodeToContentTableSerializer, which reads and writes
        /// the owner directly.
        /// </summary>
        public static readonly PropertySymbol TablePropertySymbol =
            ExposeStaticProperty<BaseNodeToContentTable>("Table",
                obj => obj._dictionary.Any(),
                (obj, value) =>
                {
                },
                _serializer,
                false,
                PropertySymbolAttributes.AlwaysSerialize);

        private sealed class BaseNodeToContentTableSerializer : BaseVeriStandPropertySerializer
        {
            public override void Generate(SerializablePropertySymbol symbol, IElementPropertyGenerator generator, object value)
            {
                BaseNodeToContentTable btncTable = (BaseNodeToContentTable)generator.Owner;

                // Before saving, serialize the dictionary into the Serializable Dictionary
                // so that it can be saved as a dictionary.
                btncTable.SerializeDictionary();

                XmlWriter xmlWriter = generator.Generator.XmlWriter;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    XmlWriter writer = memoryStream.CreatePersistenceWriter();
                    XmlSerializer xmlSerializer =
                        new XmlSerializer(typeof(SerializableDictionary<string, string>));
                    xmlSerializer.Serialize(writer, btncTable._serializedDictionary);
                    // Rewinds so the reader starts at the beginning of what was just written.
                    memoryStream.Position = 0;
                    var streamReader = new StreamReader(memoryStream);
                    // Written as a text value, so the dictionary XML is stored escaped inside the
                    // property rather than as child elements.
                    xmlWriter.WriteValue(streamReader.ReadToEnd());
                }
            }

            public override bool TryParse(SerializablePropertySymbol symbol, IElementPropertyParser parser, out object value)
            {
                // Value isn't used but to follow the standard we will set it to null.
                value = null;
                BaseNodeToContentTable btncTable = (BaseNodeToContentTable)parser.Owner;

                // Deserialize the dictionary; the System.Xml.Serialization namespace has
                // to be used in order to be able to read in dictionaries in XML.
                var dictionaryXml = parser.PropertyValue;
                // An empty value, or XML the serializer cannot read, leaves the current dictionary
                // unchanged.
                if (!string.IsNullOrEmpty(dictionaryXml))
                {
                    using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(dictionaryXml)))
                    {
                        XmlReader reader = memoryStream.CreateReader();
                        if (memoryStream.Length > 0)
                        {
                            XmlSerializer deserializer =
                                new XmlSerializer(typeof(SerializableDictionary<string, string>));
                            if (deserializer.CanDeserialize(reader))
                            {
                                btncTable._serializedDictionary =
                                    deserializer.Deserialize(reader) as SerializableDictionary<string, string>;
                            }
                        }
                    }
                }
                // Always reports success, even when nothing was read.
                return true;
            }
        }

        /// <summary>
        /// A flag that will force lookups to skip the legacy map file.
        /// This flag should only be set if the project being lookup up was saved with the current property serializer.
        /// </summary>
        private static bool _disableLegacyTableLookup = false;

        /// <summary>
        /// Disposable wrapper, used to temporarily disable lookups to the legacy map file.
        /// This is useful when converting projects that have been saved with the current property serializer.
        /// </summary>
        public static IDisposable DisableLegacyTableLookup()
        {
            // The flag is static and not counted. It affects every table, and disposing any
            // returned handle turns the legacy lookup back on.
            _disableLegacyTableLookup = true;
            return new DisposeAction(() =>
            {
                _disableLegacyTableLookup = false;
            });
        }

        /// <summary>
        /// Returns the Content that corresponds to 
        /// the <see cref="baseNode"/> from the Base Node to Content table.
        /// This is a helper method used when the returned Wrapper will be used as an Owned element.
        /// The Content in the Base Node to Content table is owned by Envoys, so a wrapper copy needs to be made.
        /// </summary>
        public static Content GetContentWrapperOwnerOrSelf(BaseNode baseNode, Element forWho)
        {
            return BaseNodeWrapper.WrapperOwnerOrSelf(GetContent(baseNode, forWho));
        }

        /// <summary>
        /// Returns the Content that corresponds to 
        /// the <see cref="nodePath"/> from the Base Node to Content table.  
        /// </summary>
        public static Content GetContentForNodePath(string nodePath, Root systemDefinitionRoot, Element forWho)
        {
            // Tries a table lookup on the node found at that path first. Otherwise, a
            // breadth-first scan of forWho.Definition returns the first wrapper whose NodePath
            // matches, or null.
            if (systemDefinitionRoot.FindNodeByPath(nodePath, out BaseNode baseNode))
            {
                Content retVal = GetContent(baseNode, forWho);
                if (retVal != null)
                {
                    return retVal;
                }
            }

            // Need to search manually for the nodePath
            foreach (var baseNodeWrapper in forWho.Definition.GetDescendantsBreadthFirst().OfType<BaseNodeWrapper>())
            {
                if (baseNodeWrapper.NodePath == nodePath)
                {
                    return baseNodeWrapper;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the content that corresponds to the <see cref="baseNode"/>
        /// from the dictionary of BaseNodeToContentTables that belong to ancestors
        /// of <see cref="forWho"/>.
        /// </summary>
        /// <remarks>
        /// If you need to insert the Content into the same Project you can use the
        /// WrapperOwnerOrSelf method.
        /// </remarks>
        public static Content GetContent(BaseNode baseNode, Element forWho)
        {
            // Tables are tried in the order GetBaseNodeToContentTables returns them, and the first
            // non-null content wins.
            foreach (var table in GetBaseNodeToContentTables(forWho))
            {
                var content = table.GetContentFromDictionary(baseNode, forWho);

                if (content != null)
                {
                    return content;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets any base node to content table owned by the <see cref="Element"/>,
        /// or one of its ancestors.
        /// </summary>
        /// <param name="forWho">The element to seek ancestors of.</param>
        /// <returns>An any ancestor which owns a base node to content table.</returns>
        private static BaseNodeToContentTable GetBaseNodeToContentTable(Element forWho)
        {
            // For adding and removing, this is the first table in that order: a descendant's table
            // when forWho is an EnvoyManager, otherwise the nearest owner.
            return GetBaseNodeToContentTables(forWho).FirstOrDefault();
        }


        /// <summary>
        /// Finds all of the content tables associated for/with the
        /// given element. This will look all the way up the element
        /// hierarchy, so the parent of the element, the parent of the parent,
        /// etc., trying to find them. If the element is an envoy manager,
        /// the tables of its descendants are included as well.
        /// </summary>
        /// <param name="forWho">The element we are looking for the tables for</param>
        /// <returns>An enumerable of BaseNodeToContentTable</returns>
        private static IEnumerable<BaseNodeToContentTable> GetBaseNodeToContentTables(Element forWho)
        {
            var baseNodeToContentTables = new List<BaseNodeToContentTable>();
            if (forWho is EnvoyManager)
            {
                // Descendant tables come first, ahead of any ancestor's.
                baseNodeToContentTables.AddRange(GetAllDescendantBaseNodeToContentTables(forWho));
            }

            while (forWho != null)
            {
                BaseNodeToContentTable table = null;
                if (forWho is SourceFileBase)
                {
                    // The walk stops at the source file. Its SystemDefinitionDefinition table is
                    // the last one collected, and elements above the file are never searched.
                    table = forWho.Components.OfType<SystemDefinitionDefinition>().FirstOrDefault()
                        ?.BaseNodeToContentTable;
                    forWho = null; //breaking the loop
                }
                else
                {
                    table = forWho.QueryService<IBaseNodeToContentTableOwner>().FirstOrDefault()?.BaseNodeToContentTable;
                    forWho = forWho.Owner;
                }

                if (table != null)
                {
                    baseNodeToContentTables.Add(table);
                }
            }

            return baseNodeToContentTables;
        }

        /// <summary>
        /// Gets the tables of all descendants of type <see cref="IBaseNodeToContentTableOwner"/>
        /// of the given element.
        /// </summary>
        /// <param name="element">The source element</param>
        /// <returns>The tables of the descendant <see cref="IBaseNodeToContentTableOwner"/></returns>
        private static IEnumerable<BaseNodeToContentTable> GetAllDescendantBaseNodeToContentTables(Element element)
        {
            // Diagrams and their contents are skipped, so their bindings are not visited.
            foreach (var diagrams in element.GetDescendantsBreadthFirst(e => e is Diagram == false).OfType<IBaseNodeToContentTableOwner>()
                .Select(owner => owner.BaseNodeToContentTable))
            {
                yield return diagrams;
            }
        }

        /// <summary>
        /// This method returns the content based on the dictionary.  If the content can't be found in the dictionary
        /// (maybe because this is a 2012 system definitoin) we return the <see cref="LegacyBaseNodeToContentTable"/>'s
        /// corresponding base node to content.
        /// </summary>
        private Content GetContentFromDictionary(BaseNode baseNode, Element forWho)
        {
            BaseNodeWrapper wrapper;
            // Lookup order: live dictionary by type, then the serialized table by identifier, then
            // by node path, then the legacy map unless it is disabled.
            if (_dictionary.TryGetValue(baseNode.BaseNodeType, out wrapper))
            {
                return wrapper;
            }

            // The string lookups are used only when the serialized table has entries.
            var useStringLookup = _serializedDictionary.Count != 0;
            Content content = null;
            if (useStringLookup)
            {
                var identifier = baseNode.BaseNodeType.Identifier.ToString();
                if (TryGetContentFromDictionary(identifier, forWho, out content))
                {
                    return content;
                }

                // Attempt loookup by NodePath as the key, if lookup from System Definition Unique ID as the key did not return a value.
                // Need this as a fallback because if a 2019 system definition is loaded into 2020,
                // Then the system definition is saved in 2020, the system definition's unique ID
                // will be changed from Node Path to a hexadecimal identifier.
                // This means upon loading the system definition on the target, the Unique ID will not match.
                if (TryGetContentFromDictionary(baseNode.NodePath, forWho, out content))
                {
                    return content;
                }
            }

            // If the legacy map file flag is set, don't lookup content in the map file.
            if (_disableLegacyTableLookup)
            {
                return null;
            }

            return LegacyBaseNodeToContentTable.GetContentFromDictionary(baseNode, forWho);
        }

        private bool TryGetContentFromDictionary(string baseNodeIdentifier, Element forWho, out Content content)
        {
            content = null;
            // An empty key never matches.
            if (string.IsNullOrEmpty(baseNodeIdentifier))
            {
                return false;
            }

            if (_serializedDictionary.TryGetValue(baseNodeIdentifier, out var contentIdentifier))
            {
                return TryGetContentFromIdentifier(contentIdentifier, forWho, out content);
            }

            return false;
        }

        private static bool TryGetContentFromIdentifier(string identifier, Element forWho, out Content content)
        {
            content = null;
            // A stored identifier that fails to parse counts as not found.
            if (!ContentId.TryParse(identifier, out var contentId))
            {
                return false;
            }

            return forWho.TryGetContentFromIdentifier(contentId, out content);
        }

        #endregion
    }
}
