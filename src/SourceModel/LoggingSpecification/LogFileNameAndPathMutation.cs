using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
   /// <summary>
   /// Xml mutation which removes the log properties from export documents saved with 4.0, so upgraging 
   /// an export document which VeriStand 4.0 was saved with will not have the log properties which are not valid in 4.0
   /// </summary>
   public class LogFileNameAndPathMutation : IXmlMutation
   {
      /// <summary>
      /// Version of this mutation for a particular document element
      /// </summary>
      /// <remarks>
      /// <note type="introduction">Versioning</note>
      /// The version of this mutation indicates which version of the document element this mutation should be applied to. If
      /// the version of the document element in the document is less than the version of this mutation, the mutation is not applied 
      /// and cannot be applied until the mutated version of the document element has been saved by 4.0.
      /// </remarks>
      private static readonly Version _version = VersionExtensions.Parse("4.0.0d1");

      /// <summary>
      /// Date that this mutation was added
      /// </summary>
      private static readonly DateTime _date = new DateTime(2016, 2, 15);

      /// <summary>
      /// Returns <c>MutationAttributes.Required</c> since the application document was changed between 4.0 and
      /// version 4.7. Accordingly it is necessary to remove the <c>ReportExportPath</c> attribute from the document.
      /// If we do not remove this attribute 4.0 will attempt to parse the newer document and find this attribute 
      /// which it will not be able to parse.
      /// </summary>
      /// <remarks>
      /// If we did not remove this attribute we would need to increment the version of the document, which we want to avoid.
      /// </remarks>
      public MutationAttributes Attributes
      { get { return MutationAttributes.Required; } }

      /// <summary>
      /// Version of this mutation
      /// </summary>
      /// <remarks>
      /// <seealso cref="IXmlMutation.Version"/>
      /// </remarks>
      public Version Version
      { get { return _version; } }

      /// <summary>
      /// Date that this mutation was added
      /// </summary>
      /// <remarks>
      /// <seealso cref="IXmlMutation.DateAdded"/>
      /// </remarks>
      public DateTime DateAdded
      { get { return _date; } }

      /// <summary>
      /// Removes the unnecessary attributes from the document element.
      /// </summary>
      /// <param name="rootElement">Element to modify.</param>
      /// <param name="addedNamespaces">Namespaces added to element children as a result of this mutation (optional),
      /// Always set to <c>null</c> when reverting a mutation.</param>
      /// <returns><c>True</c> if this mutation modified the element, otherwise <c>false</c>.</returns>
      /// <remarks>
      /// <seealso cref="IXmlMutation.MutateForward"/>
      /// </remarks>
      public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
      {
         // This mutation only removes attributes, so it adds no namespaces.
         addedNamespaces = null;
         bool mutated = false;
         // DescendantsAndSelf includes the root itself, so a root that is the logging element is
         // also handled. Matching is by full name, so an element with this local name in another
         // namespace is skipped.
         foreach (var descendant in rootElement.DescendantsAndSelf(XName.Get("LoggingConfigurationModel", "http://www.ni.com/VeriStand.Screen.SupportingDocuments")))
         {
            // This check has to run before the removals below, because once they run there is no
            // way to tell whether anything was present. Any one of the three attributes is enough
            // to count as a change.
            if (descendant.Attribute("LogFilePath") != null || descendant.Attribute("ReportExportPath") != null || descendant.Attribute("DiademResultsFilePath") != null)
            {
               mutated = true;
            }
            // Setting an attribute value to null removes the attribute. If it is absent the call
            // does nothing, so a second run over the same element leaves it unchanged.
            descendant.SetAttributeValue("LogFilePath", null);
            descendant.SetAttributeValue("ReportExportPath", null);
            descendant.SetAttributeValue("DiademResultsFilePath", null);
         }
         // This is false when no matched element had any of the three attributes, and also when no
         // element matched at all.
         return mutated;
      }

      /// <summary>
      /// Does not implement MutateBackward since this mutation is for an older version.
      /// </summary>
      /// <param name="rootElement">Mutated document element.</param>
      /// <param name="addedNamespaces">Document element namespaces added by this mutation.</param>
      /// <returns><c>false</c> since this method is not implemented.</returns>
      /// <remarks>
      /// <seealso cref="IXmlMutation.MutateBackward"/>
      /// </remarks>
      public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
      {
         // The backward step leaves the element untouched and reports no change.
         addedNamespaces = null;
         return false;
      }
   }
}
