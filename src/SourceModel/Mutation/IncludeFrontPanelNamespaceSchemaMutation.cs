namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using DynamicProperties;
    using NationalInstruments.SourceModel.Mutation;

    /// <summary>
    /// This mutation checks if the IncludeFrontPanelNamespace is included in the configuration source model.
    /// </summary>
    internal class IncludeFrontPanelNamespaceSchemaMutation : ForwardMutation
    {
        private static readonly XName _platformFrameworkFeatureSetName = XName.Get("SourceModelFeatureSet", "http://www.ni.com/PlatformFramework");
        private static readonly XName _namespaceName = XName.Get("ParsableNamespace", "http://www.ni.com/PlatformFramework");
        private static readonly XName _nameAttributeName = XName.Get("Name");
        private const string FrontPanelNamespaceName = "http://www.ni.com/Controls.LabVIEW.Design";

        /// <summary>
        /// Initializes a new instance of the <see cref="IncludeFrontPanelNamespaceSchemaMutation" /> class.
        /// </summary>
        /// <param name="version">The version on which the mutation has been applied</param>
        /// <param name="dateAdded">The date the configuration has been changed</param>
        public IncludeFrontPanelNamespaceSchemaMutation(string version, DateTime dateAdded)
            : base(version, dateAdded)
        {
        }

        /// <summary>
        /// Checks if the FrontPanelNamespace is present in the source model. If it's not, adds the FrontPanelNamespace to the configuration.
        /// </summary>
        /// <param name="rootElement">The root XML element of the mutation.</param>
        /// <param name="addedNamespaces">Dictionary of namespaces that were brought in by the mutation.  Null if no namespaces were added.</param>
        /// <returns><c>true</c> if the mutation was successful, <c>false</c> if not.</returns>
        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;

            // Only the first SourceModelFeatureSet is examined. When there is none, the namespace
            // is treated as missing.
            var platformFrameworkFeatureSet = rootElement.Descendants(_platformFrameworkFeatureSetName).FirstOrDefault();
            if (platformFrameworkFeatureSet != null)
            {
                // ParsableNamespace entries are matched at any depth under the feature set, by
                // exact Name.
                foreach (var frontpanelNamespace in platformFrameworkFeatureSet.Descendants(_namespaceName))
                {
                    var nameAttribute = frontpanelNamespace.Attribute(_nameAttributeName);
                    if (nameAttribute != null && nameAttribute.Value == FrontPanelNamespaceName)
                    {
                        // The namespace is already declared, so nothing is reported,
                        // addedNamespaces stays null, and the result is false.
                        return false;
                    }
                }
            }

            // The XML is not edited here. The namespace is only reported through addedNamespaces,
            // paired with version 7.1.0d3, and true is returned.
            addedNamespaces = new Dictionary<string, Version> { { FrontPanelNamespaceName, VersionExtensions.Parse("7.1.0d3") } };
            return true;
        }
    }
}
