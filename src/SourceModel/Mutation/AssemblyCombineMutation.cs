/*
 * Rewrites the Source attribute of Image and LVImage elements in the PlatformFramework namespace,
 * the root included, replacing each occurrence of the old assembly name with the new one. Elements
 * without a Source, or whose Source lacks the old name, are left alone. The result is true only
 * when at least one Source changed, and MutateBackward throws.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using NationalInstruments.DynamicProperties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Merge assembly changes mutation.
    /// </summary>
    internal class AssemblyCombineMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("6.2.0d0");
        private static readonly DateTime _date = new DateTime(2018, 12, 11);
        private const string OldAssemblyName = "NationalInstruments.Controls.VeriStand.Design";
        private const string NewAssemblyName = "NationalInstruments.VeriStand.Configuration";

        /// <inheritdoc/>
        public Version Version => _version;

        /// <inheritdoc/>
        public DateTime DateAdded => _date;

        /// <inheritdoc/>
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var successful = false;
            // Holds the namespace URI used for both the Image and LVImage names.
            var elementName = "http://www.ni.com/PlatformFramework";

            // Union drops an element that appears in both sequences, so no element is processed
            // twice.
            foreach (var imageElement in
                rootElement.DescendantsAndSelf(XName.Get("Image", elementName))
                    .Union(rootElement.DescendantsAndSelf(XName.Get("LVImage", elementName))))
            {
                var oldSource = imageElement.Attribute("Source")?.Value;
                // Comparing with != true skips both a missing Source, which yields null, and one
                // that does not contain the old name.
                if (oldSource?.Contains(OldAssemblyName) != true)
                {
                    continue;
                }

                successful = true;
                // Replace changes every occurrence, so a Source naming
                // NationalInstruments.Controls.VeriStand.Design;component/... becomes one naming
                // NationalInstruments.VeriStand.Configuration;component/....
                var newSource = oldSource.Replace(OldAssemblyName, NewAssemblyName);
                imageElement.SetAttributeValue(XName.Get("Source"), newSource);
            }

            return successful;
        }

        /// <inheritdoc/>
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }

        /// <inheritdoc/>
        public MutationAttributes Attributes => MutationAttributes.DoesRequireOnlyAddedContent;
    }
}
