using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.Exceptions;
using SDA = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Source model content for the alias mapping node
    /// </summary>
    public class AliasMappingNode : MappingDiagramNode
    {
        /// <summary>
        /// True only when the type has a "DataSource" property with DataSource content whose value
        /// reads as null. A missing, differently typed or unreadable property yields false, so no
        /// error is reported for it.
        /// </summary>
        private static bool BaseNodeTypeHasNullDataSourceProperty(BaseNodeType baseNodeType)
        {
            PropertyContent propertyContent;
            BaseNodeType dataSource;
            if (!baseNodeType.HasNodeProperty("DataSource", out propertyContent) ||
                propertyContent != PropertyContent.DataSource ||
                !baseNodeType.GetDataSourceNodeValue("DataSource", out dataSource))
            {
                return false;
            }
            return dataSource == null;
        }

        /// <summary>
        /// The element name
        /// </summary>
        public const string ElementName = "AliasMappingNode"; // element name used in XML serialization/deserialization.



        /// <inheritdoc />
        public override IEnumerable<BaseNodeType> GetDescendantChannels(Predicate<BaseNodeType> recursePredicate)
        {
            var target = ((TargetDefinition)Definition).Target.BaseNodeType;
            // Keeps only channels whose alias resolves inside this target's subtree. With no base
            // node the result is empty.
            return BaseNode?.BaseNodeType.GetDescendantChannels(
                bnt => target.IsSelfOrAncestorOf((bnt as AliasType)?.ResolveAliasReference),
                recursePredicate) ?? Enumerable.Empty<BaseNodeType>();
        }

        /// <inheritdoc />
        protected override SDA.BaseNode OnCreateBaseNode(string name, SDA.BaseNode parent, bool isCopyPaste)
        {
            // Defaults to "Alias" when no name is given, then made unique among the existing alias
            // folders.
            name = name ?? "Alias";
            var aliases = VeriStandHelper.ActiveSystemDefinition.Root.GetAliases();
            name = VeriStandHelper.FindUniqueNameForChild(aliases.BaseNodeType, name);

            Error error;
            var aliasFolder = aliases.AddNewAliasFolder(name, string.Empty, out error);
            foreach (var connectedWireEntriesAndTerminal in ListViewTerminalCollection.Create(this).Slots)
            {
                // Each alias is named after its terminal, made unique within the new folder.
                name = VeriStandHelper.FindUniqueNameForChild(aliasFolder.BaseNodeType,
                    connectedWireEntriesAndTerminal.Item1.Name);
                var alias = new SDA.Alias(name, string.Empty);
                aliasFolder.AddAlias(alias, out error);
                ((MappingDiagramNodeTerminal) connectedWireEntriesAndTerminal.Item1.Terminal).AddBaseNode(alias);
                // A failed add throws here and stops the remaining terminals from getting aliases.
                error.ThrowIfError();
            }

            return aliasFolder;
        }

        /// <inheritdoc />
        public override bool CanRenameTerminal(MappingDiagramNodeTerminal nodeTerminal)
        {
            return true;
        }

        /// <inheritdoc />
        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();
            // With no base node this is null and no messages are reported.
            IEnumerable<AliasType> aliases = BaseNode?.BaseNodeType.GetNodeChildren(true, TraversalMode.Channel).OfType<AliasType>();
            if (aliases != null)
            {
                //find aliases that have null resolve alias reference, report missing channel error
                var brokenAliasErrors =
                    from alias in aliases.Where(a => a.ResolveAliasReference == null)
                    let message = LocalizedStrings.MappingDiagram_Alias_InvalidLinkedChannel
                    select MessageHelper.GetFormattedMessage(message, alias.Name);
                // The two checks are independent, so one alias can report both a broken link and a
                // missing source.
                foreach (var error in brokenAliasErrors)
                {
                    ReportMessage(this, MessageSeverity.Error, error);
                }

                //find aliases without data source, report error
                var brokenDataSourceErrors =
                    from alias in aliases.Where(BaseNodeTypeHasNullDataSourceProperty)
                    let message = LocalizedStrings.MappingDiagram_SourceChannelDeleted
                    select MessageHelper.GetFormattedMessage(message, alias.Name);
                foreach (var error in brokenDataSourceErrors)
                {
                    ReportMessage(this, MessageSeverity.Error, error);
                }
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<int> HandledErrorCodes
        {
            get { return base.HandledErrorCodes.Append(-307828); }
        }

        #region // Deserializer

#pragma warning disable 1591, 1573 // Missing XML comment

        // ReSharper disable once UnusedMemberInSuper.Local
// ReSharper disable UnusedMember.Local
        protected AliasMappingNode()
        {
        } // for deserialization constructor
// ReSharper restore UnusedMember.Local

#pragma warning restore 1591, 1573

        /// <summary>
        /// The XML Element name of the AliasMappingNode element
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, Element.XmlNamespace); }
        }

        /// <summary>
        /// <para>
        /// Creates a new instance of the <see cref="AliasMappingNode" /> from XML data.
        /// My calling this method, the initialization of the AliasMappingNode instance
        /// is delegated to the deserializer which will populate it with all the
        /// state stored as XML.
        /// </para>
        /// <para>
        /// You should always call this method to deserialize XML data instead
        /// of instantiating the AliasMappingNode class directly.
        /// </para>
        /// </summary>
        /// <param name="elementCreateInfo">Restore data necessary for initialization.</param>
        /// <returns>The AliasMappingNode instance populated with the state that is stored as XML.</returns>
        [XmlParserFactoryMethod(ElementName, Element.XmlNamespace)]
        public new static AliasMappingNode Create(IElementCreateInfo elementCreateInfo)
        {
            var aliasMappingNode = new AliasMappingNode();
            aliasMappingNode.Initialize(elementCreateInfo);
            return aliasMappingNode;
        }

        #endregion // Deserializer
    }
}
