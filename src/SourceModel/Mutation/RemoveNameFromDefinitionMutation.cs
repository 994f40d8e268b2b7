/*
 * Forward-only mutation for project files. It strips the Name attribute from every SdfFilePath and
 * GatewayDefinition element in the UIManager.Design namespace. Each entry in the static list
 * removes one attribute from all matching descendants. MutateForward runs every entry and reports
 * whether any attribute was removed. It adds no namespaces, and backward mutation is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    internal sealed class RemoveNameFromDefinitionMutation : IXmlMutation
    {
        /// <summary>
        /// Each entry pairs an element name with the attribute to remove. Both entries target the
        /// Name attribute, which has no namespace.
        /// </summary>
        private static readonly List<RemoveAttributeMutation> _attributesToRemove =
            new List<RemoveAttributeMutation>()
            {
                new RemoveAttributeMutation(XName.Get("SdfFilePath",
                                                      "http://www.ni.com/UIManager.Design"),
                                            XName.Get("Name")),
                new RemoveAttributeMutation(XName.Get("GatewayDefinition",
                        "http://www.ni.com/UIManager.Design"),
                    XName.Get("Name"))
            };

        private static readonly Version _version = VersionExtensions.Parse("4.0.0d0");
        private static readonly System.DateTime _date = new System.DateTime(2015, 6, 1);

        private class RemoveAttributeMutation
        {
            private readonly XName _attributeName;
            private readonly XName _elementName;

            public RemoveAttributeMutation(XName elementName, XName attributeName)
            {
                _elementName = elementName;
                _attributeName = attributeName;
            }

            public bool Mutate(ref XElement rootElement)
            {
                bool mutated = false;
                // Descendants excludes the root itself, so a matching root element keeps its
                // attribute.
                foreach (var element in rootElement.Descendants(_elementName))
                {
                    var attribute = element.Attribute(_attributeName);
                    if (attribute != null)
                    {
                        attribute.Remove();
                        mutated = true;
                    }
                }
                return mutated;
            }
        }

        public Version Version
        {
            get { return _version; }
        }

        public System.DateTime DateAdded
        {
            get { return _date; }
        }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;

            // Files that are not project files are left untouched and reported as unchanged.
            if (!MutationHelpers.IsProjectFile(rootElement))
            {
                return false;
            }

            bool mutated = false;
            foreach (var fileInfo in _attributesToRemove)
            {
                // Uses |= so that every entry runs even after an earlier one has changed the
                // document. The result is true if any entry removed something.
                mutated |= fileInfo.Mutate(ref rootElement);
            }

            return mutated;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new System.NotSupportedException();
        }

        public MutationAttributes Attributes
        {
            get { return MutationAttributes.AddNewMutation; }
        }
    }
}
