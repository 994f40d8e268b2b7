using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Peak and valley channel
    /// </summary>
    public class PeakAndValley : MultipleOutputCalculatedChannel
    {
        /// <summary>
        /// The path fields hold node paths read from file until the channels are resolved. The
        /// channel fields hold the resolved nodes.
        /// </summary>
        private string _valleyChannelNodePath;
        private string _offsetChannelNodePath;
        private BaseNode _valleyChannel;
        private BaseNode _offsetChannel;

        /// <summary>
        /// Property names on the system definition node.
        /// UpdateBaseNodeRepresentationOnPropertyChange and OnDeleting write through these names.
        /// </summary>
        private const string ChannelToAnalyzeBaseNodePropertyName = "CC:Peak:XChan";
        private const string ResetBaseNodePropertyName = "CC:Peak:Reset";
        private const string HysteresisBaseNodePropertyName = "CC:Peak:Hysteresis";
        private const string ValleyBaseNodePropertyName = "CC:Peak:ValleyChan";
        private const string OffsetBaseNodePropertyName = "CC:Peak:OffsetChan";

        #region Constructor
        /// <summary>
        /// initialize an instance of PeakAndValley
        /// </summary>
        protected PeakAndValley()
            : base()
        {
        }

        /// <summary>
        /// backing store of BaseNode
        /// </summary>
        internal new NationalInstruments.VeriStand.SystemDefinitionAPI.PeakAndValley BaseNode
        {
            get
            {
                // Throws InvalidCastException if the base node is of another type.
                return (NationalInstruments.VeriStand.SystemDefinitionAPI.PeakAndValley)base.BaseNode;
            }

            set
            {
                base.BaseNode = value;
            }
        }


        #endregion

        /// <summary>
        /// name of XML element
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, VeriStandSchemaDefinitions.XmlNamespace); }
        }

        /// <summary>
        /// Factory method to create an instance of the source model element that conforms to the provided element schema.
        /// Must internal not be NotPublic due to restrictions on Reflection based obfuscator.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSchemaDefinitions.XmlNamespace)]
        public static PeakAndValley Create(IElementCreateInfo elementCreateInfo)
        {
            PeakAndValley mappingDiagramNode = new PeakAndValley();
            mappingDiagramNode.Initialize(elementCreateInfo);
            return (PeakAndValley)mappingDiagramNode;
        }

        #region Properties
        /// <summary>
        /// Gets or Sets the value for the property Reset.
        /// </summary>
        private uint _reset = 100;
        /// <summary>
        /// The field default of 100 equals the default given to ResetPropertySymbol; keep the two
        /// in step.
        /// </summary>
        public uint Reset
        {
            get
            {
                return _reset;
            }

            set
            {
                // Equal values enlist nothing, so no undo entry is made. Enlisting before the
                // assignment records the current value as the old one.
                if (_reset != value)
                {
                    this.EnlistPropertyItem(nameof(Reset), _reset, value, (v, reason) => _reset = v, TransactionHints.Semantic);
                    _reset = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the value for the property Hysteresis.
        /// </summary>
        private double _hysteresis = 0.2;
        /// <summary>
        /// The field default of 0.2 equals the default given to HysteresisPropertySymbol. The
        /// change check compares exactly.
        /// </summary>
        public double Hysteresis
        {
            get
            {
                return _hysteresis;
            }

            set
            {
                if (_hysteresis != value)
                {
                    this.EnlistPropertyItem(nameof(Hysteresis), _hysteresis, value, (v, reason) => _hysteresis = v, TransactionHints.Semantic);
                    _hysteresis = value;
                }
            }
        }

        /// <summary>
        /// Name of the terminal for the output (within activity diagram). Never null-valued.
        /// </summary>
        public override string OutputTerminalName => "Peak";

        /// <summary>
        /// The node path of the valley channel
        /// </summary>
        public string ValleyChannelNodePath
        {
            // The resolved channel's path wins. The stored path is used only while no channel is
            // resolved or the channel has left the document.
            get => ValleyChannel?.NodePath ?? _valleyChannelNodePath;

            private set
            {
                // Unlike Reset, this setter has no change check, so every set enlists a
                // transaction item.
                this.EnlistPropertyItem(nameof(ValleyChannelNodePath), _valleyChannelNodePath, value, 
                    (v, _) => _valleyChannelNodePath = v, TransactionHints.Semantic);
                _valleyChannelNodePath = value;
            }
        }

        /// <summary>
        /// The valley channel
        /// </summary>
        public BaseNode ValleyChannel
        {
            get
            {
                // A channel that is no longer under a document root reads as null.
                // ReportMessagesForNode then reports the output as unassigned.
                if (_valleyChannel?.GetDocumentRoot() != null)
                {
                    return _valleyChannel;
                }

                return null;
            }

            set
            {
                this.EnlistPropertyItem(nameof(ValleyChannel), _valleyChannel, value, 
                   (v, _) => _valleyChannel = v, TransactionHints.Semantic);
                _valleyChannel = value;
            }
        }

        /// <summary>
        /// The node path of the offset channel
        /// </summary>
        public string OffsetChannelNodePath
        {
            get => OffsetChannel?.NodePath ?? _offsetChannelNodePath;
            private set
            {
                this.EnlistPropertyItem(nameof(OffsetChannelNodePath), _offsetChannelNodePath, value, 
                    (v, _) => _offsetChannelNodePath = v, TransactionHints.Semantic);
                _offsetChannelNodePath = value;
            }
        }

        /// <summary>
        /// The offset channel
        /// </summary>
        public BaseNode OffsetChannel
        {
            get
            {
                if (_offsetChannel?.GetDocumentRoot() != null)
                {
                    return _offsetChannel;
                }

                return null;
            }

            set
            {
                this.EnlistPropertyItem(nameof(OffsetChannel), _offsetChannel, value, 
                    (v, _) => _offsetChannel = v, TransactionHints.Semantic);
                _offsetChannel = value;
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Name of the possible input terminals (within activity diagram). Never null-valued.
        /// </summary>
        public override IEnumerable<string> InputTerminalNames => ChannelToAnalyzeBaseNodePropertyName.ToEnumerable();

        /// <summary>
        /// Create CalculatedChannel
        /// </summary>
        /// <param name="uniqueName"></param>
        /// <param name="isCopyPaste"></param>
        /// <returns></returns>
        protected override VeriStand.SystemDefinitionAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // The stored paths are read here before being cleared below. After this the path
            // getters rely on the channels' NodePath.
            ValleyChannel = FindOrCreateSecondaryOutputChannel(ValleyChannelNodePath, uniqueName, "Valley", isCopyPaste);
            OffsetChannel = FindOrCreateSecondaryOutputChannel(OffsetChannelNodePath, uniqueName, "Offset", isCopyPaste);
            // Clearing goes through the private setter, so it is enlisted and undoable.
            ValleyChannelNodePath = null;
            OffsetChannelNodePath = null;

            // Units is copied onto the new system definition channel.
            return new NationalInstruments.VeriStand.SystemDefinitionAPI.PeakAndValley(uniqueName, Description, null,
                ValleyChannel, OffsetChannel, Reset, Hysteresis)
            {
                Units = Units
            };
        }

        /// <summary>
        /// updates the mapping diagram node using the base node
        /// </summary>
        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();
            // Reset and Hysteresis enlist only when they differ. The channel setters always
            // enlist.
            Reset = BaseNode.Reset;
            Hysteresis = BaseNode.Hysteresis;
            ValleyChannel = BaseNode.ChannelForValley;
            OffsetChannel = BaseNode.ChannelForOffset;
        }

        /// <summary>
        /// Report all associated messages for this MappingDiagram Node
        /// Note: this is a virtual method that needs to be overridden in sub classes
        /// for adding messages
        /// </summary>
        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();
            // Missing outputs are reported only for nodes connected to the system definition.
            if (IsConnectedToSystemDefinition)
            {
                if (ValleyChannel == null)
                {
                    ReportMessage(this, MessageSeverity.Error, LocalizedStrings.MappingDiagram_PeakAndValley_ValleyOutputUnassigned);
                }
                if (OffsetChannel == null)
                {
                    ReportMessage(this, MessageSeverity.Error, LocalizedStrings.MappingDiagram_PeakAndValley_OffsetOutputUnassigned);
                }
            }
        }

        /// <summary>
        /// Update the custom base node representation
        /// </summary>
        /// <param name="item"></param>
        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);
            // Each changed property is mapped to its base-node property. Other properties are
            // handled only by the base call.
            if (item.PropertyName == nameof(Reset))
            {
                this.EnlistSetU32Property(BaseNode, ResetBaseNodePropertyName, Reset);
            }
            else if (item.PropertyName == nameof(Hysteresis))
            {
                this.EnlistSetDoubleProperty(BaseNode, HysteresisBaseNodePropertyName, Hysteresis);
            }
            else if (item.PropertyName == nameof(ValleyChannel))
            {
                this.EnlistSetDependentNodeValue(BaseNode, ValleyBaseNodePropertyName, ValleyChannel);
            }
            else if (item.PropertyName == nameof(OffsetChannel))
            {
                this.EnlistSetDependentNodeValue(BaseNode, OffsetBaseNodePropertyName, OffsetChannel);
            }
        }

        /// <summary>
        /// Called during the deletion to dereference valley and offset channel if it has been deleted.
        /// </summary>
        protected override void OnDeleting()
        {
            // The dependencies are cleared before the base deletion runs. With no base node there
            // is nothing to clear.
            if (BaseNode != null)
            {
                this.EnlistSetDependentNodeValue(BaseNode, ValleyBaseNodePropertyName, (BaseNode)null);
                this.EnlistSetDependentNodeValue(BaseNode, OffsetBaseNodePropertyName, (BaseNode)null);
            }

            base.OnDeleting();
        }
        #endregion

        /// <summary>
        /// name of the node
        /// </summary>
        public new const string ElementName = "PeakAndValley";

        /// <summary>
        /// for serialization of NodePath
        /// </summary>
        public static readonly PropertySymbol ValleyChannelNodePathSymbol = ExposeStaticProperty<PeakAndValley>(
            nameof(ValleyChannelNodePath),
            obj => obj.ValleyChannelNodePath,
            (obj, value) => obj.ValleyChannelNodePath = (string)value,
            PropertySerializers.StringSerializer,
            null,
            PropertySymbolAttributes.AlwaysSerialize);

        /// <summary>
        /// for serialization of NodePath
        /// </summary>
        public static readonly PropertySymbol OffsetChannelNodePathSymbol = ExposeStaticProperty<PeakAndValley>(
            nameof(OffsetChannelNodePath),
            obj => obj.OffsetChannelNodePath,
            (obj, value) => obj.OffsetChannelNodePath = (string)value,
            PropertySerializers.StringSerializer,
            null,
            PropertySymbolAttributes.AlwaysSerialize);

        /// <summary>
        /// for designer serialization of property Reset
        /// </summary>
        public static readonly PropertySymbol ResetPropertySymbol = ExposeStaticProperty<PeakAndValley>(
            nameof(PeakAndValley.Reset),
            obj => obj.Reset,
            (obj, value) => obj.Reset = (uint)value,
            PropertySerializers.UnsignedIntegerSerializer,
            100
            );

        /// <summary>
        /// for designer serialization of property Hysteresis
        /// </summary>
        public static readonly PropertySymbol HysteresisPropertySymbol = ExposeStaticProperty<PeakAndValley>(
            nameof(PeakAndValley.Hysteresis),
            obj => obj.Hysteresis,
            (obj, value) => obj.Hysteresis = (double)value,
            PropertySerializers.DoubleSerializer,
            0.2);
    }
}
