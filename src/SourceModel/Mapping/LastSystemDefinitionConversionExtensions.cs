/*
 * Keeps a text copy of a system definition's last conversion as a user setting on its envoy, and
 * hands it back as UTF-8 bytes. SaveSystemDefinitionConversion asks the envoy's referenced file
 * service to save the file into a stream, reads the whole stream as text and stores it on the
 * setting, creating and attaching the setting first if the envoy has none. RetrieveLastConversion
 * only reads and never creates the setting, so it reports false until a save has stored non-empty
 * text.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
   public static class LastSystemDefinitionConversionExtensions
   {
      public static void SaveSystemDefinitionConversion(this Envoy systemDefinitionEnvoy)
      {
         var lastSystemDefinitionConversion = LastSystemDefinitionConversion.GetOrCreate(systemDefinitionEnvoy);
         var fileService = (ReferencedFileService)SystemDefinitionReferencedFileService.FromEnvoy(systemDefinitionEnvoy);
         using (var stream = fileService.SaveReferencedFileToStream())
         {
            // The save can leave the stream position wherever writing stopped; rewinding makes
            // ReadToEnd start from the first byte.
            stream.Position = 0;
            var streamReader = new StreamReader(stream);
            lastSystemDefinitionConversion.SerializedLastConversion = streamReader.ReadToEnd();
         }
      }

      public static bool RetrieveLastConversion(this Envoy systemDefinitionEnvoy, out byte[] data)
      {
         data = null;
         var lastSystemDefinitionConversion = LastSystemDefinitionConversion.GetFrom(systemDefinitionEnvoy);
         // Data stays null and false is returned both when the envoy has no such setting and when
         // the stored text is null or empty.
         if (!string.IsNullOrEmpty(lastSystemDefinitionConversion?.SerializedLastConversion))
         {
            // The stored string is turned back into bytes as UTF-8, whatever encoding the reader
            // detected when the text was saved.
            data = Encoding.UTF8.GetBytes(lastSystemDefinitionConversion.SerializedLastConversion);
            return true;
         }

         return false;
      }

      private class LastSystemDefinitionConversion : UserSetting
      {
         private const string ElementName = nameof(LastSystemDefinitionConversion);

         public override XName XmlElementName => XName.Get(ElementName, XmlNamespaces.VeriStandNamespace);

         /// <summary>
         /// Used by the XML parser for elements with this name in the VeriStand namespace: it
         /// builds the setting with the parameterless constructor and then runs Initialize.
         /// </summary>
         [XmlParserFactoryMethod(ElementName, XmlNamespaces.VeriStandNamespace)]
         public static LastSystemDefinitionConversion Create(IElementCreateInfo elementCreateInfo)
         {
            var lastSystemDefinitionConversion = new LastSystemDefinitionConversion();
            lastSystemDefinitionConversion.Initialize(elementCreateInfo);
            return lastSystemDefinitionConversion;
         }

         public LastSystemDefinitionConversion()
         {

         }

         private LastSystemDefinitionConversion(Envoy envoy) : base(envoy)
         {
         }

         public string SerializedLastConversion { get; set; }

         public static LastSystemDefinitionConversion GetFrom(Envoy envoy)
         {
            return (LastSystemDefinitionConversion)envoy.GetUserSetting(ElementName);
         }

         public static LastSystemDefinitionConversion GetOrCreate(Envoy envoy)
         {
            // Reuses the setting already on the envoy when there is one, so repeated saves write
            // into the same setting object.
            return (LastSystemDefinitionConversion)envoy.GetUserSetting(ElementName) ??CreateNewManager(envoy);
         }

         private static LastSystemDefinitionConversion CreateNewManager(Envoy envoy)
         {
            var userSetting = new LastSystemDefinitionConversion(envoy);
            envoy.SetUserSetting(userSetting);

            return userSetting;
         }
         /// <summary>
         /// Exposes SerializedLastConversion as a property symbol with a string serializer and an
         /// empty-string default.
         /// </summary>
         public static readonly PropertySymbol SerializedLastConversionPropertySymbol =
            ExposeStaticProperty<LastSystemDefinitionConversion>(nameof(SerializedLastConversion), manager => manager.SerializedLastConversion,
                                 (manager, value) => manager.SerializedLastConversion = (string) value,
                                 PropertySerializers.StringSerializer, string.Empty);
      }
   }
}
