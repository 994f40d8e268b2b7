// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel.Mutation): written from the plug-in's callers; not NI code.
// File-upgrade mutations: each rewrites the XElement tree of an older file (rename elements/attributes, change values, move
// namespaces). NamespaceSchema.Upgrade runs them in version order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel.Mutation
{
    /// <summary>A mutation that only upgrades (forward); going back is not supported and changes nothing.</summary>
    public abstract partial class ForwardMutation : IXmlMutation
    {
        protected ForwardMutation(string version, DateTime dateAdded)
            : this(VersionExtensions.Parse(version), dateAdded, default(MutationAttributes))
        {
        }

        protected ForwardMutation(Version version, DateTime dateAdded)
            : this(version, dateAdded, default(MutationAttributes))
        {
        }

        protected ForwardMutation(Version version, DateTime dateAdded, MutationAttributes attributes)
        {
            Version = version;
            DateAdded = dateAdded;
            Attributes = attributes;
        }

        public Version Version { get; }

        public DateTime DateAdded { get; }

        public MutationAttributes Attributes { get; }

        public abstract bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);

        public virtual bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            return false;
        }

        /// <summary>The root and all its descendants.</summary>
        protected static IEnumerable<XElement> SelfAndDescendants(XElement root) => root.DescendantsAndSelf().ToList();
    }

    /// <summary>Renames elements.</summary>
    public partial class ElementRenameMutation : ForwardMutation
    {
        public ElementRenameMutation(XName oldName, XName newName, Version version, DateTime dateAdded, MutationAttributes attributes = default(MutationAttributes))
            : base(version, dateAdded, attributes)
        {
            OldName = oldName;
            NewName = newName;
        }

        public XName OldName { get; }

        public XName NewName { get; }

        protected virtual bool ShouldRename(XElement element, XName oldName) => element.Name == oldName;

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool changed = false;
            foreach (var e in SelfAndDescendants(rootElement))
            {
                if (e.Name == OldName && ShouldRename(e, OldName))
                {
                    e.Name = NewName;
                    changed = true;
                }
            }
            return changed;
        }
    }

    /// <summary>Renames the element that holds a definition of a model type (e.g. when it moves to another namespace).</summary>
    public partial class ModelDefinitionTypeRenameMutation : ElementRenameMutation
    {
        public ModelDefinitionTypeRenameMutation(ICompositionHost host, XName oldName, XName newName, Version version, DateTime dateAdded, Version newNamespaceVersion)
            : base(oldName, newName, version, dateAdded)
        {
            Host = host;
            NewNamespaceVersion = newNamespaceVersion;
        }

        public ICompositionHost Host { get; }

        public Version NewNamespaceVersion { get; }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            bool changed = base.MutateForward(ref rootElement, out addedNamespaces);
            foreach (var a in SelfAndDescendants(rootElement).SelectMany(e => e.Attributes()).Where(a => a.Value == OldName.LocalName + "," + OldName.NamespaceName).ToList())
            {
                a.Value = NewName.LocalName + "," + NewName.NamespaceName;
                changed = true;
            }
            if (changed && NewName.NamespaceName != OldName.NamespaceName)
            {
                addedNamespaces = new Dictionary<string, Version> { { NewName.NamespaceName, NewNamespaceVersion } };
            }
            return changed;
        }
    }

    /// <summary>Renames an attribute of the elements of one name.</summary>
    public partial class AttributeRenameMutation : ForwardMutation
    {
        public AttributeRenameMutation(XName elementName, XName oldAttributeName, XName newAttributeName, Version version, DateTime dateAdded, MutationAttributes attributes = default(MutationAttributes))
            : base(version, dateAdded, attributes)
        {
            ElementName = elementName;
            OldAttributeName = oldAttributeName;
            NewAttributeName = newAttributeName;
        }

        public XName ElementName { get; }

        public XName OldAttributeName { get; }

        public XName NewAttributeName { get; }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool changed = false;
            foreach (var e in SelfAndDescendants(rootElement).Where(e => e.Name == ElementName))
            {
                var old = e.Attribute(OldAttributeName);
                if (old == null) continue;
                old.Remove();
                e.SetAttributeValue(NewAttributeName, old.Value);
                changed = true;
            }
            return changed;
        }
    }

    /// <summary>Replaces the value of an attribute of the elements of one name.</summary>
    public partial class AttributeValueForwardMutation : ForwardMutation
    {
        private readonly Func<string, string> _convert;

        public AttributeValueForwardMutation(XName elementName, XName attributeName, Func<string, string> convert, string version, DateTime dateAdded)
            : base(version, dateAdded)
        {
            ElementName = elementName;
            AttributeName = attributeName;
            _convert = convert;
        }

        public XName ElementName { get; }

        public XName AttributeName { get; }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool changed = false;
            foreach (var e in SelfAndDescendants(rootElement).Where(e => e.Name == ElementName))
            {
                var a = e.Attribute(AttributeName);
                if (a == null) continue;
                var newValue = _convert(a.Value);
                if (newValue != a.Value)
                {
                    a.Value = newValue;
                    changed = true;
                }
            }
            return changed;
        }
    }

    /// <summary>Moves every element and attribute of one XML namespace into another.</summary>
    public partial class NamespaceMergeMutation : ForwardMutation
    {
        public NamespaceMergeMutation(string oldNamespace, string newNamespace, Version version, DateTime dateAdded, Version newNamespaceVersion)
            : base(version, dateAdded)
        {
            OldNamespace = oldNamespace;
            NewNamespace = newNamespace;
            NewNamespaceVersion = newNamespaceVersion;
        }

        public string OldNamespace { get; }

        public string NewNamespace { get; }

        public Version NewNamespaceVersion { get; }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            XNamespace oldNs = OldNamespace, newNs = NewNamespace;
            bool changed = false;
            foreach (var e in SelfAndDescendants(rootElement))
            {
                if (e.Name.Namespace == oldNs)
                {
                    e.Name = newNs + e.Name.LocalName;
                    changed = true;
                }
                foreach (var a in e.Attributes().ToList())
                {
                    if (a.IsNamespaceDeclaration && a.Value == OldNamespace)
                    {
                        a.Remove();
                        changed = true;
                    }
                    else if (!a.IsNamespaceDeclaration && a.Name.Namespace == oldNs)
                    {
                        a.Remove();
                        e.SetAttributeValue(newNs + a.Name.LocalName, a.Value);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                addedNamespaces = new Dictionary<string, Version> { { NewNamespace, NewNamespaceVersion } };
            }
            return changed;
        }
    }

    /// <summary>
    /// Moves the Font* attributes of the elements of one name into a child Font element (the font became a component).
    /// </summary>
    public partial class ConvertFontPropertyToComponentMutation : ForwardMutation
    {
        public ConvertFontPropertyToComponentMutation(XName elementName, Version version, DateTime dateAdded)
            : base(version, dateAdded)
        {
            ElementName = elementName;
        }

        public XName ElementName { get; }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            bool changed = false;
            foreach (var e in SelfAndDescendants(rootElement).Where(e => e.Name == ElementName))
            {
                var fontAttributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName.StartsWith("Font", StringComparison.Ordinal)).ToList();
                if (fontAttributes.Count == 0) continue;
                var font = new XElement(XName.Get("Font", ElementName.NamespaceName));
                foreach (var a in fontAttributes)
                {
                    a.Remove();
                    font.SetAttributeValue(a.Name.LocalName.Substring(4).Length == 0 ? a.Name : XName.Get(a.Name.LocalName.Substring(4)), a.Value);
                }
                e.Add(font);
                changed = true;
            }
            return changed;
        }
    }

    /// <summary>Helpers for mutations working on the XML of a file.</summary>
    public static partial class MutationHelpers
    {
        private static int _nextId;

        /// <summary>A new content identifier (as written in files) for an element a mutation adds.</summary>
        public static string MakeNewContentId()
        {
            return "m" + System.Threading.Interlocked.Increment(ref _nextId).ToString(System.Globalization.CultureInfo.InvariantCulture) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Reads "[tag]value": true when the text carries the tag; value is the text after it (or the whole text).</summary>
        public static bool ParseTagString(string text, string tag, out string value)
        {
            text = text ?? string.Empty;
            string prefix = "[" + tag + "]";
            if (text.StartsWith(prefix, StringComparison.Ordinal))
            {
                value = text.Substring(prefix.Length);
                return true;
            }
            value = text;
            return false;
        }

        /// <summary>Whether the root element is the one of a project file.</summary>
        public static bool IsProjectFile(XElement rootElement)
        {
            return rootElement != null && (rootElement.Name.LocalName == "Project" || rootElement.Name.LocalName == "SourceFile" && rootElement.Elements().Any(e => e.Name.LocalName == "Project"));
        }
    }
}
