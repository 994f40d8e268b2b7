using System;
using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

// ReSharper disable once CheckNamespace
namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// The class <see cref="Minimum"/> provides deserialization support for
    /// the Minimum element.
    /// </summary>
    public class Minimum : BoundedNumericCalculatedChannel
    {
        /// <summary>
        /// The element name
        /// </summary>
        public const string ElementName = "Minimum";

        /// <summary>
        /// Gets the name of the is x constant base node property.
        /// </summary>
        public override string IsXConstantBaseNodePropertyName
        {
            // All keys for this channel share the "CC:Min:" prefix, which keeps them apart from
            // the keys of other calculated channel types.
            get { return "CC:Min:XConstant"; }
        }

        /// <summary>
        /// Gets the name of the is y constant base node property.
        /// </summary>
        public override string IsYConstantBaseNodePropertyName
        {
            get { return "CC:Min:YConstant"; }
        }

        /// <summary>
        /// Gets the name of the x constant value base node property.
        /// </summary>
        public override string XConstantValueBaseNodePropertyName
        {
            get { return "CC:Min:XConstValue"; }
        }

        /// <summary>
        /// Gets the name of the y constant value base node property.
        /// </summary>
        public override string YConstantValueBaseNodePropertyName
        {
            get { return "CC:Min:YConstValue"; }
        }

        /// <summary>
        /// Gets the name of the x channel base node property.
        /// </summary>
        public override string XChannelBaseNodePropertyName
        {
            // Unlike the constant keys, the x and y channel keys are not written in
            // CreateCalculatedChannel.
            get { return "CC:Min:XValue"; }
        }

        /// <summary>
        /// Gets the name of the y channel base node property.
        /// </summary>
        public override string YChannelBaseNodePropertyName
        {
            get { return "CC:Min:YValue"; }
        }

        /// <summary>
        /// Gets the name of the output terminal.
        /// </summary>
        public override string OutputTerminalName
        {
            // The output terminal shares the element name, so both read "Minimum".
            get { return ElementName; }
        }

        /// <summary>
        /// Gets the boolean value of the IsXConstant from the base node property.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>
        /// The boolean value of the IsXConstant from the base node property.
        /// </returns>
        public override bool GetIsXConstantBaseNodeValue(BaseNode baseNode)
        {
            // The cast throws InvalidCastException when the base node is not a system definition
            // Minimum, so callers must pass only nodes of that type.
            return ((VeriStand.SystemDefinitionAPI.Minimum) baseNode).XIsConstant;
        }

        /// <summary>
        /// Gets the boolean value of the IsYConstant from the base node property.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>
        /// The boolean value of the IsYConstant from the base node property.
        /// </returns>
        public override bool GetIsYConstantBaseNodeValue(BaseNode baseNode)
        {
            return ((VeriStand.SystemDefinitionAPI.Minimum) baseNode).YIsConstant;
        }

        /// <summary>
        /// Gets the double value of the XConstantValue from the base node property.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>
        /// The double value of the XConstantValue from the base node property.
        /// </returns>
        public override double GetXConstantValueBaseNodeValue(BaseNode baseNode)
        {
            return ((VeriStand.SystemDefinitionAPI.Minimum) baseNode).XConstantValue;
        }

        /// <summary>
        /// Gets the double value of the YConstantValue from the base node property.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>
        /// The double value of the YConstantValue from the base node property.
        /// </returns>
        public override double GetYConstantValueBaseNodeValue(BaseNode baseNode)
        {
            return ((VeriStand.SystemDefinitionAPI.Minimum) baseNode).YConstantValue;
        }

        /// <summary>
        /// Creates the calculated channel.
        /// </summary>
        /// <param name="uniqueName">The unique name.</param>
        /// <param name="isCopyPaste">Boolean indicating whether the creation
        /// is called from a copy paste operation.</param>
        /// <returns>
        /// The minimum calculated channel.
        /// </returns>
        protected override VeriStand.SystemDefinitionAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // The channel takes this element's description and units. The x and y constant flags
            // and values are set on its base node type just below.
            var minimum = new VeriStand.SystemDefinitionAPI.Minimum(uniqueName, Description, null, null) {Units = Units};
            // Each key comes from the matching name override above, so renaming a key there
            // changes the key written on every new channel.
            minimum.BaseNodeType.SetBooleanProperty(IsXConstantBaseNodePropertyName, IsXConstant);
            minimum.BaseNodeType.SetBooleanProperty(IsYConstantBaseNodePropertyName, IsYConstant);
            minimum.BaseNodeType.SetDoubleProperty(XConstantValueBaseNodePropertyName, XConstantValue);
            minimum.BaseNodeType.SetDoubleProperty(YConstantValueBaseNodePropertyName, YConstantValue);
            return minimum;
        }

        #region // Deserializer
        #pragma warning disable 1591, 1573 // Missing XML comment
        // ReSharper disable UnusedMember.Local
        protected Minimum() {}     // for deserialization constructor
        // ReSharper restore UnusedMember.Local
        #pragma warning restore 1591, 1573

        /// <summary>
        /// The XML Element name of the Minimum element
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, Element.XmlNamespace);

        /// <summary>
        /// <para>Creates a new instance of the <see cref="Minimum"/> from XML data.
        /// My calling this method, the initialization of the Minimum instance
        /// is delegated to the deserializer which will populate it with all the
        /// state stored as XML.</para>
        /// <para>You should always call this method to deserialize XML data instead
        /// of instantiating the Minimum class directly.</para>
        /// </summary>
        /// <param name="elementCreateInfo">Restore data necessary for initialization.</param>
        /// <returns>The Minimum instance populated with the state that is stored as XML.</returns>
        [XmlParserFactoryMethod(ElementName, Element.XmlNamespace)]
        public static Minimum Create(IElementCreateInfo elementCreateInfo)
        {
            // The protected constructor leaves every field at its default. Initialize fills the
            // instance from the stored XML before it is returned.
            var minimum = new Minimum();
            minimum.Initialize(elementCreateInfo);
            return minimum;
        }
        #endregion // Deserializer
    }
}
