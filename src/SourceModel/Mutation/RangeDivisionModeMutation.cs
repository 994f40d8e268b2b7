/*
 * Replaces the RangeDivisionsMode value "Count: 5" with "Auto" on RangeLabeledDivisions elements
 * in the VeriStand Design namespace. Only descendants of the root are searched, and only that
 * exact value is changed. The result is true when at least one value was replaced.
 */
using System;
using System.Collections.Generic;

using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// This mutation replaces the RangeDivisionsMode "Count: 5" with "Auto" on RangeLabeledDivisions.
    /// </summary>
    public class RangeDivisionModeMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.0.0d34");
        private static readonly DateTime _date = new DateTime(2016, 3, 17);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.BrandAll;

        public RangeDivisionModeMutation()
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

            // This reads the element name and the RangeDivisionsMode attribute as
            // MoveGraphToLabVIEWMutation finds them before it moves the element and renames the
            // attribute to Mode. Documents already past that move are not matched.
            foreach (var descendant in rootElement.Descendants(XName.Get("RangeLabeledDivisions",
                                                    "http://www.ni.com/Controls.VeriStand.Design")))
            {
                var displayModeAttr = descendant.Attribute(XName.Get("RangeDivisionsMode"));
                // Exact, case-sensitive match on the whole string. Other counts, such as
                // "[RangeDivisionsMode]Count: 4", stay unchanged.
                if (displayModeAttr != null && displayModeAttr.Value.Equals("[RangeDivisionsMode]Count: 5"))
                {
                    mutated = true;
                    // The attribute keeps its name and position; only its value changes.
                    descendant.SetAttributeValue(XName.Get("RangeDivisionsMode"), "[RangeDivisionsMode]Auto");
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
