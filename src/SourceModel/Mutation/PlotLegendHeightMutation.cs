/*
 * Gives a Height of 28 to each PlotLegend element in the VeriStand Design namespace that lacks
 * one. The search covers descendants only, so the root is never changed. The result is true only
 * when at least one Height was added.
 */
using System;
using System.Collections.Generic;

using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// This mutation adds the Height attribute to the PlotLegend value in MixedGraph axis.
    /// </summary>
    public class PlotLegendHeightMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.0.0d33");
        private static readonly DateTime _date = new DateTime(2016, 3, 8);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.BrandAll;

        public PlotLegendHeightMutation()
        {
            Version = _version;
            DateAdded = _date;
            Attributes = _mutationAttributes;
        }

        public MutationAttributes Attributes { get; private set; }

        public Version Version { get; private set; }

        public DateTime DateAdded { get; private set; }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool mutated = false;

            foreach (var element in rootElement.Descendants(XName.Get("PlotLegend", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                // Use defaults instead of serializing out the plot (Height = 28).
                if (element.Attribute(XName.Get("Height")) == null)
                {
                    mutated = true;
                    // The value is written with its type prefix, so the stored string is
                    // "[float]28".
                    element.SetAttributeValue(XName.Get("Height"), "[float]28");
                }
            }
            return mutated;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }
    }
}
