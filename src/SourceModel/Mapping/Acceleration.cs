using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.ConfigurationUI;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Resources;
using Path = System.IO.Path;
using NationalInstruments.CommonModel;
using BaseAcceleration = NationalInstruments.VeriStand.SystemDefinitionAPI.Acceleration;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary> 
    /// Acceleration element
    /// </summary> 
    public class Acceleration : MultipleOutputCalculatedChannel
    {
        /// <summary> 
        /// Element name without namespace prefix
        /// </summary> 
        public new const string ElementName = "Acceleration";
        /// <summary>
        /// Property name of the channel to analyze on the datasocket
        /// </summary>
        private const string ChannelToAnalyzeBaseNodePropertyName = "CC:Accel:XChan";
        /// <summary>
        /// Property name of the secondary output "velocity"
        /// </summary>
        private const string VelocityBaseNodePropertyName = "CC:Accel:VelChan";
        //Is string, because we don't want to alway drag around basenodes just looking for nodepaths which have not yet been resolved
        private string _velocityChannelNodePath;
        /// <summary>
        /// Holds the channel itself, but the VelocityChannel getter hides it once it is no longer
        /// in a document.
        /// </summary>
        private BaseNode _velocityChannel;

        #region Boilerplate

        #region XML Stuff

        /// <summary>
        /// Overriding the element name
        /// </summary>
        /// <remarks>This method is called when an element gets serialized. The XmlElementName
        /// will be added to the minidom node as the node's name. The name supplied can be relative
        /// or fully qualified XML name.</remarks>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, ApplicationDefinition.XmlNamespace); }
        }

        /// <summary> 
        /// The method for XML parser 
        /// </summary> 
        /// <param name="elementCreateInfo">system defined element create info (preferred sub element, attribute)</param> 
        /// <returns>
        /// A new instance of the Acceleration class
        /// </returns>
        [XmlParserFactoryMethod(ElementName, ApplicationDefinition.XmlNamespace)]
        public static Acceleration Create(IElementCreateInfo elementCreateInfo)
        {
            var refElement = new Acceleration();
            refElement.Initialize(elementCreateInfo);
            return refElement;
        }

        /// <summary> 
        /// Use this constructor to create new elements
        /// </summary>
        protected Acceleration() {}
        #endregion

        #endregion
        #region Base node

        /// <summary>
        /// Gets or sets the base node object for this element.
        /// </summary>
        internal new BaseAcceleration BaseNode
        {
            get { return (BaseAcceleration)base.BaseNode; }
            set { base.BaseNode = value; }
        }
        #endregion

        #region Velocity channel

        /// <summary>
        /// NotCopied keeps the stored path out of property copies. A null default means no pending
        /// path.
        /// </summary>
        public static readonly PropertySymbol VelocityChannelNodePathSymbol = ExposeStaticProperty<Acceleration>(
            nameof(VelocityChannelNodePath),
            obj => obj.VelocityChannelNodePath,
            (obj, value) => obj.VelocityChannelNodePath = (string)value,
            PropertySerializers.StringSerializer,
            null,
            PropertySymbolAttributes.NotCopied);

        public string VelocityChannelNodePath
        {
            // A live channel's own path wins. The stored path is used only while the channel is
            // unresolved or detached.
            get { return VelocityChannel?.NodePath ?? _velocityChannelNodePath; }
            private set
            {
                // The old and new values are enlisted so the transaction can restore the field
                // through the setter delegate. The field is then assigned directly.
                TransactionRecruiter.EnlistPropertyItem(
                    this,
                    nameof(VelocityChannelNodePath),
                    _velocityChannelNodePath,
                    value,
                    (v, _) => _velocityChannelNodePath = v,
                    TransactionHints.Semantic);
                _velocityChannelNodePath = value;
            }
        }
        #endregion
        #region Velocity channel
        public BaseNode VelocityChannel
        {
            // A channel no longer under a document root reads as null. This makes a deleted
            // velocity channel report as unassigned.
            get { return _velocityChannel?.GetDocumentRoot() != null ? _velocityChannel : null; }
            set
            {
                TransactionRecruiter.EnlistPropertyItem(
                    this,
                    nameof(VelocityChannel),
                    _velocityChannel,
                    value,
                    (v, _) => _velocityChannel = v,
                    TransactionHints.Semantic);
                _velocityChannel = value;
            }
        }

        #endregion

        #region Calculated channel
        protected override VeriStand.SystemDefinitionAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // Order matters: the pending path is consumed to find or create the velocity channel,
            // then cleared, since the channel now supplies its path.
            VelocityChannel = FindOrCreateSecondaryOutputChannel(VelocityChannelNodePath, uniqueName, "Velocity", isCopyPaste);
            VelocityChannelNodePath = null;
            return new BaseAcceleration(uniqueName, Description, Units, (BaseNode)null, VelocityChannel);
        }
        #endregion

        #region Source and base node synchronization

        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();
            // The velocity link is refreshed after the base refresh, so the channel always mirrors
            // the base node's current value.
            VelocityChannel = BaseNode.VelocityChannel;
        }

        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);
            // Only velocity changes are pushed to the base node's velocity property here; the base
            // handles all other properties.
            if (item.PropertyName == nameof(VelocityChannel))
                this.EnlistSetDependentNodeValue(BaseNode, VelocityBaseNodePropertyName, VelocityChannel, true);
        }

        protected override void OnDeleting()
        {
            if (BaseNode != null)
            {
                // The base node's link to the velocity channel is cleared before the base deletion
                // runs.
                this.EnlistSetDependentNodeValue(BaseNode, VelocityBaseNodePropertyName, null, true);
            }
            base.OnDeleting();
        }

        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();
            // Warns only while connected to a system definition; a disconnected node gives no
            // warning.
            if (IsConnectedToSystemDefinition && VelocityChannel == null)
                ReportMessage(this, MessageSeverity.Warning, LocalizedStrings.MappingDiagram_Acceleration_VelocityOutputUnassigned);
        }
        #endregion

        /// <summary>
        /// The name of the output terminal
        /// </summary>
        public override string OutputTerminalName => ElementName;

        /// <summary>
        /// The names of the input terminals
        /// </summary>
        public override IEnumerable<string> InputTerminalNames => ChannelToAnalyzeBaseNodePropertyName.ToEnumerable();
    }
}
