// Stand-in for VeriStand's system definition API (namespace NationalInstruments.VeriStand.SystemDefinitionAPI): typed
// wrappers over the SystemStorage node tree of a .nivssdf file (kept as plain XML by SystemStorage.DocumentType); written
// from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.SystemDefinitionAPI
{
    /// <summary>Codes of the errors the API reports (negative, like the gateway's, so Error.IsError is true).</summary>
    internal static partial class ErrorCodes
    {
        public const uint InvalidArgument = unchecked((uint)-307610);
        public const uint NotFound = unchecked((uint)-307604);
    }

    /// <summary>The type GUIDs VeriStand gives its node kinds (the plug-in searches nodes by them).</summary>
    internal static partial class TypeGuids
    {
        public const string Root = "03D3BA22-1485-13A6-56BD17DA950CCD00";
        public const string Targets = "eb379619-68d7-4d81-be90-c0bc511cdc10";
        public const string Target = "775504BB-1485-13A6-56755DBF2C326980";
        public const string Hardware = "775504AB-1485-13A6-560018C1F4E3EEE1";
        public const string Chassis = "03D3BACD-1485-13A6-56E99D97B7543BAF";
        public const string DAQ = "77550612-1485-13A6-56570AB5032158E9";
        public const string Device = "77550632-1485-13A6-562E22989AF1271F";
        public const string DAQTasks = "1D6B8779-A957-42D1-B074-82153DB7FF44";
        public const string DAQTask = "6AFAD3D5-0196-4929-A0EF-9EF347CB6B92";
        public const string FPGA = "03D3B659-1485-13A6-5652D8A07328ECB7";
        public const string FPGADevice = "03D3B688-1485-13A6-564AFA03A5E17FD3";
        public const string TimingAndSync = "03D3BAED-1485-13A6-56E20B50F6E06D94";
        public const string XNET = "6b693e6d-67b1-40b8-8108-4a4cc3147721";
        public const string CAN = "6c5bb91f-0da7-407d-aefc-acbe49c768df";
        public const string CANPort = "389a82a6-36c1-4557-a906-147449b05d6a";
        public const string FlexRay = "e33fae90-03f1-4f76-b2f1-6eb8fcac2676";
        public const string FlexRayPort = "2cc91995-c247-480b-a96d-47b20600b52a";
        public const string LIN = "c9c30728-42cb-4dc3-b054-b80e7a54e833";
        public const string LINPort = "2e183a89-6016-4f90-b470-f06827b093be";
        public const string SLSC = "3ea8ee87-daf4-4abc-a6e6-9c54a9452824";
        public const string SLSCChassis = "2d230194-1f79-4241-ad00-e5b0a0d634cb";
        public const string DataSharing = "d56f3ac1-7b2c-422c-9d11-fd9cc7abf2a5";
        public const string ReflectiveMemory = "f1f7d89c-4dfe-4e48-977d-5e7b4eb6a333";
        public const string Alarms = "03D3B782-1485-13A6-56F58B35B6CBA484";
        public const string AlarmFolder = "76AFF34A-9374-FCEB-1E7E-EE1084A48EF5";
        public const string Alarm = "03D3B791-1485-13A6-56D2B019287A4256";
        public const string AlarmStatus = "837825EF-DE97-4EE9-93A2-1B2F3E0E5C86";
        public const string Aliases = "e11f4519-09e6-4fb0-99df-2967c4313d67";
        public const string AliasFolder = "A579F6FF-5680-1F22-249C-2C499E16CDB8";
        public const string Alias = "2c11e122-dad9-44da-989c-a66ff203fa31";
        public const string CalculatedChannels = "03D3B714-1485-13A6-56031C5F1CCB78A9";
        public const string CalculatedChannelFolder = "E5659EEC-4CDF-498C-BB01-7AB8AE1210E0";
        public const string CalculatedChannel = "03D3B772-1485-13A6-56D8DB23F9C234C2";
        public const string CustomDevices = "03D3BB79-1485-13A6-5605EB7AFD7405AC";
        public const string Procedures = "03D3B7B1-1485-13A6-56649C7783203F22";
        public const string Procedure = "03D3B7C0-1485-13A6-5652B22D1EEB1FA1";
        public const string SimulationModels = "03D3B937-1485-13A6-5600F2871E269F9A";
        public const string Models = "03D3B976-1485-13A6-5604255F981010CE";
        public const string Model = "03D3B9C4-1485-13A6-561FC9BB21813875";
        public const string Inports = "03D3B9E3-1485-13A6-56035B19B2245EB3";
        public const string Inport = "03D3B985-1485-13A6-56FC3200A1C00087";
        public const string Outports = "03D3B9F3-1485-13A6-5698C14838D6AA3C";
        public const string Outport = "03D3B995-1485-13A6-56ABA0860ADF91DF";
        public const string Parameters = "03D3BB0C-1485-13A6-56E10CEFF755E7D3";
        public const string Parameter = "03D3B9A5-1485-13A6-56C6D6209A7E7998";
        public const string ParameterFromModel = "6044613d-0461-4bf2-b855-f3a1ff12b214";
        public const string Signals = "03D3BA31-1485-13A6-567CA69E9D2E71D5";
        public const string Signal = "03D3B9B4-1485-13A6-568B54858FA75EDA";
        public const string AllSignals = "03D3B9D3-1485-13A6-56351D6DFA577AE9";
        public const string Execution = "03D3BA9F-1485-13A6-56E3D5196780015F";
        public const string ModelCommand = "03D3BABE-1485-13A6-56C34B877844B2C1";
        public const string UserChannels = "03D3B6B7-1485-13A6-567BE1E1E0DF999A";
        public const string UserChannelsFolder = "7f9b2ef4-f3fc-4448-975a7018fe511e0d";
        public const string UserChannel = "03D3B6C6-1485-13A6-56609EA3AE19E356";
        public const string SystemChannels = "03D3B753-1485-13A6-56B10ED0820CF410";
        public const string SystemChannel = "03D3B762-1485-13A6-56F0D6D728909E23";
        public const string XNETDatabases = "def5630b-577f-4ae9-9682-5f8ee445ee21";
        public const string Database = "324b18e1-6d08-49a2-8541-607bc6c74f0b";
        public const string Scales = "032c8aec-ce5b-6d40-06c5-5703bbc7ccee";
        public const string ScaleFolder = "A57BCA23-5B39-4f1b-B2F9-4444E13891F3";
        public const string Scale = "efc327ee-9f55-5043-0433-babd68e52172";
        public const string Section = "03D3BB89-1485-13A6-56005DE6430FF8B7";
        public const string Channel = "7755074B-1485-13A6-566C0AE4675FBA4A";
    }

    public partial interface IChannel
    {
        BaseNode DataSource { get; set; }
        bool IsReadable { get; }
        bool IsWritable { get; }
        string Units { get; set; }
        string ScaleUnits { get; }
        int RowDimensions { get; }
        int ColumnDimensions { get; }
        bool GetValueTable(out string[] names, out double[] values);
    }

    /// <summary>A node of a system definition; a thin typed view over a SystemStorage node (one view per node).</summary>
    public partial class BaseNode
    {
        internal BaseNode(BaseNodeType node)
        {
            BaseNodeType = node;
            node.Wrapper = this;
            if (node.Kind == "BaseNode")
            {
                node.Kind = GetType().Name;
            }
        }

        /// <summary>Creates a new, not yet attached storage node of the given storage type for a new API node.</summary>
        internal static TStorage NewNode<TStorage>(string typeGuid, string name, string description) where TStorage : BaseNodeType, new()
        {
            var node = new TStorage { TypeGUID = typeGuid };
            node.Name = name ?? string.Empty;
            node.Description = description ?? string.Empty;
            return node;
        }

        public BaseNodeType BaseNodeType { get; }

        public string Name => BaseNodeType.Name;

        public string Description
        {
            get => BaseNodeType.Description;
            set => BaseNodeType.Description = value;
        }

        public string NodePath => BaseNodeType.NodePath;

        public string TypeGUID => BaseNodeType.TypeGUID;

        public ulong NodeID => BaseNodeType.ID;

        public bool RenameNode(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return false;
            }

            if (BaseNodeType.GetParent(out var parent) && parent.GetNodeChildren().Any(c => c != BaseNodeType && c.Name == newName))
            {
                return false;
            }

            BaseNodeType.Name = newName;
            return true;
        }

        public BaseNode[] GetChildren() => BaseNodeType.GetNodeChildren().Select(Utilities.CreateBaseNodeFromSystemStorageNode).ToArray();

        public bool GetParent(out BaseNode parent)
        {
            parent = GetParent();
            return parent != null;
        }

        public BaseNode GetParent() => BaseNodeType.GetParent(out var parent) ? Utilities.CreateBaseNodeFromSystemStorageNode(parent) : null;

        public T GetFirstAncestorOfType<T>() where T : BaseNode
        {
            for (var node = GetParent(); node != null; node = node.GetParent())
            {
                if (node is T typed)
                {
                    return typed;
                }
            }

            return null;
        }

        /// <summary>The root of the system definition this node belongs to, or null while the node is not in one.</summary>
        public Root GetDocumentRoot()
        {
            var root = BaseNodeType.DocumentRoot;
            return root.Document != null ? Utilities.CreateBaseNodeFromSystemStorageNode(root) as Root : null;
        }

        public string GetDocumentPath() => BaseNodeType.DocumentRoot.Document?.DocumentFilePath ?? string.Empty;

        public bool IsSelfOrAncestorOf(BaseNode node) => node != null && BaseNodeType.IsSelfOrAncestorOf(node.BaseNodeType);

        public bool IsNodeOnTarget(Target target)
        {
            var channel = BaseNodeType.ResolveToAChannel() ?? BaseNodeType;
            return target != null && channel.GetOwningTarget() == target.BaseNodeType;
        }

        /// <summary>Finds a node of this node's system definition by its node path.</summary>
        public bool FindNodeByPath(string nodePath, out BaseNode node)
        {
            var found = string.IsNullOrEmpty(nodePath) ? null : BaseNodeType.DocumentRoot.FindByPath(nodePath);
            node = found == null ? null : Utilities.CreateBaseNodeFromSystemStorageNode(found);
            return node != null;
        }

        public bool FindFirstChildWithName(string name, out BaseNode child, bool searchRecursively)
        {
            var nodes = searchRecursively ? BaseNodeType.GetNodeChildren(true) : BaseNodeType.GetNodeChildren();
            var found = nodes.FirstOrDefault(n => n.Name == name);
            child = found == null ? null : Utilities.CreateBaseNodeFromSystemStorageNode(found);
            return child != null;
        }

        public BaseNode[] FindChildrenByGUID(string typeGuid) => BaseNodeType.FindNodeMatchGUID(typeGuid, true).Select(Utilities.CreateBaseNodeFromSystemStorageNode).ToArray();

        /// <summary>This node when it is a channel, and the channels (and aliases) below it, optionally filtered.</summary>
        public BaseNode[] GetDescendantChannels(Predicate<IChannel> filter = null) =>
            BaseNodeType.GetDescendantChannels().Prepend(BaseNodeType)
                .Select(Utilities.CreateBaseNodeFromSystemStorageNode)
                .Where(n => n is IChannel channel && (filter == null || filter(channel)))
                .ToArray();

        // ----- helpers for the typed sections -----

        internal T[] ChildrenOf<T>(bool recursive = false) where T : BaseNode =>
            BaseNodeType.GetNodeChildren(recursive).Select(Utilities.CreateBaseNodeFromSystemStorageNode).OfType<T>().ToArray();

        internal T GetOrAddSection<T>(string name, Func<T> create) where T : BaseNode
        {
            var existing = ChildrenOf<T>().FirstOrDefault();
            if (existing != null)
            {
                return existing;
            }

            var section = create();
            BaseNodeType.AddChildNode(section.BaseNodeType);
            return section;
        }

        internal bool AddNode(BaseNode child, out Error error)
        {
            if (child == null)
            {
                error = new Error(ErrorCodes.InvalidArgument, "No node was given to add.");
                return false;
            }

            if (BaseNodeType.GetNodeChildren().Any(c => c.Name == child.Name && c != child.BaseNodeType))
            {
                error = new Error(ErrorCodes.InvalidArgument, "A node named " + child.Name + " already exists in " + Name + ".");
                return false;
            }

            if (!BaseNodeType.AddChildNode(child.BaseNodeType, false))
            {
                error = new Error(ErrorCodes.InvalidArgument, "The node " + child.Name + " cannot be added to " + Name + ".");
                return false;
            }

            error = new Error();
            return true;
        }

        internal string GetString(string name, string defaultValue = "") => BaseNodeType.GetStringProperty(name, out var value) ? value : defaultValue;

        internal double GetDouble(string name, double defaultValue = 0.0) => BaseNodeType.GetDoubleProperty(name, out var value) ? value : defaultValue;

        internal bool GetBoolean(string name, bool defaultValue = false) => BaseNodeType.GetBooleanProperty(name, out var value) ? value : defaultValue;

        internal BaseNode GetDependent(string name) =>
            BaseNodeType.GetDependentNodeValue(name, out var node) && node != null ? Utilities.CreateBaseNodeFromSystemStorageNode(node) : null;

        internal void SetDependent(string name, BaseNode node)
        {
            if (node == null)
            {
                BaseNodeType.RemoveProperty(name);
            }
            else
            {
                BaseNodeType.SetDependentNodeValue(name, node.BaseNodeType);
            }
        }

        public override string ToString() => NodePath;
    }

    /// <summary>Extension methods over collections of nodes.</summary>
    public static partial class BaseNodeExtensions
    {
        public static IEnumerable<BaseNode> GetDescendantChannels(this IEnumerable<BaseNode> nodes, Predicate<IChannel> filter = null) =>
            (nodes ?? Enumerable.Empty<BaseNode>()).SelectMany(n => n.GetDescendantChannels(filter)).Distinct();
    }

    /// <summary>A generic folder node.</summary>
    public partial class Section : BaseNode
    {
        internal Section(BaseNodeType node) : base(node)
        {
        }

        public Section(string name, string description) : base(NewNode<SectionType>(TypeGuids.Section, name, description))
        {
        }
    }

    /// <summary>A channel: a value the engine reads or writes, with units, dimensions and an optional data source (mapping).</summary>
    public partial class Channel : BaseNode, IChannel
    {
        internal const string DataSourceProperty = "DataSource";
        internal const string ScaleUnitsProperty = "Scale Units";

        internal Channel(BaseNodeType node) : base(node)
        {
        }

        internal static ChannelType NewChannel(string typeGuid, string name, string description, string units, bool writable, params double[] defaultValue)
        {
            var node = NewNode<ChannelType>(typeGuid, name, description);
            node.Units = units ?? string.Empty;
            node.IsWritable = writable;
            node.DefaultValue = defaultValue != null && defaultValue.Length > 0 ? defaultValue : new[] { 0.0 };
            return node;
        }

        internal ChannelType ChannelNode => BaseNodeType as ChannelType;

        public string Units
        {
            get => ChannelNode?.Units ?? GetString("Units");
            set
            {
                if (ChannelNode != null)
                {
                    ChannelNode.Units = value;
                }
                else
                {
                    BaseNodeType.SetStringProperty("Units", value);
                }
            }
        }

        public string ScaleUnits => GetString(ScaleUnitsProperty, Units);

        public virtual bool IsReadable => ChannelNode?.IsReadable ?? true;

        public virtual bool IsWritable => ChannelNode?.IsWritable ?? false;

        public int RowDimensions => ChannelNode?.RowDim ?? (BaseNodeType as ParameterType)?.RowDim ?? 1;

        public int ColumnDimensions => ChannelNode?.ColDim ?? (BaseNodeType as ParameterType)?.ColDim ?? 1;

        /// <summary>The channel this channel reads from; setting it maps (or, with null, unmaps) the channel.</summary>
        public BaseNode DataSource
        {
            get => BaseNodeType.GetDataSourceNodeValue(DataSourceProperty, out var node) ? Utilities.CreateBaseNodeFromSystemStorageNode(node) : null;
            set
            {
                if (value != null && !IsWritable)
                {
                    throw new VeriStandException(4u, "The channel " + NodePath + " cannot be written, so it cannot be mapped.");
                }

                BaseNodeType.SetDataSourceValue(DataSourceProperty, value?.BaseNodeType);
            }
        }

        /// <summary>Named values of the channel (an enumeration), held in the "Value Table Names"/"Value Table Values" properties.</summary>
        public bool GetValueTable(out string[] names, out double[] values)
        {
            names = new string[0];
            values = new double[0];
            if (!BaseNodeType.GetStringArrayProperty("Value Table Names", out var tableNames) || !BaseNodeType.GetStringArrayProperty("Value Table Values", out var tableValues))
            {
                return false;
            }

            names = tableNames;
            values = tableValues.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return names.Length > 0;
        }
    }

    public partial class UserChannel : Channel
    {
        internal UserChannel(BaseNodeType node) : base(node)
        {
        }

        public UserChannel(string name, string description, string units, double initialValue)
            : base(NewChannel(TypeGuids.UserChannel, name, description, units, true, initialValue))
        {
        }

        public double InitialValue
        {
            get => ChannelNode.DefaultValue.FirstOrDefault();
            set => ChannelNode.DefaultValue = new[] { value };
        }
    }

    public partial class SystemChannel : Channel
    {
        internal SystemChannel(BaseNodeType node) : base(node)
        {
        }

        public SystemChannel(string name, string description, string units, bool writable)
            : base(NewChannel(TypeGuids.SystemChannel, name, description, units, writable))
        {
        }
    }

    /// <summary>A second name for a channel; reads and maps through to the linked channel.</summary>
    public partial class Alias : BaseNode, IChannel
    {
        internal Alias(BaseNodeType node) : base(node)
        {
        }

        public Alias(string name, string description) : this(name, description, string.Empty)
        {
        }

        public Alias(string name, string description, string linkedChannelPath) : base(NewNode<AliasType>(TypeGuids.Alias, name, description))
        {
            if (!string.IsNullOrEmpty(linkedChannelPath))
            {
                // Resolved by path once the alias is part of a system definition.
                BaseNodeType.SetProperty(AliasType.ReferencedChannelProperty, PropertyContent.BaseNode, new DependentNodeProperty { Path = linkedChannelPath });
            }
        }

        public BaseNode LinkedChannel
        {
            get => Utilities.CreateBaseNodeFromSystemStorageNode(((AliasType)BaseNodeType).ResolveAliasReference);
            set => SetDependent(AliasType.ReferencedChannelProperty, value);
        }

        private IChannel Linked => LinkedChannel as IChannel;

        public BaseNode DataSource
        {
            get => Linked?.DataSource;
            set
            {
                if (Linked != null)
                {
                    Linked.DataSource = value;
                }
            }
        }

        public bool IsReadable => Linked?.IsReadable ?? false;

        public bool IsWritable => Linked?.IsWritable ?? false;

        public string Units
        {
            get => Linked?.Units ?? string.Empty;
            set
            {
                if (Linked != null)
                {
                    Linked.Units = value;
                }
            }
        }

        public string ScaleUnits => Linked?.ScaleUnits ?? string.Empty;

        public int RowDimensions => Linked?.RowDimensions ?? 1;

        public int ColumnDimensions => Linked?.ColumnDimensions ?? 1;

        public bool GetValueTable(out string[] names, out double[] values)
        {
            names = new string[0];
            values = new double[0];
            return Linked?.GetValueTable(out names, out values) ?? false;
        }
    }

    public partial class Aliases : Section
    {
        internal Aliases(BaseNodeType node) : base(node)
        {
        }

        public Aliases() : base(NewNode<SectionType>(TypeGuids.Aliases, "Aliases", string.Empty))
        {
        }

        public bool AddAlias(Alias alias, out Error error) => AddNode(alias, out error);

        public bool AddAliasFolder(AliasFolder folder, out Error error) => AddNode(folder, out error);

        public AliasFolder AddNewAliasFolder(string name, string description, out Error error)
        {
            var folder = new AliasFolder(name, description);
            return AddNode(folder, out error) ? folder : null;
        }

        public Alias[] GetAliasesList(bool recursive = false) => ChildrenOf<Alias>(recursive);

        public AliasFolder[] GetAliasFolderList() => ChildrenOf<AliasFolder>();

        /// <summary>Reads aliases from a tab-separated file of "alias path, channel path" lines (folders are created on the way);
        /// lines whose alias path the filter rejects are skipped.</summary>
        public void ImportAliasesFromFile(string filePath, Func<string, bool> filter)
        {
            foreach (var line in File.ReadAllLines(filePath).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                var parts = line.Split('\t');
                var aliasPath = parts[0].Trim();
                var channelPath = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                if (filter != null && !filter(aliasPath))
                {
                    continue;
                }

                var names = StringArrayToNodePathUtils.NodePathToStringArray(aliasPath);
                BaseNode parent = this;
                foreach (var folderName in names.Skip(names.Length > 0 && names[0] == Name ? 1 : 0).Take(Math.Max(0, names.Length - 1 - (names.Length > 0 && names[0] == Name ? 1 : 0))))
                {
                    parent = parent.ChildrenOf<AliasFolder>().FirstOrDefault(f => f.Name == folderName)
                             ?? parent.AddFolder(new AliasFolder(folderName, string.Empty));
                }

                var aliasName = names.LastOrDefault() ?? string.Empty;
                var alias = parent.ChildrenOf<Alias>().FirstOrDefault(a => a.Name == aliasName);
                if (alias == null)
                {
                    alias = new Alias(aliasName, string.Empty);
                    parent.BaseNodeType.AddChildNode(alias.BaseNodeType, false);
                }

                var root = GetDocumentRoot();
                alias.LinkedChannel = root != null && root.FindNodeByPath(channelPath, out var channel) ? channel : null;
            }
        }
    }

    internal static partial class SectionExtensions
    {
        internal static BaseNode AddFolder(this BaseNode parent, BaseNode folder)
        {
            parent.BaseNodeType.AddChildNode(folder.BaseNodeType, false);
            return folder;
        }
    }

    public partial class AliasFolder : Section
    {
        internal AliasFolder(BaseNodeType node) : base(node)
        {
        }

        public AliasFolder(string name, string description) : base(NewNode<SectionType>(TypeGuids.AliasFolder, name, description))
        {
        }

        public bool AddAlias(Alias alias, out Error error) => AddNode(alias, out error);

        public bool AddAliasFolder(AliasFolder folder, out Error error) => AddNode(folder, out error);

        public Alias[] GetAliasesList(bool recursive = false) => ChildrenOf<Alias>(recursive);

        public AliasFolder[] GetAliasFolderList() => ChildrenOf<AliasFolder>();
    }

    /// <summary>The root node of a system definition.</summary>
    public partial class Root : Section
    {
        internal Root(BaseNodeType node) : base(node)
        {
        }

        public Targets GetTargets() => GetOrAddSection("Targets", () => new Targets());

        public Aliases GetAliases() => GetOrAddSection("Aliases", () => new Aliases());

        public Scales GetScales() => GetOrAddSection("Scales", () => new Scales());

        /// <summary>All channel mappings of the system definition: for each mapped channel, its data source path and its own path.</summary>
        public void GetChannelMappings(out string[] sources, out string[] destinations)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (var node in BaseNodeType.GetNodeChildren(true))
            {
                if (node.GetDataSourceNodeValue(Channel.DataSourceProperty, out var source))
                {
                    pairs.Add(new KeyValuePair<string, string>(source.NodePath, node.NodePath));
                }
            }

            sources = pairs.Select(p => p.Key).ToArray();
            destinations = pairs.Select(p => p.Value).ToArray();
        }

        public bool AddChannelMappings(string[] sources, string[] destinations, out Error error)
        {
            error = new Error();
            var count = Math.Min(sources?.Length ?? 0, destinations?.Length ?? 0);
            var failed = new List<string>();
            for (var i = 0; i < count; i++)
            {
                if (FindNodeByPath(sources[i], out var source) && FindNodeByPath(destinations[i], out var destination) && destination is IChannel channel && channel.IsWritable)
                {
                    channel.DataSource = source;
                }
                else
                {
                    failed.Add(sources[i] + " -> " + destinations[i]);
                }
            }

            if (failed.Count > 0)
            {
                error = new Error(ErrorCodes.NotFound, "These mappings could not be added: " + string.Join(", ", failed));
            }

            return failed.Count == 0;
        }
    }

    public partial class Targets : Section
    {
        internal Targets(BaseNodeType node) : base(node)
        {
        }

        public Targets() : base(NewNode<SectionType>(TypeGuids.Targets, "Targets", string.Empty))
        {
        }

        public Target[] GetTargetList() => ChildrenOf<Target>();

        public bool AddTarget(Target target, out Error error) => AddNode(target, out error);
    }

    /// <summary>A real-time target (controller) with its sections.</summary>
    public partial class Target : Section
    {
        internal Target(BaseNodeType node) : base(node)
        {
        }

        public Target(string name, string description, string operatingSystem) : base(NewNode<SectionType>(TypeGuids.Target, name, description))
        {
            OperatingSystem = operatingSystem ?? string.Empty;
            var systemChannels = GetSystemChannels();
            foreach (var channelName in new[] { "Absolute Time", "System Time", "Actual Loop Rate", "HP Count", "Last Late Iteration", "Model Count" })
            {
                systemChannels.BaseNodeType.AddChildNode(new SystemChannel(channelName, string.Empty, string.Empty, false).BaseNodeType, false);
            }
        }

        public string OperatingSystem
        {
            get => GetString("OS");
            set => BaseNodeType.SetStringProperty("OS", value);
        }

        public string IPAddress
        {
            get => GetString("IP Address", "localhost");
            set => BaseNodeType.SetStringProperty("IP Address", value);
        }

        public bool DisableTarget
        {
            get => GetBoolean("Disable Target");
            set => BaseNodeType.SetBooleanProperty("Disable Target", value);
        }

        public Hardware GetHardware() => GetOrAddSection("Hardware", () => new Hardware());

        public Alarms GetAlarms() => GetOrAddSection("Alarms", () => new Alarms());

        public CalculatedChannels GetCalculatedChannels() => GetOrAddSection("Calculated Channels", () => new CalculatedChannels());

        public CustomDevices GetCustomDevices() => GetOrAddSection("Custom Devices", () => new CustomDevices());

        public Procedures GetProcedures() => GetOrAddSection("Procedures", () => new Procedures());

        public SimulationModels GetSimulationModels() => GetOrAddSection("Simulation Models", () => new SimulationModels());

        public UserChannels GetUserChannels() => GetOrAddSection("User Channels", () => new UserChannels());

        public SystemChannels GetSystemChannels() => GetOrAddSection("System Channels", () => new SystemChannels());

        public XNETDatabases GetXNETDatabases() => GetOrAddSection("XNET Databases", () => new XNETDatabases());
    }

    public partial class SystemChannels : Section
    {
        internal SystemChannels(BaseNodeType node) : base(node)
        {
        }

        public SystemChannels() : base(NewNode<SectionType>(TypeGuids.SystemChannels, "System Channels", string.Empty))
        {
        }
    }

    public partial class UserChannels : Section
    {
        internal UserChannels(BaseNodeType node) : base(node)
        {
        }

        public UserChannels() : base(NewNode<SectionType>(TypeGuids.UserChannels, "User Channels", string.Empty))
        {
        }

        public bool AddUserChannel(UserChannel channel, out Error error) => AddNode(channel, out error);

        public bool AddUserChannelsFolder(UserChannelsFolder folder, out Error error) => AddNode(folder, out error);

        public UserChannel[] GetUserChannelList(bool recursive = false) => ChildrenOf<UserChannel>(recursive);

        public UserChannelsFolder[] GetUserChannelFolderList() => ChildrenOf<UserChannelsFolder>();
    }

    public partial class UserChannelsFolder : Section
    {
        internal UserChannelsFolder(BaseNodeType node) : base(node)
        {
        }

        public UserChannelsFolder(string name, string nodeDescription) : base(NewNode<SectionType>(TypeGuids.UserChannelsFolder, name, nodeDescription))
        {
        }

        public bool AddUserChannel(UserChannel channel, out Error error) => AddNode(channel, out error);

        public bool AddUserChannelsFolder(UserChannelsFolder folder, out Error error) => AddNode(folder, out error);

        public UserChannel[] GetUserChannelList(bool recursive = false) => ChildrenOf<UserChannel>(recursive);

        public UserChannelsFolder[] GetUserChannelFolderList() => ChildrenOf<UserChannelsFolder>();
    }

    // ----- alarms -----

    public partial class Alarms : Section
    {
        internal Alarms(BaseNodeType node) : base(node)
        {
        }

        public Alarms() : base(NewNode<SectionType>(TypeGuids.Alarms, "Alarms", string.Empty))
        {
        }

        public bool AddAlarm(Alarm alarm, out Error error) => AddNode(alarm, out error);

        public bool AddAlarmFolder(AlarmFolder folder, out Error error) => AddNode(folder, out error);

        public Alarm[] GetAlarmList(bool recursive = false) => ChildrenOf<Alarm>(recursive);

        public AlarmFolder[] GetAlarmFolderList() => ChildrenOf<AlarmFolder>();
    }

    public partial class AlarmFolder : Section
    {
        internal AlarmFolder(BaseNodeType node) : base(node)
        {
        }

        public AlarmFolder(string name, string description) : base(NewNode<SectionType>(TypeGuids.AlarmFolder, name, description))
        {
        }

        public bool AddAlarm(Alarm alarm, out Error error) => AddNode(alarm, out error);

        public bool AddAlarmFolder(AlarmFolder folder, out Error error) => AddNode(folder, out error);

        public Alarm[] GetAlarmList(bool recursive = false) => ChildrenOf<Alarm>(recursive);

        public AlarmFolder[] GetAlarmFolderList() => ChildrenOf<AlarmFolder>();
    }

    public partial class Alarm : Section
    {
        internal Alarm(BaseNodeType node) : base(node)
        {
        }

        public Alarm(string name, string description) : base(NewNode<SectionType>(TypeGuids.Alarm, name, description))
        {
            var status = Channel.NewChannel(TypeGuids.AlarmStatus, "Alarm Status", string.Empty, string.Empty, false);
            status.Kind = nameof(Channel);
            BaseNodeType.AddChildNode(status, false);
        }

        /// <summary>The channel that reports the state of the alarm.</summary>
        public BaseNode GetAlarmStatusChannel() =>
            Utilities.CreateBaseNodeFromSystemStorageNode(BaseNodeType.FindNodeMatchGUID(TypeGuids.AlarmStatus, false).FirstOrDefault());
    }

    // ----- calculated channels -----

    public partial class CalculatedChannels : Section
    {
        internal CalculatedChannels(BaseNodeType node) : base(node)
        {
        }

        public CalculatedChannels() : base(NewNode<SectionType>(TypeGuids.CalculatedChannels, "Calculated Channels", string.Empty))
        {
        }

        public bool AddCalculatedChannel(CalculatedChannel channel, out Error error) => AddNode(channel, out error);

        public CalculatedChannel[] GetCalculatedChannelList(bool recursive = false) => ChildrenOf<CalculatedChannel>(recursive);
    }

    public partial class CalculatedChannelFolder : Section
    {
        internal CalculatedChannelFolder(BaseNodeType node) : base(node)
        {
        }

        public CalculatedChannelFolder(string name, string description) : base(NewNode<SectionType>(TypeGuids.CalculatedChannelFolder, name, description))
        {
        }
    }

    /// <summary>A channel computed on the target from input channels (held as node-reference properties).</summary>
    public partial class CalculatedChannel : Channel
    {
        internal CalculatedChannel(BaseNodeType node) : base(node)
        {
        }

        internal CalculatedChannel(string name, string description, string units = "")
            : base(NewChannel(TypeGuids.CalculatedChannel, name, description, units, false))
        {
        }

        /// <summary>The kind of calculation (the API class name, e.g. "Formula").</summary>
        public string CalculatedChannelType => BaseNodeType.Kind;

        /// <summary>This channel as its specific calculated channel class.</summary>
        public CalculatedChannel Downcast() => this;
    }

    public partial class Formula : CalculatedChannel
    {
        internal const string FormulaStringProperty = "CalcCh:Formula:FormulaString";

        internal Formula(BaseNodeType node) : base(node)
        {
        }

        public Formula(string name, string description) : base(name, description)
        {
        }

        /// <summary>The formula text, kept as its tokens.</summary>
        public string FormulaString
        {
            get => BaseNodeType.GetStringArrayProperty(FormulaStringProperty, out var tokens) ? string.Join(" ", tokens) : string.Empty;
            set => BaseNodeType.SetStringArrayProperty(FormulaStringProperty, (value ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public partial class Average : CalculatedChannel
    {
        internal const string PointsProperty = "CC:Ave:NPoints";
        internal const string ChannelProperty = "CC:Ave:Chan";

        internal Average(BaseNodeType node) : base(node)
        {
        }

        public Average(string name, string description, uint numberOfPoints, BaseNode channelToAverage) : base(name, description)
        {
            BaseNodeType.SetU32Property(PointsProperty, numberOfPoints);
            SetDependent(ChannelProperty, channelToAverage);
        }

        public uint NumberOfPoints => BaseNodeType.GetU32Property(PointsProperty, out var points) ? points : 0u;
    }

    public partial class Acceleration : CalculatedChannel
    {
        internal const string ChannelProperty = "CC:Accel:XChan";
        internal const string VelocityProperty = "CC:Accel:VelChan";

        internal Acceleration(BaseNodeType node) : base(node)
        {
        }

        public Acceleration(string name, string description, string units, BaseNode channelToAnalyze, BaseNode velocityChannel) : base(name, description, units)
        {
            SetDependent(ChannelProperty, channelToAnalyze);
            SetDependent(VelocityProperty, velocityChannel);
        }

        public BaseNode VelocityChannel => GetDependent(VelocityProperty);
    }

    public partial class Maximum : CalculatedChannel
    {
        internal Maximum(BaseNodeType node) : base(node)
        {
        }

        public Maximum(string name, string description) : base(name, description)
        {
        }

        public bool XIsConstant => GetBoolean("CC:Max:XConstant");

        public bool YIsConstant => GetBoolean("CC:Max:YConstant");

        public double XConstantValue => GetDouble("CC:Max:XConstValue");

        public double YConstantValue => GetDouble("CC:Max:YConstValue");
    }

    public partial class Minimum : CalculatedChannel
    {
        internal Minimum(BaseNodeType node) : base(node)
        {
        }

        public Minimum(string name, string description, BaseNode xChannel, BaseNode yChannel) : base(name, description)
        {
            SetDependent("CC:Min:XValue", xChannel);
            SetDependent("CC:Min:YValue", yChannel);
        }

        public bool XIsConstant => GetBoolean("CC:Min:XConstant");

        public bool YIsConstant => GetBoolean("CC:Min:YConstant");

        public double XConstantValue => GetDouble("CC:Min:XConstValue");

        public double YConstantValue => GetDouble("CC:Min:YConstValue");
    }

    public partial class PeakAndValley : CalculatedChannel
    {
        internal PeakAndValley(BaseNodeType node) : base(node)
        {
        }

        public PeakAndValley(string name, string description, BaseNode channelToAnalyze, BaseNode valleyChannel, BaseNode offsetChannel, uint reset, double hysteresis)
            : base(name, description)
        {
            SetDependent("CC:Peak:XChan", channelToAnalyze);
            SetDependent("CC:Peak:ValleyChan", valleyChannel);
            SetDependent("CC:Peak:OffsetChan", offsetChannel);
            BaseNodeType.SetU32Property("CC:Peak:Reset", reset);
            BaseNodeType.SetDoubleProperty("CC:Peak:Hysteresis", hysteresis);
        }

        public BaseNode ChannelForValley => GetDependent("CC:Peak:ValleyChan");

        public BaseNode ChannelForOffset => GetDependent("CC:Peak:OffsetChan");

        public uint Reset => BaseNodeType.GetU32Property("CC:Peak:Reset", out var reset) ? reset : 0u;

        public double Hysteresis => GetDouble("CC:Peak:Hysteresis");
    }

    public partial class LowpassFilter : CalculatedChannel
    {
        internal LowpassFilter(BaseNodeType node) : base(node)
        {
        }

        public LowpassFilter(string name, string description, BaseNode channelToFilter, double lowCutoffFrequency, int filterOrder) : base(name, description)
        {
            SetDependent("CC:Lowpass:Chan", channelToFilter);
            BaseNodeType.SetDoubleProperty("CC:Lowpass:CutFrequency", lowCutoffFrequency);
            BaseNodeType.SetI32Property("CC:Lowpass:AnalysisOrder", filterOrder);
        }

        public double LowCutoffFrequency => GetDouble("CC:Lowpass:CutFrequency");

        public int FilterOrder => BaseNodeType.GetI32Property("CC:Lowpass:AnalysisOrder", out var order) ? order : 0;
    }

    public partial class Conditional : CalculatedChannel
    {
        internal Conditional(BaseNodeType node) : base(node)
        {
        }

        public Conditional(string name, string description, ushort comparisonMode) : base(name, description)
        {
            BaseNodeType.SetU16Property("CC:Cond:ComparisonMode", comparisonMode);
        }

        public ushort ComparisonMode => BaseNodeType.GetU16Property("CC:Cond:ComparisonMode", out var mode) ? mode : (ushort)0;

        public double YConstantValue => GetDouble("CC:Cond:YConstValue");

        public double WConstantValue => GetDouble("CC:Cond:WConstValue");

        public double ZConstantValue => GetDouble("CC:Cond:ZConstValue");
    }

    // ----- hardware -----

    public partial class Hardware : Section
    {
        internal Hardware(BaseNodeType node) : base(node)
        {
        }

        public Hardware() : base(NewNode<SectionType>(TypeGuids.Hardware, "Hardware", string.Empty))
        {
        }

        public Chassis[] GetChassisList() => ChildrenOf<Chassis>();

        public bool AddChassis(Chassis chassis, out Error error) => AddNode(chassis, out error);

        public SLSC GetSLSC() => GetOrAddSection("SLSC", () => new SLSC());
    }

    public partial class Chassis : Section
    {
        internal Chassis(BaseNodeType node) : base(node)
        {
        }

        public Chassis(string name, string description) : base(NewNode<SectionType>(TypeGuids.Chassis, name, description))
        {
        }

        public DAQ GetDAQ() => GetOrAddSection("DAQ", () => new DAQ());

        public FPGA GetFPGA() => GetOrAddSection("FPGA", () => new FPGA());

        public TimingAndSync GetTimingAndSync() => GetOrAddSection("Timing and Sync", () => new TimingAndSync());

        public XNET GetXNET() => GetOrAddSection("NI-XNET", () => new XNET());

        public DataSharing GetDataSharing() => GetOrAddSection("Data Sharing", () => new DataSharing());
    }

    public partial class DataSharing : Section
    {
        internal DataSharing(BaseNodeType node) : base(node)
        {
        }

        public DataSharing() : base(NewNode<SectionType>(TypeGuids.DataSharing, "Data Sharing", string.Empty))
        {
        }

        public ReflectiveMemory GetReflectiveMemory() => ChildrenOf<ReflectiveMemory>().FirstOrDefault();
    }

    public partial class ReflectiveMemory : Section
    {
        internal ReflectiveMemory(BaseNodeType node) : base(node)
        {
        }

        public ReflectiveMemory(string name, string description) : base(NewNode<SectionType>(TypeGuids.ReflectiveMemory, name, description))
        {
        }
    }

    public partial class DAQ : Section
    {
        internal DAQ(BaseNodeType node) : base(node)
        {
        }

        public DAQ() : base(NewNode<SectionType>(TypeGuids.DAQ, "DAQ", string.Empty))
        {
        }

        public DAQDevice[] GetDeviceList() => ChildrenOf<DAQDevice>();

        public bool AddDevice(DAQDevice device, out Error error) => AddNode(device, out error);

        public DAQTasks GetTasks() => GetOrAddSection("Tasks", () => new DAQTasks());
    }

    public partial class DAQDevice : Section
    {
        internal DAQDevice(BaseNodeType node) : base(node)
        {
        }

        public DAQDevice(string name, string description) : base(NewNode<SectionType>(TypeGuids.Device, name, description))
        {
        }
    }

    public partial class DAQTasks : Section
    {
        internal DAQTasks(BaseNodeType node) : base(node)
        {
        }

        public DAQTasks() : base(NewNode<SectionType>(TypeGuids.DAQTasks, "Tasks", string.Empty))
        {
        }

        public DAQTask[] GetTaskList() => ChildrenOf<DAQTask>();

        public bool AddTask(DAQTask task, out Error error) => AddNode(task, out error);
    }

    public partial class DAQTask : Section
    {
        internal DAQTask(BaseNodeType node) : base(node)
        {
        }

        public DAQTask(string name, string description) : base(NewNode<SectionType>(TypeGuids.DAQTask, name, description))
        {
        }
    }

    public partial class FPGA : Section
    {
        internal FPGA(BaseNodeType node) : base(node)
        {
        }

        public FPGA() : base(NewNode<SectionType>(TypeGuids.FPGA, "FPGA", string.Empty))
        {
        }

        public FPGADevice[] GetFPGADeviceList() => ChildrenOf<FPGADevice>();

        /// <summary>Adds an FPGA device described by the given configuration file (named after the file).</summary>
        public bool AddFPGADevice(string configurationFilePath, out Error error)
        {
            var device = new FPGADevice(Path.GetFileNameWithoutExtension(configurationFilePath ?? string.Empty), string.Empty, configurationFilePath);
            return AddNode(device, out error);
        }
    }

    public partial class FPGADevice : Section
    {
        internal FPGADevice(BaseNodeType node) : base(node)
        {
        }

        public FPGADevice(string name, string description, string configurationFilePath) : base(NewNode<SectionType>(TypeGuids.FPGADevice, name, description))
        {
            BaseNodeType.SetDependentFileValue("FPGA Config File", configurationFilePath ?? string.Empty, DependentFilePropertyType.Absolute);
        }

        public DependentFile FPGAConfigFile => DependentFile.Read(BaseNodeType, "FPGA Config File");
    }

    public partial class TimingAndSync : Section
    {
        internal TimingAndSync(BaseNodeType node) : base(node)
        {
        }

        public TimingAndSync() : base(NewNode<SectionType>(TypeGuids.TimingAndSync, "Timing and Sync", string.Empty))
        {
        }

        public TimingAndSyncDevice[] GetTimingAndSyncDeviceList() => ChildrenOf<TimingAndSyncDevice>();

        public bool AddTimingAndSyncDevice(TimingAndSyncDevice device, out Error error) => AddNode(device, out error);
    }

    public partial class TimingAndSyncDevice : Section
    {
        internal TimingAndSyncDevice(BaseNodeType node) : base(node)
        {
        }

        public TimingAndSyncDevice(string name, string description) : base(NewNode<SectionType>(TypeGuids.Device, name, description))
        {
        }
    }

    public partial class XNET : Section
    {
        internal XNET(BaseNodeType node) : base(node)
        {
        }

        public XNET() : base(NewNode<SectionType>(TypeGuids.XNET, "NI-XNET", string.Empty))
        {
        }

        public CAN GetCAN() => GetOrAddSection("CAN", () => new CAN());

        public FlexRay GetFlexRay() => GetOrAddSection("FlexRay", () => new FlexRay());

        public LIN GetLIN() => GetOrAddSection("LIN", () => new LIN());
    }

    public partial class CAN : Section
    {
        internal CAN(BaseNodeType node) : base(node)
        {
        }

        public CAN() : base(NewNode<SectionType>(TypeGuids.CAN, "CAN", string.Empty))
        {
        }

        public CANPort[] GetCANPortList() => ChildrenOf<CANPort>();

        public bool AddCANPort(CANPort port, out Error error) => AddNode(port, out error);
    }

    public partial class FlexRay : Section
    {
        internal FlexRay(BaseNodeType node) : base(node)
        {
        }

        public FlexRay() : base(NewNode<SectionType>(TypeGuids.FlexRay, "FlexRay", string.Empty))
        {
        }

        public FlexRayPort[] GetFlexRayPortList() => ChildrenOf<FlexRayPort>();

        public bool AddFlexRayPort(FlexRayPort port, out Error error) => AddNode(port, out error);
    }

    public partial class LIN : Section
    {
        internal LIN(BaseNodeType node) : base(node)
        {
        }

        public LIN() : base(NewNode<SectionType>(TypeGuids.LIN, "LIN", string.Empty))
        {
        }

        public LINPort[] GetLINPortList() => ChildrenOf<LINPort>();

        public bool AddLINPort(LINPort port, out Error error) => AddNode(port, out error);
    }

    /// <summary>An XNET port; its database is held in the "Database" node-reference property.</summary>
    public partial class CANPort : Section
    {
        internal CANPort(BaseNodeType node) : base(node)
        {
        }

        public CANPort(string name, string description) : base(NewNode<SectionType>(TypeGuids.CANPort, name, description))
        {
        }

        public BaseNode LinkedDatabase
        {
            get => GetDependent("Database");
            set => SetDependent("Database", value);
        }
    }

    public partial class FlexRayPort : Section
    {
        internal FlexRayPort(BaseNodeType node) : base(node)
        {
        }

        public FlexRayPort(string name, string description) : base(NewNode<SectionType>(TypeGuids.FlexRayPort, name, description))
        {
        }

        public BaseNode LinkedDatabase
        {
            get => GetDependent("Database");
            set => SetDependent("Database", value);
        }
    }

    public partial class LINPort : Section
    {
        internal LINPort(BaseNodeType node) : base(node)
        {
        }

        public LINPort(string name, string description) : base(NewNode<SectionType>(TypeGuids.LINPort, name, description))
        {
        }

        public BaseNode LinkedDatabase
        {
            get => GetDependent("Database");
            set => SetDependent("Database", value);
        }
    }

    public partial class SLSC : Section
    {
        internal SLSC(BaseNodeType node) : base(node)
        {
        }

        public SLSC() : base(NewNode<SectionType>(TypeGuids.SLSC, "SLSC", string.Empty))
        {
        }

        public SLSCChassis[] GetSLSCChassisList() => ChildrenOf<SLSCChassis>();

        public bool AddSLSCChassis(SLSCChassis chassis, out Error error) => AddNode(chassis, out error);
    }

    public partial class SLSCChassis : Section
    {
        internal SLSCChassis(BaseNodeType node) : base(node)
        {
        }

        public SLSCChassis(string name, string description) : base(NewNode<SectionType>(TypeGuids.SLSCChassis, name, description))
        {
        }
    }

    public partial class XNETDatabases : Section
    {
        internal XNETDatabases(BaseNodeType node) : base(node)
        {
        }

        public XNETDatabases() : base(NewNode<SectionType>(TypeGuids.XNETDatabases, "XNET Databases", string.Empty))
        {
        }

        public Database[] GetDatabaseList() => ChildrenOf<Database>();

        public bool AddDatabase(Database database, out Error error) => AddNode(database, out error);
    }

    /// <summary>An XNET database file; MD5 is the ASCII of the lower-case hex MD5 of the file when it was added, as
    /// DatabaseFileVersionTracker reads it (empty when the file could not be read).</summary>
    public partial class Database : Section
    {
        internal Database(BaseNodeType node) : base(node)
        {
        }

        public Database(string name, string description, string filePath) : base(NewNode<SectionType>(TypeGuids.Database, name, description))
        {
            BaseNodeType.SetDependentFileValue("Path", filePath ?? string.Empty, DependentFilePropertyType.Absolute);
            BaseNodeType.SetStringProperty("MD5", Internal.MD5Utilities.getMD5ForFile(filePath));
        }

        public DependentFile DatabaseFile => DependentFile.Read(BaseNodeType, "Path");

        public byte[] MD5 => System.Text.Encoding.ASCII.GetBytes(GetString("MD5"));
    }

    // ----- custom devices, procedures, scales -----

    public partial class CustomDevices : Section
    {
        internal CustomDevices(BaseNodeType node) : base(node)
        {
        }

        public CustomDevices() : base(NewNode<SectionType>(TypeGuids.CustomDevices, "Custom Devices", string.Empty))
        {
        }

        public CustomDevice[] GetCustomDeviceList() => ChildrenOf<CustomDevice>();

        public bool AddCustomDevice(CustomDevice device, out Error error) => AddNode(device, out error);
    }

    /// <summary>A custom device; its type GUID is the one of its kind of device.</summary>
    public partial class CustomDevice : Section
    {
        internal CustomDevice(BaseNodeType node) : base(node)
        {
        }

        public CustomDevice(string name, string description, string typeGuid) : base(NewNode<SectionType>(typeGuid, name, description))
        {
        }
    }

    public partial class SLSCModuleCustomDevice : CustomDevice
    {
        internal SLSCModuleCustomDevice(BaseNodeType node) : base(node)
        {
        }

        public SLSCModuleCustomDevice(string name, string description, string typeGuid) : base(name, description, typeGuid)
        {
        }
    }

    public partial class Procedures : Section
    {
        internal Procedures(BaseNodeType node) : base(node)
        {
        }

        public Procedures() : base(NewNode<SectionType>(TypeGuids.Procedures, "Procedures", string.Empty))
        {
        }

        public Procedure[] GetProceduresList() => ChildrenOf<Procedure>();

        public bool AddProcedure(Procedure procedure, out Error error) => AddNode(procedure, out error);
    }

    public partial class Procedure : Section
    {
        internal Procedure(BaseNodeType node) : base(node)
        {
        }

        public Procedure(string name, string description) : base(NewNode<SectionType>(TypeGuids.Procedure, name, description))
        {
        }
    }

    public partial class Scales : Section
    {
        internal Scales(BaseNodeType node) : base(node)
        {
        }

        public Scales() : base(NewNode<SectionType>(TypeGuids.Scales, "Scales", string.Empty))
        {
        }

        public Scale[] GetScaleList() => ChildrenOf<Scale>();

        public ScaleFolder[] GetScaleFolderList() => ChildrenOf<ScaleFolder>();

        public bool AddScale(Scale scale, out Error error) => AddNode(scale, out error);

        public bool AddScaleFolder(ScaleFolder folder, out Error error) => AddNode(folder, out error);
    }

    public partial class ScaleFolder : Section
    {
        internal ScaleFolder(BaseNodeType node) : base(node)
        {
        }

        public ScaleFolder(string name, string description) : base(NewNode<SectionType>(TypeGuids.ScaleFolder, name, description))
        {
        }

        public Scale[] GetScaleList() => ChildrenOf<Scale>();

        public ScaleFolder[] GetScaleFolderList() => ChildrenOf<ScaleFolder>();

        public bool AddScale(Scale scale, out Error error) => AddNode(scale, out error);

        public bool AddScaleFolder(ScaleFolder folder, out Error error) => AddNode(folder, out error);
    }

    public partial class Scale : Section
    {
        internal Scale(BaseNodeType node) : base(node)
        {
        }

        public Scale(string name, string description, string typeGuid) : base(NewNode<SectionType>(typeGuid ?? TypeGuids.Scale, name, description))
        {
        }
    }

    // ----- simulation models -----

    public enum ModelCommandState { Default, Running, Paused }

    public partial class SimulationModels : Section
    {
        internal SimulationModels(BaseNodeType node) : base(node)
        {
        }

        public SimulationModels() : base(NewNode<SectionType>(TypeGuids.SimulationModels, "Simulation Models", string.Empty))
        {
        }

        public Models GetModels() => GetOrAddSection("Models", () => new Models());
    }

    public partial class Models : Section
    {
        internal Models(BaseNodeType node) : base(node)
        {
        }

        public Models() : base(NewNode<SectionType>(TypeGuids.Models, "Models", string.Empty))
        {
        }

        public Model[] GetModels() => ChildrenOf<Model>();

        public bool AddModel(Model model, out Error error) => AddNode(model, out error);
    }

    /// <summary>A simulation model. The stand-in cannot open compiled models: loading succeeds when the model file
    /// exists and leaves the port, signal and parameter sections as they are.</summary>
    public partial class Model : Section
    {
        internal Model(BaseNodeType node) : base(node)
        {
        }

        /// <summary>
        /// The importParameters and importSignals arguments are ignored in this stub, which imports
        /// nothing, whereas VeriStand's constructor reads the model and, when these flags are set,
        /// adds the model's parameters and signals to its sections.
        /// </summary>
        public Model(string name, string description, string modelPath, int processor, int decimation, ModelCommandState initialState,
            bool segmentVectors, bool importParameters, bool importSignals)
            : base(NewNode<SectionType>(TypeGuids.Model, name, description))
        {
            Processor = processor;
            Decimation = decimation;
            SegmentVectors = segmentVectors;
            GetExecutionSection().GetModelCommand().InitialState = initialState;
            LoadFrom(modelPath);
        }

        public int Processor
        {
            get => BaseNodeType.GetI32Property("Processor", out var value) ? value : -2;
            set => BaseNodeType.SetI32Property("Processor", value);
        }

        public int Decimation
        {
            get => BaseNodeType.GetI32Property("Decimation", out var value) ? value : 1;
            set => BaseNodeType.SetI32Property("Decimation", value);
        }

        public bool SegmentVectors
        {
            get => GetBoolean("Segment Vectors", true);
            set => BaseNodeType.SetBooleanProperty("Segment Vectors", value);
        }

        /// <summary>Base rate of the model in Hz (0 when unknown).</summary>
        public double BaseRate
        {
            get => GetDouble("Base Rate");
            set => BaseNodeType.SetDoubleProperty("Base Rate", value);
        }

        public bool LoadSuccess { get; private set; } = true;

        public DependentFile DLLPath => DependentFile.Read(BaseNodeType, "Model Path");

        /// <summary>Lower-case hex MD5 of the model file when it was loaded (as the file watchers compute it); empty if there was no file.</summary>
        public string MD5 => GetString("MD5");

        public void ReloadModelFromPath(string modelPath, bool segmentVectors, out string[] unloadedElements)
        {
            SegmentVectors = segmentVectors;
            unloadedElements = new string[0];
            LoadFrom(modelPath);
        }

        private void LoadFrom(string modelPath)
        {
            if (string.IsNullOrEmpty(modelPath) || !File.Exists(modelPath))
            {
                LoadSuccess = false;
                throw new VeriStandException(6u, "The model file " + modelPath + " cannot be found.");
            }

            BaseNodeType.SetDependentFileValue("Model Path", modelPath, DependentFilePropertyType.Absolute);
            BaseNodeType.SetStringProperty("MD5", Internal.MD5Utilities.getMD5ForFile(modelPath));
            LoadSuccess = true;
        }

        public Dictionary<string, string> GetModelDetails() => new Dictionary<string, string>
        {
            { "Model Path", DLLPath?.Path ?? string.Empty },
            { "Decimation", Decimation.ToString(CultureInfo.InvariantCulture) },
            { "Processor", Processor.ToString(CultureInfo.InvariantCulture) },
            { "Segment Vectors", SegmentVectors.ToString(CultureInfo.InvariantCulture) },
        };

        public Execution GetExecutionSection() => GetOrAddSection("Execution", () => new Execution());

        public Inports GetInportsSection() => GetOrAddSection("Inports", () => new Inports());

        public Outports GetOutportsSection() => GetOrAddSection("Outports", () => new Outports());

        /// <summary>The imported parameters (channels).</summary>
        public ModelParameters GetParametersSection() => GetOrAddSection("Parameters", () => new ModelParameters("Parameters", TypeGuids.Parameters));

        /// <summary>The imported signals (channels).</summary>
        public ModelSignals GetSignalsSection() => GetOrAddSection("Signals", () => new ModelSignals("Signals", TypeGuids.Signals));

        /// <summary>Every parameter the model offers, imported or not.</summary>
        public ModelParameters GetSectionWithAllParameters() => GetAllSection<ModelParameters>("All Parameters", () => new ModelParameters("All Parameters", TypeGuids.ParameterFromModel));

        /// <summary>Every signal the model offers, imported or not.</summary>
        public bool TryGetSectionWithAllSignals(out ModelSignals signals)
        {
            signals = GetSectionWithAllSignals();
            return signals != null;
        }

        public ModelSignals GetSectionWithAllSignals() => GetAllSection<ModelSignals>("All Signals", () => new ModelSignals("All Signals", TypeGuids.AllSignals));

        private T GetAllSection<T>(string name, Func<T> create) where T : BaseNode
        {
            var existing = ChildrenOf<T>().FirstOrDefault(s => s.Name == name);
            if (existing != null)
            {
                return existing;
            }

            var section = create();
            section.BaseNodeType.SetBooleanProperty("Hidden", true);
            BaseNodeType.AddChildNode(section.BaseNodeType, false);
            return section;
        }

        public void ImportParameters(IEnumerable<ModelParameter> parameters) => Import(GetParametersSection(), parameters);

        public void RemoveParameters(IEnumerable<ModelParameter> parameters) => Remove(GetParametersSection(), parameters);

        public void ImportSignals(IEnumerable<ModelSignal> signals) => Import(GetSignalsSection(), signals);

        public void RemoveSignals(IEnumerable<ModelSignal> signals) => Remove(GetSignalsSection(), signals);

        private static void Import(BaseNode section, IEnumerable<BaseNode> items)
        {
            foreach (var item in (items ?? Enumerable.Empty<BaseNode>()).ToList())
            {
                if (!section.BaseNodeType.GetNodeChildren().Any(c => c.Name == item.Name))
                {
                    var copy = item.BaseNodeType.GetParent(out _) ? item.BaseNodeType.DeepCopy() : item.BaseNodeType;
                    section.BaseNodeType.AddChildNode(copy, false);
                }
            }
        }

        private static void Remove(BaseNode section, IEnumerable<BaseNode> items)
        {
            foreach (var item in (items ?? Enumerable.Empty<BaseNode>()).ToList())
            {
                section.BaseNodeType.GetNodeChildren().FirstOrDefault(c => c.Name == item.Name)?.RemoveNode(true);
            }
        }
    }

    public partial class Execution : Section
    {
        internal Execution(BaseNodeType node) : base(node)
        {
        }

        public Execution() : base(NewNode<SectionType>(TypeGuids.Execution, "Execution", string.Empty))
        {
        }

        public ModelCommand GetModelCommand() => GetOrAddSection("Command", () => new ModelCommand());
    }

    public partial class ModelCommand : Channel
    {
        internal ModelCommand(BaseNodeType node) : base(node)
        {
        }

        public ModelCommand() : base(NewChannel(TypeGuids.ModelCommand, "Command", string.Empty, string.Empty, true))
        {
        }

        public ModelCommandState InitialState
        {
            get => (ModelCommandState)(int)ChannelNode.DefaultValue.FirstOrDefault();
            set => ChannelNode.DefaultValue = new double[] { (int)value };
        }
    }

    public partial class Inports : Section
    {
        internal Inports(BaseNodeType node) : base(node)
        {
        }

        public Inports() : base(NewNode<SectionType>(TypeGuids.Inports, "Inports", string.Empty))
        {
        }

        public Inport[] GetInports(bool recursive) => ChildrenOf<Inport>(recursive);
    }

    public partial class Outports : Section
    {
        internal Outports(BaseNodeType node) : base(node)
        {
        }

        public Outports() : base(NewNode<SectionType>(TypeGuids.Outports, "Outports", string.Empty))
        {
        }

        public Outport[] GetOutports(bool recursive) => ChildrenOf<Outport>(recursive);
    }

    public partial class Inport : Channel
    {
        internal Inport(BaseNodeType node) : base(node)
        {
        }

        public Inport(string name, string description, string units) : base(NewChannel(TypeGuids.Inport, name, description, units, true))
        {
        }
    }

    public partial class Outport : Channel
    {
        internal Outport(BaseNodeType node) : base(node)
        {
        }

        public Outport(string name, string description, string units) : base(NewChannel(TypeGuids.Outport, name, description, units, false))
        {
        }
    }

    public partial class ModelParameters : Section
    {
        internal ModelParameters(BaseNodeType node) : base(node)
        {
        }

        internal ModelParameters(string name, string typeGuid) : base(NewNode<SectionType>(typeGuid, name, string.Empty))
        {
        }

        public ModelParameter[] GetParameters(bool recursive) => ChildrenOf<ModelParameter>(recursive);
    }

    public partial class ModelSignals : Section
    {
        internal ModelSignals(BaseNodeType node) : base(node)
        {
        }

        internal ModelSignals(string name, string typeGuid) : base(NewNode<SectionType>(typeGuid, name, string.Empty))
        {
        }

        public ModelSignal[] GetSignals(bool recursive) => ChildrenOf<ModelSignal>(recursive);
    }

    public partial class ModelParameter : Channel
    {
        internal ModelParameter(BaseNodeType node) : base(node)
        {
        }

        public ModelParameter(string name, string description, double value) : base(NewChannel(TypeGuids.Parameter, name, description, string.Empty, true, value))
        {
        }

        /// <summary>The parameter's path inside the model.</summary>
        public string ModelPath
        {
            get => GetString("Model Path", null);
            set => BaseNodeType.SetStringProperty("Model Path", value);
        }

        /// <summary>The name the gateway knows the parameter by: its model's name and its path below the model's parameters.</summary>
        public string Expression
        {
            get
            {
                var section = GetFirstAncestorOfType<ModelParameters>();
                var model = section?.GetFirstAncestorOfType<Model>();
                return model == null ? Name : model.Name + "/" + NodePath.Substring(section.NodePath.Length + 1);
            }
        }
    }

    public partial class ModelSignal : Channel
    {
        internal ModelSignal(BaseNodeType node) : base(node)
        {
        }

        public ModelSignal(string name, string description, string units) : base(NewChannel(TypeGuids.Signal, name, description, units, false))
        {
        }

        /// <summary>The signal's path inside the model.</summary>
        public string ModelPath
        {
            get => GetString("Model Path", null);
            set => BaseNodeType.SetStringProperty("Model Path", value);
        }

        /// <summary>The signal's index in the model.</summary>
        public int Index
        {
            get => BaseNodeType.GetI32Property("Index", out var index) ? index : -1;
            set => BaseNodeType.SetI32Property("Index", value);
        }
    }

    /// <summary>A file a node depends on (model, FPGA bitfile, database).</summary>
    public partial class DependentFile
    {
        public DependentFile(string path, bool isRelative)
        {
            Path = path ?? string.Empty;
            IsRelative = isRelative;
        }

        public string Path { get; }

        public bool IsRelative { get; }

        public string GetAbsolutePath(string relativeToDirectory) =>
            !IsRelative || string.IsNullOrEmpty(relativeToDirectory) || System.IO.Path.IsPathRooted(Path) ? Path : System.IO.Path.GetFullPath(System.IO.Path.Combine(relativeToDirectory, Path));

        internal static DependentFile Read(BaseNodeType node, string propertyName) =>
            node.GetDependentFileValue(propertyName, out var path, out var type, out _, out _, out _, out _, out _)
                ? new DependentFile(path, type == DependentFilePropertyType.Relative)
                : null;
    }

    /// <summary>A system definition file (.nivssdf): a SystemStorage document whose root is a <see cref="Root"/>.</summary>
    public partial class SystemDefinition
    {
        /// <summary>Opens a system definition file.</summary>
        public SystemDefinition(string filePath)
        {
            DocumentType = new DocumentType();
            if (!DocumentType.LoadSystemStorageFile(filePath, string.Empty, out var error))
            {
                throw new VeriStandException(7u, "The system definition " + filePath + " cannot be opened: " + error);
            }

            Root = (Root)Utilities.CreateBaseNodeFromSystemStorageNode(DocumentType.Item);
        }

        /// <summary>Creates a new system definition with one target (not saved until SaveSystemDefinitionFile).</summary>
        public SystemDefinition(string name, string description, string creator, string version, string targetName, string targetOperatingSystem, string filePath)
        {
            DocumentType = new DocumentType { DocumentFilePath = filePath ?? string.Empty };
            if (Version.TryParse(version, out var parsedVersion))
            {
                DocumentType.Version = parsedVersion;
            }

            var rootNode = BaseNode.NewNode<SectionType>(TypeGuids.Root, name, description);
            rootNode.Kind = nameof(SystemDefinitionAPI.Root);
            DocumentType.Item = rootNode;
            Root = (Root)Utilities.CreateBaseNodeFromSystemStorageNode(rootNode);
            rootNode.SetStringProperty("Name", name ?? string.Empty);
            rootNode.SetStringProperty("Creator", creator ?? string.Empty);
            Root.GetTargets().AddTarget(new Target(targetName, string.Empty, targetOperatingSystem), out _);
            Root.GetAliases();
            Root.GetScales();
        }

        public Root Root { get; }

        public DocumentType DocumentType { get; }

        public Version Version => DocumentType.Version;

        public string FilePath => DocumentType.DocumentFilePath;

        /// <summary>Writes the given aliases to a tab-separated file, one "alias path, linked channel path" line each
        /// (the format <see cref="Aliases.ImportAliasesFromFile"/> reads).</summary>
        public void ExportAliasesToFile(string filePath, IEnumerable<Alias> aliases)
        {
            File.WriteAllLines(filePath, (aliases ?? Enumerable.Empty<Alias>()).Select(a => a.NodePath + "\t" + (a.LinkedChannel?.NodePath ?? string.Empty)));
        }

        public bool SaveSystemDefinitionFile(out string error) => DocumentType.SaveSystemStorageFile(out error);

        public bool SaveSystemDefinitionFile(string filePath, out string error) => DocumentType.SaveSystemStorageFile(filePath, out error);
    }

    /// <summary>Helpers of the API: wrapping storage nodes, paths and automatic mapping.</summary>
    public static partial class Utilities
    {
        private static readonly Dictionary<string, ConstructorInfo> s_constructors = new Dictionary<string, ConstructorInfo>();

        /// <summary>Recursion filter used by automatic mapping: do not look into aliases (they are matched as channels).</summary>
        public static readonly Predicate<BaseNode> DefaultAutoMapRecursionFilter = node => !(node is Aliases);

        /// <summary>The API node of a storage node (the same object every time for the same storage node).</summary>
        public static BaseNode CreateBaseNodeFromSystemStorageNode(this BaseNodeType node)
        {
            if (node == null)
            {
                return null;
            }

            if (node.Wrapper is BaseNode existing)
            {
                return existing;
            }

            ConstructorInfo constructor;
            lock (s_constructors)
            {
                if (!s_constructors.TryGetValue(node.Kind ?? string.Empty, out constructor))
                {
                    var type = typeof(BaseNode).Assembly.GetType(typeof(BaseNode).Namespace + "." + node.Kind);
                    constructor = type != null && typeof(BaseNode).IsAssignableFrom(type)
                        ? type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(BaseNodeType) }, null)
                        : null;
                    s_constructors[node.Kind ?? string.Empty] = constructor;
                }
            }

            if (constructor != null)
            {
                return (BaseNode)constructor.Invoke(new object[] { node });
            }

            switch (node)
            {
                case ChannelType _:
                case ParameterType _:
                    return new Channel(node);
                case AliasType _:
                    return new Alias(node);
                default:
                    return new Section(node);
            }
        }

        /// <summary>The directory part of a file path.</summary>
        public static string StripPath(string filePath) => string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetDirectoryName(filePath) ?? string.Empty;

        public static string PathTypePairToAbsolutePath(string path, DependentFilePropertyType type, string relativeToDirectory) =>
            new DependentFile(path, type == DependentFilePropertyType.Relative).GetAbsolutePath(relativeToDirectory);

        /// <summary>Pairs channels with the same name: each source that can be read with each unmapped destination that can be written
        /// (a source is used for at most one destination of a name).</summary>
        public static IEnumerable<KeyValuePair<IChannel, IChannel>> FindNameMatches(IEnumerable<IChannel> sources, IEnumerable<IChannel> destinations)
        {
            var destinationsByName = destinations.Where(d => d != null).GroupBy(d => ((BaseNode)d).Name).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var source in sources.Where(s => s != null && s.IsReadable))
            {
                if (destinationsByName.TryGetValue(((BaseNode)source).Name, out var candidates))
                {
                    var destination = candidates.FirstOrDefault(d => !ReferenceEquals(d, source) && d.IsWritable);
                    if (destination != null)
                    {
                        candidates.Remove(destination);
                        yield return new KeyValuePair<IChannel, IChannel>(source, destination);
                    }
                }
            }
        }
    }

    /// <summary>Splits node paths into names and joins them back.</summary>
    public static partial class StringArrayToNodePathUtils
    {
        public static string[] NodePathToStringArray(this string nodePath) => StringArrayToNodePath.Split(nodePath);

        public static string PathArrayToString(string[] names) => StringArrayToNodePath.Join(names ?? new string[0]);
    }

    /// <summary>Finds nodes by their <see cref="BaseNode.NodeID"/>.</summary>
    public static partial class NodeIDUtil
    {
        public static BaseNode IDToBaseNode(ulong id)
        {
            var node = BaseNodeType.FromId(id);
            if (node == null)
            {
                throw new VeriStandException(8u, "No node has the ID " + id.ToString(CultureInfo.InvariantCulture) + ".");
            }

            return Utilities.CreateBaseNodeFromSystemStorageNode(node);
        }
    }

    /// <summary>Error codes of system definition checks.</summary>
    public enum SdErrorOrWarningCodes
    {
        SD_COMPILE_FORMULA_ERROR = 1000,
        SD_COMPILE_FORMULA_INVALID_VARIABLE = 1001,
        SD_COMPILE_FORMULA_NO_SUCH_VARIABLE = 1002,
    }

    /// <summary>XML namespace of the plug-in's application definition elements.</summary>
    public static partial class ApplicationDefinition
    {
        public const string XmlNamespace = "http://www.ni.com/VeriStand";
    }
}

namespace NationalInstruments.VeriStand.SystemDefinitionAPI.Interfaces
{
    internal static partial class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.VeriStand.SystemDefinitionAPI.APIWrapper
{
    /// <summary>Node path helpers as seen from the API wrapper namespace.</summary>
    public static partial class StringArrayToNodePathUtils
    {
        public static string[] NodePathToStringArray(string nodePath) => SystemDefinitionAPI.StringArrayToNodePathUtils.NodePathToStringArray(nodePath);

        public static string PathArrayToString(string[] names) => SystemDefinitionAPI.StringArrayToNodePathUtils.PathArrayToString(names);
    }
}
