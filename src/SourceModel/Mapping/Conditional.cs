using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using SDAPI = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents a call to the Conditional VeriStand.Utilities module.
    /// </summary>
    public class Conditional : CalculatedChannel
    {
        #region Constants
        //This node's link to the System Definition through the BaseNode.
        private const string YConstantValueBaseNodePropertyName = "CC:Cond:YConstValue";
        private const string WConstantValueBaseNodePropertyName = "CC:Cond:WConstValue";
        private const string ZConstantValueBaseNodePropertyName = "CC:Cond:ZConstValue";
        private const string ComparisonModeBaseNodePropertyName = "CC:Cond:ComparisonMode";
        /// <summary>
        /// The name of the below input value from its corresponding <see cref="MappingDiagramNodeTerminal"/>.
        /// </summary>
        public const string IsYConstantBaseNodePropertyName = "CC:Cond:YConstant";
        /// <summary>
        /// The name of the below input value from its corresponding <see cref="MappingDiagramNodeTerminal"/>.
        /// </summary>
        public const string IsWConstantBaseNodePropertyName = "CC:Cond:WConstant";
        /// <summary>
        /// The name of the below input value from its corresponding <see cref="MappingDiagramNodeTerminal"/>.
        /// </summary>
        public const string IsZConstantBaseNodePropertyName = "CC:Cond:ZConstant";
        /// <summary>
        /// The name of the <see cref="MappingDiagramNodeTerminal"/> that is associated with this input.
        /// </summary>
        public const string XChannelBaseNodePropertyName = "CC:Cond:XChan";
        /// <summary>
        /// The name of the <see cref="MappingDiagramNodeTerminal"/> that is associated with this input.
        /// </summary>
        public const string YChannelBaseNodePropertyName = "CC:Cond:YChan";
        /// <summary>
        /// The name of the <see cref="MappingDiagramNodeTerminal"/> that is associated with this input.
        /// </summary>
        public const string WChannelBaseNodePropertyName = "CC:Cond:WChan";
        /// <summary>
        /// The name of the <see cref="MappingDiagramNodeTerminal"/> that is associated with this input.
        /// </summary>
        public const string ZChannelBaseNodePropertyName = "CC:Cond:ZChan";
        /// <summary>
        /// The element name used in the serialized mapping module source XML file.
        /// </summary>
        public new const string ElementName = "Conditional";
        #endregion Constants

        #region Data Members
        /// <summary>
        /// The defaults, false and 0, match the defaults declared in the property symbols.
        /// </summary>
        private bool _isYConstant;
        private bool _isWConstant;
        private bool _isZConstant;
        private double _yConstantValue;
        private double _wConstantValue;
        private double _zConstantValue;
        private ushort _comparisonMode;
        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Constructor for the Conditional class. This class is intended to be used from XMLDeserialization.
        /// </summary>
        protected Conditional()
            : base()
        {
        }
        #endregion Constructors

        #region Element Methods
        /// <inheritdoc/>
        public override XName XmlElementName => XName.Get(ElementName, "http://www.vendor.example/VeriStand");
        #endregion Element Methods

        #region Properties
        internal new SDAPI.Conditional BaseNode
        {
            // The cast assumes base.BaseNode holds an SDAPI.Conditional or null; any other type
            // throws InvalidCastException.
            get => (SDAPI.Conditional)base.BaseNode;
            set => base.BaseNode = value;
        }

        /// <inheritdoc />
        protected override SDAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // ComparisonMode is passed to the constructor. The flags and constant values go into
            // the property bag under the same keys that
            // UpdateBaseNodeRepresentationOnPropertyChange writes and RefreshFromBaseNode reads.
            var conditionalChannel = new SDAPI.Conditional(uniqueName, Description, ComparisonMode)
            {
                Units = Units
            };
            conditionalChannel.BaseNodeType.SetBooleanProperty(IsYConstantBaseNodePropertyName, IsYConstant);
            conditionalChannel.BaseNodeType.SetBooleanProperty(IsWConstantBaseNodePropertyName, IsWConstant);
            conditionalChannel.BaseNodeType.SetBooleanProperty(IsZConstantBaseNodePropertyName, IsZConstant);
            conditionalChannel.BaseNodeType.SetDoubleProperty(YConstantValueBaseNodePropertyName, YConstantValue);
            conditionalChannel.BaseNodeType.SetDoubleProperty(WConstantValueBaseNodePropertyName, WConstantValue);
            conditionalChannel.BaseNodeType.SetDoubleProperty(ZConstantValueBaseNodePropertyName, ZConstantValue);
            return conditionalChannel;
        }

        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();

            // The base state is refreshed first. When the node is not connected, the local flags,
            // values and mode keep what they hold.
            if (!IsConnectedToSystemDefinition)
            {
                return;
            }

            // The flags are read from the node's property bag by key, while the constant values
            // and the mode come from typed members of SDAPI.Conditional. Each assignment goes
            // through a setter, so only values that differ enlist transaction items.
            BaseNode.BaseNodeType.GetBooleanProperty(IsYConstantBaseNodePropertyName, out var isYConstantValue);
            IsYConstant = isYConstantValue;
            BaseNode.BaseNodeType.GetBooleanProperty(IsWConstantBaseNodePropertyName, out var isWConstantValue);
            IsWConstant = isWConstantValue;
            BaseNode.BaseNodeType.GetBooleanProperty(IsZConstantBaseNodePropertyName, out var isZConstantValue);
            IsZConstant = isZConstantValue;
            YConstantValue = BaseNode.YConstantValue;
            WConstantValue = BaseNode.WConstantValue;
            ZConstantValue = BaseNode.ZConstantValue;
            ComparisonMode = BaseNode.ComparisonMode;
        }

        /// <inheritdoc />
        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);
            // Maps each changed property to its base node key. Names not listed here are left to
            // the base call above. ComparisonMode is written as U16 to match its ushort type.
            switch (item.PropertyName)
            {
                case nameof(IsYConstant):
                    this.EnlistSetBooleanProperty(BaseNode, IsYConstantBaseNodePropertyName, IsYConstant);
                    break;
                case nameof(IsWConstant):
                    this.EnlistSetBooleanProperty(BaseNode, IsWConstantBaseNodePropertyName, IsWConstant);
                    break;
                case nameof(IsZConstant):
                    this.EnlistSetBooleanProperty(BaseNode, IsZConstantBaseNodePropertyName, IsZConstant);
                    break;
                case nameof(YConstantValue):
                    this.EnlistSetDoubleProperty(BaseNode, YConstantValueBaseNodePropertyName, YConstantValue);
                    break;
                case nameof(WConstantValue):
                    this.EnlistSetDoubleProperty(BaseNode, WConstantValueBaseNodePropertyName, WConstantValue);
                    break;
                case nameof(ZConstantValue):
                    this.EnlistSetDoubleProperty(BaseNode, ZConstantValueBaseNodePropertyName, ZConstantValue);
                    break;
                case nameof(ComparisonMode):
                    this.EnlistSetU16Property(BaseNode, ComparisonModeBaseNodePropertyName, ComparisonMode);
                    break;
            }
        }

        /// <summary>
        /// Call <paramref name="destinationTerminal"/>'s action so that it can reflect the connection on the system definition.
        /// If the <paramref name="destinationTerminal"/> is connecting to this Conditional Test, it will clear the Is Constant
        /// boolean for the given slot.
        /// </summary>
        /// <param name="sourceTerminal">The terminal from which the wire originates</param>
        /// <param name="destinationTerminal">The terminal connected to the end of the wire</param>
        internal override void ReflectConnectionInSystemDefinition(
            MappingDiagramNodeTerminal sourceTerminal,
            MappingDiagramNodeTerminal destinationTerminal)
        {
            // Only a wire that ends on an input terminal of this node clears a flag. When the node
            // is not connected to a System Definition, the flag is left untouched.
            if (IsConnectedToSystemDefinition && destinationTerminal.IsInput())
            {
                //Clear the Is Constant boolean for the given slot
                ClearIsConstant(BaseNode, destinationTerminal.PropertyName);
            }

            // The flag is cleared before the base class reflects the connection, so both changes
            // are enlisted in that order.
            base.ReflectConnectionInSystemDefinition(sourceTerminal, destinationTerminal);
        }

        /// <inheritdoc />
        protected override void SetInputToBaseNode(SDAPI.BaseNode calculatedChannel, string propertyName, SDAPI.BaseNode input)
        {
            base.SetInputToBaseNode(calculatedChannel, propertyName, input);

            // A null input means the slot was emptied. The constant flag is then left as it is, so
            // a slot that had its flag set reads its constant again.
            if (input != null)
            {
                //Clear the Is Constant boolean for the given slot
                ClearIsConstant(calculatedChannel, propertyName);
            }
        }

        /// <summary>
        /// Turns off the constant flag for the slot a channel was wired into, so that slot takes
        /// its value from the channel. Only Y, W and Z carry a constant flag; X and any other name
        /// fall through and change nothing.
        /// </summary>
        private void ClearIsConstant(SDAPI.BaseNode calculatedChannel, string propertyName)
        {
            switch (propertyName)
            {
                case WChannelBaseNodePropertyName:
                    IsWConstant = false; // This will also clear the value on the SD through indirection
                    // The flag is written to the node passed in rather than to BaseNode, so a
                    // caller such as SetInputToBaseNode updates the node it is working on.
                    this.EnlistSetBooleanProperty(calculatedChannel, IsWConstantBaseNodePropertyName, false);
                    break;
                case YChannelBaseNodePropertyName:
                    IsYConstant = false; // This will also clear the value on the SD through indirection
                    this.EnlistSetBooleanProperty(calculatedChannel, IsYConstantBaseNodePropertyName, false);
                    break;
                case ZChannelBaseNodePropertyName:
                    IsZConstant = false; // This will also clear the value on the SD through indirection
                    this.EnlistSetBooleanProperty(calculatedChannel, IsZConstantBaseNodePropertyName, false);
                    break;
            }
        }

        /// <inheritdoc />
        protected override bool ShouldReportChannelNotSpecifiedMessageForInputTerminal(MappingDiagramNodeTerminal inputTerminal, out string messageText)
        {
            // Y, W and Z are reported missing only when they are not set to a constant, and they
            // use the message that mentions the constant. X has no constant option, so X and any
            // other terminal always report, with the plain message.
            switch (inputTerminal.Name)
            {
                case YChannelBaseNodePropertyName:
                    messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant;
                    return !IsYConstant;
                case WChannelBaseNodePropertyName:
                    messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant;
                    return !IsWConstant;
                case ZChannelBaseNodePropertyName:
                    messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant;
                    return !IsZConstant;
                default:
                    messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecified;
                    return true;
            }
        }

        /// <inheritdoc />
        protected override bool IsChannelConfiguredToUseConstantValue(MappingDiagramNodeTerminal inputTerminal)
        {
            switch (inputTerminal.Name)
            {
                case YChannelBaseNodePropertyName:
                    return IsYConstant;
                case WChannelBaseNodePropertyName:
                    return IsWConstant;
                case ZChannelBaseNodePropertyName:
                    return IsZConstant;
                // X and any unknown terminal never use a constant.
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override string OutputTerminalName => "Output";

        /// <inheritdoc />
        public override IEnumerable<string> InputTerminalNames { get; } = new[]
        {
            XChannelBaseNodePropertyName,
            YChannelBaseNodePropertyName,
            WChannelBaseNodePropertyName,
            ZChannelBaseNodePropertyName
        };

        /// <inheritdoc />
        public override IDocumentation CreateDocumentationForTerminal(Terminal terminal)
        {
            // This assumes the base returns a Documentation and the terminal is a
            // MappingDiagramNodeTerminal; any other type throws InvalidCastException. This switch
            // keys on PropertyName, while the other terminal switches key on Name.
            var documentation = (Documentation)base.CreateDocumentationForTerminal(terminal);
            switch (((MappingDiagramNodeTerminal)terminal).PropertyName)
            {
                case YChannelBaseNodePropertyName when IsYConstant:
                    // Appends the constant to the terminal name. For example, a name "Y" with
                    // value 2.5 becomes "Y (2.5)". The number is formatted with the current
                    // culture, so it may read "Y (2,5)".
                    documentation.Name += $" ({YConstantValue})";
                    break;
                case WChannelBaseNodePropertyName when IsWConstant:
                    documentation.Name += $" ({WConstantValue})";
                    break;
                case ZChannelBaseNodePropertyName when IsZConstant:
                    documentation.Name += $" ({ZConstantValue})";
                    break;
            }
            return documentation;
        }

        #region Property Definitions
        /// <summary>
        /// <see cref="Conditional.IsYConstant"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol IsYConstantPropertySymbol = ExposeStaticProperty(
            nameof(IsYConstant),
            (Conditional obj) => obj.IsYConstant,
            (obj, value) => obj.IsYConstant = (bool)value,
            PropertySerializers.BooleanSerializer,
            false);

        /// <summary>
        /// <see cref="Conditional.IsWConstant"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol IsWConstantPropertySymbol = ExposeStaticProperty(
            nameof(IsWConstant),
            (Conditional obj) => obj.IsWConstant,
            (obj, value) => obj.IsWConstant = (bool)value,
            PropertySerializers.BooleanSerializer,
            false);

        /// <summary>
        /// <see cref="Conditional.IsZConstant"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol IsZConstantPropertySymbol = ExposeStaticProperty(
            nameof(IsZConstant),
            (Conditional obj) => obj.IsZConstant,
            (obj, value) => obj.IsZConstant = (bool)value,
            PropertySerializers.BooleanSerializer,
            false);

        /// <summary>
        /// <see cref="Conditional.YConstantValue"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol YConstantValuePropertySymbol = ExposeStaticProperty(
            nameof(YConstantValue),
            (Conditional obj) => obj.YConstantValue,
            (obj, value) => obj.YConstantValue = (double)value,
            PropertySerializers.DoubleSerializer,
            0d);

        /// <summary>
        /// <see cref="Conditional.WConstantValue"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol WConstantValuePropertySymbol = ExposeStaticProperty(
            nameof(WConstantValue),
            (Conditional obj) => obj.WConstantValue,
            (obj, value) => obj.WConstantValue = (double)value,
            PropertySerializers.DoubleSerializer,
            0d);

        /// <summary>
        /// <see cref="Conditional.ZConstantValue"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol ZConstantValuePropertySymbol = ExposeStaticProperty(
            nameof(ZConstantValue),
            (Conditional obj) => obj.ZConstantValue,
            (obj, value) => obj.ZConstantValue = (double)value,
            PropertySerializers.DoubleSerializer,
            0d);

        /// <summary>
        /// <see cref="Conditional.ComparisonMode"/>'s property symbol.
        /// </summary>
        public static readonly PropertySymbol ComparisonModePropertySymbol = ExposeStaticProperty(
            nameof(ComparisonMode),
            (Conditional obj) => obj.ComparisonMode,
            (obj, value) => obj.ComparisonMode = (ushort)value,
            PropertySerializers.UnsignedShortSerializer,
            (ushort)0);

        /// <summary>
        /// Whether or not the Y terminal will expect a constant or a channel for input.
        /// </summary>
        public bool IsYConstant
        {
            get { return _isYConstant; }
            set
            {
                if (_isYConstant != value)
                {
                    // The old value is enlisted before the field changes so the transaction can
                    // restore it. The undo callback writes the field directly, which bypasses this
                    // setter and records no new item. Assigning the current value enlists nothing.
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(IsYConstant), _isYConstant, value,
                        (v, reason) => _isYConstant = v, TransactionHints.Semantic);
                    _isYConstant = value;
                }
            }
        }

        /// <summary>
        /// Whether or not the W terminal will expect a constant or a channel for input.
        /// </summary>
        public bool IsWConstant
        {
            get { return _isWConstant; }
            set
            {
                if (_isWConstant != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(IsWConstant), _isWConstant, value,
                        (v, reason) => _isWConstant = v, TransactionHints.Semantic);
                    _isWConstant = value;
                }
            }
        }

        /// <summary>
        /// Whether or not the Z terminal will expect a constant or a channel for input.
        /// </summary>
        public bool IsZConstant
        {
            get { return _isZConstant; }
            set
            {
                if (_isZConstant != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(IsZConstant), _isZConstant, value,
                        (v, reason) => _isZConstant = v, TransactionHints.Semantic);
                    _isZConstant = value;
                }
            }
        }

        /// <summary>
        /// The numeric value of Y.
        /// </summary>
        public double YConstantValue
        {
            get { return _yConstantValue; }
            set
            {
                // NaN never equals itself, so assigning NaN enlists a new transaction item every
                // time, even when the field already holds NaN. The same holds for the W and Z
                // values.
                if (_yConstantValue != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(YConstantValue), _yConstantValue, value,
                        (v, reason) => _yConstantValue = v, TransactionHints.Semantic);
                    _yConstantValue = value;
                }
            }
        }

        /// <summary>
        /// The numeric value of W.
        /// </summary>
        public double WConstantValue
        {
            get { return _wConstantValue; }
            set
            {
                if (_wConstantValue != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(WConstantValue), _wConstantValue, value,
                        (v, reason) => _wConstantValue = v, TransactionHints.Semantic);
                    _wConstantValue = value;
                }
            }
        }

        /// <summary>
        /// The numeric value of Z.
        /// </summary>
        public double ZConstantValue
        {
            get { return _zConstantValue; }
            set
            {
                if (_zConstantValue != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(ZConstantValue), _zConstantValue, value,
                        (v, reason) => _zConstantValue = v, TransactionHints.Semantic);
                    _zConstantValue = value;
                }
            }
        }

        /// <summary>
        /// The comparison mode of the block if it exists
        /// </summary>
        public ushort ComparisonMode
        {
            // The property symbol's setter unboxes with (ushort)value, so it must receive a boxed
            // ushort. A boxed int, even 3, throws InvalidCastException.
            get { return _comparisonMode; }
            set
            {
                if (_comparisonMode != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(ComparisonMode), _comparisonMode, value,
                        (v, reason) => _comparisonMode = v, TransactionHints.Semantic);
                    _comparisonMode = value;
                }
            }
        }
        #endregion Property Definitions
        #endregion Properties

        #region Xml Parser Methods
        /// <summary>
        /// Create an instance of the Conditional class after deserialization.
        /// </summary>
        /// <param name="elementCreateInfo">Element create info for this instance.</param>
        /// <returns>Deserialized Conditional instance.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.vendor.example/VeriStand")]
        public static Conditional Create(IElementCreateInfo elementCreateInfo)
        {
            // The constructor is protected, so the parser builds instances here, and Initialize
            // runs before the instance is handed back.
            var conditionalChannel = new Conditional();
            conditionalChannel.Initialize(elementCreateInfo);
            return conditionalChannel;
        }
        #endregion Xml Parser Methods
    }
}
