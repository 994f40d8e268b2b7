// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel.Persistence): written from the plug-in's callers; not NI code.
// Elements are written as XML: the element name is XmlElementName, each exposed property is an attribute whose value is
// "[tag]text" (e.g. Name="[string]Foo", Points="[uint]10"), children are child elements. Reading finds the factory method marked
// [XmlParserFactoryMethod(name, namespace)], creates the element for parse, sets its properties and adds its children.
// Attributes and elements nobody understands are kept and written back unchanged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>What an element is created with.</summary>
    public partial interface IElementCreateInfo
    {
        ICompositionHost Host { get; }

        bool ForParse { get; }

        IParseFixupRegistrar FixupRegistrar { get; }

        QueryResult<T> QueryService<T>() where T : class;
    }

    /// <summary>Registers work to do once parsing is over.</summary>
    public partial interface IParseFixupRegistrar
    {
        void RegisterPostParseFixup(Element element, Action<Element, IElementServices> fixup);

        void RegisterParseCompleteFixup(Element element, Action<Element, IElementServices> fixup);
    }

    /// <summary>Services of the tree an element belongs to.</summary>
    public partial interface IElementServices
    {
        ICompositionHost Host { get; }

        Envoy ReferencingEnvoy { get; }

        IServiceScope ServiceScope { get; }
    }

    /// <summary>A diagram that content can be merged (pasted) into.</summary>
    public partial interface IMergeTarget
    {
    }

    public partial interface IDocumentation
    {
        string Name { get; }

        string InstanceName { get; }

        string Description { get; }
    }

    /// <summary>Options of generating (saving) elements.</summary>
    public partial class ElementGenerationOptions
    {
        public static readonly ElementGenerationOptions Default = new ElementGenerationOptions();
    }

    [Flags]
    public enum EnsureViewHints
    {
        None = 0,
        FitsIntoView = 1,
        MaximumZoom = 2,
    }

    [Flags]
    public enum TransactionHints
    {
        None = 0,
        Semantic = 1,
        Visual = 2,
    }

    public static partial class XmlNamespaces
    {
        public const string VeriStandNamespace = "http://www.ni.com/VeriStand";
    }

    /// <summary>Marks the static factory method that creates an element when its XML element is read.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed partial class XmlParserFactoryMethodAttribute : Attribute
    {
        public XmlParserFactoryMethodAttribute(string elementName, string namespaceName)
        {
            ElementName = elementName;
            NamespaceName = namespaceName;
        }

        public string ElementName { get; }

        public string NamespaceName { get; }

        public XName XmlName => XName.Get(ElementName, NamespaceName ?? string.Empty);
    }

    /// <summary>Exports the static factory method of a definition (model definition type, optional XML namespace).</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed partial class ExportDefinitionFactoryAttribute : ExportAttribute
    {
        public const string ContractName = "NationalInstruments.SourceModel.DefinitionFactory";

        public ExportDefinitionFactoryAttribute(string modelDefinitionType)
            : this(modelDefinitionType, null)
        {
        }

        public ExportDefinitionFactoryAttribute(string modelDefinitionType, string namespaceName)
            : base(ContractName)
        {
            ModelDefinitionType = modelDefinitionType;
            NamespaceName = namespaceName;
        }

        public string ModelDefinitionType { get; }

        public string NamespaceName { get; }
    }

    /// <summary>Exports a namespace schema (the versions and upgrade mutations of an XML namespace).</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ParsableNamespaceSchemaAttribute : ExportAttribute
    {
        public ParsableNamespaceSchemaAttribute(string namespaceName, string version)
            : base(typeof(NamespaceSchema))
        {
            NamespaceName = namespaceName;
            Version = version;
        }

        public string NamespaceName { get; }

        public string Version { get; }
    }

    /// <summary>
    /// The versions of an XML namespace and the mutations that upgrade older files of it. <see cref="Upgrade"/> runs, in version
    /// order, the forward mutations newer than the file's version.
    /// </summary>
    public abstract partial class NamespaceSchema
    {
        public static readonly Version VersionZero = new Version(0, 0, 0, 0);

        protected NamespaceSchema(Assembly assembly)
        {
            Assembly = assembly;
            Version = VersionZero;
            OldestCompatibleVersion = VersionZero;
        }

        public Assembly Assembly { get; }

        public ICompositionHost Host { get; set; }

        public Version Version { get; protected set; }

        public Version OldestCompatibleVersion { get; protected set; }

        public virtual string FeatureSetName => NamespaceName;

        public abstract string NamespaceName { get; }

        public virtual IEnumerable<IXmlMutation> Mutations => Enumerable.Empty<IXmlMutation>();

        /// <summary>The mutations to run for a file written with <paramref name="fileVersion"/>, oldest first.</summary>
        public IEnumerable<IXmlMutation> MutationsSince(Version fileVersion)
        {
            return Mutations.Where(m => fileVersion == null || m.Version > fileVersion).OrderBy(m => m.Version).ThenBy(m => m.DateAdded).ToList();
        }

        /// <summary>Runs the forward mutations newer than <paramref name="fileVersion"/> on the root element; true when any changed it.</summary>
        public bool Upgrade(ref XElement rootElement, Version fileVersion)
        {
            bool changed = false;
            foreach (var mutation in MutationsSince(fileVersion))
            {
                if (mutation.MutateForward(ref rootElement, out var addedNamespaces))
                {
                    changed = true;
                }
            }
            return changed;
        }
    }

    /// <summary>Turns a property value into the text of an XML attribute ("[tag]text") and back.</summary>
    public partial class PropertySerializer : BasePropertySerializer
    {
        private readonly Func<object, string> _toText;
        private readonly Func<string, object> _fromText;

        public PropertySerializer(string tag, Func<object, string> toText, Func<string, object> fromText)
        {
            Tag = tag;
            _toText = toText;
            _fromText = fromText;
        }

        public string Tag { get; }

        /// <summary>Whether the value refers to other content by identifier (resolved after the whole tree is read).</summary>
        public virtual bool IsReference => false;

        public virtual string Serialize(object value) => "[" + Tag + "]" + (value == null ? string.Empty : _toText(value));

        public virtual object Deserialize(string text) => _fromText(StripTag(text));

        public override void Generate(SerializablePropertySymbol symbol, IElementPropertyGenerator generator, object value)
        {
            generator.Generator.XmlWriter.WriteValue(Serialize(value));
        }

        public override bool TryParse(SerializablePropertySymbol symbol, IElementPropertyParser parser, out object value)
        {
            value = Deserialize(parser.PropertyValue);
            return true;
        }

        public static string StripTag(string text)
        {
            if (text != null && text.StartsWith("[", StringComparison.Ordinal))
            {
                int end = text.IndexOf(']');
                if (end > 0) return text.Substring(end + 1);
            }
            return text;
        }
    }

    /// <summary>Writes a reference to another content as its identifier.</summary>
    public sealed partial class IdentifierReferenceSerializer : PropertySerializer
    {
        public IdentifierReferenceSerializer() : base("ContentId", v => (v as Content)?.Identifier.ToString() ?? string.Empty, t => t)
        {
        }

        public override bool IsReference => true;
    }

    public static partial class PropertySerializers
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static readonly PropertySerializer StringSerializer = new PropertySerializer("string", v => v.ToString(), t => t ?? string.Empty);
        public static readonly PropertySerializer BooleanSerializer = new PropertySerializer("bool", v => Convert.ToBoolean(v, Inv).ToString(Inv), t => bool.Parse(t));
        public static readonly PropertySerializer IntegerSerializer = new PropertySerializer("int", v => Convert.ToInt32(v, Inv).ToString(Inv), t => int.Parse(t, Inv));
        public static readonly PropertySerializer UnsignedIntegerSerializer = new PropertySerializer("uint", v => Convert.ToUInt32(v, Inv).ToString(Inv), t => uint.Parse(t, Inv));
        public static readonly PropertySerializer UnsignedShortSerializer = new PropertySerializer("ushort", v => Convert.ToUInt16(v, Inv).ToString(Inv), t => ushort.Parse(t, Inv));
        public static readonly PropertySerializer UnsignedLongSerializer = new PropertySerializer("ulong", v => Convert.ToUInt64(v, Inv).ToString(Inv), t => ulong.Parse(t, Inv));
        public static readonly PropertySerializer DoubleSerializer = new PropertySerializer("double", v => Convert.ToDouble(v, Inv).ToString("R", Inv), t => double.Parse(t, Inv));
        public static readonly PropertySerializer SingleSerializer = new PropertySerializer("float", v => Convert.ToSingle(v, Inv).ToString("R", Inv), t => float.Parse(t, Inv));
        public static readonly PropertySerializer GuidSerializer = new PropertySerializer("Guid", v => ((Guid)v).ToString("D"), t => Guid.Parse(t));
        public static readonly PropertySerializer VersionSerializer = new PropertySerializer("Version", v => v.ToString(), t => Version.Parse(t));
        public static readonly PropertySerializer NonObservingIdentifierReferenceSerializer = new IdentifierReferenceSerializer();
        public static readonly PropertySerializer EnumerableContentIdsSerializer = new PropertySerializer(
            "ContentIds",
            v => string.Join(",", ((IEnumerable<ContentId>)v).Select(id => id.ToString())),
            t =>
            {
                var list = new List<ContentId>();
                foreach (var part in (t ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (ContentId.TryParse(part, out var id)) list.Add(id);
                }
                return list;
            });

        public static PropertySerializer CreateEnumSerializer<T>() where T : struct
        {
            return new PropertySerializer(typeof(T).Name, v => v.ToString(), t => (T)Enum.Parse(typeof(T), t));
        }

        /// <summary>A serializer for a value whose property has none (dynamic properties).</summary>
        public static PropertySerializer ForType(Type type)
        {
            if (type == null || type == typeof(string)) return StringSerializer;
            if (type == typeof(bool)) return BooleanSerializer;
            if (type == typeof(int)) return IntegerSerializer;
            if (type == typeof(uint)) return UnsignedIntegerSerializer;
            if (type == typeof(ushort)) return UnsignedShortSerializer;
            if (type == typeof(ulong)) return UnsignedLongSerializer;
            if (type == typeof(double)) return DoubleSerializer;
            if (type == typeof(float)) return SingleSerializer;
            if (type == typeof(Guid)) return GuidSerializer;
            if (type == typeof(Version)) return VersionSerializer;
            if (type.IsEnum) return new PropertySerializer(type.Name, v => v.ToString(), t => Enum.Parse(type, t));
            if (type == typeof(NationalInstruments.DataTypes.NIType)) return new PropertySerializer("NIType", v => v.ToString(), NationalInstruments.DataTypes.NIType.Parse);
            return null;
        }
    }

    /// <summary>An element read from XML that no factory knows: its XML is kept and written back as it was.</summary>
    public sealed partial class UnknownElement : Element
    {
        public UnknownElement(XElement xml)
        {
            Xml = new XElement(xml);
        }

        public XElement Xml { get; }

        public override XName XmlElementName => Xml.Name;
    }

    /// <summary>Writes elements to XML and reads them back.</summary>
    public static partial class ElementSerializer
    {
        private const string IdAttribute = "Id";
        private static readonly ConcurrentDictionary<XName, MethodInfo> _factories = new ConcurrentDictionary<XName, MethodInfo>();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        private static readonly object _scanLock = new object();
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, List<XAttribute>> _unparsedAttributes =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Element, List<XAttribute>>();

        public static XElement Generate(Element element) => Generate(element, ElementGenerationOptions.Default);

        public static XElement Generate(Element element, ElementGenerationOptions options)
        {
            if (element is UnknownElement unknown) return new XElement(unknown.Xml);
            var xml = new XElement(element.XmlElementName);
            if (element is Content content && content.HasIdentifier)
            {
                xml.SetAttributeValue(IdAttribute, content.Identifier.ToString());
            }
            foreach (var pair in element.PropertiesForGenerate(options))
            {
                var info = PropertyRegistry.Find(pair.Key);
                if (info == null) continue;
                if (xml.Attribute(info.XmlName) != null) continue;
                if (info.Serializer is BasePropertySerializer custom && !(custom is PropertySerializer))
                {
                    var text = GenerateWithSerializer(custom, info, element, pair.Value);
                    if (text != null) xml.SetAttributeValue(info.XmlName, text);
                    continue;
                }
                var serializer = info.Serializer as PropertySerializer ?? PropertySerializers.ForType(pair.Value?.GetType() ?? info.ValueType);
                if (serializer == null || pair.Value == null) continue;
                xml.SetAttributeValue(info.XmlName, serializer.Serialize(pair.Value));
            }
            if (_unparsedAttributes.TryGetValue(element, out var kept))
            {
                foreach (var a in kept)
                {
                    if (xml.Attribute(a.Name) == null) xml.Add(new XAttribute(a));
                }
            }
            foreach (var child in element.ComponentsForGenerate(options))
            {
                if (child == null || child.DoNotGenerateThisElement(options)) continue;
                xml.Add(Generate(child, options));
            }
            return xml;
        }

        public static void Save(Element element, Stream stream)
        {
            var doc = new XDocument(Generate(element));
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
            {
                doc.Save(writer);
            }
        }

        public static Element Load(Stream stream, ICompositionHost host)
        {
            var doc = XDocument.Load(stream);
            return Parse(doc.Root, host);
        }

        /// <summary>Reads an element tree from XML; fix-ups registered while parsing run at the end.</summary>
        public static Element Parse(XElement xml, ICompositionHost host)
        {
            var registrar = new ParseFixupRegistrar();
            var references = new List<Action<Element>>();
            var root = ParseElement(xml, host, registrar, references);
            using (root.TransactionRecruiter.DisableTransactionRecording())
            {
                foreach (var resolve in references) resolve(root);
            }
            registrar.RunFixups();
            return root;
        }

        private static Element ParseElement(XElement xml, ICompositionHost host, ParseFixupRegistrar registrar, List<Action<Element>> references)
        {
            var factory = FindFactory(xml.Name);
            if (factory == null) return new UnknownElement(xml);
            var info = new ElementCreateInfo(host, true, registrar);
            var element = (Element)factory.Invoke(null, new object[] { info });
            if (element == null) return new UnknownElement(xml);

            var properties = PropertyRegistry.ForType(element.GetType()).Concat(PropertyRegistry.Attached()).ToList();
            var unparsed = new List<XAttribute>();
            using (element.TransactionRecruiter.DisableTransactionRecording())
            {
                foreach (var attribute in xml.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration) continue;
                    if (attribute.Name == IdAttribute && element is Content content)
                    {
                        if (ContentId.TryParse(attribute.Value, out var id)) content.Identifier = id;
                        continue;
                    }
                    var property = properties.LastOrDefault(p => p.XmlName == attribute.Name);
                    if (property == null || property.Setter == null)
                    {
                        unparsed.Add(new XAttribute(attribute));
                        continue;
                    }
                    if (property.Serializer is BasePropertySerializer custom && !(custom is PropertySerializer))
                    {
                        var parser = new ElementPropertyParser(element, attribute.Value);
                        if (custom.TryParse(new SerializablePropertySymbol(property.Symbol, property.XmlName), parser, out var parsedValue))
                        {
                            property.Setter(element, parsedValue);
                        }
                        continue;
                    }
                    var serializer = property.Serializer as PropertySerializer;
                    if (serializer == null && property.Serializer == null)
                    {
                        var type = property.ValueType != typeof(object) ? property.ValueType : (element as VisualModel)?.GetPropertyType(property.Symbol);
                        serializer = PropertySerializers.ForType(type) ?? PropertySerializers.StringSerializer;
                    }
                    if (serializer == null)
                    {
                        unparsed.Add(new XAttribute(attribute));
                        continue;
                    }
                    if (serializer.IsReference)
                    {
                        var idText = PropertySerializer.StripTag(attribute.Value);
                        var target = element;
                        references.Add(root =>
                        {
                            var referenced = root.GetSelfAndDescendants().OfType<Content>()
                                .FirstOrDefault(c => c.HasIdentifier && c.Identifier.ToString() == idText);
                            if (referenced != null) property.Setter(target, referenced);
                        });
                        continue;
                    }
                    try
                    {
                        property.Setter(element, serializer.Deserialize(attribute.Value));
                    }
                    catch (FormatException)
                    {
                        unparsed.Add(new XAttribute(attribute));
                    }
                    catch (InvalidCastException)
                    {
                        unparsed.Add(new XAttribute(attribute));
                    }
                }
                foreach (var childXml in xml.Elements())
                {
                    var child = ParseElement(childXml, host, registrar, references);
                    element.AddParsedComponentInternal(child);
                }
            }
            if (unparsed.Count > 0) _unparsedAttributes.AddOrUpdate(element, unparsed);
            return element;
        }

        private static string GenerateWithSerializer(BasePropertySerializer serializer, PropertyDescriptorInfo info, Element element, object value)
        {
            var text = new System.Text.StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, OmitXmlDeclaration = true }))
            {
                serializer.Generate(new SerializablePropertySymbol(info.Symbol, info.XmlName), new ElementPropertyGenerator(element, writer), value);
            }
            // The serializer wrote XML text (escaped); the attribute keeps the plain value.
            return XElement.Parse("<v>" + text + "</v>").Value;
        }

        private sealed partial class PropertyXmlGenerator : IPropertyXmlGenerator
        {
            public PropertyXmlGenerator(XmlWriter writer)
            {
                XmlWriter = writer;
            }

            public XmlWriter XmlWriter { get; }
        }

        private sealed partial class ElementPropertyGenerator : IElementPropertyGenerator
        {
            public ElementPropertyGenerator(Element owner, XmlWriter writer)
            {
                Owner = owner;
                Generator = new PropertyXmlGenerator(writer);
            }

            public Element Owner { get; }

            public IPropertyXmlGenerator Generator { get; }
        }

        private sealed partial class ElementPropertyParser : IElementPropertyParser
        {
            public ElementPropertyParser(Element owner, string value)
            {
                Owner = owner;
                PropertyValue = value;
            }

            public Element Owner { get; }

            public string PropertyValue { get; }
        }

        /// <summary>The factory method marked for an XML name, searched in the loaded assemblies.</summary>
        public static MethodInfo FindFactory(XName name)
        {
            if (_factories.TryGetValue(name, out var m)) return m;
            ScanAssemblies();
            return _factories.TryGetValue(name, out m) ? m : null;
        }

        private static void ScanAssemblies()
        {
            lock (_scanLock)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !_scanned.Add(assembly)) continue;
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var type in types)
                    {
                        MethodInfo[] methods;
                        try
                        {
                            methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        foreach (var method in methods)
                        {
                            IEnumerable<XmlParserFactoryMethodAttribute> attributes;
                            try
                            {
                                attributes = method.GetCustomAttributes<XmlParserFactoryMethodAttribute>(false);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            foreach (var a in attributes)
                            {
                                var p = method.GetParameters();
                                if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(typeof(ElementCreateInfo)))
                                {
                                    _factories.TryAdd(a.XmlName, method);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
