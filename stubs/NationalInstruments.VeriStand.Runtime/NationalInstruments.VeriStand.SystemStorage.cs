// Stand-in for VeriStand's system storage (namespace NationalInstruments.VeriStand.SystemStorage): the node tree behind a
// system definition and its XML persistence; written from the plug-in's callers; not NI code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.VeriStand.DataTypes;

namespace NationalInstruments.VeriStand.SystemStorage
{
    public enum PropertyContent { String, Double, Boolean, U16, U32, I32, StringArray, DoubleArray, BaseNode, DataSource, DependentFile, BinaryString }

    public enum NodeType { Section, Channel, Alias, Waveform, Parameter }

    public enum TraversalMode { Flat, Children, ObjectsOnly, Channel }

    public enum DuplicateOp { Rename, NoSort }

    public enum DependentFilePropertyType { Relative, Absolute }

    public enum WaveformTypeDataType { All, Double, Single }

    /// <summary>Kinds of channel nodes (the plug-in imports the name under an alias but uses no value of it).</summary>
    public enum ChannelNodeType { Channel, Alias, Waveform, Parameter }

    /// <summary>The XML namespace of system diagram elements stored in the plug-in's files.</summary>
    public static partial class SystemDiagramNamespaceLookup
    {
        public const string Namespace = "http://www.ni.com/SystemDiagram";
    }

    /// <summary>Reference to another node held in a node property (the path follows the node when it moves).</summary>
    public partial class DependentNodeProperty
    {
        private string _path;
        internal BaseNodeType Node { get; set; }
        public string Path { get => Node?.NodePath ?? _path; set { _path = value; Node = null; } }
    }

    /// <summary>The channel a channel reads from (a mapping), held in a node property.</summary>
    public partial class DataSourceNodeProperty
    {
        private string _channel;
        internal BaseNodeType Node { get; set; }
        public string Channel { get => Node?.NodePath ?? _channel; set { _channel = value; Node = null; } }
    }

    public partial class DependentFileProperty
    {
        public string Path { get; set; }
        public DependentFilePropertyType Type { get; set; }
        public string RelativeTo { get; set; }
    }

    public partial class PropertyType
    {
        public string Name { get; set; }
        public PropertyContent Type { get; set; }
        public object Item { get; set; }
    }

    public partial class ErrorEntry
    {
        public ErrorEntry(string key, bool isError, int code, string message)
        {
            Key = key;
            IsError = isError;
            Code = code;
            Message = message;
        }

        public string Key { get; }
        public bool IsError { get; }
        public int Code { get; }
        public string Message { get; }
    }

    public partial interface ITraverseNodeFilter
    {
        bool CheckWithFilter(BaseNodeType node);
    }

    /// <summary>A node of a system storage document: name, properties, errors and child nodes.</summary>
    public partial class BaseNodeType
    {
        private static long s_lastId;
        private static readonly ConcurrentDictionary<ulong, WeakReference<BaseNodeType>> s_nodesById = new ConcurrentDictionary<ulong, WeakReference<BaseNodeType>>();
        private readonly List<BaseNodeType> _children = new List<BaseNodeType>();
        private readonly List<PropertyType> _properties = new List<PropertyType>();
        private readonly List<ErrorEntry> _errors = new List<ErrorEntry>();
        private string _name = string.Empty;
        private string _description = string.Empty;

        public BaseNodeType()
        {
            ID = (ulong)Interlocked.Increment(ref s_lastId);
            s_nodesById[ID] = new WeakReference<BaseNodeType>(this);
            Identifier = Guid.NewGuid();
        }

        /// <summary>The kind of API node that wraps this storage node (e.g. "UserChannel"); kept in the file.</summary>
        internal string Kind { get; set; } = "BaseNode";

        /// <summary>The API wrapper created for this node, so a node always has one wrapper.</summary>
        internal object Wrapper { get; set; }

        /// <summary>Set on the root node of a loaded or created document.</summary>
        internal DocumentType Document { get; set; }

        internal BaseNodeType Parent { get; private set; }

        internal static BaseNodeType FromId(ulong id) =>
            s_nodesById.TryGetValue(id, out var reference) && reference.TryGetTarget(out var node) ? node : null;

        public ulong ID { get; }

        public Guid Identifier { get; internal set; }

        public string TypeGUID { get; set; } = string.Empty;

        public string Name
        {
            get => _name;
            set { _name = value ?? string.Empty; NotifyModified(); }
        }

        public string Description
        {
            get => _description;
            set { _description = value ?? string.Empty; NotifyModified(); }
        }

        public string NodePath
        {
            get
            {
                if (Parent == null)
                {
                    return string.Empty;
                }

                var parentPath = Parent.NodePath;
                var own = StringArrayToNodePath.EscapeName(Name);
                return parentPath.Length == 0 ? own : parentPath + "/" + own;
            }
        }

        public IEnumerable<PropertyType> Properties => _properties;

        public IEnumerable<ErrorEntry> Errors => _errors;

        public IEnumerable<ErrorEntry> getAllErrors() => _errors.ToList();

        public IEnumerator<BaseNodeType> ChildOnlyEnumerator => _children.ToList().GetEnumerator();

        public IEnumerator<BaseNodeType> TravParentEnumerator => Ancestors().ToList().GetEnumerator();

