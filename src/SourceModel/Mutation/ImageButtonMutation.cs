/*
 * Sets IsHitTestVisible to [bool]False on every LVImage nested at any depth inside ChannelButton
 * and ActionButton elements, the root included, whose Content attribute contains the text UIModel.
 * Buttons without Content, or whose Content lacks that text, are left untouched. The result is
 * true when at least one such button is found, even if it holds no LVImage. MutateBackward throws.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.DynamicProperties;

    /// <summary>
    /// Turn HitTestVisible to false for all child image elements of Channel and Action buttons that have
    /// Content set to anything.
    /// </summary>
    internal class ImageButtonMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.0.0d30");

        /// <inheritdoc/>
        public Version Version => _version;

        private static readonly DateTime _date = new DateTime(2016, 2, 11);

        /// <inheritdoc/>
        public DateTime DateAdded => _date;

        /// <inheritdoc/>
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var success = false;
            var designNamespaceName = "http://www.ni.com/Controls.VeriStand.Design";
            // Union drops an element that appears in both sequences, so no button is visited
            // twice.
            foreach (var buttonElements in
                rootElement.DescendantsAndSelf(XName.Get("ChannelButton", designNamespaceName))
                .Union(rootElement.DescendantsAndSelf(XName.Get("ActionButton", designNamespaceName))))
            {
                // The null-conditional chain yields null for a missing Content, and comparing with
                // true treats that as no match.
                if (buttonElements.Attribute("Content")?.Value.Contains("UIModel") == true)
                {
                    success = true;

                    foreach (var lvImageElement in buttonElements.DescendantsAndSelf(XName.Get("LVImage", "http://www.ni.com/PlatformFramework")))
                    {
                        // Adds the attribute if it is absent, or overwrites its value if it
                        // exists.
                        lvImageElement.SetAttributeValue(XName.Get("IsHitTestVisible"), "[bool]False");
                    }
                }
            }
            return success;
        }

        /// <inheritdoc/>
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }

        /// <inheritdoc/>
        public MutationAttributes Attributes
        {
            get
            {
                return MutationAttributes.DoesRequireOnlyAddedContent;
            }
        }
    }
}
