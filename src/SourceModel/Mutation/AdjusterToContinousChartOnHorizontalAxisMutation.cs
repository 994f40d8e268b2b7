/*
 * Forward mutation that rewrites saved XML. Every HmiChartAxis element in the given namespace
 * whose Orientation attribute is exactly the horizontal value gets its Adjuster attribute set to
 * the continuous-chart value. Axes that already have that value are left alone. The result reports
 * whether anything changed, and no namespaces are reported as added.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.SourceModel.Mutation;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    internal class AdjusterToContinousChartOnHorizontalAxisMutation : ForwardMutation
    {
        private const string _hmiChartAxisNamespaceName = "http://www.ni.com/ConfigurationBasedSoftware.Core";

        private const string _axisOrientationXmlAttributeName = "Orientation";
        private const string _horizontalOrientationXmlValue = "[SMOrientation]Horizontal";

        private const string _axisAdjusterXmlAttributeName = "Adjuster";
        private const string _rangeAdjusterContinuousChartXmlValue = "[RangeAdjuster]ContinuousChart";

        public AdjusterToContinousChartOnHorizontalAxisMutation(string version, DateTime dateAdded)
            : base(version, dateAdded)
        {
        }

        /// <summary>
        /// Example: a horizontal axis with no Adjuster, or one with any other adjuster, gets the
        /// continuous-chart value, and the method returns true. A vertical axis, or an element
        /// without Orientation, is skipped.
        /// </summary>
        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // no namespaces where added so clear this out on the return value
            addedNamespaces = null;

            bool mutated = false;

            XName hmiChartAxisXName = XName.Get("HmiChartAxis", _hmiChartAxisNamespaceName);
            // DescendantsAndSelf also includes rootElement itself when it is an axis. Only
            // attributes change inside the loop, never elements.
            foreach (var axisElement in rootElement.DescendantsAndSelf(hmiChartAxisXName))
            {
                if (IsHorizontalAxis(axisElement))
                {
                    if (!IsAxisAdjusterContinuousChart(axisElement))
                    {
                        // Adds the attribute if it is absent and replaces it otherwise. The name
                        // has no namespace, matching how the attributes are read.
                        axisElement.SetAttributeValue(XName.Get(_axisAdjusterXmlAttributeName),
                            _rangeAdjusterContinuousChartXmlValue);
                        // Set only when a value is actually written, so a document that is already
                        // up to date reports no change.
                        mutated = true;
                    }
                }
            }

            return mutated;
        }

        private static bool IsHorizontalAxis(XElement axisElement)
        {
            string orientationValue = axisElement.Attribute(_axisOrientationXmlAttributeName)?.Value;

            // Equals is an exact, case-sensitive comparison, so a value that differs only in case
            // does not count as horizontal.
            return !string.IsNullOrEmpty(orientationValue) && orientationValue.Equals(_horizontalOrientationXmlValue);
        }
        
        private bool IsAxisAdjusterContinuousChart(XElement axisElement)
        {
            string adjusterValue = axisElement.Attribute(_axisAdjusterXmlAttributeName)?.Value;

            return !string.IsNullOrEmpty(adjusterValue) && adjusterValue.Equals(_rangeAdjusterContinuousChartXmlValue);
        }
    }
}