        /// <summary>This node and all nodes below it, breadth first.</summary>
        public IEnumerator<BaseNodeType> BFSEnumerator
        {
            get
            {
                var result = new List<BaseNodeType>();
                var queue = new Queue<BaseNodeType>();
                queue.Enqueue(this);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    result.Add(node);
                    foreach (var child in node._children)
                    {
                        queue.Enqueue(child);
                    }
                }

                return result.GetEnumerator();
            }
        }

        internal BaseNodeType DocumentRoot
        {
            get
            {
                var node = this;
                while (node.Parent != null)
                {
                    node = node.Parent;
                }

                return node;
            }
        }

        internal IEnumerable<BaseNodeType> Ancestors()
        {
            for (var node = Parent; node != null; node = node.Parent)
            {
                yield return node;
            }
        }

        internal IEnumerable<BaseNodeType> Descendants()
        {
            foreach (var child in _children.ToList())
            {
                yield return child;
                foreach (var descendant in child.Descendants())
                {
                    yield return descendant;
                }
            }
        }

        public virtual NodeType GetNodeType() => NodeType.Section;

        public bool GetParent(out BaseNodeType parent)
        {
            parent = Parent;
            return parent != null;
        }

        public BaseNodeType[] GetNodeChildren() => GetNodeChildren(false, TraversalMode.Children);

        public BaseNodeType[] GetNodeChildren(bool recursive, TraversalMode mode = TraversalMode.Flat)
        {
            IEnumerable<BaseNodeType> nodes = recursive ? Descendants() : _children.ToList();
            switch (mode)
            {
                case TraversalMode.ObjectsOnly:
                    nodes = nodes.Where(n => !(n is SectionType));
                    break;
                case TraversalMode.Channel:
                    nodes = nodes.Where(n => n.IsChannelLike);
                    break;
            }

            return nodes.ToArray();
        }

