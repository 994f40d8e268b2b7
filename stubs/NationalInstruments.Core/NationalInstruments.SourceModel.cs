// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel): written from the plug-in's callers; not NI code.
// The model element: it keeps its properties, owner and children, records property/owner changes in transactions
// (undo/redo), reports messages and keeps user settings. Diagram, terminal and wire types are in
// NationalInstruments.SourceModel.Diagram.cs, transactions in NationalInstruments.SourceModel.Transactions.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>Describes one property exposed by ExposeStaticProperty / ExposePropertySymbol / ExposeEnlistedAttachedProperty.</summary>
    public sealed partial class PropertyDescriptorInfo
    {
        internal PropertyDescriptorInfo(PropertySymbol symbol, string name, XName attachedName, Type ownerType, Type valueType,
            Func<Element, object> getter, Action<Element, object> setter, object serializer, object defaultValue, PropertySymbolAttributes attributes)
        {
            Symbol = symbol; Name = name; AttachedName = attachedName; OwnerType = ownerType; ValueType = valueType;
            Getter = getter; Setter = setter; Serializer = serializer; DefaultValue = defaultValue; Attributes = attributes;
        }

        public PropertySymbol Symbol { get; }
        public string Name { get; }
        public XName AttachedName { get; }
        public Type OwnerType { get; }
        public Type ValueType { get; }
        public Func<Element, object> Getter { get; }
        public Action<Element, object> Setter { get; }
        public object Serializer { get; }
        public object DefaultValue { get; }
        public PropertySymbolAttributes Attributes { get; }
        public bool IsAttached => AttachedName != null;
        public XName XmlName => AttachedName ?? XName.Get(Name);
    }

    /// <summary>The registry of exposed properties: a symbol maps to its descriptor, a type to its properties.</summary>
    public static partial class PropertyRegistry
    {
        private static readonly Dictionary<PropertySymbol, PropertyDescriptorInfo> _bySymbol =
            new Dictionary<PropertySymbol, PropertyDescriptorInfo>(ReferenceEqualityComparer.Instance as IEqualityComparer<PropertySymbol> ?? EqualityComparer<PropertySymbol>.Default);
        private static readonly List<PropertyDescriptorInfo> _all = new List<PropertyDescriptorInfo>();
        private static readonly object _lock = new object();

        // The one place where a PropertySymbol is made (the type belongs to NationalInstruments.DynamicProperties).
        internal static PropertySymbol CreateSymbol(string name, Type ownerType, Type valueType, object defaultValue,
            PropertySymbolAttributes attributes = default(PropertySymbolAttributes))
        {
            return new PropertySymbol(name, ownerType, valueType, defaultValue, attributes);
        }

        internal static PropertySymbol Register(string name, XName attachedName, Type ownerType, Type valueType,
            Func<Element, object> getter, Action<Element, object> setter, object serializer, object defaultValue, PropertySymbolAttributes attributes)
        {
            var symbol = CreateSymbol(name ?? attachedName?.LocalName, ownerType, valueType, defaultValue, attributes);
            var info = new PropertyDescriptorInfo(symbol, name ?? attachedName?.LocalName, attachedName, ownerType, valueType, getter, setter, serializer, defaultValue, attributes);
            lock (_lock)
            {
                _bySymbol[symbol] = info;
                _all.Add(info);
            }
            return symbol;
        }

        public static PropertyDescriptorInfo Find(PropertySymbol symbol)
        {
            if (symbol == null) return null;
            lock (_lock) return _bySymbol.TryGetValue(symbol, out var info) ? info : null;
        }

        /// <summary>The properties declared on the type and its base types (not attached ones).</summary>
        public static IEnumerable<PropertyDescriptorInfo> ForType(Type type)
        {
            EnsureStaticsRun(type);
            lock (_lock) return _all.Where(p => !p.IsAttached && p.OwnerType.IsAssignableFrom(type)).ToList();
        }

        public static IEnumerable<PropertyDescriptorInfo> Attached()
        {
            lock (_lock) return _all.Where(p => p.IsAttached).ToList();
        }

        private static void EnsureStaticsRun(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            }
        }
    }

    /// <summary>
    /// Base of every model object: owner, children (components), exposed properties, transactions, messages and user settings.
    /// </summary>
    public abstract partial class Element : INotifyPropertyChanged
    {
        public const string XmlNamespace = "http://www.ni.com/PlatformFramework";

        private Element _owner;
        internal readonly List<Element> ComponentStore = new List<Element>();
        private OwnerComponentCollection _componentsView;
        private readonly Dictionary<PropertyDescriptorInfo, object> _attachedValues = new Dictionary<PropertyDescriptorInfo, object>();
        private readonly List<IModelObserver> _observers = new List<IModelObserver>();
        private readonly List<UserSetting> _userSettings = new List<UserSetting>();
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private ICompositionHost _host;
        internal TransactionManager _transactionManager;
        private ElementServices _elementServices;
        private MessageGroupScope _messageScope;
        private bool _attachedOnce;
        private bool _initialized;

        protected Element()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The XML element name used when this element is written to a file.</summary>
        public virtual XName XmlElementName => XName.Get(GetType().Name, XmlNamespace);

        public virtual ICompositionHost Host
        {
            get => _host ?? _owner?.Host;
            set => _host = value;
        }

        public Element Owner => _owner;

        /// <summary>True when the element is part of a tree whose root is a definition, file or envoy.</summary>
        public bool Rooted
        {
            get
            {
                return Root.RootedByItself;
            }
        }

        /// <summary>Roots (definitions, files) say they are rooted by themselves; other elements are rooted through them.</summary>
        protected internal virtual bool RootedByItself => this is Definition || this is DefinitionBoundary;

        public Element Root
        {
            get
            {
                var e = this;
                while (e._owner != null) e = e._owner;
                return e;
            }
        }

        public bool IsDetached() => _owner == null && !RootedByItself;

        private ElementState _state = ElementState.Alive;

        /// <summary>Placed while the transaction that added the element is open, Deleted after Delete, Alive otherwise.</summary>
        public ElementState State
        {
            get => _state;
            internal set => _state = value;
        }

        public virtual Definition Definition
        {
            get
            {
                for (var e = this; e != null; e = e._owner)
                {
                    if (e is Definition d) return d;
                }
                return null;
            }
        }

        /// <summary>The file (definition boundary) the element is in.</summary>
        public SourceFileBase File
        {
            get
            {
                for (var e = this; e != null; e = e._owner)
                {
                    if (e is SourceFileBase f) return f;
                }
                return null;
            }
        }

        public virtual IEnumerable<Element> Components => _componentsView ?? (_componentsView = new OwnerComponentCollection(this));

        /// <summary>The components as a list that can be changed (inserting and removing goes through the owner).</summary>
        public virtual IList<Element> ComponentsForModify => new OwnerComponentCollection(this);

        public void AddChild(Element child) => AddComponent(child);

        public bool RemoveChild(Element child) => RemoveComponent(child);

        #region Bounds

        private float _left, _top, _width, _height;

        public float Left
        {
            get => _left;
            set => SetBound(nameof(Left), ref _left, value);
        }

        public float Top
        {
            get => _top;
            set => SetBound(nameof(Top), ref _top, value);
        }

        public float Width
        {
            get => _width;
            set => SetBound(nameof(Width), ref _width, value);
        }

        public float Height
        {
            get => _height;
            set => SetBound(nameof(Height), ref _height, value);
        }

        private void SetBound(string name, ref float field, float value)
        {
            if (field == value) return;
            var old = field;
            field = value;
            switch (name)
            {
                case nameof(Left): TransactionRecruiter.EnlistPropertyItem(this, name, old, value, (v, r) => _left = v, TransactionHints.Visual); break;
                case nameof(Top): TransactionRecruiter.EnlistPropertyItem(this, name, old, value, (v, r) => _top = v, TransactionHints.Visual); break;
                case nameof(Width): TransactionRecruiter.EnlistPropertyItem(this, name, old, value, (v, r) => _width = v, TransactionHints.Visual); break;
                default: TransactionRecruiter.EnlistPropertyItem(this, name, old, value, (v, r) => _height = v, TransactionHints.Visual); break;
            }
            NotifyPropertyChanged(name);
        }

        #endregion

        #region Initialization

        protected virtual void Initialize(IElementCreateInfo info)
        {
            _initialized = true;
            if (info?.Host != null && _host == null)
            {
                _host = info.Host;
            }
            if (info is ElementCreateInfo eci)
            {
                foreach (var service in eci.AttachedServices)
                {
                    AttachServiceCore(service.Key, service.Value);
                }
                eci.SourceFile?.AddDefinitionIfPossible(this);
            }
        }

        /// <summary>Whether the element gets a unique content identifier.</summary>
        protected virtual bool UsesUniqueIdentifier => this is Content;

        internal bool UsesUniqueIdentifierInternal => UsesUniqueIdentifier;

        #endregion

        #region Components

        public virtual void AddComponent(Element component) => InsertComponent(ComponentStore.Count, component);

        public virtual void InsertComponent(int index, Element component)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (component._owner == this && ComponentStore.Contains(component)) return;
            component._owner?.RemoveComponent(component);
            index = Math.Max(0, Math.Min(index, ComponentStore.Count));
            ComponentStore.Insert(index, component);
            component._owner = this;
            component._state = TransactionManager.IsTransacting ? ElementState.Placed : ElementState.Alive;
            TransactionRecruiter.RecordTransaction(new OwnerComponentTransactionItem(component, null, this, index));
            component.NotifyAttached();
            OnComponentAdded(component, index);
            ObserversComponentAdded(component, index);
        }

        public virtual bool RemoveComponent(Element component)
        {
            if (component == null) return false;
            int index = ComponentStore.IndexOf(component);
            if (index < 0) return false;
            ComponentStore.RemoveAt(index);
            component._owner = null;
            TransactionRecruiter.RecordTransaction(new OwnerComponentTransactionItem(component, this, null, index));
            OnComponentRemoved(component);
            ObserversComponentRemoved(component);
            return true;
        }

        /// <summary>Called by the parser for each child element read from XML.</summary>
        protected virtual void AddParsedComponent(Element component) => AddComponent(component);

        internal void AddParsedComponentInternal(Element component) => AddParsedComponent(component);

        // Undo/redo of owner changes: no new transaction items are recorded.
        internal void RestoreComponent(Element component, int index)
        {
            component._owner?.ComponentStore.Remove(component);
            ComponentStore.Insert(Math.Max(0, Math.Min(index, ComponentStore.Count)), component);
            component._owner = this;
            OnComponentAdded(component, index);
        }

        internal void RestoreRemoveComponent(Element component)
        {
            if (ComponentStore.Remove(component))
            {
                component._owner = null;
                OnComponentRemoved(component);
            }
        }

        protected virtual void OnComponentAdded(Element component, int index)
        {
        }

        protected virtual void OnComponentRemoved(Element component)
        {
        }

        private void NotifyAttached()
        {
            foreach (var e in GetSelfAndDescendants())
            {
                if (!e._attachedOnce && e.Rooted)
                {
                    e._attachedOnce = true;
                    e.OnFirstAttach();
                }
            }
        }

        protected virtual void OnFirstAttach()
        {
        }

        protected virtual void OnDetached(IElementServices elementServices)
        {
        }

        /// <summary>Deletes the element: it is told (OnDeleting) and removed from its owner.</summary>
        public virtual void Delete()
        {
            OnDeleting();
            var owner = _owner;
            owner?.RemoveComponent(this);
            _state = ElementState.Deleted;
            OnDetached(ElementServices);
        }

        protected virtual void OnDeleting()
        {
            foreach (var child in ComponentStore.ToList())
            {
                child.OnDeleting();
            }
        }

        public virtual bool CanDelete => true;

        public IEnumerable<Element> GetSelfAndDescendants()
        {
            yield return this;
            foreach (var d in GetDescendantsBreadthFirst()) yield return d;
        }

        public IEnumerable<Element> GetDescendantsBreadthFirst() => GetDescendantsBreadthFirst(_ => true);

        /// <summary>Descendants in breadth-first order; children of an element that fails the predicate are not visited.</summary>
        public IEnumerable<Element> GetDescendantsBreadthFirst(Func<Element, bool> recursePredicate)
        {
            var queue = new Queue<Element>(ComponentStore.ToList());
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                yield return e;
                if (recursePredicate == null || recursePredicate(e))
                {
                    foreach (var c in e.ComponentStore.ToList()) queue.Enqueue(c);
                }
            }
        }

        public T GetFirstSelfAndAncestorOfType<T>() where T : class
        {
            for (var e = this; e != null; e = e._owner)
            {
                if (e is T t) return t;
            }
            return null;
        }

        public IEnumerable<T> GetSelfAndDescendantsWithService<T>() where T : class
        {
            return GetSelfAndDescendants().Select(e => e.QueryService<T>().FirstOrDefault()).Where(s => s != null);
        }

        #endregion

        #region Services

        /// <summary>Services this element offers: itself when it implements T, then services attached to it.</summary>
        public virtual QueryResult<T> QueryService<T>() where T : class
        {
            if (this is T self) return new QueryResult<T>(self);
            if (_services.TryGetValue(typeof(T), out var s) && s is T ts) return new QueryResult<T>(ts);
            var match = _services.Values.OfType<T>().FirstOrDefault();
            return new QueryResult<T>(match);
        }

        internal void AttachServiceCore(Type type, object service) => _services[type] = service;

        public IElementServices ElementServices => Root._elementServices ?? (Root._elementServices = new ElementServices(Root));

        #endregion

        #region Properties

        /// <summary>Exposes a CLR property of T as a serializable, transacted model property.</summary>
        public static PropertySymbol ExposeStaticProperty<T>(string name, Func<T, object> getter, Action<T, object> setter, object serializer, object defaultValueOverride = null,
            PropertySymbolAttributes attributes = default(PropertySymbolAttributes)) where T : Element
        {
            return PropertyRegistry.Register(name, null, typeof(T), defaultValueOverride?.GetType() ?? typeof(object),
                e => getter((T)e), (e, v) => setter((T)e, v), serializer, defaultValueOverride, attributes);
        }

        /// <summary>Exposes a property that any element can carry (it is stored on the element and recorded in transactions).</summary>
        public static PropertySymbol ExposeEnlistedAttachedProperty(XName name, object serializer, object defaultValue, Type valueType)
        {
            PropertyDescriptorInfo info = null;
            var symbol = PropertyRegistry.Register(null, name, typeof(Element), valueType,
                e => e.GetAttachedValue(info), (e, v) => e.SetAttachedValue(info, v), serializer, defaultValue, default(PropertySymbolAttributes));
            info = PropertyRegistry.Find(symbol);
            return symbol;
        }

        private object GetAttachedValue(PropertyDescriptorInfo info)
        {
            if (info == null) return null;
            return _attachedValues.TryGetValue(info, out var v) ? v : info.DefaultValue;
        }

        private void SetAttachedValue(PropertyDescriptorInfo info, object value)
        {
            if (info == null) return;
            var old = GetAttachedValue(info);
            if (Equals(old, value)) return;
            _attachedValues[info] = value;
            TransactionRecruiter.EnlistPropertyItem(this, info.Name, old, value, (v, r) => _attachedValues[info] = v, TransactionHints.Semantic);
            NotifyPropertyChanged(info.Name);
        }

        internal IEnumerable<PropertyDescriptorInfo> AttachedPropertiesSet => _attachedValues.Keys.ToList();

        /// <summary>Reads a property through its symbol.</summary>
        public object GetPropertyValue(PropertySymbol symbol) => GetValue(symbol);

        /// <summary>Writes a property through its symbol (recorded in the open transaction).</summary>
        public void SetPropertyValue(PropertySymbol symbol, object value) => SetValue(symbol, value);

        /// <summary>Reads a property through its symbol.</summary>
        public object GetValue(PropertySymbol symbol)
        {
            var info = PropertyRegistry.Find(symbol);
            return info?.Getter(this);
        }

        /// <summary>Writes a property through its symbol.</summary>
        public void SetValue(PropertySymbol symbol, object value)
        {
            var info = PropertyRegistry.Find(symbol);
            info?.Setter(this, value);
        }

        /// <summary>The properties written when the element is generated (saved).</summary>
        public virtual IEnumerable<KeyValuePair<PropertySymbol, object>> PropertiesForGenerate(ElementGenerationOptions options)
        {
            foreach (var info in PropertyRegistry.ForType(GetType()))
            {
                yield return new KeyValuePair<PropertySymbol, object>(info.Symbol, info.Getter(this));
            }
            foreach (var info in AttachedPropertiesSet)
            {
                yield return new KeyValuePair<PropertySymbol, object>(info.Symbol, GetAttachedValue(info));
            }
        }

        public virtual IEnumerable<Element> ComponentsForGenerate(ElementGenerationOptions options) => Components;

        public virtual bool DoNotGenerateThisElement(ElementGenerationOptions options) => false;

        public virtual IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility => Enumerable.Empty<ParsableNamespaceVersionCompatibility>();

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Called when a transaction item of this element has been committed, undone or redone.</summary>
        protected virtual void OnPropertyTransacted(TransactionItem item)
        {
        }

        internal void RaisePropertyTransacted(TransactionItem item)
        {
            OnPropertyTransacted(item);
            if (!string.IsNullOrEmpty(item.PropertyName))
            {
                NotifyPropertyChanged(item.PropertyName);
            }
            foreach (var observer in _observers.ToList())
            {
                observer.ModelPropertyChanged(this, item.PropertyName, item);
            }
        }

        #endregion

        #region Transactions

        /// <summary>The transaction manager of the tree this element belongs to (kept by the root element).</summary>
        public ITransactionManager TransactionManager => TransactionManagerCore;

        private TransactionManager TransactionManagerCore
        {
            get
            {
                var root = Root;
                return root._transactionManager ?? (root._transactionManager = new TransactionManager(root));
            }
        }

        /// <summary>Records changes into the open transaction of the tree.</summary>
        public ITransactionRecruiter TransactionRecruiter => TransactionManagerCore.Recruiter;


        public IDisposable AcquireModelReadLock() => new DisposableAction(null);

        #endregion

        #region Observers

        public void AddObserver(IModelObserver observer)
        {
            if (observer != null && !_observers.Contains(observer)) _observers.Add(observer);
        }

        public void RemoveObserver(IModelObserver observer) => _observers.Remove(observer);

        private void ObserversComponentAdded(Element component, int index)
        {
            foreach (var o in _observers.ToList()) o.ComponentAdded(this, component, index, null);
        }

        private void ObserversComponentRemoved(Element component)
        {
            foreach (var o in _observers.ToList()) o.ComponentRemoved(this, component, null);
        }

        #endregion

        #region Messages

        /// <summary>The message scope of the tree: the one the owner reports, else the root's own (kept by the root element).</summary>
        public virtual IMessageGroupScope MessageScope => _owner != null ? _owner.MessageScope : _messageScope ?? (_messageScope = new MessageGroupScope());

        public IMessageGroupScope OwningMessageScope
        {
            get
            {
                for (var e = this; e != null; e = e._owner)
                {
                    var scope = e.MessageScope;
                    if (scope != null) return scope;
                }
                var root = Root;
                return root._messageScope ?? (root._messageScope = new MessageGroupScope());
            }
        }

        public void ReportMessage(IMessage message)
        {
            if (message != null) OwningMessageScope.AllMessages.Add(this, message);
        }

        public IEnumerable<IMessage> GetMessages() => OwningMessageScope.AllMessages.GetMessages(this);

        public bool HasMessages() => GetMessages().Any();

        #endregion

        #region User settings

        public UserSetting GetUserSetting(string name) => _userSettings.FirstOrDefault(s => s.XmlElementName.LocalName == name);

        public IEnumerable<UserSetting> GetUserSettings() => _userSettings.ToList();

        /// <summary>Stores a setting on this element; it replaces a setting of the same name unless several are allowed.</summary>
        public void SetUserSetting(UserSetting setting)
        {
            if (setting == null || _userSettings.Contains(setting)) return;
            if (!setting.MultipleAllowed)
            {
                _userSettings.RemoveAll(s => s.XmlElementName == setting.XmlElementName);
            }
            _userSettings.Add(setting);
            if (setting.Element == null) setting.Element = this;
        }

        public bool ClearUserSetting(string name) => _userSettings.RemoveAll(s => s.XmlElementName.LocalName == name) > 0;

        public bool ClearUserSetting(UserSetting setting) => setting != null && _userSettings.Remove(setting);

        /// <summary>The user settings of the tree this element belongs to (kept on the root element).</summary>
        public IUserSettingsManager GetUserSettingsManager() => new UserSettingsManager(Root);

        #endregion

        public override string ToString() => XmlElementName.LocalName;
    }

    /// <summary>Services of an element tree.</summary>
    public partial class ElementServices : IElementServices
    {
        private readonly Element _root;

        public ElementServices(Element root)
        {
            _root = root;
        }

        public ICompositionHost Host => _root.Host;

        public Envoy ReferencingEnvoy { get; set; }

        public IServiceScope ServiceScope { get; set; }
    }

    /// <summary>A live view of the components of an owner; adding and removing goes through the owner.</summary>
    public partial class OwnerComponentCollection : IList<Element>, IReadOnlyList<Element>
    {
        private readonly Element _owner;

        public OwnerComponentCollection(Element owner)
        {
            _owner = owner;
        }

        public Element this[int index] { get => _owner.ComponentStore[index]; set => throw new NotSupportedException(); }

        public int Count => _owner.ComponentStore.Count;

        public bool IsReadOnly => false;

        public void Add(Element item) => _owner.AddComponent(item);

        public void Insert(int index, Element item) => _owner.InsertComponent(index, item);

        public bool Remove(Element item) => _owner.RemoveComponent(item);

        public void RemoveAt(int index) => _owner.RemoveComponent(_owner.ComponentStore[index]);

        public void Clear()
        {
            foreach (var e in _owner.ComponentStore.ToList()) _owner.RemoveComponent(e);
        }

        public bool Contains(Element item) => _owner.ComponentStore.Contains(item);

        public int IndexOf(Element item) => _owner.ComponentStore.IndexOf(item);

        public void CopyTo(Element[] array, int arrayIndex) => _owner.ComponentStore.CopyTo(array, arrayIndex);

        public IEnumerator<Element> GetEnumerator() => _owner.ComponentStore.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The components of an owner that are of type T.</summary>
    public partial class OwnerComponentSubsetCollection<T> : ICollection<T>, IReadOnlyCollection<T> where T : Element
    {
        private readonly Element _owner;

        public OwnerComponentSubsetCollection(Element owner)
        {
            _owner = owner;
        }

        public int Count => _owner.ComponentStore.OfType<T>().Count();

        public bool IsReadOnly => false;

        public void Add(T item) => _owner.AddComponent(item);

        public bool Remove(T item) => _owner.RemoveComponent(item);

        public void Clear()
        {
            foreach (var e in _owner.ComponentStore.OfType<T>().ToList()) _owner.RemoveComponent(e);
        }

        public bool Contains(T item) => _owner.ComponentStore.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _owner.ComponentStore.OfType<T>().ToList().CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _owner.ComponentStore.OfType<T>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Creation information: the host, whether the element is being parsed, services to attach.</summary>
    public partial class ElementCreateInfo : IElementCreateInfo
    {
        public static readonly ElementCreateInfo ForNew = new ElementCreateInfo(null);

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public ElementCreateInfo(ICompositionHost host)
        {
            Host = host;
            FixupRegistrar = new ParseFixupRegistrar();
        }

        public ElementCreateInfo(ICompositionHost host, SourceFile sourceFile)
            : this(host)
        {
            SourceFile = sourceFile;
        }

        internal ElementCreateInfo(ICompositionHost host, bool forParse, ParseFixupRegistrar registrar)
        {
            Host = host;
            ForParse = forParse;
            FixupRegistrar = registrar ?? new ParseFixupRegistrar();
        }

        public ICompositionHost Host { get; }

        public bool ForParse { get; }

        public SourceFile SourceFile { get; }

        public IParseFixupRegistrar FixupRegistrar { get; }

        internal IEnumerable<KeyValuePair<Type, object>> AttachedServices => _services;

        public ElementCreateInfo AttachService<T>(T service)
        {
            _services[typeof(T)] = service;
            return this;
        }

        public QueryResult<T> QueryService<T>() where T : class
        {
            if (_services.TryGetValue(typeof(T), out var s) && s is T ts) return new QueryResult<T>(ts);
            return new QueryResult<T>(_services.Values.OfType<T>().FirstOrDefault());
        }
    }

    /// <summary>Keeps the fix-ups registered while parsing and runs them when parsing is done.</summary>
    public partial class ParseFixupRegistrar : IParseFixupRegistrar
    {
        private readonly List<Action> _postParse = new List<Action>();
        private readonly List<Action> _parseComplete = new List<Action>();

        public void RegisterPostParseFixup(Element element, Action<Element, IElementServices> fixup)
        {
            _postParse.Add(() => fixup(element, element.ElementServices));
        }

        public void RegisterParseCompleteFixup(Element element, Action<Element, IElementServices> fixup)
        {
            _parseComplete.Add(() => fixup(element, element.ElementServices));
        }

        public void RunFixups()
        {
            foreach (var a in _postParse.ToList()) a();
            foreach (var a in _parseComplete.ToList()) a();
            _postParse.Clear();
            _parseComplete.Clear();
        }
    }

    /// <summary>Observes changes of an element.</summary>
    public partial interface IModelObserver
    {
        void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem);

        void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem);

        void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem);

        bool ModelDetached(Element modelElement);
    }

    internal sealed partial class DisposableAction : IDisposable
    {
        private Action _action;

        public DisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            var a = _action;
            _action = null;
            a?.Invoke();
        }
    }
}
