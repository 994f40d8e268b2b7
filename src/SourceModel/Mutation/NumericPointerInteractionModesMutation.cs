/*
 * Replaces the ReadOnly InteractionMode with EditRange on five numeric pointer element types in
 * the Core namespace. MutateForward passes each type name to MutateNumericPointer, which scans the
 * root's descendants, excluding the root itself, and rewrites matching attributes. The combined
 * result is true if any element of any type changed.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <remarks>
    /// Allows us to change NumericPointer ReadOnly mode to EditRange mode due to 453423.  For context not in schema.  No support for ReadOnly.
    /// </remarks>
    public class NumericPointerInteractionModesMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.6.0d20");
        private static readonly DateTime _date = new DateTime(2016, 7, 1);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.BrandAll;

        /// <summary>
        /// Copies the static values into the properties once per instance.
        /// </summary>
        public NumericPointerInteractionModesMutation()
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

            var mutated = false;
            // Local names only. MutateNumericPointer pairs each with the Core namespace.
            var numericPointerTypes = new[]
                {"ChannelKnob", "ChannelGauge", "ChannelMeter", "ChannelTank", "ChannelSlider"};
            foreach (var element in numericPointerTypes)
            {
                // The non-short-circuit |= still runs every type's scan after an earlier one
                // returns true.
                mutated |= MutateNumericPointer(ref rootElement, element);
            }
            return mutated;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }

        private bool MutateNumericPointer(ref XElement rootElement, string numericPointerName)
        {
            var mutateOccurred = false;

            // Descendants skips rootElement itself, so a root that is one of these types is not
            // changed.
            foreach (var descendant in rootElement.Descendants(XName.Get(numericPointerName, "http://www.ni.com/ConfigurationBasedSoftware.Core")))
            {
                var interactionModeAttr = descendant.Attribute(XName.Get("InteractionMode"));
                // Exact, case-sensitive match on the full value, including the bracketed prefix.
                // Any other mode is left unchanged.
                if (interactionModeAttr != null && interactionModeAttr.Value.Equals("[NumericPointerInteractionModes]ReadOnly"))
                {
                    mutateOccurred = true;
                    descendant.SetAttributeValue(XName.Get("InteractionMode"), "[NumericPointerInteractionModes]EditRange");
                }
            }
            return mutateOccurred;
        }
    }
}