        /// <summary>Channel-like descendants (channels, aliases, waveforms, parameters) matching the predicate;
        /// recursePredicate decides which nodes are searched below.</summary>
        public IEnumerable<BaseNodeType> GetDescendantChannels(Predicate<BaseNodeType> predicate = null, Predicate<BaseNodeType> recursePredicate = null)
        {
            foreach (var child in _children.ToList())
            {
                if (child.IsChannelLike && (predicate == null || predicate(child)))
                {
                    yield return child;
                }

                if (recursePredicate == null || recursePredicate(child))
                {
                    foreach (var descendant in child.GetDescendantChannels(predicate, recursePredicate))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        internal virtual bool IsChannelLike => false;

        /// <summary>The first node (this one or one below it) with the type GUID, or null.</summary>
        public BaseNodeType FindNodeMatchGUID(string typeGuid) =>
            string.Equals(TypeGUID, typeGuid, StringComparison.OrdinalIgnoreCase) ? this : FindNodeMatchGUID(typeGuid, true).FirstOrDefault();

        public BaseNodeType[] FindNodeMatchGUID(string typeGuid, bool recursive)
        {
            var nodes = recursive ? Descendants() : _children;
            return nodes.Where(n => string.Equals(n.TypeGUID, typeGuid, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public BaseNodeType[] FilterBaseNodeTypes(ref BaseNodeType[] nodes, ITraverseNodeFilter filter)
        {
            nodes = (nodes ?? new BaseNodeType[0]).Where(n => filter == null || filter.CheckWithFilter(n)).ToArray();
            return nodes;
        }

        /// <summary>True when this node is the given node or below it.</summary>
        public bool IsNodeRelative(BaseNodeType ancestor) => ancestor != null && (ancestor == this || Ancestors().Contains(ancestor));

        public bool IsSelfOrAncestorOf(BaseNodeType node) => node != null && node.IsNodeRelative(this);

        /// <summary>The channel this node stands for: itself for channels, the linked channel for aliases.</summary>
        public BaseNodeType ResolveToAChannel()
        {
            if (this is AliasType alias)
            {
                return alias.ResolveAliasReference?.ResolveToAChannel();
            }

            return IsChannelLike ? this : null;
        }

        public BaseNodeType GetOwningTarget() => TargetLookup.GetOwningTargetNode(this);

        public string FindUniqueNameForChild(string name) => FindUniqueNameForChild(name, false);

        public string FindUniqueNameForChild(string name, bool forRename)
        {
            var existing = new HashSet<string>(_children.Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            if (!existing.Contains(name))
            {
                return name;
            }

            for (var i = 1; ; i++)
            {
                var candidate = string.Format(CultureInfo.InvariantCulture, "{0} {1}", name, i);
                if (!existing.Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        public string[] FindUniqueNamesForChildren(string name, int count)
        {
            var existing = new HashSet<string>(_children.Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            for (var i = 0; result.Count < count; i++)
            {
                var candidate = i == 0 ? name : string.Format(CultureInfo.InvariantCulture, "{0} {1}", name, i);
                if (existing.Add(candidate))
                {
                    result.Add(candidate);
                }
            }

            return result.ToArray();
        }

        /// <summary>Adds a child node (the name is made unique among the siblings).</summary>
        internal bool AddChildNode(BaseNodeType child, bool makeNameUnique = true)
        {
            if (child == null || child == this || IsNodeRelative(child))
            {
                return false;
            }

            child.Parent?.DetachChild(child);
            if (makeNameUnique)
            {
                child._name = FindUniqueNameForChild(child.Name);
            }

            _children.Add(child);
            child.Parent = this;
            NotifyModified();
            return true;
        }

        private void DetachChild(BaseNodeType child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        /// <summary>Removes this node from its parent; with clearReferences, properties elsewhere that refer to it are cleared.</summary>
        public bool RemoveNode(bool clearReferences = true)
        {
            var parent = Parent;
            if (parent == null)
            {
                return false;
            }

            var root = DocumentRoot;
            if (clearReferences)
            {
                var removed = new HashSet<BaseNodeType>(Descendants().Append(this));
                foreach (var node in root.Descendants().Append(root).Where(n => !removed.Contains(n)))
                {
                    node._properties.RemoveAll(p => (p.Item is DependentNodeProperty d && d.Node != null && removed.Contains(d.Node))
                                                 || (p.Item is DataSourceNodeProperty s && s.Node != null && removed.Contains(s.Node)));
                }
            }

            parent.DetachChild(this);
            parent.NotifyModified();
            return true;
        }

        public BaseNodeType DeepCopy()
        {
            var copy = (BaseNodeType)Activator.CreateInstance(GetType());
            copy.Kind = Kind;
            copy.TypeGUID = TypeGUID;
            copy._name = _name;
            copy._description = _description;
            CopyFieldsTo(copy);
            foreach (var property in _properties)
            {
                copy._properties.Add(new PropertyType { Name = property.Name, Type = property.Type, Item = CopyItem(property.Item) });
            }

            foreach (var child in _children)
            {
                copy.AddChildNode(child.DeepCopy(), false);
            }

            return copy;
        }

        private static object CopyItem(object item)
        {
            switch (item)
            {
                case DependentNodeProperty d:
                    return new DependentNodeProperty { Path = d.Path };
                case DataSourceNodeProperty s:
                    return new DataSourceNodeProperty { Channel = s.Channel };
                case DependentFileProperty f:
                    return new DependentFileProperty { Path = f.Path, Type = f.Type, RelativeTo = f.RelativeTo };
                case string[] strings:
                    return strings.ToArray();
                case double[] doubles:
                    return doubles.ToArray();
                case byte[] bytes:
                    return bytes.ToArray();
                default:
                    return item;
            }
        }

        internal virtual void CopyFieldsTo(BaseNodeType copy)
        {
        }

        // ----- properties -----

        private PropertyType FindProperty(string name) => _properties.FirstOrDefault(p => p.Name == name);

        internal void SetProperty(string name, PropertyContent type, object item)
        {
            var property = FindProperty(name);
            if (property == null)
            {
                property = new PropertyType { Name = name };
                _properties.Add(property);
            }

            property.Type = type;
            property.Item = item;
            NotifyModified();
        }

        private bool TryGet<T>(string name, PropertyContent type, out T value)
        {
            var property = FindProperty(name);
            if (property != null && property.Type == type && property.Item is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }

        public bool HasNodeProperty(string name, out PropertyContent content)
        {
            var property = FindProperty(name);
            content = property?.Type ?? PropertyContent.String;
            return property != null;
        }

        public bool RemoveProperty(string name)
        {
            var removed = _properties.RemoveAll(p => p.Name == name) > 0;
            if (removed)
            {
                NotifyModified();
            }

            return removed;
        }

        public string[] GetAllPropertiesWithType(PropertyContent type) => _properties.Where(p => p.Type == type).Select(p => p.Name).ToArray();

        public bool GetStringProperty(string name, out string value) => TryGet(name, PropertyContent.String, out value);

        public void SetStringProperty(string name, string value) => SetProperty(name, PropertyContent.String, value ?? string.Empty);

        public bool GetDoubleProperty(string name, out double value) => TryGet(name, PropertyContent.Double, out value);

        public void SetDoubleProperty(string name, double value) => SetProperty(name, PropertyContent.Double, value);

        public bool GetBooleanProperty(string name, out bool value) => TryGet(name, PropertyContent.Boolean, out value);

        public void SetBooleanProperty(string name, bool value) => SetProperty(name, PropertyContent.Boolean, value);

        public bool GetU16Property(string name, out ushort value) => TryGet(name, PropertyContent.U16, out value);

        public void SetU16Property(string name, ushort value) => SetProperty(name, PropertyContent.U16, value);

        public bool GetU32Property(string name, out uint value) => TryGet(name, PropertyContent.U32, out value);

        public void SetU32Property(string name, uint value) => SetProperty(name, PropertyContent.U32, value);

        public bool GetI32Property(string name, out int value) => TryGet(name, PropertyContent.I32, out value);

        public void SetI32Property(string name, int value) => SetProperty(name, PropertyContent.I32, value);

        public bool GetStringArrayProperty(string name, out string[] value) => TryGet(name, PropertyContent.StringArray, out value);

        public void SetStringArrayProperty(string name, string[] value) => SetProperty(name, PropertyContent.StringArray, value?.ToArray() ?? new string[0]);

        public bool GetBinaryStringProperty(string name, out byte[] value) => TryGet(name, PropertyContent.BinaryString, out value);

        public void SetBinaryStringProperty(string name, byte[] value) => SetProperty(name, PropertyContent.BinaryString, value?.ToArray() ?? new byte[0]);

        public bool GetDependentNodeValue(string name, out BaseNodeType node)
        {
            node = null;
            if (!TryGet(name, PropertyContent.BaseNode, out DependentNodeProperty property))
            {
                return false;
            }

            node = property.Node ?? (property.Node = DocumentRoot.FindByPath(property.Path));
            return true;
        }

        public void SetDependentNodeValue(string name, BaseNodeType node)
        {
            SetProperty(name, PropertyContent.BaseNode, new DependentNodeProperty { Node = node });
        }

        public bool GetDataSourceNodeValue(string name, out BaseNodeType node)
        {
            node = null;
            if (!TryGet(name, PropertyContent.DataSource, out DataSourceNodeProperty property))
            {
                return false;
            }

            node = property.Node ?? (property.Node = DocumentRoot.FindByPath(property.Channel));
            return node != null;
        }

        public void SetDataSourceValue(string name, BaseNodeType node)
        {
            if (node == null)
            {
                RemoveProperty(name);
                return;
            }

            SetProperty(name, PropertyContent.DataSource, new DataSourceNodeProperty { Node = node });
        }

        public void SetDataSourceValue(string name, string nodePath)
        {
            if (string.IsNullOrEmpty(nodePath))
            {
                RemoveProperty(name);
                return;
            }

            var node = DocumentRoot.FindByPath(nodePath);
            SetProperty(name, PropertyContent.DataSource, node != null ? new DataSourceNodeProperty { Node = node } : new DataSourceNodeProperty { Channel = nodePath });
        }

        public bool GetDependentFileValue(string name, out string path, out DependentFilePropertyType type, out string relativeTo,
            out bool isSymbolicPath, out string symbolicPath, out string fileName, out string absolutePath)
        {
            isSymbolicPath = false;
            symbolicPath = string.Empty;
            if (!TryGet(name, PropertyContent.DependentFile, out DependentFileProperty property))
            {
                path = relativeTo = fileName = absolutePath = string.Empty;
                type = DependentFilePropertyType.Absolute;
                return false;
            }

            path = property.Path ?? string.Empty;
            type = property.Type;
            relativeTo = property.RelativeTo ?? string.Empty;
            fileName = Path.GetFileName(path);
            absolutePath = type == DependentFilePropertyType.Absolute || string.IsNullOrEmpty(relativeTo) ? path : Path.GetFullPath(Path.Combine(relativeTo, path));
            return true;
        }

        internal void SetDependentFileValue(string name, string path, DependentFilePropertyType type)
        {
            SetProperty(name, PropertyContent.DependentFile, new DependentFileProperty { Path = path, Type = type });
        }

        public void SetDependentFileValue(string name, string path, DependentFilePropertyType type, string relativeTo,
            bool isSymbolicPath, string symbolicPath, string fileName, string absolutePath)
        {
            SetProperty(name, PropertyContent.DependentFile, new DependentFileProperty { Path = path, Type = type, RelativeTo = relativeTo });
        }

        /// <summary>Removes every property of the node.</summary>
        public void ClearProperties()
        {
            _properties.Clear();
            NotifyModified();
        }

        /// <summary>Nodes of the same document whose node-reference or data-source properties refer to this node.</summary>
        public BaseNodeType[] GetObservingNodes()
        {
            var root = DocumentRoot;
            return root.Descendants().Append(root)
                .Where(n => n._properties.Any(p => (p.Item is DependentNodeProperty d && d.Node == this) || (p.Item is DataSourceNodeProperty s && s.Node == this)))
                .ToArray();
        }

        // ----- errors -----

        public void AddError(string key, bool isError, int errorCode, string message)
        {
            _errors.RemoveAll(e => e.Key == key);
            _errors.Add(new ErrorEntry(key, isError, errorCode, message));
            DocumentRoot.Document?.StorageWatcher.RaiseErrorChange(this);
        }

        public bool RemoveError(string key)
        {
            var removed = _errors.RemoveAll(e => e.Key == key) > 0;
            if (removed)
            {
                DocumentRoot.Document?.StorageWatcher.RaiseErrorChange(this);
            }

            return removed;
        }

        // ----- lookup -----

        /// <summary>Finds a node by its path relative to this node ("" is this node).</summary>
        internal BaseNodeType FindByPath(string path)
        {
            if (path == null)
            {
                return null;
            }

            var node = this;
            foreach (var segment in StringArrayToNodePath.Split(path))
            {
                node = node._children.FirstOrDefault(c => c.Name == segment);
                if (node == null)
                {
                    return null;
                }
            }

            return node;
        }

        internal void NotifyModified()
        {
            DocumentRoot.Document?.StorageWatcher.RaiseModified();
        }

        /// <summary>After loading, turns the stored paths of node references into node links.</summary>
        internal void ResolveReferences(BaseNodeType root)
        {
            foreach (var property in _properties)
            {
                if (property.Item is DependentNodeProperty d && d.Node == null)
                {
                    d.Node = root.FindByPath(d.Path);
                }
                else if (property.Item is DataSourceNodeProperty s && s.Node == null)
                {
                    s.Node = root.FindByPath(s.Channel);
                }
            }

            foreach (var child in _children)
            {
                child.ResolveReferences(root);
            }
        }

        // ----- persistence -----

        internal virtual void WriteFields(XElement element)
        {
        }

        internal virtual void ReadFields(XElement element)
        {
        }

        internal XElement ToXml()
        {
            var element = new XElement("Node",
                new XAttribute("storage", GetType().Name),
                new XAttribute("kind", Kind ?? string.Empty),
                new XAttribute("name", _name),
                new XAttribute("description", _description),
                new XAttribute("typeGuid", TypeGUID ?? string.Empty),
                new XAttribute("identifier", Identifier.ToString()));
            WriteFields(element);
            foreach (var property in _properties)
            {
                element.Add(PropertyToXml(property));
            }

            foreach (var child in _children)
            {
                element.Add(child.ToXml());
            }

            return element;
        }

        internal static BaseNodeType FromXml(XElement element)
        {
            var storage = (string)element.Attribute("storage");
            var type = typeof(BaseNodeType).Assembly.GetType(typeof(BaseNodeType).Namespace + "." + storage) ?? typeof(BaseNodeType);
            if (!typeof(BaseNodeType).IsAssignableFrom(type))
            {
                type = typeof(BaseNodeType);
            }

            var node = (BaseNodeType)Activator.CreateInstance(type);
            node.Kind = (string)element.Attribute("kind") ?? "BaseNode";
            node._name = (string)element.Attribute("name") ?? string.Empty;
            node._description = (string)element.Attribute("description") ?? string.Empty;
            node.TypeGUID = (string)element.Attribute("typeGuid") ?? string.Empty;
            if (Guid.TryParse((string)element.Attribute("identifier"), out var identifier))
            {
                node.Identifier = identifier;
            }

            node.ReadFields(element);
            foreach (var propertyElement in element.Elements("Property"))
            {
                node._properties.Add(PropertyFromXml(propertyElement));
            }

            foreach (var childElement in element.Elements("Node"))
            {
                node.AddChildNode(FromXml(childElement), false);
            }

            return node;
        }

        private static XElement PropertyToXml(PropertyType property)
        {
            var element = new XElement("Property", new XAttribute("name", property.Name), new XAttribute("type", property.Type.ToString()));
            switch (property.Item)
            {
                case DependentNodeProperty d:
                    element.Value = d.Path ?? string.Empty;
                    break;
                case DataSourceNodeProperty s:
                    element.Value = s.Channel ?? string.Empty;
                    break;
                case DependentFileProperty f:
                    element.Add(new XAttribute("fileType", f.Type.ToString()), new XAttribute("relativeTo", f.RelativeTo ?? string.Empty));
                    element.Value = f.Path ?? string.Empty;
                    break;
                case string[] strings:
                    element.Add(strings.Select(s => new XElement("Item", s)));
                    break;
                case double[] doubles:
                    element.Add(doubles.Select(d => new XElement("Item", d.ToString("R", CultureInfo.InvariantCulture))));
                    break;
                case byte[] bytes:
                    element.Value = Convert.ToBase64String(bytes);
                    break;
                case double d:
                    element.Value = d.ToString("R", CultureInfo.InvariantCulture);
                    break;
                case IFormattable formattable:
                    element.Value = formattable.ToString(null, CultureInfo.InvariantCulture);
                    break;
                default:
                    element.Value = property.Item?.ToString() ?? string.Empty;
                    break;
            }

            return element;
        }

        private static PropertyType PropertyFromXml(XElement element)
        {
            var property = new PropertyType { Name = (string)element.Attribute("name") };
            Enum.TryParse((string)element.Attribute("type"), out PropertyContent type);
            property.Type = type;
            var text = element.Value;
            var inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case PropertyContent.Double: property.Item = double.Parse(text, inv); break;
                case PropertyContent.Boolean: property.Item = bool.Parse(text); break;
                case PropertyContent.U16: property.Item = ushort.Parse(text, inv); break;
                case PropertyContent.U32: property.Item = uint.Parse(text, inv); break;
                case PropertyContent.I32: property.Item = int.Parse(text, inv); break;
                case PropertyContent.StringArray: property.Item = element.Elements("Item").Select(e => e.Value).ToArray(); break;
                case PropertyContent.DoubleArray: property.Item = element.Elements("Item").Select(e => double.Parse(e.Value, inv)).ToArray(); break;
                case PropertyContent.BaseNode: property.Item = new DependentNodeProperty { Path = text }; break;
                case PropertyContent.DataSource: property.Item = new DataSourceNodeProperty { Channel = text }; break;
                case PropertyContent.BinaryString: property.Item = Convert.FromBase64String(text); break;
                case PropertyContent.DependentFile:
                    Enum.TryParse((string)element.Attribute("fileType"), out DependentFilePropertyType fileType);
                    property.Item = new DependentFileProperty { Path = text, Type = fileType, RelativeTo = (string)element.Attribute("relativeTo") };
                    break;
                default: property.Item = text; break;
            }

            return property;
        }

        public override string ToString() => NodePath;
    }

    /// <summary>A folder-like node that holds other nodes.</summary>
    public partial class SectionType : BaseNodeType
    {
        public void AddMultipleChannelType(ref ChannelType[] channels, DuplicateOp op) => AddMultiple(channels);

        public void AddMultipleSectionType(ref SectionType[] sections, DuplicateOp op) => AddMultiple(sections);

        public void AddMultipleAliasType(ref AliasType[] aliases, DuplicateOp op) => AddMultiple(aliases);

        private void AddMultiple(IEnumerable<BaseNodeType> nodes)
        {
            foreach (var node in nodes ?? Enumerable.Empty<BaseNodeType>())
            {
                if (!AddChildNode(node))
                {
                    throw new VeriStandException(1u, "The node " + node?.Name + " cannot be added to " + Name + ".");
                }
            }
        }
    }

    /// <summary>A channel: a value with units, dimensions and access.</summary>
    public partial class ChannelType : BaseNodeType
    {
        private string _units = string.Empty;
        private double[] _defaultValue = { 0.0 };

        public string Units
        {
            get => _units;
            set { _units = value ?? string.Empty; NotifyModified(); }
        }

        public double[] DefaultValue
        {
            get => _defaultValue;
            set { _defaultValue = value ?? new double[0]; NotifyModified(); }
        }

        public int RowDim { get; set; } = 1;

        public int ColDim { get; set; } = 1;

        public bool IsReadable { get; set; } = true;

        public bool IsWritable { get; set; }

        public bool IsScalable { get; set; }

        internal override bool IsChannelLike => true;

        public override NodeType GetNodeType() => NodeType.Channel;

        internal override void CopyFieldsTo(BaseNodeType copy)
        {
            var channel = (ChannelType)copy;
            channel._units = _units;
            channel._defaultValue = _defaultValue.ToArray();
            channel.RowDim = RowDim;
            channel.ColDim = ColDim;
            channel.IsReadable = IsReadable;
            channel.IsWritable = IsWritable;
            channel.IsScalable = IsScalable;
        }

        internal override void WriteFields(XElement element)
        {
            element.Add(new XAttribute("units", _units), new XAttribute("rows", RowDim), new XAttribute("columns", ColDim),
                new XAttribute("readable", IsReadable), new XAttribute("writable", IsWritable), new XAttribute("scalable", IsScalable),
                new XAttribute("default", string.Join(" ", _defaultValue.Select(d => d.ToString("R", CultureInfo.InvariantCulture)))));
        }

        internal override void ReadFields(XElement element)
        {
            _units = (string)element.Attribute("units") ?? string.Empty;
            RowDim = (int?)element.Attribute("rows") ?? 1;
            ColDim = (int?)element.Attribute("columns") ?? 1;
            IsReadable = (bool?)element.Attribute("readable") ?? true;
            IsWritable = (bool?)element.Attribute("writable") ?? false;
            IsScalable = (bool?)element.Attribute("scalable") ?? false;
            var text = (string)element.Attribute("default") ?? "0";
            _defaultValue = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    /// <summary>A model parameter that has not been imported as a channel.</summary>
    public partial class ParameterType : BaseNodeType
    {
        public int RowDim { get; set; } = 1;

        public int ColDim { get; set; } = 1;

        internal override bool IsChannelLike => true;

        public override NodeType GetNodeType() => NodeType.Parameter;

        internal override void CopyFieldsTo(BaseNodeType copy)
        {
            ((ParameterType)copy).RowDim = RowDim;
            ((ParameterType)copy).ColDim = ColDim;
        }

        internal override void WriteFields(XElement element) => element.Add(new XAttribute("rows", RowDim), new XAttribute("columns", ColDim));

        internal override void ReadFields(XElement element)
        {
            RowDim = (int?)element.Attribute("rows") ?? 1;
            ColDim = (int?)element.Attribute("columns") ?? 1;
        }
    }

    /// <summary>A waveform channel.</summary>
    public partial class WaveformType : BaseNodeType
    {
        public string Units { get; set; } = string.Empty;

        public WaveformTypeDataType DataType { get; set; } = WaveformTypeDataType.Double;

        internal override bool IsChannelLike => true;

        public override NodeType GetNodeType() => NodeType.Waveform;

        internal override void CopyFieldsTo(BaseNodeType copy)
        {
            ((WaveformType)copy).Units = Units;
            ((WaveformType)copy).DataType = DataType;
        }

        internal override void WriteFields(XElement element) => element.Add(new XAttribute("units", Units), new XAttribute("dataType", DataType.ToString()));

        internal override void ReadFields(XElement element)
        {
            Units = (string)element.Attribute("units") ?? string.Empty;
            Enum.TryParse((string)element.Attribute("dataType"), out WaveformTypeDataType dataType);
            DataType = dataType;
        }
    }

    /// <summary>An alias: a second name for a channel, held in its "Referenced Channel" property.</summary>
    public partial class AliasType : BaseNodeType
    {
        public const string ReferencedChannelProperty = "Referenced Channel";

        public BaseNodeType ResolveAliasReference => GetDependentNodeValue(ReferencedChannelProperty, out var node) ? node : null;

        internal override bool IsChannelLike => true;

        public override NodeType GetNodeType() => NodeType.Alias;
    }

    public partial class OnErrorChangeEventArgs : EventArgs
    {
        public OnErrorChangeEventArgs(BaseNodeType node)
        {
            Node = node;
        }

        public BaseNodeType Node { get; }
    }

    /// <summary>Reports modifications and error changes of one document.</summary>
    public partial class SystemStorageWatcher
    {
        private readonly DocumentType _document;

        internal SystemStorageWatcher(DocumentType document)
        {
            _document = document;
        }

        public event Action onSystemModifiedEvent;

        public event Action<OnErrorChangeEventArgs> onSystemErrorChangeEvent;

        public bool HasModification { get; private set; }

        public void ResetModificationFlag() => HasModification = false;

        public BaseNodeType[] ErrorInSystem
        {
            get
            {
                var root = _document.Item;
                return root == null ? new BaseNodeType[0] : root.Descendants().Prepend(root).Where(n => n.Errors.Any()).ToArray();
            }
        }

        internal void RaiseModified()
        {
            HasModification = true;
            onSystemModifiedEvent?.Invoke();
        }

        internal void RaiseErrorChange(BaseNodeType node) => onSystemErrorChangeEvent?.Invoke(new OnErrorChangeEventArgs(node));
    }

    /// <summary>A system storage document (system definition, project or settings file) kept as XML.</summary>
    public partial class DocumentType
    {
        internal const string RootElementName = "SystemStorage";
        private BaseNodeType _item;

        public DocumentType()
        {
            StorageWatcher = new SystemStorageWatcher(this);
        }

        public BaseNodeType Item
        {
            get => _item;
            set
            {
                if (_item != null)
                {
                    _item.Document = null;
                }

                _item = value;
                if (_item != null)
                {
                    _item.Document = this;
                }
            }
        }

        public string DocumentFilePath { get; set; } = string.Empty;

        public SystemStorageWatcher StorageWatcher { get; }

        public Version Version { get; set; } = new Version(1, 0);

        public bool LoadSystemStorageFile(string filePath, string schemaUri, out string errorDetail)
        {
            try
            {
                var document = XDocument.Load(filePath);
                var rootElement = document.Root?.Element("Node");
                if (document.Root?.Name.LocalName != RootElementName || rootElement == null)
                {
                    errorDetail = "The file " + filePath + " is not a system storage file.";
                    return false;
                }

                Version = Version.TryParse((string)document.Root.Attribute("Version"), out var version) ? version : new Version(1, 0);
                var root = BaseNodeType.FromXml(rootElement);
                root.ResolveReferences(root);
                Item = root;
                DocumentFilePath = filePath;
                StorageWatcher.ResetModificationFlag();
                errorDetail = string.Empty;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException || ex is FormatException)
            {
                errorDetail = ex.Message;
                return false;
            }
        }

        public bool LoadProjectXMLFile(string filePath, out string errorDetail, out bool upgraded)
        {
            upgraded = false;
            return LoadSystemStorageFile(filePath, string.Empty, out errorDetail);
        }

        public bool SaveSystemStorageFile(out string errorDetail) => SaveSystemStorageFile(DocumentFilePath, out errorDetail);

        public bool SaveSystemStorageFile(string filePath, out string errorDetail)
        {
            if (Item == null || string.IsNullOrEmpty(filePath))
            {
                errorDetail = "There is nothing to save or no file path.";
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                new XDocument(new XElement(RootElementName, new XAttribute("Version", Version.ToString()), Item.ToXml())).Save(filePath);
                DocumentFilePath = filePath;
                StorageWatcher.ResetModificationFlag();
                errorDetail = string.Empty;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                errorDetail = ex.Message;
                return false;
            }
        }

        /// <summary>Reads a version attribute of a stored document without loading it.</summary>
        public static object ReadVersionInfo(string attributeName, string filePath)
        {
            try
            {
                var text = (string)XDocument.Load(filePath).Root?.Attribute(attributeName);
                return Version.TryParse(text, out var version) ? version : new Version(1, 0);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                return new Version(1, 0);
            }
        }
    }

    /// <summary>Combines several filters with a logical and/or.</summary>
    public partial class TravNdCompoundFilter : ITraverseNodeFilter
    {
        public enum CompoundEvaluation { And, Or }

        private readonly ITraverseNodeFilter[] _filters;

        public TravNdCompoundFilter(IEnumerable<ITraverseNodeFilter> filters, CompoundEvaluation evaluation)
        {
            _filters = (filters ?? Enumerable.Empty<ITraverseNodeFilter>()).Where(f => f != null).ToArray();
            Evaluation = evaluation;
        }

        public CompoundEvaluation Evaluation { get; }

        public bool CheckWithFilter(BaseNodeType node) =>
            Evaluation == CompoundEvaluation.And ? _filters.All(f => f.CheckWithFilter(node)) : _filters.Any(f => f.CheckWithFilter(node));
    }

    /// <summary>Accepts nodes whose type GUID is one of the given ones.</summary>
    public partial class TravNdMatchGUIDFilter : ITraverseNodeFilter
    {
        private readonly HashSet<string> _guids;

        public TravNdMatchGUIDFilter(IEnumerable<string> typeGuids)
        {
            _guids = new HashSet<string>(typeGuids ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        }

        public bool CheckWithFilter(BaseNodeType node) => node != null && _guids.Contains(node.TypeGUID ?? string.Empty);
    }

    /// <summary>Accepts channels by access (readable, writable, input or output).</summary>
    public partial class TravNdMatchChannelFilter : ITraverseNodeFilter
    {
        public enum ChannelFilterType { ReadableOnly, WritableOnly, WriteChannelsOnly, InputChannelsOnly }

        public TravNdMatchChannelFilter(ChannelFilterType filterType)
        {
            FilterType = filterType;
        }

        public ChannelFilterType FilterType { get; }

        public bool CheckWithFilter(BaseNodeType node)
        {
            var channel = node?.ResolveToAChannel() as ChannelType;
            if (channel == null)
            {
                return false;
            }

            switch (FilterType)
            {
                case ChannelFilterType.ReadableOnly:
                    return channel.IsReadable;
                case ChannelFilterType.InputChannelsOnly:
                    return channel.IsReadable && !channel.IsWritable;
                default:
                    return channel.IsWritable;
            }
        }
    }

    /// <summary>Accepts nodes of one node type.</summary>
    public partial class TravNdMatchNodeTypeFilter : ITraverseNodeFilter
    {
        public TravNdMatchNodeTypeFilter(NodeType nodeType)
        {
            NodeType = nodeType;
        }

        public NodeType NodeType { get; }

        public bool CheckWithFilter(BaseNodeType node) => node != null && node.GetNodeType() == NodeType;
    }

    /// <summary>Accepts waveforms of the given data type.</summary>
    public partial class TravNdMatchWFMDataType : ITraverseNodeFilter
    {
        public TravNdMatchWFMDataType(WaveformTypeDataType dataType)
        {
            DataType = dataType;
        }

        public WaveformTypeDataType DataType { get; }

        public bool CheckWithFilter(BaseNodeType node) =>
            node is WaveformType waveform && (DataType == WaveformTypeDataType.All || waveform.DataType == DataType);
    }

    /// <summary>Accepts nodes that are not hidden (a node is hidden by a true "Hidden" boolean property).</summary>
    public partial class TravNdVisibleNodes : ITraverseNodeFilter
    {
        public bool CheckWithFilter(BaseNodeType node) => node != null && !(node.GetBooleanProperty("Hidden", out var hidden) && hidden);
    }

    /// <summary>Accepts nodes at or below the given node.</summary>
    public partial class TravNdRelativeToFilter : ITraverseNodeFilter
    {
        private readonly BaseNodeType _relativeTo;

        public TravNdRelativeToFilter(BaseNodeType relativeTo)
        {
            _relativeTo = relativeTo;
        }

        public bool CheckWithFilter(BaseNodeType node) => node != null && (_relativeTo == null || node.IsNodeRelative(_relativeTo));
    }

    /// <summary>Moves an item of a list view onto another (a terminal onto a terminal or a channel).</summary>
    public partial class SwapItemsInfo
    {
        public object From { get; set; }

        public object To { get; set; }
    }

    /// <summary>Node path text: names joined by '/', with '/' and '\' inside a name escaped by '\'.</summary>
    internal static partial class StringArrayToNodePath
    {
        internal static string EscapeName(string name) => (name ?? string.Empty).Replace("\\", "\\\\").Replace("/", "\\/");

        internal static string Join(IEnumerable<string> names) => string.Join("/", names.Select(EscapeName));

        internal static string[] Split(string path)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(path))
            {
                return result.ToArray();
            }

            var current = new System.Text.StringBuilder();
            for (var i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (c == '\\' && i + 1 < path.Length)
                {
                    current.Append(path[++i]);
                }
                else if (c == '/')
                {
                    result.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            result.Add(current.ToString());
            return result.Where((s, i) => !(i == 0 && s.Length == 0)).ToArray();
        }
    }

    /// <summary>Target lookups shared by SystemStorage.Utilities.NodeLookup and BaseNodeType.</summary>
    internal static partial class TargetLookup
    {
        internal const string TargetTypeGuid = "775504BB-1485-13A6-56755DBF2C326980";

        internal static BaseNodeType GetOwningTargetNode(BaseNodeType node)
        {
            for (var current = node; current != null; current = current.Parent)
            {
                if (string.Equals(current.TypeGUID, TargetTypeGuid, StringComparison.OrdinalIgnoreCase))
                {
                    return current;
                }
            }

            return null;
        }
    }
}

namespace NationalInstruments.VeriStand.SystemStorage.Utilities
{
    public static partial class NodeLookup
    {
        public static BaseNodeType GetOwningTarget(BaseNodeType node) => SystemStorage.TargetLookup.GetOwningTargetNode(node);

        public static BaseNodeType ResolveToAChannel(BaseNodeType node) => node?.ResolveToAChannel();

        public static bool IsNodeUnderSameTarget(BaseNodeType node, BaseNodeType otherNode)
        {
            var target = GetOwningTarget(node);
            return target != null && target == GetOwningTarget(otherNode);
        }
    }
}

// The plug-in imports these namespaces; no type of them is used.
namespace NationalInstruments.VeriStand.SystemStorage.Providers
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.SystemStorage.Persistence
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.SystemStorage.Interfaces
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.SystemStorage.Exceptions
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.SystemStorage.SystemDefinition
{
    internal static partial class NamespaceAnchor
    {
    }
}
