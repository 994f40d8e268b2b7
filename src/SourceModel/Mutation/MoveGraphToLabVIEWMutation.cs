/*
 * Renames a fixed set of graph-related elements from the VeriStand Design namespace to new names
 * and namespaces, such as MixedGraphAxis to HmiChartAxis in the Core namespace. MutateForward
 * takes one snapshot of the root and all its descendants, then walks the MoveInfo table in order,
 * renaming each matching element and rewriting its xmlns declaration. Elements that become
 * RangeLabeledDivisions also have their attributes rebuilt: two are renamed and one is dropped.
 * The result is true when any element matched; addedNamespaces is always left null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <remarks>
    /// Scraping Graph elements out of VeriStandDesignDefinition.xsd into LabVIEW Design XSD namespace as part of CR 510734.
    /// </remarks>
    internal class MoveGraphToLabVIEWMutation : IXmlMutation
    {
        #region Data

        private readonly Version _version = VersionExtensions.Parse("4.6.0d21");
        private readonly DateTime _date = new DateTime(2016, 7, 25);

        /// <summary>
        /// One table entry. An element matches only when both its local name and its namespace
        /// equal OldName and OldNamespace. It then takes NewName in NewNamespace.
        /// </summary>
        internal struct MoveInfo
        {
            internal string OldName;
            internal string OldNamespace;
            internal string NewName;
            internal string NewNamespace;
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
            // Growing list of Graph elements to scrape out of VeriStand DesignDefinition schema.
            // [OldName, OldNamespace, NewName, NewNamespace]
            var elementList = new MoveInfo[]
            {
                new MoveInfo { OldName = "MixedGraphAxis", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "HmiChartAxis", NewNamespace = "http://www.ni.com/ConfigurationBasedSoftware.Core" },
                new MoveInfo { OldName = "RangeLabeledDivisions", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "RangeLabeledDivisions",  NewNamespace = "http://www.ni.com/Controls.LabVIEW.Design" },
                new MoveInfo { OldName = "VeriStandMixedGraphPlot", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "VeriStandChartPlot",  NewNamespace = "http://www.ni.com/Controls.VeriStand.Design" },
                new MoveInfo { OldName = "PlotLegend", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "HmiChartPlotLegend", NewNamespace = "http://www.ni.com/ConfigurationBasedSoftware.Core"},
                new MoveInfo { OldName = "CursorLegend", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "HmiChartCursorLegend",  NewNamespace = "http://www.ni.com/ConfigurationBasedSoftware.Core" },
                new MoveInfo { OldName = "ScaleLegend", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "HmiChartScaleLegend",  NewNamespace = "http://www.ni.com/ConfigurationBasedSoftware.Core" },
                new MoveInfo { OldName = "GraphTools", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "GraphTools",  NewNamespace = "http://www.ni.com/Controls.LabVIEW.Design" },
                new MoveInfo { OldName = "PlotRenderer", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "PlotRenderer",  NewNamespace = "http://www.ni.com/Controls.LabVIEW.Design" },
                new MoveInfo { OldName = "GridLines", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "GridLines",  NewNamespace = "http://www.ni.com/Controls.LabVIEW.Design" },
                new MoveInfo { OldName = "Cursor", OldNamespace = "http://www.ni.com/Controls.VeriStand.Design", NewName = "Cursor",  NewNamespace = "http://www.ni.com/Controls.LabVIEW.Design" }
            };

            // The root itself is searched as well, because DescendantsAndSelf includes it.
            var elementRootElement = rootElement;

            // We need to match now.
            var descendantsList = elementRootElement.DescendantsAndSelf().ToList();

            foreach (var move in elementList)
            {
                // The lambda below captures this per-iteration copy of the current table entry.
                var moveLocal = move;
                foreach (var element in descendantsList.Where((element) => element.Name.LocalName == moveLocal.OldName && element.Name.NamespaceName == moveLocal.OldNamespace))
                {
                    // Rename element and change the namespace declaration to target.
                    element.Name = XName.Get(moveLocal.NewName, moveLocal.NewNamespace);
                    // Keeps the element's default namespace declaration equal to its new
                    // namespace, so the declaration and the element's name agree when the document
                    // is saved.
                    element.SetAttributeValue("xmlns", moveLocal.NewNamespace);

                    // Additional fields that need to be translated, based on target element.
                    if (moveLocal.NewName == "RangeLabeledDivisions")
                    {
                        var attributes = element.Attributes().ToList();

                        // RangeDivisionsMode --> Mode
                        var localXAttribute = attributes.FirstOrDefault((p) => p.Name == "RangeDivisionsMode");

                        if (localXAttribute != null)
                        {
                            // Only the name changes; the value is copied verbatim. For example,
                            // RangeDivisionsMode="[RangeDivisionsMode]Auto" becomes
                            // Mode="[RangeDivisionsMode]Auto".
                            var modeAttribute = new XAttribute("Mode", localXAttribute.Value);
                            attributes.Add(modeAttribute);
                            attributes.Remove(localXAttribute);
                        }

                        // RangeLabelsVisibility --> LabelVisibility
                        localXAttribute = attributes.FirstOrDefault((p) => p.Name == "RangeLabelsVisibility");

                        if (localXAttribute != null)
                        {
                            var labelVisibilityAttribute = new XAttribute("LabelVisibility", localXAttribute.Value);
                            attributes.Add(labelVisibilityAttribute);
                            attributes.Remove(localXAttribute);
                        }

                        // BaseGridLinesVisibility kept its name.

                        // Drop BaselineAlignment since it's no longer supported.
                        localXAttribute = attributes.FirstOrDefault((p) => p.Name == "BaselineAlignment");
                        if (localXAttribute != null)
                        {
                            attributes.Remove(localXAttribute);
                        }

                        // Removes every current attribute and adds the list in order. This
                        // includes the xmlns value set above, so that declaration survives.
                        element.ReplaceAttributes(attributes);
                    }

                    // Set for every matched element, whether or not any attributes were changed.
                    mutated = true;
                }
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
