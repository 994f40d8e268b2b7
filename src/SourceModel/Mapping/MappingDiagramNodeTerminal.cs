using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Antlr.Runtime;
using NationalInstruments.CommonModel;
using NationalInstruments.DataBinding;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI.Definition;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A container for one or more base nodes which is linked to its node.
    /// </summary>
    public class MappingDiagramNodeTerminal : NodeTerminal, ISystemDefinitionErrorHandler
    {
        #region Static Property Symbols

        /// <summary>
        /// PropertySymbol for the Name property.
        /// </summary>
        public static readonly PropertySymbol NamePropertySymbol = ExposeStaticProperty<MappingDiagramNodeTerminal>("Name", obj => obj.Name,
                                                                                                                     (obj, value) => obj.Name = (string)value, PropertySerializers.StringSerializer, string.Empty, PropertySymbolAttributes.Serialized);

        /// <summary>
        /// PropertySymbol for the PropertyName property.
        /// </summary>
        public static readonly PropertySymbol PropertyNamePropertySymbol = ExposeStaticProperty<MappingDiagramNodeTerminal>("PropertyName", obj => obj.PropertyName,
                                                                                                                     (obj, value) => obj.PropertyName = (string)value, PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// PropertySymbol for the Units property.
        /// </summary>
        public static readonly PropertySymbol UnitsPropertySymbol = ExposeStaticProperty<MappingDiagramNodeTerminal>("Units", obj => obj.Units,
                                                                                                                     (obj, value) => obj.Units = (string)value, PropertySerializers.StringSerializer, string.Empty, PropertySymbolAttributes.Serialized);
        #endregion

        #region Member Variables

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "MappingDiagramNodeTerminal";

        /// <summary>
        /// Element StartWiringTag property changed tag added on StartWiring.
        /// </summary>
        internal const string StartWiringTag = "StartWiringTag";

        /// <summary>
        /// Element EndWiringTag property changed tag added on EndWiring.
        /// </summary>
        internal const string EndWiringTag = "EndWiringTag";

        private OwnerComponentCollection _components;
        private string _name = string.Empty;
        private string _propertyName = string.Empty;
        private string _units = string.Empty;

        #endregion

        #region Constructors and Parsers

        /// <summary>
        /// Default Constructor.  Prevents accidental construction outside of create method.
        /// </summary>
        protected MappingDiagramNodeTerminal()
        {
        }

        /// <inheritdoc />
        public override XName XmlElementName
        {
            // This must match the namespace on Create's XmlParserFactoryMethod attribute so that
            // saved elements are parsed back through Create.
            get { return XName.Get(ElementName, "http://www.ni.com/VeriStand"); }
        }

        #endregion

        #region Serialized Properties

        /// <summary>
        /// Gets and sets the Name property.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    // The undo action writes the field directly rather than going through the
                    // setter, so undo and redo never enlist a second item. The inequality check
                    // keeps no-op assignments out of the transaction.
                    TransactionRecruiter.EnlistPropertyItem(this, 
                                                   "Name", 
                                                   _name, 
                                                   value, 
                                                   (v, _) => _name = v, 
                                                   TransactionHints.Semantic);
                    _name = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the PropertyName property.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }

            set
            {
                if (_propertyName != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this,
                                                            "PropertyName",
                                                            _propertyName,
                                                            value,
                                                            (v, _) => _propertyName = v,
                                                            TransactionHints.Semantic);
                    _propertyName = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the Units property.
        /// </summary>
        public string Units
        {
            get
            {
                return _units;
            }

            set
            {
                if (_units != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this,
                                                            "Units",
                                                            _units,
                                                            value,
                                                            (v, _) => _units = v,
                                                            TransactionHints.Semantic);
                    _units = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDiagramNodeTerminal"/> class.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="type">The type.</param>
        /// <param name="identifier">The identifier.</param>
        protected internal MappingDiagramNodeTerminal(Direction direction, NIType type, string identifier) : base(direction, type, identifier)
        {
            // Both assignments go through the transacted setters, so PropertyName and Name each
            // start as the identifier and are enlisted.
            PropertyName = identifier;
            Name = identifier;
        }

        /// <summary>
        /// The element create function.
        /// </summary>
        /// <param name="elementCreateInfo">The element create information.</param>
        /// <returns>MappingDiagramNodeTerminal.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static MappingDiagramNodeTerminal Create(IElementCreateInfo elementCreateInfo)
        {
            // The parameterless constructor leaves Name, PropertyName and Units empty, and
            // Initialize fills the instance from elementCreateInfo.
            var result = new MappingDiagramNodeTerminal();
            result.Initialize(elementCreateInfo);
            return result;
        }

        /// <inheritdoc />
        public override IEnumerable<Element> Components
        {
            // The collection is created on first access and then reused. Every wrapper query below
            // reads through this property.
            get { return _components ?? (_components = new OwnerComponentCollection(this)); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a bundle.
        /// A terminal is a single wire, which can represent multiple channels; each of which has a specified widget.
        /// </summary>
        /// <value><c>true</c> if this instance is a bundle; otherwise, <c>false</c>.</value>
        internal bool IsBundle
        {
            // This counts wrappers, including ones whose BaseNode is null. Two wrappers with one
            // of them empty still make a bundle.
            get { return BaseNodeWrappers.HasMoreThan(1); }
        }

        /// <summary>
        /// Gets a value indicating whether [can have removed content].
        /// </summary>
        /// <value><c>true</c> if [has removed content]; otherwise, <c>false</c>.</value>
        internal bool HasRemovedContent
        {
            get { return BaseNodeWrappers.Any(wrapper => wrapper.BaseNode == null); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a partial bundle.
        /// </summary>
        /// <value><c>true</c> if this instance is a partial bundle; otherwise, <c>false</c>.</value>
        internal bool IsPartialBundle
        {
            // A bundle where at least one wrapper has lost its base node, for example three
            // wrappers with one emptied.
            get { return IsBundle && HasRemovedContent; }
        }

        /// <summary>
        /// Gets the owning node.
        /// </summary>
        public new MappingDiagramNode Node
        {
            get { return (MappingDiagramNode)base.Node; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance uses unique identifier.
        /// </summary>
        protected override bool UsesUniqueIdentifier
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override IEnumerable<Element> ComponentsForGenerate(ElementGenerationOptions options)
        {
            // Only the wrappers are generated as children, and any other components are left out.
            return BaseNodeWrappers;
        }

        /// <inheritdoc />
        public override IEnumerable<KeyValuePair<PropertySymbol, object>> PropertiesForGenerate(ElementGenerationOptions options)
        {
            // DataType is left out of the generated properties. CalculateDataType derives it from
            // the base nodes.
            return base.PropertiesForGenerate(options).Where(pair => (pair.Key != DataTypeProperty));
        }

        internal IEnumerable<BaseNodeWrapper> BaseNodeWrappers
        {
            get { return Components.OfType<BaseNodeWrapper>(); } 
        }

        /// <summary>
        /// Gets the base nodes.
        /// </summary>
        /// <value>The base nodes.</value>
        internal IEnumerable<BaseNode> BaseNodes
        {
            // Empty wrappers are skipped here, so this count can be lower than BaseNodeWrappers.
            // For example, three wrappers with one empty give two base nodes.
            get { return BaseNodeWrappers.Select(wrapper => wrapper.BaseNode).Where(bn => bn != null); }
        }

        /// <summary>
        /// Adds a single base node to the base nodes in this terminal.
        /// </summary>
        /// <param name="node">The base node.</param>
        internal void AddBaseNode(BaseNode node)
        {
            Verifier.VerifyArgumentIsNotNull(node, "node");
            // An existing wrapper registered for this node and terminal is reused. It is only
            // added if it is not already owned here, so adding the same node twice does not create
            // a second component.
            var wrapper = BaseNodeToContentTable.GetContent(node, this) as BaseNodeWrapper;
            if (wrapper == null)
            {
                wrapper = BaseNodeWrapper.Create(ElementCreateInfo.ForNew);
            }
            wrapper.BaseNode = node;
            if (wrapper.Owner != this)
            {
                AddComponent(wrapper);
            }
        }

        /// <summary>
        /// Adds set of base nodes to the base nodes in this terminal.
        /// </summary>
        /// <param name="nodes">The nodes to be added.</param>
        internal void AddBaseNodes(IEnumerable<BaseNode> nodes)
        {
            // The input is snapshotted before any component is added.
            nodes.ToSafeEnumerable().ToList().ForEach(AddBaseNode);
        }
         
        /// <summary>
        /// Called when [deleting].
        /// </summary>
        protected override void OnDeleting()
        {
            // Table entries are dropped before the base deletion runs, and empty wrappers have no
            // entry to drop.
            foreach (var wrapper in BaseNodeWrappers)
            {
                if (wrapper.BaseNode != null)
                {
                    BaseNodeToContentTable.RemoveFromTable(wrapper.BaseNode, wrapper);
                } 
            }

            base.OnDeleting();
        }

        /// <summary>
        /// Removes the base node and extract the associated wire.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        internal void RemoveBaseNodeAndCleanup(BaseNode baseNode)
        {
            // The order matters here. The wrapper is removed first, then downstream mapping nodes
            // are notified, and only then is the terminal collapsed or renamed.
            RemoveBaseNode(baseNode);
            var mappingNodes = ConnectedWire?.ConnectedWireables.OfType<MappingDiagramNode>() ?? Enumerable.Empty<MappingDiagramNode>();
            foreach (var mappingNode in mappingNodes)
            {
                mappingNode.PreviewRemoveBaseNode(baseNode);
            }

            // This counts wrappers, so a remaining empty wrapper keeps the terminal and its wire
            // alive.
            if (BaseNodeWrappers.HasExactly(0))
            {
                RemoveConnectedWireBranch();
                Node.RemoveTerminal(this);
            }
            else if (HasSingleChannel)
            {
                // When exactly one live channel remains, the name reverts to the single-channel
                // default instead of the bundle name.
                SetNameToDefault();
            }
        }

        /// <summary>
        /// Removes the specify data item from this.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>True, if able to remove.</returns>
        internal bool RemoveBaseNode(BaseNode node)
        {
            Verifier.VerifyArgumentIsNotNull(node, nameof(node));
            var wrapper = BaseNodeWrappers.FirstOrDefault(bnw => bnw.BaseNode == node);

            return RemoveComponent(wrapper);
        }

        /// <summary>
        /// Remove the specified set of Base nodes from this.
        /// </summary>
        internal void RemoveBaseNodes(IEnumerable<BaseNode> baseNodes)
        {
            // ToDictionary throws on duplicate keys, so each base node may appear in at most one
            // wrapper of this terminal. Nodes that are null or not held here are skipped.
            var baseNodeWrapperLookup = BaseNodeWrappers.Where(w => w.BaseNode != null).ToDictionary(x => x.BaseNode);

            foreach (var node in baseNodes.ToList())
            {
                if (node != null && baseNodeWrapperLookup.ContainsKey(node))
                {
                    // The node's data source is cleared for this terminal before its wrapper is
                    // removed.
                    node.SetDataSource(null, this);
                    RemoveComponent(baseNodeWrapperLookup[node]);
                }
            }
        }

        /// <summary>
        /// Removes all base nodes and wrapper.
        /// </summary>
        internal void RemoveBaseNodes()
        {
            // The snapshot is required because RemoveComponent changes Components while the loop
            // runs.
            foreach (var wrapper in BaseNodeWrappers.ToList())
            {
                RemoveComponent(wrapper);
            }
        }

        /// <summary>
        /// Removes wrappers that have no <see cref="BaseNode"/> from the terminal bundle.
        /// </summary>
        internal void RemoveEmptyWrappers()
        {
            // A snapshot is taken for the same reason as in RemoveBaseNodes.
            foreach (var wrapper in BaseNodeWrappers.ToList())
            {
                if (wrapper.BaseNode == null)
                {
                    RemoveComponent(wrapper);
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can expand or collapse this terminal.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can expand terminal; otherwise, <c>false</c>.
        /// </value>
        public bool CanExpandTerminal
        {
            get
            {
                // This is false when the terminal is not on a node.
                return Node?.CanExpandTerminal(this) ?? false;
            }
        }

        /// <summary>
        /// Expands the terminal.
        /// </summary>
        /// <returns>True, if able to expand the terminal.</returns>
        public bool ExpandTerminal()
        {
            return Node.ExpandTerminal(this);
        }

        /// <summary>
        /// Gets whether this terminal is a candidate for removed content.
        /// </summary>
        internal bool IsRemovedContent
        {
            get
            {
                // It holds when no wrapper has a live base node (including when there are no
                // wrappers at all) and the owning node allows removed content for this terminal.
                return (!BaseNodes.Any()) && (Node?.CanRemoveContentForTerminal(this) ?? false);
            }
        }

        /// <summary>
        /// Gets whether this terminal has removed content on a valid node.
        /// </summary>
        internal bool IsRemovedContentOnValidNode
        {
            get
            {
                return IsRemovedContent && Node.IsConnectedToSystemDefinition;
            }
        }

        /// <summary>
        /// Finds the upstream <see cref="MappingDiagramNodeTerminal"/> for the given terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        /// <returns>All direct upstream <see cref="MappingDiagramNodeTerminal"/>.
        /// There may not be any, or there may be more than one if the given terminal is part of a bundle.</returns>
        public static IEnumerable<MappingDiagramNodeTerminal> GetSourceMappingDiagramNodeTerminals(WireableTerminal terminal)
        {
            // This yields an empty sequence when the terminal has no wire.
            return terminal.ConnectedWire?.InputTerminals.Select(t => t.ConnectedWireableTerminal).OfType<MappingDiagramNodeTerminal>() ??
                   Enumerable.Empty<MappingDiagramNodeTerminal>();
        }

        /// <summary>
        /// Extracts the base node wrapper, creating a place for it on the node -- and if that base node is part of a bundle,
        /// extracting the rest of bundle as well -- then it rewires nodes as appropriate to hook the base node(s) up to the
        /// source.
        /// </summary>
        /// <param name="baseNodeWrapperToExtract">The base node wrapper to extract.</param>
        /// <returns>The wires that were created to make the connection between the source and new terminals</returns>
        public IEnumerable<Wire> ExtractBaseNodeAndRewire(BaseNodeWrapper baseNodeWrapperToExtract)
        {
            // Wrappers owned by another terminal are ignored and no wires are created.
            if (baseNodeWrapperToExtract.Owner != this)
            {
                return Enumerable.Empty<Wire>();
            }

            // The set to extract is the wrapper itself, its own data source, and every wrapper on
            // the terminals across the wire that is fed by either of those two. Matching is by
            // reference.
            var baseNodeWrapperToExtractSource = baseNodeWrapperToExtract.DataSource;
            var sourceTerminals = ConnectedWire?.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().ToList() ??
                                  new List<MappingDiagramNodeTerminal>();
            // A set, because the same wire can come back from more than one refresh.
            var createdWires = new HashSet<Wire>();
            var wrappers = new List<BaseNodeWrapper> { baseNodeWrapperToExtract };

            if (baseNodeWrapperToExtractSource != null)
            {
                wrappers.Add(baseNodeWrapperToExtractSource);
            }

            wrappers.AddRange(sourceTerminals.SelectMany(terminal => terminal.BaseNodeWrappers)
                                             .Where(
                                                 wrapper =>
                                                     ReferenceEquals(wrapper.DataSource, baseNodeWrapperToExtract) ||
                                                     (baseNodeWrapperToExtractSource != null && ReferenceEquals(wrapper.DataSource, baseNodeWrapperToExtractSource))));

            // Only wrappers sitting in a bundle are split out onto a new terminal. The new
            // terminal is queued with the source terminals so it is rewired below.
            foreach (var wrapper in wrappers)
            {
                var terminalToExtractFrom = (MappingDiagramNodeTerminal)wrapper.Owner;
                if (terminalToExtractFrom.IsBundle)
                {
                    sourceTerminals.Add(terminalToExtractFrom.Node.ExtractBaseNode(terminalToExtractFrom, wrapper));
                }
            }

            // The existing wire is deleted before any reconnection, so
            // RefreshConnectionsForInputTerminal builds fresh wires for every queued terminal.
            base.ConnectedWire?.Delete();
            foreach (var terminal in sourceTerminals)
            {
                createdWires.AddRange(terminal.Node.RefreshConnectionsForInputTerminal(terminal));
                terminal.SetNameToDefault();
            }

            return createdWires;
        }

        /// <summary>
        /// Initializes this instance's children, this instance's direction, and sets the terminal's name, description, and data type.
        /// </summary>
        /// <param name="channels">The channels.</param>
        /// <param name="direction">The direction.</param>
        internal void Initialize(IEnumerable<BaseNode> channels, Direction direction)
        {
            // The name is computed from the new children before Direction is set, and a transacted
            // Direction change reapplies the layout in OnPropertyTransacted.
            AddBaseNodes(channels);
            SetNameToDefault();
            Direction = direction;
        }

        /// <summary>
        /// Initializes this instance's children, this instance's direction, and sets the terminal's name, description, and data type.
        /// </summary>
        /// <param name="channelWrappers">The channel wrappers.</param>
        /// <param name="direction">The direction.</param>
        internal void Initialize(IEnumerable<BaseNodeWrapper> channelWrappers, Direction direction)
        {
            foreach (var wrapper in channelWrappers)
            {
                // Wrappers already owned here are skipped so they are not added twice.
                if (wrapper.Owner != this)
                { 
                    AddComponent(wrapper);
                }
            }

            SetNameToDefault();
            Direction = direction;
        }

        /// <summary>
        /// Gets whether this terminal has one node with a single channel in it.
        /// </summary>
        internal bool HasSingleChannel
        {
            // Both counts must be one, which rules out a single wrapper whose base node is gone.
            get { return BaseNodes.HasExactly(1) && BaseNodeWrappers.HasExactly(1); }
        }

        /// <summary>
        /// Sets this terminal to have the default name.
        /// </summary>
        internal void SetNameToDefault()
        {
            var name = string.Empty;

            // The sole wrapper counts here even if it is empty, in which case the node's
            // namespaced name or the Channel string is used.
            var waitingChannel = BaseNodeWrappers.HasExactly(1) ? BaseNodeWrappers.First() : null;

            if (BaseNodeWrappers.Any())
            {
                if (waitingChannel != null)
                {
                    name = Node.GetNamespacedName(this);
                    name = !string.IsNullOrEmpty(name) ? name : LocalizedStrings.Channel;
                }
                else
                {
                    // With no live base node, the parent is null, the name is null, and the wire
                    // lookup below takes over.
                    var baseNode = BaseNodes.FirstOrDefault();
                    var sourceRoot = baseNode?.GetParent();
                    if (sourceRoot == null)
                    {
                        name = baseNode?.Name;
                    }
                    else if (BaseNodes.All(c => c.GetParent() == sourceRoot))
                    {
                        name = sourceRoot.CreateNamespacedName(Node.BaseNode);
                    }

                    // If we couldn't find a name earlier, try getting the name from the connected output node, if applicable
                    if (string.IsNullOrEmpty(name))
                    {
                        // When the wire's source is this terminal itself, or there is no source,
                        // the single output terminal of the wire is used if there is exactly one.
                        Terminal otherEndOfWire = ConnectedWire?.SourceTerminal?.ConnectedWireableTerminal;
                        if (otherEndOfWire == this || otherEndOfWire == null)
                        {
                            if (ConnectedWire != null && ConnectedWire.OutputTerminals.TryGetSingleElement(out var otherEndOfWireTerminal))
                            {
                                otherEndOfWire = otherEndOfWireTerminal.ConnectedTerminal;
                            }
                        }

                        if (otherEndOfWire != null && !ReferenceEquals(otherEndOfWire, this))
                        {
                            name = ((MappingDiagramNode)otherEndOfWire.Owner)?.Name;
                        }
                    }

                    // The Bundle string is the last fallback for two or more wrappers.
                    name = !string.IsNullOrEmpty(name) ? name : LocalizedStrings.Bundle;
                }
            }

            // With no wrappers the name stays empty and the current Name is kept.
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
        }

        /// <summary>
        /// Updates the data type.
        /// </summary>
        internal void UpdateDataType()
        {
            // Without live base nodes the current DataType is kept.
            if (BaseNodes.Any())
            {
                DataType = CalculateDataType();
            }
        }

        /// <summary>
        /// Calculates the data type.
        /// </summary>
        /// <returns></returns>
        internal NIType CalculateDataType()
        {
            VeriStandEventSource.Log.CalculateTerminalDataType();

            // A terminal whose content was removed keeps its last type instead of being recomputed
            // to an empty one.
            if (IsRemovedContent)
            {
                return DataType;
            }
            if (HasSingleChannel)
            {
                return VeriStandHelper.GetDataType(BaseNodes.First());
            }

            // Each live base node becomes one field, in wrapper order, named after the node. Nodes
            // A and B give a cluster named Cable with fields A and B. Zero live nodes outside
            // removed content give an empty Cable cluster.
            var bundle = NITypes.Factory.DefineCluster();
            bundle.Name = @"Cable";

            foreach (var data in BaseNodes)
            {
                bundle.DefineField(VeriStandHelper.GetDataType(data), data.Name);
            }

            return bundle.CreateType();
        }

        /// <summary>
        /// Ends the wiring.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="userHint">The user hint.</param>
        /// <returns>WiringResult.</returns>
        public override WiringResult EndWiring(WiringContext context, WireRouteHint userHint)
        {
            // This tag marks the end of wiring in the transaction, paired with StartWiringTag in
            // CreateWiringContext.
            TransactionRecruiter.EnlistPropertyChanged(this, EndWiringTag);

            var sourceTerminal = context.StartTerminal;

            // The start terminal is resolved before this one. Both use this terminal's own check,
            // and an undecided direction becomes Output if a source will exist, otherwise Input.
            if (sourceTerminal != null && 
               (sourceTerminal.Direction == Direction.None))
            {
                sourceTerminal.Direction = SourceWillExistAfterCompletedWiring(context) ? Direction.Output : Direction.Input;
            }

            if (Direction == Direction.None)
            {
                Direction = SourceWillExistAfterCompletedWiring(context) ? Direction.Output : Direction.Input;
            }

            return base.EndWiring(context, userHint);
        }

        /// <summary>
        /// Determines if a source exists by the time the wiring of the terminal completes.
        /// </summary>
        /// <param name="context">Represents the wiring state at the time when a wire was drawn and completed successfully.</param>
        /// <returns></returns>
        private bool SourceWillExistAfterCompletedWiring(WiringContext context)
        {
            // When neither the wire being drawn nor the existing wire has a source, this is true
            // only if this terminal is already an Input. From None it yields Input.
            if (context.CurrentWire?.SourceTerminal == null && ConnectedWire?.SourceTerminal == null)
            {
                return Direction == Direction.Input;
            }

            return true;
        }

        /// <summary>
        /// Switches the side that this terminal is wired on.
        /// </summary>
        /// <exception cref="InvalidOperationException">Can't switch terminal side when not part of a node.</exception>
        public void SwitchTerminalSide()
        {
            if (Node == null)
            {
                throw new InvalidOperationException("Can't switch terminal side when not part of a node.");
            }

            // Only a hotspot at X 0 moves to the right edge. Any other X moves to 0.
            var sideX = Hotspot.X == 0 ? Node.Width : 0;

            SetHotspotX(sideX);
            // With the strategy Undefined, AdhereToLayoutStrategy leaves the hotspot alone, so the
            // manual switch is not undone.
            Node.TerminalLayoutStrategy = TerminalLayoutStrategy.Undefined;
            this.CleanUpConnectedWire();
        }

        /// <summary>
        /// Called when a transacted property has been modified.
        /// </summary>
        /// <param name="item">The property item transacted.</param>
        protected override void OnPropertyTransacted(TransactionItem item)
        {
            base.OnPropertyTransacted(item);

            // This runs before the target-definition filter, so direction changes always re-place
            // the terminal.
            if (item.PropertyName == "Direction")
            {
                AdhereToLayoutStrategy();
            }

            // Ignore when there is no node or it is not the target definition.
            if (Node == null || !TargetDefinitionBatchRule.ShouldApplyChangesToSystemDefinition(item))
            {
                return;
            }

            // A change of ConnectedTerminal that leaves no wire is treated as a disconnect.
            if (item.PropertyName == "ConnectedTerminal" && ConnectedWire == null)
            {
                HandleDisconnect();
            }
        }

        internal void HandleDisconnect()
        {
            // The node gets the first chance to handle the disconnect. Otherwise, if the terminal
            // is rooted, every live base node loses this terminal as its data source.
            var canHandleDisconnect = Node?.OnTerminalDisconnected(this) ?? false;

            if (!canHandleDisconnect && Rooted)
            {
                BaseNodes.ForEach(c => c.SetDataSource(null, this));
            }
        }

        /// <summary>
        /// Adheres to the layout strategy set on the parent node, if applicable.
        /// </summary>
        internal void AdhereToLayoutStrategy()
        {
            // With an Undefined strategy the hotspot is left where the user put it. The wire is
            // cleaned only when the hotspot actually moved.
            if ((Node?.TerminalLayoutStrategy != TerminalLayoutStrategy.Undefined) && UpdateHotspotXFromTerminalSide())
            {
                this.CleanUpConnectedWire();
            }
        }

        /// <summary>
        /// Sets the terminal's X hotspot based on its desired side.  Won't touch the hotspot if the node has a custom layout staregy set
        /// </summary>
        internal bool UpdateHotspotXFromTerminalSide()
        {
            var previousHotspotX = Hotspot.X;

            if (Node != null)
            {
                var side = GetTerminalSideFromStrategy();

                switch (side)
                {
                    case NationalInstruments.CommonModel.TerminalSide.Left:
                    case NationalInstruments.CommonModel.TerminalSide.Right:
                        break;

                    default:
                        // A null preferred side, or any side other than left or right, is
                        // rejected.
                        throw new InvalidOperationException("Side must be left or right.");
                }

                SetHotspotX(side == NationalInstruments.CommonModel.TerminalSide.Left ? 0 : Node.Width);
            }

            // This tells the caller whether the wire needs cleanup.
            return (Hotspot.X != previousHotspotX);
        }

        private NationalInstruments.CommonModel.TerminalSide? GetTerminalSideFromStrategy()
        {
            var terminalOrder = Node?.TerminalLayoutStrategy;
            switch (terminalOrder)
            {
                case TerminalLayoutStrategy.InputsAndOutputsOnLeft:
                    return NationalInstruments.CommonModel.TerminalSide.Left;

                case TerminalLayoutStrategy.InputsAndOutputsOnRight:
                    return NationalInstruments.CommonModel.TerminalSide.Right;

                case TerminalLayoutStrategy.InputsOnLeftOutputsOnRight:
                    return (this.IsOutput() ? NationalInstruments.CommonModel.TerminalSide.Right : NationalInstruments.CommonModel.TerminalSide.Left);

                case TerminalLayoutStrategy.InputsOnRightOutputsOnLeft:
                    return (this.IsOutput() ? NationalInstruments.CommonModel.TerminalSide.Left : NationalInstruments.CommonModel.TerminalSide.Right);
            }

            // Strategies other than the four fixed ones defer to the node's preferred side.
            return Node?.GetPreferredTerminalSide(this);
        }

        /// <summary>
        /// If this terminal has a wire connected, delete the connected terminal as well as the entire wire branch between the two also.
        /// </summary>
        /// <returns>Returns the segment of deleted wire (if any).</returns>
        internal IEnumerable<Wire> RemoveConnectedWireBranch()
        {
            var wireToDelete = ConnectedWire;
            if (wireToDelete == null)
            {
                return Enumerable.Empty<Wire>();
            }
            else
            {
                var wireJoint = ConnectedWireTerminal.Joint;
                // A wire with two or fewer terminals is deleted whole.
                if (wireToDelete.WireTerminals.HasFewerThanOrExactly(2))
                {
                    wireToDelete.DeleteWire();
                    return Enumerable.Empty<Wire>();
                }
                else if (wireJoint.Purpose == WireJointPurpose.TerminalToWire)
                {
                    wireToDelete.RemoveWireTerminal(ConnectedWireTerminal);
                    return Enumerable.Empty<Wire>();
                }
                else
                {
                    // Otherwise only the branch from the joint to its first adjacent item is cut,
                    // and the cut is registered as a replacement on the wire.
                    var replaceMultipleTag = ReplaceMultipleTag.FindOrCreate(wireToDelete);
                    var deletedSegment = wireToDelete.DeleteBranchWithSegment(new WireSegment(wireJoint, wireJoint.AdjacentJointItem0));
                    replaceMultipleTag.RegisterReplacement(wireToDelete, deletedSegment);
                    return deletedSegment;
                }
            }
        }

        /// <summary>
        /// This is a workaround for the case when a base node has been removed from a loaded document, and thus dirtying
        /// all of the related elements in the document. During save, those dirtied elements will be serialized, and 
        /// when we save, we will try to replace the base node object with a string identifier, thus causing a reparse
        /// error when the document is loaded back in.
        /// </summary>
        protected internal virtual void RemoveDisconnectedBaseNodes()
        {
            // Wrappers stay in place but are emptied, so the terminal reports removed content
            // instead of losing the slot.
            foreach (var wrapper in BaseNodeWrappers)
            {
                // This check might not be necessary, but can't hurt.
                var channel = wrapper.BaseNode;
                if (channel != null && channel.GetDocumentRoot() == null)
                {
                    wrapper.BaseNode = null;
                    this.ClearNewContentUserSetting();
                    this.ConnectedWire?.ClearNewContentUserSetting();
                }
            }
        }

        /// <summary>
        /// Gets the handled error codes.
        /// </summary>
        /// <value>The handled error codes.</value>
        public IEnumerable<int> HandledErrorCodes
        {
            get { return Node.HandledErrorCodes; }
        }

        /// <summary>
        /// Creates the wiring context.
        /// </summary>
        /// <param name="wiringBehavior">The wiring behavior.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="danglingEndHandling">The dangling end handling.</param>
        /// <returns>WiringContext.</returns>
        public override WiringContext CreateWiringContext(IWiringBehavior wiringBehavior, WiringScope scope, WireDanglingEndHandling danglingEndHandling)
        {
            TransactionRecruiter.EnlistPropertyChanged(this, StartWiringTag);

            return base.CreateWiringContext(wiringBehavior, scope, danglingEndHandling);
        }

        /// <summary>
        /// Gets the matched terminal.
        /// </summary>
        /// <value>The matched terminal.</value>
        public override NodeTerminal MatchedTerminal
        {
            // A matched terminal is exposed only on CalculatedChannel nodes.
            get { return Node is CalculatedChannel ? base.MatchedTerminal : null; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                // Only a terminal with exactly one live base node shows a description. Bundles and
                // empty terminals show none.
                if (BaseNodes.HasExactly(1))
                {
                    return BaseNodes.First().Description;
                }
                return string.Empty;
            }
        }
    }
}
