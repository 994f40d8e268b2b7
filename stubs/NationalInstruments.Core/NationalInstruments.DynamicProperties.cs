// Stand-in for NI's editor framework (namespace NationalInstruments.DynamicProperties): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.Hmi.Core;
using NationalInstruments.SourceModel;

namespace NationalInstruments.DynamicProperties
{
    /// Identifies a property of model elements: its name, owning type, value type and default value.
    /// Symbols are compared by reference; each exposed property has exactly one.
    public partial class PropertySymbol
    {
        public PropertySymbol(string name, Type ownerType, Type propertyType, object defaultValue, PropertySymbolAttributes attributes)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            OwnerType = ownerType;
            PropertyType = propertyType ?? defaultValue?.GetType() ?? typeof(object);
            Attributes = attributes;
            DefaultMetadata = new PropertySymbolMetadata(defaultValue);
        }

        public string Name { get; }
        public Type OwnerType { get; }
        public Type PropertyType { get; }
        public PropertySymbolAttributes Attributes { get; }
        public PropertySymbolMetadata DefaultMetadata { get; }

        public override string ToString() => OwnerType == null ? Name : OwnerType.Name + "." + Name;
    }

    /// The metadata of a property symbol.
    public sealed partial class PropertySymbolMetadata
    {
        public PropertySymbolMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; }
    }

    [Flags]
    public enum PropertySymbolAttributes
    {
        None = 0,
        Browsable = 1,
        Serialized = 2,
        AlwaysSerialize = 4,
        DoNotPersistDefault = 8,
        NotCopied = 16,
        SerializeEmptyString = 32,
        CannotRenderWithDot = 64,
    }

    /// A property symbol together with the XML name it is written under.
    public partial class SerializablePropertySymbol
    {
        public SerializablePropertySymbol(PropertySymbol symbol, XName xmlName)
        {
            Symbol = symbol;
            XmlName = xmlName;
        }

        public PropertySymbol Symbol { get; }
        public XName XmlName { get; }
    }

    /// Where a property serializer writes to.
    public partial interface IPropertyXmlGenerator
    {
        XmlWriter XmlWriter { get; }
    }

    /// The element and writer a property value is generated for.
    public partial interface IElementPropertyGenerator
    {
        Element Owner { get; }
        IPropertyXmlGenerator Generator { get; }
    }

    /// The text of a property being parsed.
    public partial interface IPropertyParser
    {
        string PropertyValue { get; }
    }

    /// The element and text a property value is parsed for.
    public partial interface IElementPropertyParser : IPropertyParser
    {
        Element Owner { get; }
    }

    /// Writes and reads the value of a property; the default writes the value's invariant text.
    public partial class BasePropertySerializer
    {
        /// The XML namespaces (and versions) this serializer's output can be parsed from.
        public virtual IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get { yield break; }
        }

        public virtual void Generate(SerializablePropertySymbol symbol, IElementPropertyGenerator generator, object value)
        {
            generator.Generator.XmlWriter.WriteValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
        }

        public virtual bool TryParse(SerializablePropertySymbol symbol, IElementPropertyParser parser, out object value)
        {
            value = parser.PropertyValue;
            return value != null;
        }
    }

    /// An XML namespace a model can be parsed from, with the oldest schema version understood.
    public partial class ParsableNamespaceVersionCompatibility
    {
        public ParsableNamespaceVersionCompatibility(string namespaceName, Version version)
        {
            NamespaceName = namespaceName;
            Version = version;
        }

        public string NamespaceName { get; }
        public Version Version { get; }

        public override string ToString() => NamespaceName + " " + Version;
    }

    /// Version information of a parsed file.
    public partial interface IParsableVersionInformation
    {
    }

    /// Exposes the attached properties declared by a type on the class carrying the attribute, in the given XML namespace.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class ExposeAttachedPropertiesAttribute : Attribute
    {
        public ExposeAttachedPropertiesAttribute(Type type, string namespaceName)
        {
            Type = type;
            NamespaceName = namespaceName;
        }

        public Type Type { get; }
        public string NamespaceName { get; }
    }

    /// How a model generates XAML for its properties.
    public partial class XamlGenerationHelper
    {
        /// The control type the model's XAML creates.
        public virtual Type ControlType => null;

        /// The XAML attribute a property is written as; by default its own name, in the namespace of an attached property's owner.
        public virtual NameWithNamespace AttributeName(UIModel model, PropertySymbol propertyName)
        {
            return DefaultAttributeName(propertyName);
        }

        protected NameWithNamespace DefaultAttributeName(PropertySymbol propertyName)
        {
            return new NameWithNamespace(propertyName.Name, string.Empty);
        }
    }

    /// Sets a property value while a transaction is applied, undone or redone.
    public delegate void PropertySetter<T>(T value, TransactionItemCallbackReason reason);

    /// A property change recorded in a transaction; undo and redo call the setter with the old or new value.
    public partial class TypedPropertyTransactionItem<T> : TransactionItem
    {
        private readonly PropertySetter<T> _setter;

        public TypedPropertyTransactionItem(Element targetElement, string propertyName, T oldValue, T newValue, PropertySetter<T> setter)
            : base(targetElement, propertyName)
        {
            OldValueAsType = oldValue;
            NewValueAsType = newValue;
            _setter = setter;
        }

        public T OldValueAsType { get; }
        public T NewValueAsType { get; }
        public override object OldValue => OldValueAsType;
        public override object NewValue => NewValueAsType;

        public override void Undo() => _setter?.Invoke(OldValueAsType, TransactionItemCallbackReason.Undo);

        public override void Redo() => _setter?.Invoke(NewValueAsType, TransactionItemCallbackReason.Redo);
    }

    /// How a mutation of a file's XML is applied.
    [Flags]
    public enum MutationAttributes
    {
        None = 0,
        Required = 1,
        BrandAll = 2,
        AddNewMutation = 4,
        DoesRequireOnlyAddedContent = 8,
        VersionIndependent = 16,
    }

    /// A change of a file's XML from one schema version to the next (and back).
    public partial interface IXmlMutation
    {
        MutationAttributes Attributes { get; }
        Version Version { get; }
        DateTime DateAdded { get; }
        bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);
        bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);
    }

    /// XML namespaces of VeriStand files.
    public static partial class Namespaces
    {
        public const string VeriStand = "http://www.ni.com/VeriStand";
    }

    /// XML namespace strings of VeriStand files.
    public static partial class NamespaceString
    {
        public const string VeriStandNamespaceUri = "http://www.ni.com/VeriStand";
    }
}
