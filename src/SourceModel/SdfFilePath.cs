/*
 * Defines a source model element holding a single SDF path string, created by a factory that is
 * registered for XML parsing and definition creation under one type name. The path is exposed
 * through a static property symbol for serialization, and its setter enlists each real change with
 * the current transaction.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Common;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Represents paths to SDFs for users to create Schedule List entries with
    /// </summary>
    public class SdfFilePath : Definition
    {
        /// <summary>
        /// The type of this model element
        /// </summary>
        public const string ModelDefinitionTypeString = "SdfFilePath";

        /// <summary>
        /// An identifier for the <see cref="SdfPath"/> property.
        /// </summary>
        public static readonly PropertySymbol SdfPathPropertySymbol = Element.ExposeStaticProperty<SdfFilePath>("SdfPath",
            obj => obj.SdfPath, (obj, value) => obj.SdfPath = (string)value, PropertySerializers.StringSerializer);

        /// <summary>
        /// Backing store for SdfPath, written both by the setter and by the callback enlisted with
        /// the transaction.
        /// </summary>
        private string _sdfPath;

        /// <inheritdoc />
        public override BindingKeyword ModelDefinitionType { get { return (BindingKeyword)ModelDefinitionTypeString; } }

        /// <inheritdoc />
        public override XName XmlElementName
        {
            get { return XName.Get(ModelDefinitionTypeString, VeriStandSourceModelConstants.VeriStandDefinitionSchema); }
        }

        /// <summary>
        /// Uses the same name and schema as XmlElementName, so persisted elements are read back
        /// through this method.
        /// </summary>
        [XmlParserFactoryMethod(ModelDefinitionTypeString, VeriStandSourceModelConstants.VeriStandDefinitionSchema)]
        [ExportDefinitionFactory(ModelDefinitionTypeString)]
        public static Element Create(IElementCreateInfo elementCreateInfo)
        {
            var sdfFilePath = elementCreateInfo.Host.CreateInstance<SdfFilePath>();
            sdfFilePath.Initialize(elementCreateInfo);
            return sdfFilePath;
        }

        /// <summary>
        /// Gets sdf path.
        /// </summary>
        public string SdfPath
        {
            get
            {
                return _sdfPath;
            }

            set
            {
                // An equal value is skipped, so setting the same path enlists nothing.
                if (SdfPath != value)
                {
                    string oldString = _sdfPath;
                    _sdfPath = value;
                    // Enlists the old and new values with a callback that writes straight to the
                    // field, bypassing this setter so no second entry is recorded.
                    TransactionRecruiter.EnlistPropertyItem(this, "SdfPath", oldString, value, (f, _) => { _sdfPath = f; }, TransactionHints.Visual);
                }
            }
        }
    }
}
