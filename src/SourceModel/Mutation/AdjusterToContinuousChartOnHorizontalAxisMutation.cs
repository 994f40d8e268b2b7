/*
 * Sets the Adjuster attribute to [RangeAdjuster]ContinuousChart on every HmiChartAxis element, the
 * root included, whose Orientation is exactly [SMOrientation]Horizontal. Any other Adjuster value,
 * or a missing one, is overwritten, and axes with another orientation or none are skipped. The
 * method returns true only if at least one axis was changed, so running it on an already converted
 * tree returns false.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using NationalInstruments.SourceModel.Mutation;

    /// <summary>
    /// Changes the value of the Adjuster property from Recent to ContinuousChart for axis elements with
    /// horizontal orientation.
    /// </summary>
    internal class AdjusterToContinuousChartOnHorizontalAxisMutation : ForwardMutation
    {
        private const string _hmiChartAxisNamespaceName = "http://www.ni.com/ConfigurationBasedSoftware.Core";
        private const string _axisOrientationXmlAttributeName = "Orientation";
        private const string _horizontalOrientationXmlValue = @"[SMOrientation]Horizontal";
        private const string _axisAdjusterXmlAttributeName = "Adjuster";
        private const string _rangeAdjusterContinuousChartXmlValue = @"[RangeAdjuster]ContinuousChart";

        /// <summary>
        /// Mutation constructor.
        /// </summary>
        /// <param name="version">Version on which the mutation was applied.</param>
        /// <param name="dateAdded">The date the mutation was added to the repository.</param>
        public AdjusterToContinuousChartOnHorizontalAxisMutation(string version, DateTime dateAdded) : base(version, dateAdded)
        {
        }

        /// <inheritdoc/>
        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var successful = false;
            var axisElementName = XName.Get("HmiChartAxis", _hmiChartAxisNamespaceName);

            // DescendantsAndSelf also matches rootElement itself when the root is an axis.
            foreach (var axisElement in rootElement.DescendantsAndSelf(axisElementName))
            {
                // Skipping axes that already hold ContinuousChart keeps successful false when
                // nothing actually changes.
                if (!IsHorizontalAxis(axisElement) || IsAxisAdjusterContinuousChart(axisElement))
                {
                    continue;
                }

                // SetAttributeValue adds the attribute when the axis has none.
                axisElement.SetAttributeValue(XName.Get(_axisAdjusterXmlAttributeName), _rangeAdjusterContinuousChartXmlValue);
                successful = true;
            }

            return successful;
        }

        private static bool IsHorizontalAxis(XElement axisElement)
        {
            // A missing attribute yields null through the null-conditional operator, and the next
            // line treats null as not horizontal.
            var orientation = axisElement.Attribute(_axisOrientationXmlAttributeName)?.Value;
            return !string.IsNullOrEmpty(orientation) && orientation.Equals(_horizontalOrientationXmlValue);
        }

        private bool IsAxisAdjusterContinuousChart(XElement axisElement)
        {
            var adjuster = axisElement.Attribute(_axisAdjusterXmlAttributeName)?.Value;
            // Equals is an ordinal comparison of the full tagged string, so
            // [RangeAdjuster]continuouschart, for example, does not count as already converted.
            return !string.IsNullOrEmpty(adjuster) && adjuster.Equals(_rangeAdjusterContinuousChartXmlValue);
        }
    }
}
