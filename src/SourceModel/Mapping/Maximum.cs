using System.Xml.Linq;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using Cnl = NationalInstruments.VeriStand.SystemDefinitionAPI.Maximum;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
   /// <summary>
   /// Mapping element for the Maximum calculated channel. Each override below supplies the
   /// "CC:Max:" keys, which set it apart from other bounded numeric channels.
   /// </summary>
   public class Maximum : BoundedNumericCalculatedChannel
   {
      public const string ElementName = "Maximum";

      #region BaseNodeType property names.

      /// <summary>
      /// CreateCalculatedChannel stores the constant flags and values under these keys, so renaming
      /// one changes what gets written.
      /// </summary>
      public override string IsXConstantBaseNodePropertyName => "CC:Max:XConstant";

      public override string IsYConstantBaseNodePropertyName => "CC:Max:YConstant";

      public override string XConstantValueBaseNodePropertyName => "CC:Max:XConstValue";

      public override string YConstantValueBaseNodePropertyName => "CC:Max:YConstValue";

      public override string XChannelBaseNodePropertyName => "CC:Max:XChan";

      public override string YChannelBaseNodePropertyName => "CC:Max:YChan";

      public override string OutputTerminalName => ElementName;

      #endregion

      #region BaseNode helper methods

      /// <summary>
      /// Determines whether the specified calculated channel <paramref name="baseNode"/> has a X channel that is a constant value.
      /// </summary>
      /// <param name="baseNode"></param>
      /// <returns></returns>
      public override bool GetIsXConstantBaseNodeValue(BaseNode baseNode)
      {
         // The cast throws InvalidCastException unless baseNode is the system definition's Maximum
         // channel.
         return ((Cnl) baseNode).XIsConstant;
      }

      /// <summary>
      /// Determines whether the specified calculated channel <paramref name="baseNode"/> has a constant Y channel that is a constant value.
      /// </summary>
      /// <param name="baseNode"></param>
      /// <returns></returns>
      public override bool GetIsYConstantBaseNodeValue(BaseNode baseNode)
      {
         return ((Cnl) baseNode).YIsConstant;
      }

      /// <summary>
      /// Gets the constant X value of the specified calculated channel <paramref name="baseNode"/>.
      /// </summary>
      /// <param name="baseNode"></param>
      /// <returns></returns>
      public override double GetXConstantValueBaseNodeValue(BaseNode baseNode)
      {
         return ((Cnl) baseNode).XConstantValue;
      }

      /// <summary>
      /// Gets the constant Y value of the specified calculated channel <paramref name="baseNode"/>.
      /// </summary>
      /// <param name="baseNode"></param>
      /// <returns></returns>
      public override double GetYConstantValueBaseNodeValue(BaseNode baseNode)
      {
         return ((Cnl) baseNode).YConstantValue;
      }

      #endregion

      protected override VeriStand.SystemDefinitionAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
      {
         // Cnl is the system definition's Maximum, not this class, even though both share the
         // name.
         var result = new Cnl(uniqueName, Description);
         result.Units = Units;
         result.BaseNodeType.SetBooleanProperty(IsXConstantBaseNodePropertyName, IsXConstant);
         result.BaseNodeType.SetBooleanProperty(IsYConstantBaseNodePropertyName, IsYConstant);
         result.BaseNodeType.SetDoubleProperty(XConstantValueBaseNodePropertyName, XConstantValue);
         result.BaseNodeType.SetDoubleProperty(YConstantValueBaseNodePropertyName, YConstantValue);
         return result;
      }

      /// <summary>
      /// Protected so that instances come through Create, which always runs Initialize.
      /// </summary>
      protected Maximum()
      {
      }

      public override XName XmlElementName => XName.Get(ElementName, XmlNamespaces.VeriStandNamespace);

      /// <summary>
      /// Registers Create as the parser for this element. It uses the same name and namespace as
      /// XmlElementName, so saved elements load back as Maximum.
      /// </summary>
      [XmlParserFactoryMethod(ElementName, XmlNamespaces.VeriStandNamespace)]
      public static Maximum Create(IElementCreateInfo elementCreateInfo)
      {
         var element = new Maximum();
         element.Initialize(elementCreateInfo);
         return element;
      }
   }
}
