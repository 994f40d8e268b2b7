using System;
using System.Collections.Generic;
using System.Xml.Linq;

using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using SDA = NationalInstruments.VeriStand.SystemDefinitionAPI;

// ReSharper disable once CheckNamespace
namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Source model content for the lowpass filter calculated channel
    /// </summary>
    public class LowpassFilter : CalculatedChannel
    {
        #region dynamic Properties

        /// <summary>
        /// <see cref="PropertySymbol"/> for <see cref="LowCutoffFrequency"/>
        /// </summary>
        public static readonly PropertySymbol LowCutoffFrequencyPropertySymbol =
            Element.ExposeStaticProperty<LowpassFilter>(nameof(LowCutoffFrequency),
                obj => obj.LowCutoffFrequency,
                (obj, value) => obj.LowCutoffFrequency = (double) value,
                PropertySerializers.DoubleSerializer,
                0.125);

        /// <summary>
        /// <see cref="PropertySymbol"/> for <see cref="FilterOrder"/>
        /// </summary>
        public static readonly PropertySymbol FilterOrderPropertySymbol =
            Element.ExposeStaticProperty<LowpassFilter>(nameof(FilterOrder), obj => obj.FilterOrder, (obj, value) => obj.FilterOrder = (int) value, PropertySerializers.IntegerSerializer, 1);

        #endregion // dynamic Properties

        /// <summary>
        /// The element name
        /// </summary>
        public const string ElementName = "LowpassFilter";   // element name used for XML serialization/deserialization

        /// <summary>
        /// Allowed range for the filter order
        /// </summary>
        public static readonly IRange FilterOrderRange = NationalInstruments.Controls.Range.Create(1, 8);

        /// <summary>
        /// Keys passed to the enlisted base node set calls below. Renaming either one changes which
        /// base node property a cutoff or order edit is written to.
        /// </summary>
        private const string LowCutoffFrequencyBaseNodePropertyName = "CC:Lowpass:CutFrequency";
        private const string FilterOrderBaseNodePropertyName = "CC:Lowpass:AnalysisOrder";

        /// <summary>
        /// These defaults match those given to the property symbols (0.125 and 1), so a new
        /// instance and a deserialized one agree. The order default is the lower bound of
        /// FilterOrderRange (1 to 8).
        /// </summary>
        private double _lowCutoffFrequency = 0.125;
        private int _filterOrder = 1;

        /// <summary>
        /// BaseNode associated with this <see cref="CalculatedChannel"/>
        /// </summary>
        internal new SDA.LowpassFilter BaseNode
        {
            // The cast throws InvalidCastException if the base slot holds a different base node
            // type. A null base node passes through as null.
            get { return (SDA.LowpassFilter)base.BaseNode; }
            set
            {
                base.BaseNode = value;
            }
        }

        /// <inheritdoc />
        protected override SDA.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // Built from the model's current cutoff and order. Units are copied after construction
            // through the object initializer.
            return new SDA.LowpassFilter(uniqueName, Description, null, LowCutoffFrequency, FilterOrder) { Units = Units };
        }

        /// <summary>
        /// The base refresh runs first. Cutoff and order are only pulled while connected; otherwise
        /// the model keeps its own values.
        /// </summary>
        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();
            if (IsConnectedToSystemDefinition)
            {
                // These go through the setters, so a differing value is enlisted in the current
                // transaction and an equal one is skipped.
                LowCutoffFrequency = BaseNode.LowCutoffFrequency;
                FilterOrder = BaseNode.FilterOrder;
            }
        }

        /// <summary>
        /// Update the base node representation with the new property state
        /// </summary>
        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            // The base class handles its own properties first. Only the property named in the item
            // is pushed here, as an enlisted set, so the base node change joins the same
            // transaction.
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);

            if (item.PropertyName == nameof(LowCutoffFrequency)) this.EnlistSetDoubleProperty(BaseNode, LowCutoffFrequencyBaseNodePropertyName, LowCutoffFrequency);
            else if (item.PropertyName == nameof(FilterOrder)) this.EnlistSetI32Property(BaseNode, FilterOrderBaseNodePropertyName, FilterOrder);
        }

        /// <summary>
        /// Output terminal name
        /// </summary>
        public override string OutputTerminalName
        {
            get { return "Output"; }
        }

        /// <summary>
        /// Input terminal names
        /// </summary>
        public override IEnumerable<string> InputTerminalNames
        {
            // The single input terminal is keyed by the base node property name of the channel
            // being filtered.
            get { return EnumerableHelper.ToEnumerable(ChannelToFilterBaseNodeTypePropertyName); }
        }

        /// <summary>
        /// Gets or sets the low cutoff frequency.
        /// </summary>
        /// <value>
        /// The low cutoff frequency.
        /// </value>
        public double LowCutoffFrequency
        {
            get { return _lowCutoffFrequency; }
            set
            {
                // An equal value enlists nothing, so no empty undo step is recorded. Because NaN
                // never equals itself, assigning NaN enlists every time.
                if (_lowCutoffFrequency != value)
                {
                    // The callback writes the field directly, so undo and redo restore the value
                    // without enlisting again. The Semantic hint marks this as a model change.
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
                        nameof(LowCutoffFrequency),
                        _lowCutoffFrequency,
                        value,
                        (v, _) => { _lowCutoffFrequency = v; },
                        TransactionHints.Semantic
                    );
                    // The field is set only after enlisting, so the item records the previous
                    // value as the old one.
                    _lowCutoffFrequency = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the order of the filter.
        /// </summary>
        /// <value>
        /// The order of the filter.
        /// </value>
        public int FilterOrder
        {
            get { return _filterOrder; }
            set
            {
                // Same rule as the cutoff: equal values are not enlisted.
                if (_filterOrder != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
                        nameof(FilterOrder),
                        _filterOrder,
                        value,
                        (v, _) => { _filterOrder = v; },
                        TransactionHints.Semantic
                    );
                    // The field is assigned after the old value has been captured by the enlisted
                    // item.
                    _filterOrder = value;
                }
            }
        }

        /// <summary>
        /// Base node type property name for the input channel to filter
        /// </summary>
        public const string ChannelToFilterBaseNodeTypePropertyName = "CC:Lowpass:Chan";
        /// <summary>
        /// The unit annotation for low cutoff frequncy
        /// </summary>
        public const string LowCutoffFrequencyUnitAnnotation = "Hz";

        #region // Deserializer
        #pragma warning disable 1591, 1573 // Missing XML comment
        // ReSharper disable UnusedMember.Local
        protected LowpassFilter() {}     // for deserialization constructor
        // ReSharper restore UnusedMember.Local
        #pragma warning restore 1591, 1573

        /// <summary>
        /// The XML Element name of the LowpassFilter element
        /// </summary>
        public override XName XmlElementName { get { return XName.Get(ElementName, Element.XmlNamespace); } }

        /// <summary>
        /// <para>Creates a new instance of the <see cref="LowpassFilter"/> from XML data.
        /// My calling this method, the initialization of the LowpassFilter instance
        /// is delegated to the deserializer which will populate it with all the
        /// state stored as XML.</para>
        /// <para>You should always call this method to deserialize XML data instead
        /// of instantiating the LowpassFilter class directly.</para>
        /// </summary>
        /// <param name="elementCreateInfo">Restore data necessary for initialization.</param>
        /// <returns>The LowpassFilter instance populated with the state that is stored as XML.</returns>
        [XmlParserFactoryMethod(ElementName, Element.XmlNamespace)]
        public static LowpassFilter Create(IElementCreateInfo elementCreateInfo)
        {
            // The protected parameterless constructor leaves the state empty. Initialize fills it
            // from the stored XML.
            var channel = new LowpassFilter();
            channel.Initialize(elementCreateInfo);
            return channel;
        }
        #endregion // Deserializer
    }
}
