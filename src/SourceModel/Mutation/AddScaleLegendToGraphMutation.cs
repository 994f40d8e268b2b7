namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.DynamicProperties;

    /// <summary>
    /// Adds a <c>ScaleLegend</c> to all Graphs.
    /// </summary>
    public class AddScaleLegendToGraphMutation : IXmlMutation
    {
        /// <summary>
        /// Used for Height, MinHeight and to raise the legend so its bottom lines up with the
        /// graph's bottom.
        /// </summary>
        private const int ScaleLegendHeight = 50;

        private static readonly Version _version = VersionExtensions.Parse("4.0.0d31");
        private static readonly DateTime _date = new DateTime(2016, 2, 11);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.DoesRequireOnlyAddedContent;

        private static readonly string ParsableNamespaceName = "http://www.ni.com/Controls.VeriStand.Design";

        /// <summary>
        /// Initializes a new instance of the <see cref="AddScaleLegendToGraphMutation"/> class.
        /// </summary>
        public AddScaleLegendToGraphMutation()
        {
            this.Version = _version;
            this.DateAdded = _date;
            this.Attributes = _mutationAttributes;
        }

        /// <inheritdoc />
        public MutationAttributes Attributes { get; private set; }

        /// <inheritdoc />
        public Version Version { get; private set; }

        /// <inheritdoc />
        public DateTime DateAdded { get; private set; }

        /// <summary>
        /// For each instance of a <c>ChannelChart</c>, generate a <c>ScaleLegend</c>.
        /// </summary>
        /// <param name="rootElement">The root XML element of the mutation.</param>
        /// <param name="addedNamespaces">Dictionary of namespaces that were brought in by the mutation.  Null if no namespaces were added.</param>
        /// <returns><c>true</c> if the mutation was successful, <c>false</c> if not.</returns>
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var successful = false;
            // A lazy query that is re-run for every chart, so legends added earlier in this loop
            // are seen when later charts are checked.
            var scaleLegends = rootElement.Descendants(XName.Get("ScaleLegend", ParsableNamespaceName));
            var channelCharts = rootElement.Descendants(XName.Get("ChannelChart", "http://www.ni.com/Controls.VeriStand.Design"));

            foreach (var channelChart in channelCharts)
            {
                // Is a corresponding scale legend(i.e. graph) already present?
                var graphNameOfScaleLegend = channelChart.Attribute(XName.Get("Id"));
                // Graph values look like "[UIModel]Graph1", and the part after ']' is compared
                // with the chart Id. A legend with no Graph attribute, or with no ']' in it,
                // throws here, and so does a chart with no Id.
                var scaleLegend = scaleLegends.FirstOrDefault(sL => sL.Attribute(XName.Get("Graph")).Value.Split(']')[1] == graphNameOfScaleLegend.Value);

                // Generate a new scalelegend if it is not already present
                if (scaleLegend == null)
                {
                    AddScaleLegend(channelChart, graphNameOfScaleLegend);
                    // True only when a legend was created; charts that just had the Width removed
                    // from their legend do not change the result.
                    successful = true;
                }
                else
                {
                    // Corresponding scaleLegend is found, so remove the width attribute manually added to scaleLegend object
                    // so that the scalelegend has the default width defined in System APIs
                    var attributes = scaleLegend.Attributes().Where(attr => attr.Name.LocalName != XName.Get("Width").LocalName);
                    // Keeps every attribute except Width, so the existing legend falls back to its
                    // default width.
                    scaleLegend.ReplaceAttributes(attributes);
                }
            }

            return successful;
        }

        private static void AddScaleLegend(XElement graphElement, XAttribute idAttribute)
        {
            // Generate a new scaleLegend
            var scaleLegend = new XElement(XName.Get("ScaleLegend", ParsableNamespaceName));

            // set the graph attribute of scalelegend as graphid of the corresponding graph.
            scaleLegend.SetAttributeValue(XName.Get("Graph"), "[UIModel]" + idAttribute.Value);
            // Missing position or size attributes count as 0. Example: Left 100, Top 20, Width
            // 300, Height 200 gives a legend at Left 400, Top 20 + 200 - 50 = 170.
            var graphXpos = GetXmlFieldAsDouble(graphElement, @"Left");
            var graphYpos = GetXmlFieldAsDouble(graphElement, @"Top");

            var graphWidth = GetXmlFieldAsDouble(graphElement, @"Width");
            var graphHeight = GetXmlFieldAsDouble(graphElement, @"Height");

            // Place the scale legend at the right edge of the corresponding graph
            var scaleLegendXpos = graphXpos + graphWidth;

            // Align the bottom of the scale legend with the bottom of the corresponding graph
            var scaleLegendYpos = graphYpos + graphHeight - ScaleLegendHeight;

            // set the co-ordinates, height and min height of the scale legend
            scaleLegend.SetAttributeValue(XName.Get("Left"), "[float]" + scaleLegendXpos.ToString(CultureInfo.InvariantCulture));
            // InvariantCulture keeps '.' as the decimal point, matching how GetXmlFieldAsDouble
            // parses values.
            scaleLegend.SetAttributeValue(XName.Get("Top"), "[float]" + scaleLegendYpos.ToString(CultureInfo.InvariantCulture));
            // The int is appended directly, giving "[float]50".
            scaleLegend.SetAttributeValue(XName.Get("Height"), "[float]" + ScaleLegendHeight);
            scaleLegend.SetAttributeValue(XName.Get("MinHeight"), "[float]" + ScaleLegendHeight);

            // Hide the  scale legend
            scaleLegend.SetAttributeValue(XName.Get("Visible"), "[bool]False");

            // Add the scale legend to graph element
            graphElement.AddAfterSelf(scaleLegend);
        }

        private static double GetXmlFieldAsDouble(XElement element, string field)
        {
            var xmlField = element.Attribute(XName.Get(field));
            if (xmlField != null)
            {
                // Strips the type prefix: "[float]12.5" becomes 12.5. A value without ']' throws
                // IndexOutOfRangeException, and non-numeric text throws FormatException.
                return double.Parse(xmlField.Value.Split(']')[1], CultureInfo.InvariantCulture);
            }

            return 0;
        }

        /// <inheritdoc />
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // Backward mutation is not supported, so any caller that goes back past this version
            // gets an exception.
            throw new InvalidOperationException("No need to remove the scale legend");
        }
    }
}
