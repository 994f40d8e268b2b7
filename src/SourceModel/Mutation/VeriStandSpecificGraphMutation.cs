/*
 * Renames MixedGraphPlot to VeriStandMixedGraphPlot and ChannelChart to VeriStandChart, both
 * within the VeriStand Design namespace and including the root. Attributes and children are kept.
 * The VeriStandMixedGraphPlot produced here is what MoveGraphToLabVIEWMutation later turns into
 * VeriStandChartPlot. MutateForward returns true whether or not anything matched.
 */
using System;
using System.Collections.Generic;

using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    internal class VeriStandSpecificGraphMutation : IXmlMutation
    {
        #region Data

        private readonly Version _version = VersionExtensions.Parse("4.6.0d7");
        private readonly DateTime _date = new DateTime(2016, 6, 15);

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
            // Only the local name changes; each matching element is renamed once during this walk.
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get("MixedGraphPlot", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                element.Name = XName.Get("VeriStandMixedGraphPlot", "http://www.ni.com/Controls.VeriStand.Design");
            }

            // Rename all ChannelChart elements
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get("ChannelChart", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                // The attributes and children of each renamed element are kept as they are.
                element.Name = XName.Get("VeriStandChart", "http://www.ni.com/Controls.VeriStand.Design");
            }

            return true;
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
