using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Common;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class is used to serialize id pairings for gateway sequence and control Guids
    /// </summary>
    public class SerializableSequenceGuidPairModel : UserSetting
    {
        #region Fields

        /// <summary>
        /// This the name of the element that will be stored in the source model
        /// </summary>
        private const string ElementName = "SerializableSequenceGuidPair";
        #endregion

        #region Properties

        /// <summary>
        /// Gets the control guid associated with the gateway sequenceId
        /// </summary>
        public string ControlGuid
        {
            get
            {
                return _controlGuid;
            }

            set
            {
                // A notification is enlisted only when the value differs, so reassigning the same
                // string raises nothing.
                if (_controlGuid != value)
                {
                    _controlGuid = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, "ControlGuid");
                }
            }
        }

        /// <summary>
        /// Gets the gateway sequence id associated with the control guid
        /// </summary>
        public string GatewaySequenceId
        {
            get
            {
                return _gatewaySequenceId;
            }

            set
            {
                // A notification is enlisted only when the value differs, so reassigning the same
                // string raises nothing.
                if (_gatewaySequenceId != value)
                {
                    _gatewaySequenceId = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, "GatewaySequenceId");
                }
            }
        }

        /// <inheritdoc />
        public override XName XmlElementName
        {
            // The element name and schema here must match the parser factory attribute below, or
            // saved pairs will not load.
            get { return XName.Get(ElementName, VeriStandSourceModelConstants.VeriStandDefinitionSchema); }
        }
        #endregion

        #region BackingFields

        private string _controlGuid;
        private string _gatewaySequenceId;
        #endregion

        #region Factory

        /// <summary>
        /// Keyed on the same name and schema as XmlElementName. Renaming ElementName moves both
        /// together.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSourceModelConstants.VeriStandDefinitionSchema)]
        public static Element CreateSerializableSequenceGuidPair(IElementCreateInfo info)
        {
            // Both strings start null until Initialize or the setters assign them.
            var item = new SerializableSequenceGuidPairModel();
            item.Initialize(info);
            return item;
        }
        #endregion

        /// <summary>
        /// An identifier for the <see cref="ControlGuid"/> property
        /// </summary>
        public static readonly PropertySymbol ControlGuidPropertySymbol = ExposeStaticProperty<SerializableSequenceGuidPairModel>(
                "ControlGuid",
                obj => obj.ControlGuid,
                (obj, value) => obj.ControlGuid = (string)value,
                PropertySerializers.StringSerializer,
                string.Empty
                );

        /// <summary>
        /// An identifier for the <see cref="GatewaySequenceId"/> property
        /// </summary>
        public static readonly PropertySymbol GatewaySequenceIdPropertySymbol = ExposeStaticProperty<SerializableSequenceGuidPairModel>(
                "GatewaySequenceId",
                obj => obj.GatewaySequenceId,
                (obj, value) => obj.GatewaySequenceId = (string)value,
                PropertySerializers.StringSerializer,
                string.Empty
                );
    }
}
