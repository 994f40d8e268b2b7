/*
 * Removes the Latch attribute from twelve Boolean-style control element types. Three of these are
 * in the Core namespace and the rest are in the VeriStand Design namespace. MutateForward scans
 * the root's descendants once per type name and removes Latch wherever it is present. The result
 * is true when at least one attribute was removed.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// Removes the Latch attribute of several inclusive models.
    /// </summary>
    internal class RemoveLatchPropertyMutation : IXmlMutation
    {
        #region Data

        private static readonly Version _version = VersionExtensions.Parse("4.8.0f2");
        private static readonly DateTime _date = new DateTime(2016, 11, 2);

        private static readonly string ParsableNamespaceName = "http://www.ni.com/Controls.VeriStand.Design";
        /// <summary>
        /// These are full qualified names, so an element matches only with both the listed local
        /// name and the listed namespace.
        /// </summary>
        private static readonly XName[] _models = {
                XName.Get("BooleanControl", ParsableNamespaceName),
                XName.Get("LVRadioButton", ParsableNamespaceName),
                XName.Get("LVCheckBox", ParsableNamespaceName),
                XName.Get("Switch", ParsableNamespaceName),
                XName.Get("BooleanLED", ParsableNamespaceName),
                XName.Get("AlarmLED", ParsableNamespaceName),
                XName.Get("ChannelButton", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                XName.Get("ChannelLED", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                XName.Get("ChannelSwitch", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                XName.Get("VeriStandActionButton", ParsableNamespaceName),
                XName.Get("Button", ParsableNamespaceName),
                XName.Get("LED", ParsableNamespaceName)
                };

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
            var mutated = false;

            foreach (var modelName in _models)
            {
                // Descendants excludes rootElement itself, so a root control of one of these types
                // keeps its Latch.
                foreach (var element in rootElement.Descendants(modelName))
                {
                    // Only an unqualified Latch attribute is found. Its value does not matter.
                    if (element.Attribute(XName.Get("Latch")) != null)
                    {
                        mutated = true;
                        // Removing an attribute leaves the element tree unchanged, so the
                        // Descendants walk continues normally.
                        element.Attribute(XName.Get("Latch")).Remove();
                    }
                }
            }

            return mutated;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotImplementedException();
        }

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
