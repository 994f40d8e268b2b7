using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using BaseNodeType = NationalInstruments.VeriStand.SystemStorage.BaseNodeType;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
   public class SlscMappingNode : MappingDiagramNode
   {
      public const string ElementName = "SlscMappingNode";

      /// <summary>
      /// Recursively retrives, from this <see cref="BaseNodeType"/>, all descendant <see cref="BaseNodeType"/>s that are
      /// channels or channel groups. Certain descendants of Slsc modules will not be included.
      /// </summary>
      /// <param name="recursePredicate">
      /// An optional predicate that allows the caller to explicitly stop the recursion into descendant
      /// <see cref="BaseNodeType"/>s.
      /// /// <remarks>Note that this method does not technically recurse into channel or channel group children,
      /// since channels should not have such children.</remarks>If the <paramref name="recursePredicate"/> returns false
      /// when passed a channel or channel group, then the channel or channel group and all of its children will be still be
      /// explicitly included (not on the basis of the <paramref name="recursePredicate"/>). Only the recursion into
      /// the children will stop.
      /// </param>
      /// <returns>
      /// An <see cref="IEnumerable{BaseNodeType}"/> of all descendants that are channels or channel groups (which would not
      /// include system schema objects, such as the resources node).
      /// </returns>
      public override IEnumerable<BaseNodeType> GetDescendantChannels(Predicate<BaseNodeType> recursePredicate)
      {
         // With no base node there is nothing to walk, so the result is empty.
         if (BaseNode == null)
         {
            return Enumerable.Empty<BaseNodeType>();
         }
         // Recursion goes on only when the caller's predicate allows it, and a null predicate
         // allows everything. It also stops at any node that is an SLSC module custom device, so
         // that node's children are never visited. Each node visited is turned into a base node
         // for this check.
         return BaseNode.BaseNodeType.GetDescendantChannels(null, 
                                                            bnt =>
                                                            (recursePredicate?.Invoke(bnt) ?? true) &&
                                                            !(Utilities.CreateBaseNodeFromSystemStorageNode(bnt).IsSlscModuleCustomDevice(
                                                               out _)));
      }

      /// <summary>
      /// Only the factory builds an empty node, which Initialize then fills from the parsed
      /// element.
      /// </summary>
      protected SlscMappingNode()
      {
      }

      public override XName XmlElementName => XName.Get(ElementName, XmlNamespaces.VeriStandNamespace);


      [XmlParserFactoryMethod(ElementName, XmlNamespaces.VeriStandNamespace)]
      public static SlscMappingNode Create(IElementCreateInfo elementCreateInfo)
      {
         var element = new SlscMappingNode();
         element.Initialize(elementCreateInfo);
         return element;
      }
   }
}
