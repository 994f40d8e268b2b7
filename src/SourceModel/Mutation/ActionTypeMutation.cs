/*
 * Rewrites the ActionType attribute of every VeriStandActionButton element below the root from a
 * tagged enum name to a tagged integer: Exe becomes [int]1, Bat becomes [int]2 and
 * RealTimeSequence becomes [int]3. Buttons with no ActionType, or with any other value, are left
 * as they are. The result is true only when at least one attribute was rewritten. The conversion
 * runs forward only, and MutateBackward throws.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.DynamicProperties;

    /// <summary>
    /// This mutation changes the VeriStandActionButton.ActionType property from a string to an int.
    /// </summary>
    public class ActionTypeMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.8.0f1");
        private static readonly DateTime _date = new DateTime(2016, 10, 29);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.DoesRequireOnlyAddedContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeMutation"/> class.
        /// </summary>
        public ActionTypeMutation()
        {
            // The instance properties are filled from the static fields, so every instance reports
            // the same version, date and attributes.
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

        /// <inheritdoc />
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var successful = false;

            // Descendants does not include rootElement itself, so a root that is itself a
            // VeriStandActionButton is not converted.
            foreach (var actionElem in rootElement.Descendants(XName.Get("VeriStandActionButton", "http://www.ni.com/Controls.VeriStand.Design")))
            {
                var actionTypeAttribute = actionElem.Attribute(XName.Get("ActionType"));

                if (actionTypeAttribute != null)
                {
                    // Comparisons are exact and case-sensitive, tag included. An attribute that
                    // already holds [int]1 matches none of them, so a second run changes nothing
                    // and returns false.
                    if (actionTypeAttribute.Value == "[ActionType]Exe")
                    {
                        successful = true;
                        actionElem.SetAttributeValue(XName.Get("ActionType"), "[int]1");
                    }
                    else if (actionTypeAttribute.Value == "[ActionType]Bat")
                    {
                        successful = true;
                        actionElem.SetAttributeValue(XName.Get("ActionType"), "[int]2");
                    }
                    else if (actionTypeAttribute.Value == "[ActionType]RealTimeSequence")
                    {
                        successful = true;
                        actionElem.SetAttributeValue(XName.Get("ActionType"), "[int]3");
                    }
                }
            }

            return successful;
        }

        /// <inheritdoc />
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // Going back to the string form is not supported.
            throw new InvalidOperationException();
        }
    }
}
