using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using SysDefApi = NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage.Utilities;
using StorageLookup = NationalInstruments.VeriStand.SystemStorage.Utilities.NodeLookup;
using SystemStorage = NationalInstruments.VeriStand.SystemStorage;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A <see cref="MappingDiagramNode"/> that represents a Average.
    /// </summary>
    public class Average : CalculatedChannel
    {
        const string PointsBaseNodePropertyName = "CC:Ave:NPoints";

        #region Protected Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Average"/> class.
        /// </summary>
        protected Average()
        {
        }
        #endregion

        /// <summary>
        /// Gets the XML element name to use when persisting.
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        #region Dynamic properties

        /// <summary>
        /// The dynamic property symbol that provides access to Points.
        /// </summary>
        public static readonly PropertySymbol PointsPropertySymbol
            = ExposeStaticProperty<Average>("Points", obj => obj.Points, (obj, value) => obj.Points = (uint)value, PropertySerializers.UnsignedIntegerSerializer, 10);

        /// <summary>
        /// This default must stay equal to the default of 10 given to PointsPropertySymbol.
        /// </summary>
        private uint _points = 10;

        /// <summary>
        /// Gets/sets the points.
        /// </summary>
        public uint Points
        {
            get
            {
                return _points;
            }
            set
            {
                // Assigning an equal value records no transaction item and leaves the field
                // unchanged.
                if (_points != value)
                {
                    // Record the old value before overwriting it, so undo can restore it. The undo
                    // callback writes the field directly and so does not enlist another
                    // transaction item.
                    TransactionRecruiter.EnlistPropertyItem(this, "Points", _points, value, (v, _) => _points = v, TransactionHints.Semantic);
                    _points = value;
                }
            }
        }
        #endregion
        #region Factory methods
        /// <summary>
        /// Creates a new instance of the <see cref="Average"/> class for parsing.
        /// </summary>
        /// <param name="elementCreateInfo">The element creation and parsing information.</param>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static Average Create(IElementCreateInfo elementCreateInfo)
        {
            var newInstance = new Average();
            newInstance.Initialize(elementCreateInfo);
            return newInstance;
        }
        #endregion

        internal SysDefApi.Average BaseNode
        {
            get
            {
                // This throws if the base node is not a SysDefApi.Average.
                return (SysDefApi.Average)base.BaseNode;
            }

            set { base.BaseNode = value; }
        }
        #region Overriden protected methods

        /// <summary>
        /// Create the calculated channel base node.
        /// </summary>
        /// <param name="uniqueName">The name for the new base node.</param>
        /// <param name="isCopyPaste">Whether the channel is created from copy and paste.</param>
        /// <returns></returns>
        protected override SysDefApi.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // The base node takes the current Description and Points at creation time. Units are
            // copied after construction.
            var newNode = new SysDefApi.Average(uniqueName, this.Description, this.Points, null);
            newNode.Units = this.Units;
            return newNode;
        }

        /// <summary>
        /// Refreshes from the <see cref="MappingDiagramNode.BaseNode"/>.
        /// </summary>
        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();
            // This goes through the setter, so a value that differs from the current one is
            // enlisted as a transaction item.
            this.Points = this.BaseNode.NumberOfPoints;
        }
        #endregion
        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);

            if (item.PropertyName == "Points")
            {
                // Only a "Points" change is pushed to the base node. This string must match the
                // name enlisted in the setter, or the base node will never be updated.
                this.EnlistSetU32Property(this.BaseNode, PointsBaseNodePropertyName, this.Points);
            }
        }
        #region Public properties

        /// <summary>
        /// Gets the input terminal for this node
        /// </summary>
        public MappingDiagramNodeTerminal InputTerminal
        {
            get
            {
                // The node has exactly one input, the channel to average. First() throws if no
                // terminals have been created yet.
                return (MappingDiagramNodeTerminal)InputTerminals.First();
            }
        }
        #endregion

        /// <summary>
        /// Gets the name of the output terminal.
        /// </summary>
        public override string OutputTerminalName
        {
            get
            {
                // The output terminal reuses the XML element name "Average".
                return Average.ElementName;
            }
        }
        /// <summary>
        /// The name of the base node property that represents the channel to average.
        /// </summary>
        public const string ChannelToAverageBaseNodePropertyName = "CC:Ave:Chan";

        /// <summary>
        /// The XML element name.
        /// </summary>
        public const string ElementName = "Average";

        /// <summary>
        /// Gets the input terminal names.
        /// </summary>
        public override IEnumerable<string> InputTerminalNames
        {
            get
            {
                // A single input terminal, keyed by the same "CC:Ave:Chan" name used on the base
                // node.
                return ChannelToAverageBaseNodePropertyName.ToEnumerable();
            }
        }
    }
}
