/*
 * Renames every Axis element in the Controls.VeriStand.Design namespace below the root to
 * MixedGraphAxis in the same namespace, keeping its attributes and children. It returns true when
 * at least one element was renamed and false when none was found. MutateBackward throws.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.DynamicProperties;

    /// <summary>
    /// Mutation to rename <c>Axis</c> to <c>MixedGraphAxis</c>.
    /// </summary>
    public class CartesianAxisToMixedGraphAxisMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.0.0d32");
        private static readonly DateTime _date = new DateTime(2016, 2, 17);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.DoesRequireOnlyAddedContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianAxisToMixedGraphAxisMutation"/> class.
        /// </summary>
        public CartesianAxisToMixedGraphAxisMutation()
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

        /// <inheritdoc />
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            var success = false;

            // ToList takes the full set before any rename. The lazy Descendants query filters by
            // name, so renaming while enumerating it would change what it yields.
            var axisXElements = rootElement.Descendants(XName.Get("Axis", "http://www.ni.com/Controls.VeriStand.Design")).ToList();
            foreach (var axisXElement in axisXElements)
            {
                // Because success is set inside the loop, it is true exactly when the list is not
                // empty.
                success = true;
                // Only the local name changes; setting Name on an XElement leaves its content in
                // place.
                axisXElement.Name = XName.Get("MixedGraphAxis", "http://www.ni.com/Controls.VeriStand.Design");
            }

            return success;
        }

        /// <inheritdoc />
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }
    }
}
