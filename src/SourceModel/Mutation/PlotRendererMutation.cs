/*
 * Deletes every PlotRenderer element in the VeriStand Design namespace below the root that carries
 * exactly one attribute, removing its child content with it. Elements with no attributes or with
 * two or more are kept. MutateForward returns true whether or not anything was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <summary>
    /// This mutation removes PlotRenderer elements that carry only a single attribute.
    /// </summary>
    public class PlotRendererMutation : IXmlMutation
    {
        private static readonly Version _version = VersionExtensions.Parse("4.0.0d35");
        private static readonly DateTime _date = new DateTime(2016, 3, 18);
        private static readonly MutationAttributes _mutationAttributes = MutationAttributes.BrandAll;

        public PlotRendererMutation()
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
            // The list is built before any removal, so detaching elements inside the loop cannot
            // disturb the search.
            var reducedElementList = rootElement.Descendants(XName.Get("PlotRenderer", "http://www.ni.com/Controls.VeriStand.Design")).ToList();

            int count = reducedElementList.Count;

            for (int i = 0; i < count; i++)
            {
                // Attribute names are unique within an element, so matching first and last names
                // means exactly one attribute. With one attribute, the element is removed. With
                // two, First differs from Last and it is kept. With none, FirstAttribute is null
                // and it is kept.
                if (reducedElementList.ElementAt(i).FirstAttribute != null && reducedElementList.ElementAt(i).FirstAttribute.Name == reducedElementList.ElementAt(i).LastAttribute.Name)
                {
                    // Detaches the element together with all its children and attributes.
                    reducedElementList.ElementAt(i).Remove();
                }
            }
            return true;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new InvalidOperationException();
        }
    }
}
