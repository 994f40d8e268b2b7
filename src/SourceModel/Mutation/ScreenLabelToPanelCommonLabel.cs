/*
 * Forward-only mutation that moves every screen-model Label element, including a root Label, into
 * the PanelCommon namespace. For a label with UserModified true, it finds the element named by
 * LabelOwner and sets that owner's binding flag to false. It then drops UserModified from every
 * label that has it. If any label was moved, it reports PanelCommon as an added namespace at this
 * mutation's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.VeriStand.SourceModel.Mutation;

namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    internal class ScreenLabelToPanelCommonLabel : IXmlMutation
    {
        private const string ScreenModelNamespace = "http://www.ni.com/VeriStand.UIManager.ScreenModel";
        private const string PanelCommonNamespace = "http://www.ni.com/PanelCommon";
        /// <summary>
        /// Typed-string form written into the owners' binding flags. "[bool]True" is the matching
        /// value read from UserModified.
        /// </summary>
        private const string FalseString = "[bool]False";

        private static readonly Version _version = VersionExtensions.Parse("4.0.0d0");
        private static readonly System.DateTime _date = new System.DateTime(2015, 6, 1);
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
            bool mutated = false;

            foreach (var label in rootElement.DescendantsAndSelf(XName.Get("Label", ScreenModelNamespace)))
            {
                // Only the namespace changes; the local name stays Label.
                label.Name = XName.Get(label.Name.LocalName, PanelCommonNamespace);
                // An explicit xmlns attribute naming the old namespace is rewritten too, compared
                // case-insensitively.
                var namespaceAttribute = label.Attribute("xmlns");
                if (namespaceAttribute != null && namespaceAttribute.Value.Equals(ScreenModelNamespace, StringComparison.OrdinalIgnoreCase))
                {
                    namespaceAttribute.SetValue(PanelCommonNamespace);
                }

                // Any Label found counts as a change, even one without UserModified.
                mutated = true;

                var owner = label.Attribute("LabelOwner");
                var userModified = label.Attribute("UserModified");

                if (userModified != null)
                {
                    //Look for the label's parent, if it is different than the one stored in owner attribute, the label has been serialized in the wrong scope
                    if (owner != null && label.Parent != null && userModified.Value.Equals("[bool]True"))
                    {
                        var ownerId = owner.Value.Substring(9);
                        // Searches every descendant of the label's parent, so the owner may be a
                        // sibling or nested under one. The first element with a matching Id wins.
                        var realOwner = label.Parent.Descendants().FirstOrDefault(possibleLableOwner => possibleLableOwner.Attribute("Id") != null && possibleLableOwner.Attribute("Id").Value == ownerId);
                        if (realOwner != null)
                        {
                            // The canvas needs no flag. Each other known owner type gets its own
                            // binding flag set to false. An unrecognized type aborts the mutation
                            // with an XmlException.
                            switch (realOwner.Name.LocalName)
                            {
                                case "ScreenSurfaceCanvas":
                                    break;
                                case "AlarmLED":
                                    realOwner.SetAttributeValue("IsLabelBoundToAlarm", FalseString);
                                    break;
                                case "SequenceControl":
                                    realOwner.SetAttributeValue("IsLabelBoundToSequence", FalseString);
                                    break;
                                case "ActionButton":
                                    realOwner.SetAttributeValue("IsLabelBoundToAction", FalseString);
                                    break;
                                default:
                                    // Ordinal prefix match: any local name starting with "Channel"
                                    // counts as a channel owner.
                                    if (realOwner.Name.LocalName.StartsWith("Channel", StringComparison.Ordinal))
                                    {
                                        realOwner.SetAttributeValue("IsLabelBoundToChannel", FalseString);
                                        break;
                                    }
                                    throw new XmlException("Label owner is not of a known type: " + realOwner.Name.LocalName);
                            }
                        }
                    }

                    // A null value removes UserModified. This runs even when no owner was found or
                    // the value was not true.
                    label.SetAttributeValue("UserModified", null);
                }
            }

            // The dictionary is created only when something changed; otherwise addedNamespaces
            // stays null.
            if (mutated)
            {
                addedNamespaces = new Dictionary<string, Version>();
                addedNamespaces[PanelCommonNamespace] = Version;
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
