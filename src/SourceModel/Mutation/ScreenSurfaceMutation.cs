/*
 * Moves ScreenSurface elements from the ScreenModel namespace to the Core namespace and keeps
 * their local name. MutateForward renames each match, including the root, and rewrites an xmlns
 * declaration that names the old namespace. When anything moved, it reports the Core namespace
 * with this mutation's Version in addedNamespaces; otherwise that output stays null.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// Updates ScreenSurface XElement namespaces from ScreenModel --> ConfigurationBasedSoftware.Core.
    /// </summary>
    public class ScreenSurfaceMutation : IXmlMutation
    {
        #region Data

        private static readonly Version _version = VersionExtensions.Parse("4.0.0d1");
        private static readonly DateTime _date = new DateTime(2016, 5, 6);

        #endregion

        #region Properties

        public Version Version
        {
            get { return _version; }
        }

        public DateTime DateAdded
        {
            get { return _date; }
        }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool mutated = false;

            // Remap ScreenSurface namespace to Core from ScreenModel.
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get("ScreenSurface", "http://www.ni.com/VeriStand.UIManager.ScreenModel")))
            {
                // Only the namespace changes; the local name is reused.
                element.Name = XName.Get(element.Name.LocalName, "http://www.ni.com/ConfigurationBasedSoftware.Core");

                var namespaceAttribute = element.Attribute("xmlns");

                // Compared case-insensitively. A declaration naming any other namespace is left
                // unchanged.
                if (namespaceAttribute != null && namespaceAttribute.Value.Equals("http://www.ni.com/VeriStand.UIManager.ScreenModel", StringComparison.OrdinalIgnoreCase))
                {
                    namespaceAttribute.SetValue("http://www.ni.com/ConfigurationBasedSoftware.Core");
                }

                mutated = true;
            }

            // The dictionary is created only when at least one element moved.
            if (mutated)
            {
                addedNamespaces = new Dictionary<string, Version>();
                addedNamespaces["http://www.ni.com/ConfigurationBasedSoftware.Core"] = Version;
            }

            return mutated;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotImplementedException();
        }

        // CR570494 Changing to proper DataItem lookup type so that the IXmlMutation persistence policy
        // filters these by ECM EnvironmentBranding
        public MutationAttributes Attributes
        {
            get
            {
                return MutationAttributes.BrandAll;
            }
        }

        #endregion
    }
}
