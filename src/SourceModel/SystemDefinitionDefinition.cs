/*
 * Defines the model element for a VeriStand system definition, known in XML as the
 * SystemDefinition element in the VeriStand namespace, and makes sure it holds a
 * BaseNodeToContentTable as its first component. Create serves both new elements and parsing. A
 * new element gets a fresh table at once. A parsed element defers to a parse-complete fixup,
 * EnsureBaseNodeToContentTable, which adds a table only if parsing did not supply one.
 */
using System.Linq;

using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Model definition for <see cref="SystemDefinition"/>.
    /// </summary>
    public class SystemDefinitionDefinition : Definition, IBaseNodeToContentTableOwner
    {
        /// <summary>
        /// XML element name.
        /// </summary>
        public const string ElementName = "SystemDefinition";

        /// <summary>
        /// Gets the model definition type.
        /// </summary>
        public override BindingKeyword ModelDefinitionType
        {
            get { return SystemDefinitionDefinition.BindingKeyword; }
        }

        /// <summary>
        /// Gets the model definition keyword by which this definition is known in serialized form.
        /// </summary>
        public static BindingKeyword BindingKeyword
        {
            get { return new BindingKeyword(ElementName, "http://www.ni.com/VeriStand"); }
        }

        /// <summary>
        /// Gets the XML element name.
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        /// <inheritdoc />
        public BaseNodeToContentTable BaseNodeToContentTable
        {
            // Reads only the first component, so this yields null when there are no components or
            // the first is some other type; the fixup relies on that null check.
            get { return Components.FirstOrDefault() as BaseNodeToContentTable; }
        }

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="elementCreateInfo">Information used to create the element.</param>
        /// <returns>The element.</returns>
        [ExportDefinitionFactory(SystemDefinitionDefinition.ElementName, "http://www.ni.com/VeriStand")]
        [XmlParserFactoryMethod(SystemDefinitionDefinition.ElementName, "http://www.ni.com/VeriStand")]
        public static SystemDefinitionDefinition Create(IElementCreateInfo elementCreateInfo)
        {
            var result = new SystemDefinitionDefinition();
            result.Initialize(elementCreateInfo);

            // During parsing, components may still arrive from the XML, so adding a table now
            // could give two; the fixup waits until parsing is complete.
            if (elementCreateInfo.ForParse)
            {
                elementCreateInfo.FixupRegistrar.RegisterParseCompleteFixup(result, EnsureBaseNodeToContentTable);
            }
            else
            {
                result.AddComponent(BaseNodeToContentTable.Create(ElementCreateInfo.ForNew));
            }

            return result;
        }

        #region Hidden Element Factories

        private static void EnsureBaseNodeToContentTable(Element element, IElementServices elementServices)
        {
            var systemDefinition = (SystemDefinitionDefinition)element;
            if (systemDefinition.BaseNodeToContentTable == null)
            {
                // Prefers a table already offered by the file's services over making a new one; if
                // File is null, a new table is created.
                BaseNodeToContentTable baseNodeToContentTable = systemDefinition.File?.QueryService<BaseNodeToContentTable>().FirstOrDefault() ?? BaseNodeToContentTable.Create(ElementCreateInfo.ForNew);
                // Inserting at index 0 rather than appending keeps the first-component lookup in
                // BaseNodeToContentTable working even when other components were parsed first.
                systemDefinition.InsertComponent(0, baseNodeToContentTable);
            }
        }

        #endregion
    }
}
