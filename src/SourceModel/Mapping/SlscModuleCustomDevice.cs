/*
 * Custom device element for an SLSC module that also tracks the name of the chassis holding the
 * module. Changes to ChassisName go through the transaction recruiter and are exposed as a
 * property symbol. RefreshFromBaseNode fills the name in from the system definition node.
 * Instances read from XML are built by the factory, using the protected constructor followed by
 * Initialize.
 */
using System;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
   public class SlscModuleCustomDevice : CustomDevice
   {
      public const string ElementName = "SlscModuleCustomDevice";

      #region Fields

      private string _chassisName = String.Empty;

      #endregion

      protected SlscModuleCustomDevice()
      {
      }

      #region Properties

      public override XName XmlElementName => XName.Get(ElementName, XmlNamespaces.VeriStandNamespace);

      public string ChassisName
      {
         get => _chassisName;
         set
         {
            // Setting an equal value records nothing. Otherwise the old and new values are
            // enlisted together with a callback that writes the field, which the transaction can
            // use to apply either value, and then the field is updated directly.
            if (_chassisName != value)
            {
               TransactionRecruiter.EnlistPropertyItem(this,
                                                        nameof(ChassisName),
                                                        _chassisName,
                                                        value,
                                                        (v, reason) => { _chassisName = v; },
                                                        TransactionHints.Semantic);
               _chassisName = value;
            }
         }
      }

      #endregion

      #region Properties as Peers

      /// <summary>
      /// Exposes ChassisName with a string serializer and an empty-string default, which matches
      /// the field's initial value.
      /// </summary>
      public static readonly PropertySymbol ChassisNamePropertySymbol =
         ExposeStaticProperty(nameof(ChassisName),
                              (SlscModuleCustomDevice obj) => obj.ChassisName,
                              (obj, value) => obj.ChassisName = (string)value,
                              PropertySerializers.StringSerializer,
                              String.Empty);

      #endregion

      [XmlParserFactoryMethod(ElementName, XmlNamespaces.VeriStandNamespace)]
      public static SlscModuleCustomDevice Create(IElementCreateInfo elementCreateInfo)
      {
         var element = new SlscModuleCustomDevice();
         element.Initialize(elementCreateInfo);
         return element;
      }

      internal override void RefreshFromBaseNode()
      {
         base.RefreshFromBaseNode();
         // When the base node is not an SLSC module custom device, the chassis name keeps its
         // previous value.
         if (BaseNode.IsSlscModuleCustomDevice(out SLSCChassis slscChassis))
         {
            ChassisName = slscChassis.Name;
         }
      }
   }
}
