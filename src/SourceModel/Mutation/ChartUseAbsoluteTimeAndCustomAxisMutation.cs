using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.SourceModel.Mutation;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// Mutates the chart use absolute time property.
    /// Previous type of model object used with previous namespace: HmiChartAxis - ConfigurationBasedSoftware.Core
    /// Latest model object for Vi &lt; 9.2 versions: HmiChartAxis - ConfigurationBasedSoftware.Core (Lazy with Alias)
    /// Latest model object for Vi &gt;= 9.2 versions: VeriStandChartAxis - VeriStand namespace
    /// </summary>
    public class ChartUseAbsoluteTimeAndCustomAxisMutation : ForwardMutation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartUseAbsoluteTimeAndCustomAxisMutation"/> class.
        /// </summary>
        public ChartUseAbsoluteTimeAndCustomAxisMutation(string version, DateTime date) : base(version, date)
        {
        }

        /// <inheritdoc />
        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // This mutation never declares additional namespaces.
            addedNamespaces = null;
            bool didMutationHappen = false;
            foreach (var chartElement in rootElement.Descendants(XName.Get("VeriStandChart", "http://www.ni.com/VeriStand")))
            {
                // Reports a change whenever any chart exists, even if none of its axes needed
                // renaming.
                didMutationHappen = true;
                // Reset per chart so each chart's flag depends only on its own axes.
                bool useAbsoluteTime = false;
                foreach (var axisElement in chartElement.Descendants(XName.Get("HmiChartAxis", "http://www.ni.com/ConfigurationBasedSoftware.Core")))
                {
                    //alias and custom namespace
                    axisElement.Name = XName.Get("VeriStandChartAxis", "http://www.ni.com/VeriStand");
                    // Declares the VeriStand namespace as the default on the renamed axis element.
                    axisElement.SetAttributeValue("xmlns", "http://www.ni.com/VeriStand");

                    // Only horizontal axes can switch a chart to absolute time.
                    if (axisElement.Attribute(XName.Get("Orientation"))?.Value == "[SMOrientation]Horizontal")
                    {
                        // Only the first divisions element and its first label presenter are
                        // checked; either being absent yields null.
                        var labelPresenterElement = axisElement.Descendants(XName.Get("RangeLabeledDivisions", "http://www.ni.com/Controls.LabVIEW.Design")).FirstOrDefault()?
                            .Descendants(XName.Get("p.LabelPresenter", "http://www.ni.com/Controls.LabVIEW.Design")).FirstOrDefault();
                        if (labelPresenterElement != null)
                        {
                            if (labelPresenterElement.Attribute(XName.Get("Kind"))?.Value == "LVTime")
                            {
                                useAbsoluteTime = true;
                            }
                        }
                    }
                }
                // Written on every chart, so charts without a time-labelled horizontal axis get an
                // explicit false.
                chartElement.SetAttributeValue(XName.Get("UseAbsoluteTime"), useAbsoluteTime ? "[bool]true" : "[bool]false");
            }
            return didMutationHappen;
        }
    }
}
