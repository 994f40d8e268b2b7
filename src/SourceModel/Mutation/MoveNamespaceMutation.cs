/*
 * Moves every element with one configured local name from an old namespace to a new one, and can
 * also give it a new local name. MutateForward renames each match, including the root, rewrites
 * its xmlns declaration if that names the old namespace, and removes ThemeColorPaletteName. When
 * at least one element moved, it reports the new namespace in addedNamespaces, paired with this
 * mutation's Version.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    /// <remarks>
    /// Allows us to migrate controls from VeriStand to labVIEW control design namespace, as part of CR 510734.
    /// </remarks>
    public class MoveNamespaceMutation : IXmlMutation
    {
        private readonly Version _version;
        private readonly DateTime _date;
        /// <summary>
        /// Local name searched for in the old namespace.
        /// </summary>
        private readonly string _elementName;
        /// <summary>
        /// Null means the matched element keeps its current local name and only its namespace
        /// changes.
        /// </summary>
        private readonly string _newElementName;
        private readonly string _oldNamespace;
        private readonly string _newNamespace;

        /// <summary>
        /// Namespace-only move; _newElementName stays null.
        /// </summary>
        public MoveNamespaceMutation(string elementName, string oldNamespace, string newNamespace, Version version, DateTime dateTime)
        {
            _version = version;
            _date = dateTime;
            _elementName = elementName;
            _newElementName = null;
            _oldNamespace = oldNamespace;
            _newNamespace = newNamespace;
        }

        /// <summary>
        /// Moves the element and renames it, from oldElementName to newElementName.
        /// </summary>
        public MoveNamespaceMutation(string oldElementName, string newElementName, string oldNamespace, string newNamespace, Version version, DateTime dateTime)
        {
            _version = version;
            _date = dateTime;
            _elementName = oldElementName;
            _newElementName = newElementName;
            _oldNamespace = oldNamespace;
            _newNamespace = newNamespace;
        }

        public Version Version
        {
            get { return _version; }
        }

        public DateTime DateAdded
        {
            get { return _date; }
        }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool contentRemapped = false;
            foreach (var element in rootElement.DescendantsAndSelf(XName.Get(_elementName, _oldNamespace)))
            {
                // For example, with elementName "X" and no new name, {old}X becomes {new}X. With
                // newElementName "Y", it becomes {new}Y.
                element.Name = XName.Get(_newElementName ?? element.Name.LocalName, _newNamespace);

                var namespaceAttribute = element.Attribute("xmlns");

                // Compared case-insensitively. A declaration that names any other namespace is
                // left unchanged.
                if (namespaceAttribute != null && namespaceAttribute.Value.Equals(_oldNamespace, StringComparison.OrdinalIgnoreCase))
                {
                    namespaceAttribute.SetValue(_newNamespace);
                }

                // Each moved element loses this attribute, whatever its value.
                if (element.Attribute("ThemeColorPaletteName") != null)
                {
                    element.Attribute("ThemeColorPaletteName").Remove();
                }

                contentRemapped = true;
            }
            
            // addedNamespaces is created only when something moved; otherwise it stays null.
            if (contentRemapped)
            {
                addedNamespaces = new Dictionary<string, Version>();
                addedNamespaces[_newNamespace] = Version;
            }
            return contentRemapped;
        }

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            throw new NotImplementedException();
        }

        public MutationAttributes Attributes
        {
            // CR570494 Changing to proper DataItem lookup type so that the IXmlMutation persistence policy
            // filters these by ECM EnvironmentBranding
            get { return MutationAttributes.BrandAll; }
        }
    }
}
