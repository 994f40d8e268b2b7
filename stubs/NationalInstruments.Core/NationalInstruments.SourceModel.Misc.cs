// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, messages, user settings, files, palettes,
// visual models and view-model bases): written from the plug-in's callers; not NI code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.Controls.Booleans.SourceModel;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    #region Messages

    /// <summary>A message (error, warning, information) reported on an element.</summary>
    public partial interface IMessage
    {
        Element ReportingElement { get; }

        Element OriginatingSource { get; }

        MessageSeverity Severity { get; }

        string Category { get; }

        MessageDescriptor Descriptor { get; }

        IEnumerable<string> Arguments { get; }

        string Text { get; }

        string FormattedText { get; }
    }

    /// <summary>A message whose payload has a type.</summary>
    public partial interface IMessage<out T> : IMessage
    {
    }

    public partial class Message : IMessage
    {
        public Message(Element reportingElement, MessageSeverity severity, string category, MessageDescriptor descriptor, params string[] arguments)
            : this(reportingElement, null, severity, category, descriptor, arguments)
        {
        }

        public Message(Element reportingElement, Element originatingSource, MessageSeverity severity, string category, MessageDescriptor descriptor, params string[] arguments)
        {
            ReportingElement = reportingElement;
            OriginatingSource = originatingSource;
            Severity = severity;
            Category = category;
            Descriptor = descriptor ?? MessageDescriptor.Empty;
            Arguments = arguments?.ToList() ?? new List<string>();
        }

        public Element ReportingElement { get; }

        public Element OriginatingSource { get; set; }

        public MessageSeverity Severity { get; }

        public string Category { get; }

        public MessageDescriptor Descriptor { get; }

        public IEnumerable<string> Arguments { get; }

        public string FormattedText => Text;

        public string Text => Descriptor != null && !string.IsNullOrEmpty(Descriptor.Format)
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Descriptor.Format, Arguments.Cast<object>().ToArray())
            : string.Join(" ", Arguments);

        public override string ToString() => Text;
    }

    /// <summary>A message and the element it is reported on.</summary>
    public partial class MessageInfo
    {
        public MessageInfo(Element element, IMessage message)
        {
            Element = element;
            Message = message;
        }

        public Element Element { get; }

        public IMessage Message { get; }
    }

    /// <summary>The messages of a scope, per element.</summary>
    public partial class MessageCollection : IEnumerable<MessageInfo>, System.Collections.Specialized.INotifyCollectionChanged
    {
        private readonly List<MessageInfo> _items = new List<MessageInfo>();

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        public void Add(Element element, IMessage message)
        {
            var info = new MessageInfo(element, message);
            _items.Add(info);
            CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new List<MessageInfo> { info }));
        }

        public bool Remove(Element element, IMessage message)
        {
            var removed = _items.Where(i => i.Element == element && Equals(i.Message, message)).ToList();
            return RemoveAll(removed);
        }

        public IEnumerable<IMessage> GetMessages(Element element) => _items.Where(i => i.Element == element).Select(i => i.Message).ToList();

        public int ClearBy(Func<IMessage, bool> predicate) => RemoveAll(_items.Where(i => predicate(i.Message)).ToList()) ? 1 : 0;

        public void ClearByReportingElement(object reportingElement)
        {
            RemoveAll(_items.Where(i => Equals(i.Element, reportingElement) || Equals(i.Message.ReportingElement, reportingElement)).ToList());
        }

        public void ClearMessageByCategoryAndReportingElement(string category, Element reportingElement)
        {
            RemoveAll(_items.Where(i => i.Message.Category == category && (i.Element == reportingElement || i.Message.ReportingElement == reportingElement)).ToList());
        }

        public void Clear() => RemoveAll(_items.ToList());

        private bool RemoveAll(List<MessageInfo> removed)
        {
            if (removed.Count == 0) return false;
            foreach (var r in removed) _items.Remove(r);
            CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removed));
            return true;
        }

        public IEnumerator<MessageInfo> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial interface IMessageGroupScope
    {
        MessageCollection AllMessages { get; }
    }

    public partial class MessageGroupScope : IMessageGroupScope
    {
        public MessageCollection AllMessages { get; } = new MessageCollection();
    }

    /// <summary>Messages helpers on elements.</summary>
    public static partial class ElementMessageExtensions
    {
        public static Message ReportError(this Element element, string category, Element originatingSource, MessageDescriptor descriptor, params string[] arguments)
        {
            var message = new Message(element, originatingSource, MessageSeverity.Error, category, descriptor, arguments);
            element.ReportMessage(message);
            return message;
        }

        public static Message ReportWarning(this Element element, string category, Element originatingSource, MessageDescriptor descriptor, params string[] arguments)
        {
            var message = new Message(element, originatingSource, MessageSeverity.Warning, category, descriptor, arguments);
            element.ReportMessage(message);
            return message;
        }

        public static IMessage GetHighestSeverityMessage(this IEnumerable<IMessage> messages) => messages?.OrderByDescending(m => (int)m.Severity).FirstOrDefault();
    }

    /// <summary>What a view shows of the messages of an element (glyph).</summary>
    public partial class MessageRenderData
    {
        public MessageRenderData(IEnumerable<IMessage> messages)
        {
            Messages = messages?.ToList() ?? new List<IMessage>();
        }

        public IList<IMessage> Messages { get; }

        public MessageSeverity Severity => Messages.Count == 0 ? MessageSeverity.Information : Messages.Max(m => m.Severity);

        public object VectorSource { get; set; }

        public bool HasMessages() => Messages.Count > 0;

        public bool RemoveMessage(IMessage message) => Messages.Remove(message);
    }

    /// <summary>Lets an editor change how message glyphs look.</summary>
    public partial interface IMessageGlyphCustomizer
    {
        void CustomizeMessageVisual(MessageRenderData data);
    }

    #endregion

    #region Documentation

    /// <summary>Name and description of an element, for tool tips and help.</summary>
    public partial class Documentation : IDocumentation
    {
        public Documentation()
        {
        }

        public Documentation(IDocumentation other)
        {
            if (other == null) return;
            Name = other.Name;
            InstanceName = other.InstanceName;
            Description = other.Description;
        }

        public string Name { get; set; }

        public string InstanceName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>Documentation read from resources; here there are none, so it is empty.</summary>
    public static partial class ResourceBasedDocumentation
    {
        public static IDocumentation RetrieveForTerminal(ICompositionHost host, Terminal terminal, string terminalKey)
        {
            return new Documentation { Name = string.Empty, InstanceName = string.Empty, Description = string.Empty };
        }
    }

    #endregion

    #region User settings

    /// <summary>A setting kept per user (not in the document); it is an element with serializable properties.</summary>
    public abstract partial class UserSetting : Element
    {
        protected UserSetting()
        {
        }

        protected UserSetting(Element element)
        {
            Element = element;
        }

        /// <summary>Whether an owner may keep more than one setting of this kind.</summary>
        public virtual bool MultipleAllowed => false;

        /// <summary>The element the setting belongs to (where it was stored).</summary>
        public Element Element { get; internal set; }
    }

    public partial interface IUserSettingsManager
    {
        ITransactionManager TransactionManager { get; }

        UserSetting GetUserSetting(string name);

        IEnumerable<UserSetting> GetUserSettings();

        /// <summary>The settings whose element name is <paramref name="name"/>.</summary>
        IEnumerable<UserSetting> GetUserSettings(string name);

        void SetUserSetting(UserSetting setting);

        bool ClearUserSetting(UserSetting setting);
    }

    internal sealed partial class UserSettingsManager : IUserSettingsManager
    {
        private readonly Element _root;

        public UserSettingsManager(Element root)
        {
            _root = root;
        }

        public ITransactionManager TransactionManager => _root.TransactionManager;

        public UserSetting GetUserSetting(string name) => _root.GetUserSetting(name);

        public IEnumerable<UserSetting> GetUserSettings() => _root.GetUserSettings();

        public IEnumerable<UserSetting> GetUserSettings(string name) => _root.GetUserSettings().Where(s => s.XmlElementName.LocalName == name).ToList();

        public void SetUserSetting(UserSetting setting) => _root.SetUserSetting(setting);

        public bool ClearUserSetting(UserSetting setting) => _root.ClearUserSetting(setting);
    }

    #endregion

    #region Files

    /// <summary>The boundary of the definitions loaded together (a file); an envoy refers to it.</summary>
    public abstract partial class DefinitionBoundary : Element
    {
        public Envoy ReferencingEnvoy { get; set; }

        /// <summary>The first definition of the boundary.</summary>
        public Definition MainDefinition => Components.OfType<Definition>().FirstOrDefault();
    }

    /// <summary>A source file: it owns definitions, and reads/writes itself as XML.</summary>
    public partial class SourceFile : SourceFileBase
    {
        public const string ElementName = "SourceFile";

        public override XName XmlElementName => XName.Get(ElementName, XmlNamespace);

        public static SourceFile CreateScratchSourceFile(ICompositionHost host)
        {
            var file = new SourceFile();
            file.Initialize(new ElementCreateInfo(host));
            return file;
        }

        public IEnumerable<Definition> Definitions => Components.OfType<Definition>().ToList();

        public void AddDefinition(Element definition)
        {
            if (definition != null && definition.Owner != this) AddComponent(definition);
        }

        internal void AddDefinitionIfPossible(Element element)
        {
            // Elements created with a source file in their create info join the file when they are definitions.
        }

        /// <summary>Writes the file (its definitions) as XML into a new stream positioned at its start.</summary>
        public MemoryStream SaveToStream()
        {
            var stream = new MemoryStream();
            ElementSerializer.Save(this, stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>Reads a file written by SaveToStream.</summary>
        public static SourceFile Load(Stream stream, ICompositionHost host)
        {
            var root = ElementSerializer.Load(stream, host);
            if (root is SourceFile f) return f;
            var file = CreateScratchSourceFile(host);
            if (root != null) file.AddDefinition(root);
            return file;
        }

        [XmlParserFactoryMethod(ElementName, XmlNamespace)]
        public static SourceFile Create(IElementCreateInfo info)
        {
            var file = new SourceFile();
            file.Initialize(info);
            return file;
        }
    }

    /// <summary>A loaded source file held open; disposing releases it.</summary>
    public partial interface ILockedSourceFile : IDisposable
    {
        SourceFile SourceFile { get; }
    }

    public sealed partial class LockedSourceFile : ILockedSourceFile
    {
        public LockedSourceFile(SourceFile sourceFile)
        {
            SourceFile = sourceFile;
        }

        public SourceFile SourceFile { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>Loads and saves the source file of an envoy from/to its storage path.</summary>
    public abstract partial class SourceFileStorageHelper : INotifyPropertyChanged
    {
        private SourceFile _loaded;

        protected SourceFileStorageHelper(Envoy envoy)
            : base(envoy)
        {
            Envoy = envoy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Envoy Envoy { get; }

        public virtual ICompositionHost Host => ((object)Envoy as Element)?.Host;

        /// <summary>The file path of the storage.</summary>
        public string StoragePath { get; set; }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>Reads the source file from a stream of XML.</summary>
        protected virtual Task<SourceFile> ReadFromStreamAsync(Stream stream, EnvoyLoadOptions loadOptions)
        {
            return Task.FromResult(SourceFile.Load(stream, Host));
        }

        protected virtual void OnReadFromStreamComplete(SourceFile result)
        {
            _loaded = result;
            // The envoy refers to what was read as soon as it is read (derived helpers use it when their load goes on).
            Envoy?.SetReferenceDefinition((Element)result?.MainDefinition ?? result);
        }

        /// <summary>Opens the storage path and reads it.</summary>
        protected virtual async Task<ILockedSourceFile> LoadCoreAsync(int loadId, EnvoyLoadOptions loadOptions, bool acquireLoadLock)
        {
            SourceFile result;
            using (var stream = System.IO.File.OpenRead(StoragePath))
            {
                result = await ReadFromStreamAsync(stream, loadOptions);
            }
            OnReadFromStreamComplete(result);
            return new LockedSourceFile(result);
        }

        public Task<ILockedSourceFile> LoadAsync(EnvoyLoadOptions loadOptions) => LoadCoreAsync(0, loadOptions, false);

        /// <summary>Writes the loaded file back to the storage path.</summary>
        public virtual Task WriteToStreamAsync(Stream stream)
        {
            if (_loaded != null) ElementSerializer.Save(_loaded, stream);
            return Task.CompletedTask;
        }
    }

    /// <summary>Files and folders the project explorer hides.</summary>
    public partial interface IFilesAndFoldersBlacklist
    {
        /// File extensions and folder names the project explorer does not show.
        IEnumerable<string> BlacklistedFilesAndFolders { get; }
    }

    #endregion

    #region Palettes

    public static partial class KnownPalettes
    {
        public const string NewWidgets = "NewWidgets";
        public const string NewWidgetsPaletteType = "NewWidgetsPaletteType";
        public const string Diagram = "Diagram";
    }

    /// <summary>The elements of a palette.</summary>
    public partial class Palette
    {
        public Palette(ICompositionHost host, string paletteType)
        {
            Host = host;
            PaletteType = paletteType;
        }

        public ICompositionHost Host { get; }

        public string PaletteType { get; }

        public IList<PaletteElement> Elements { get; } = new List<PaletteElement>();

        public PaletteElement GetPaletteElement(string uniqueId)
        {
            return Flatten(Elements).FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        private static IEnumerable<PaletteElement> Flatten(IEnumerable<PaletteElement> elements)
        {
            foreach (var e in elements)
            {
                yield return e;
                if (e is PaletteElementCategory c)
                {
                    foreach (var d in Flatten(c.Elements)) yield return d;
                }
            }
        }
    }

    public abstract partial class PaletteElement
    {
        protected PaletteElement(string name, string imagePath, string uniqueId, double weight)
        {
            Name = name;
            ImagePath = imagePath;
            UniqueId = uniqueId;
            Weight = weight;
        }

        public string Name { get; }

        public string ImagePath { get; }

        public string UniqueId { get; }

        public double Weight { get; }

        public virtual string Target => null;
    }

    public partial class PaletteElementLeaf : PaletteElement
    {
        private readonly string _target;

        public PaletteElementLeaf(string name, string imagePath, string target, string uniqueId, double weight)
            : base(name, imagePath, uniqueId, weight)
        {
            _target = target;
        }

        public override string Target => _target;
    }

    public partial class PaletteElementCategory : PaletteElement
    {
        private readonly List<PaletteElement> _elements = new List<PaletteElement>();

        public PaletteElementCategory(string name, string imagePath, string uniqueId, double weight)
            : base(name, imagePath, uniqueId, weight)
        {
        }

        public IEnumerable<PaletteElement> Elements => _elements;

        public void AddElement(PaletteElement element)
        {
            if (element != null) _elements.Add(element);
        }
    }

    /// <summary>Loads palette elements.</summary>
    public partial interface IPaletteLoader
    {
        Task<IEnumerable<PaletteElement>> GetPaletteElementsAsync(Palette palette);
    }

    /// <summary>Loads palette elements from an XML resource of the loader's assembly.</summary>
    public abstract partial class ResourcePaletteLoader : IPaletteLoader
    {
        protected abstract string ResourcePath { get; }

        /// <summary>The XML of the resource, or null when the assembly does not carry it.</summary>
        public Stream Stream => GetType().Assembly.GetManifestResourceStream(ResourcePath);

        public virtual Task<IEnumerable<PaletteElement>> GetPaletteElementsAsync(Palette palette)
        {
            var result = new List<PaletteElement>();
            using (var stream = Stream)
            {
                if (stream != null)
                {
                    var doc = XDocument.Load(stream);
                    foreach (var e in doc.Root?.Elements() ?? Enumerable.Empty<XElement>())
                    {
                        result.Add(ReadElement(e));
                    }
                }
            }
            return Task.FromResult<IEnumerable<PaletteElement>>(result);
        }

        private static PaletteElement ReadElement(XElement e)
        {
            string name = (string)e.Attribute("Name") ?? e.Name.LocalName;
            string image = (string)e.Attribute("Image");
            string id = (string)e.Attribute("UniqueId") ?? name;
            double weight = double.TryParse((string)e.Attribute("Weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var w) ? w : 0;
            if (e.HasElements)
            {
                var category = new PaletteElementCategory(name, image, id, weight);
                foreach (var c in e.Elements()) category.AddElement(ReadElement(c));
                return category;
            }
            return new PaletteElementLeaf(name, image, (string)e.Attribute("Target"), id, weight);
        }
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class ExportPaletteLoaderAttribute : ExportAttribute
    {
        public ExportPaletteLoaderAttribute(string paletteType)
            : base(typeof(IPaletteLoader))
        {
            PaletteType = paletteType;
        }

        public string PaletteType { get; }
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class ExportPaletteTypeAttribute : ExportAttribute
    {
        public ExportPaletteTypeAttribute(string paletteType, string paletteTypeName, Type resourceType, string displayNameResourceKey)
            : base(typeof(IPaletteType))
        {
            PaletteType = paletteType;
            ResourceType = resourceType;
            DisplayNameResourceKey = displayNameResourceKey;
        }

        public string PaletteType { get; }

        public Type ResourceType { get; }

        public string DisplayNameResourceKey { get; }
    }

    /// <summary>The contract under which palette types are exported.</summary>
    public partial interface IPaletteType
    {
    }

    #endregion

    #region Miscellaneous model services

    /// <summary>Makes the path picker shown in a configuration pane.</summary>
    public partial class PathSelectorFactory
    {
        public static PathSelectorFactory ForConfigurationPane => new PathSelectorFactory();

        public IEnumerable<object> Filters { get; set; } = Enumerable.Empty<object>();

        public bool ShowClearSelectionButton { get; set; } = true;

        public System.Windows.Controls.Orientation LabelOrientation { get; set; }

        public string InitialDirectory { get; set; }
    }

    /// <summary>Colors and images used for a type on a diagram.</summary>
    public partial interface ITypeAssetProvider
    {
        object WireColor { get; }
    }

    public partial class TypeAssetProvider : ITypeAssetProvider
    {
        public TypeAssetProvider(object smallImage, object largeImage, object wireColor)
        {
            WireColor = wireColor;
        }

        public object WireColor { get; }
    }

    /// <summary>A resource (image) of an assembly, named by a type of that assembly and a path.</summary>
    public partial class ResourceUri
    {
        public ResourceUri(Type type, string path)
        {
            Type = type;
            Path = path;
        }

        public Type Type { get; }

        public string Path { get; }

        public override string ToString() => $"/{Type?.Assembly.GetName().Name};component/{Path}";
    }

    [Flags]
    public enum ResizeDirections
    {
        None = 0,
        Width = 1,
        Height = 2,
        Horizontal = Width,
        Vertical = Height,
        All = Width | Height,
    }

    /// <summary>The elements selected in an editor.</summary>
    public partial class ElementSelection : IEnumerable<Element>
    {
        private readonly List<Element> _items = new List<Element>();

        public void Add(Element element)
        {
            if (element != null && !_items.Contains(element)) _items.Add(element);
        }

        public bool Remove(Element element) => _items.Remove(element);

        public int Count => _items.Count;

        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An expression whose value is a model (e.g. the owner of a label).</summary>
    public partial class ModelExpression
    {
        public ModelExpression(Element target)
        {
            Target = target;
        }

        public Element Target { get; }
    }

    #endregion

    #region Search

    [Flags]
    public enum SearchStyleTypes
    {
        None = 0,
        XmlElementName = 1,
        XmlInnerText = 2,
        Properties = 4,
    }

    /// <summary>A text of an element that search looks at.</summary>
    public partial class SearchableProperty
    {
        public SearchableProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>How an element takes part in search and replace.</summary>
    public partial interface ISearchable
    {
        bool Searchable { get; set; }

        bool IsRootElementForEditor { get; set; }

        string EditorRootDisplayName { get; set; }

        SearchStyleTypes SearchStyle { get; set; }

        IEnumerable<SearchableProperty> SearchableProperties { get; set; }

        Func<ReplaceInfo, bool> CanReplaceText { get; set; }

        Action<ReplaceInfo> ReplaceFunction { get; set; }

        bool Matches(string text);
    }

    /// <summary>The default search service of an element: it searches the given properties.</summary>
    public partial class DefaultSearchableService : ISearchable
    {
        public DefaultSearchableService(Element element)
        {
            Element = element;
        }

        public Element Element { get; }

        public bool Searchable { get; set; } = true;

        public bool IsRootElementForEditor { get; set; }

        public string EditorRootDisplayName { get; set; }

        public SearchStyleTypes SearchStyle { get; set; } = SearchStyleTypes.Properties;

        public IEnumerable<SearchableProperty> SearchableProperties { get; set; } = Enumerable.Empty<SearchableProperty>();

        public Func<ReplaceInfo, bool> CanReplaceText { get; set; } = _ => false;

        public Action<ReplaceInfo> ReplaceFunction { get; set; }

        public bool Matches(string text) => Searchable && SearchableProperties.Any(p => p.Value != null && p.Value.IndexOf(text ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0);

        /// <summary>Replaces text when the service allows it; true when something was replaced.</summary>
        public bool Replace(ReplaceInfo info)
        {
            if (ReplaceFunction == null || !CanReplaceText(info)) return false;
            ReplaceFunction(info);
            return true;
        }
    }

    public static partial class SearchableHelper
    {
        /// <summary>Replaces every occurrence of oldText (ignoring case) in the field.</summary>
        public static string ReplaceTextInField(string field, string oldText, string newText)
        {
            if (string.IsNullOrEmpty(field) || string.IsNullOrEmpty(oldText)) return field;
            var result = new System.Text.StringBuilder();
            int index = 0;
            while (true)
            {
                int found = field.IndexOf(oldText, index, StringComparison.CurrentCultureIgnoreCase);
                if (found < 0) break;
                result.Append(field, index, found - index).Append(newText);
                index = found + oldText.Length;
            }
            result.Append(field, index, field.Length - index);
            return result.ToString();
        }
    }

    #endregion

    #region Visual models

    /// <summary>A model that is shown (panel controls and the like).</summary>
    public partial interface IViewElement
    {
    }

    /// <summary>A model element with dynamic (symbol-keyed) properties that is shown.</summary>
    public abstract partial class VisualModel : Content, IViewElement
    {
        private readonly Dictionary<PropertySymbol, object> _values = new Dictionary<PropertySymbol, object>();

        public bool Visible { get; set; } = true;

        public bool IsVisualChild => Owner is VisualModel;

        /// <summary>Exposes a dynamic property of T: the value is kept by the model and written to the file.</summary>
        public static PropertySymbol ExposePropertySymbol<T>(string name, object defaultValue)
        {
            PropertySymbol symbol = null;
            symbol = PropertyRegistry.Register(name, null, typeof(T), defaultValue?.GetType() ?? typeof(object),
                e => ((VisualModel)e).ImmediateValueOrDefault<object>(symbol),
                (e, v) => ((VisualModel)e).SetOrReplaceImmediateValue(symbol, v),
                null, defaultValue, default(PropertySymbolAttributes));
            return symbol;
        }

        public virtual object DefaultValue(PropertySymbol identifier) => PropertyRegistry.Find(identifier)?.DefaultValue;

        public virtual Type GetPropertyType(PropertySymbol identifier) => PropertyRegistry.Find(identifier)?.ValueType;

        public virtual XamlGenerationHelper XamlGenerationHelper => null;

        public T ImmediateValueOrDefault<T>(PropertySymbol symbol)
        {
            if (symbol != null && _values.TryGetValue(symbol, out var v))
            {
                return v is T t ? t : ConvertValue<T>(v);
            }
            var d = symbol == null ? null : DefaultValue(symbol);
            return d is T td ? td : ConvertValue<T>(d);
        }

        private static T ConvertValue<T>(object v)
        {
            if (v == null) return default(T);
            try
            {
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (target.IsEnum) return (T)Enum.ToObject(target, v);
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return (T)Convert.ChangeType(v, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return default(T);
        }

        /// <summary>Sets a dynamic property (recorded in the open transaction).</summary>
        public void SetOrReplaceImmediateValue(PropertySymbol symbol, object value)
        {
            if (symbol == null) return;
            bool had = _values.TryGetValue(symbol, out var old);
            if (had && Equals(old, value)) return;
            var name = PropertyRegistry.Find(symbol)?.Name ?? symbol.Name;
            TransactionRecruiter.RecordTransaction(new PropertyExpressionTransactionItem(this, symbol, name, had ? old : symbol.DefaultMetadata.DefaultValue, value, v => _values[symbol] = v) { Hints = TransactionHints.Semantic });
            _values[symbol] = value;
            NotifyPropertyChanged(name);
        }

        public override IEnumerable<KeyValuePair<PropertySymbol, object>> PropertiesForGenerate(ElementGenerationOptions options)
        {
            var written = new HashSet<PropertySymbol>();
            foreach (var pair in base.PropertiesForGenerate(options))
            {
                if (_values.ContainsKey(pair.Key)) continue;
                if (PropertyRegistry.Find(pair.Key)?.Serializer == null && !_values.ContainsKey(pair.Key)) continue;
                yield return pair;
            }
            foreach (var pair in _values.ToList())
            {
                yield return new KeyValuePair<PropertySymbol, object>(pair.Key, pair.Value);
            }
        }

    }

    /// <summary>A panel (screen) model; it has a name (shown in the model explorer).</summary>
    public abstract partial class UIModel : VisualModel, INameable
    {
        private string _name = string.Empty;

        string INameable.GetName() => _name;

        void INameable.SetName(string name)
        {
            if (_name == name) return;
            var old = _name;
            TransactionRecruiter.EnlistPropertyItem(this, "Name", old, name, (v, r) => _name = v, TransactionHints.Semantic);
            _name = name ?? string.Empty;
            NotifyPropertyChanged("Name");
        }
    }

    #endregion

    /// <summary>
    /// A plot of a chart: it shows the values of one channel. (Both the plot model and the chart commands use it with
    /// NationalInstruments.SourceModel imported, so it lives here.)
    /// </summary>
    public partial class HmiChartPlotModel : HmiGraphPlotModel
    {
        private string _channel = string.Empty;

        /// <summary>The path of the channel the plot shows.</summary>
        public virtual string Channel
        {
            get => _channel;
            set
            {
                if (_channel == value) return;
                var old = _channel;
                TransactionRecruiter.EnlistPropertyItem(this, nameof(Channel), old, value, (v, r) => _channel = v, TransactionHints.Semantic);
                _channel = value;
                NotifyPropertyChanged(nameof(Channel));
            }
        }

        /// <summary>What to stream for the plot; none by default.</summary>
        public virtual IStreamItemSpecification StreamSpecification => null;

        /// <summary>The text shown for the plot (e.g. in the legend).</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>Whether this is the plot a new chart starts with.</summary>
        public bool IsDefaultPlot { get; set; }
    }

}
