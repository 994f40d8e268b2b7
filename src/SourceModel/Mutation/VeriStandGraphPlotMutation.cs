/*
 * Renames Plot elements in the VeriStand Design namespace to MixedGraphPlot and removes
 * HistoryLength from them. It then removes HistoryLength from ChannelChart elements in the same
 * namespace. Both passes include the root. The MixedGraphPlot name produced here is what
 * VeriStandSpecificGraphMutation later renames. MutateForward returns true whether or not any
 * element matched.
 */
using System;

using NationalInstruments.DynamicProperties;
using System.Xml.Linq;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    internal class VeriStandGraphPlotMutation : IXmlMutation
    {
        #region Data

        private static readonly Version _version = VersionExtensions.Parse("4.0.0d0");
        private static readonly DateTime _date = new DateTime(2015, 6, 1);

        #endregion

        #region Properties

        public Version Version
        {
            get { return _version; }
        }

        // CR570494 Changing to proper DataItem lookup type so that the IXmlMutation persistence policy
        // filters these by ECM EnvironmentBranding
        public MutationAttributes Attributes
        {
            get { return MutationAttributes.BrandAll; }
        }

        public DateTime DateAdded
        {
            get { return _date; }
        }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            // The walk covers the root and all its descendants. Renaming changes only names, not
            // the tree, so the walk is not disturbed.
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get("Plot", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                // The namespace stays the same; only the local name changes.
                element.Name = XName.Get("MixedGraphPlot", "http://www.ni.com/Controls.VeriStand.Design");

                // The HistoryLength goes to the axis, so we just blow it away here
                if (element.Attribute("HistoryLength") != null)
                {
                    element.Attribute("HistoryLength").Remove();
                }
            }

            // Remove all HistoryLength attributes
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get("ChannelChart", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                // An element without HistoryLength is skipped.
                if (element.Attribute("HistoryLength") != null)
                {
                    element.Attribute("HistoryLength").Remove();
                }
            }

            return true;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
