using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.XMLReader;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// The common base class for mapping diagram nodes that are not mapping nodes.
    /// </summary>
    public abstract class MappingDiagramNode : VerticalGrowNode, ISystemDefinitionErrorHandler
    {
        /// <summary>
        /// Default cap for ShowTerminals, so a node with many channels does not add them all at
        /// once.
        /// </summary>
        internal const int MaximumTerminalAutoShowCount = 200;

        private BaseNode _node;
        private TerminalLayoutStrategy _terminalLayoutStrategy;
        /// <summary>
        /// Strings start empty rather than null, so the setters' comparisons and the callers'
        /// empty-string checks behave from the start.
        /// </summary>
        private string _name = string.Empty;
        private string _description = string.Empty;
        private string _typeGuid = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDiagramNode" /> class.
        /// </summary>
        protected MappingDiagramNode()
        {
        }

        /// <summary>
        /// Gets the property symbol for the <see cref="Name" /> property.
        /// </summary>
        public static readonly PropertySymbol NamePropertySymbol = ExposeStaticProperty<MappingDiagramNode>(
            "Name",
            obj => obj.Name,
            (obj, value) => obj.Name = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty,
            (PropertySymbolAttributes)8);

        /// <summary>
        /// Gets the property symbol for the <see cref="Description" /> property.
        /// </summary>
        public static readonly PropertySymbol DescriptionPropertySymbol = ExposeStaticProperty<MappingDiagramNode>(
            "Description",
            obj => obj.Description,
            (obj, value) => obj.Description = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty,
            (PropertySymbolAttributes)8);

        /// <summary>
        /// Gets the property symbol for the <see cref="TypeGuid" /> property.
        /// </summary>
        public static readonly PropertySymbol TypeGuidPropertySymbol = ExposeStaticProperty<MappingDiagramNode>(
            "TypeGuid",
            obj => obj.TypeGuid,
            (obj, value) => obj.TypeGuid = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// Gets the property symbol for the <see cref="VerticalChunkCount" /> property.
        /// </summary>
        public static readonly PropertySymbol VerticalChunkCountSymbol = ExposeStaticProperty<MappingDiagramNode>(
            "VerticalChunkCount",
            obj => obj.VerticalChunkCount,
            (obj, value) => obj.VerticalChunkCount = (int)value,
            PropertySerializers.IntegerSerializer,
            0);

        /// <summary>
        /// Gets the property symbol for the <see cref="TerminalLayoutStrategy" /> property.
        /// </summary>
        public static readonly PropertySymbol TerminalLayoutStrategySymbol = ExposeStaticProperty<MappingDiagramNode>(
            "TerminalLayoutStrategy",
            obj => obj.TerminalLayoutStrategy,
            (obj, value) => obj.TerminalLayoutStrategy = (TerminalLayoutStrategy)value,
            PropertySerializers.CreateEnumSerializer<TerminalLayoutStrategy>(),
            TerminalLayoutStrategy.Undefined);

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // The string comparison is by value. An unchanged name records no transaction
                // item.
                if (_name != value)
                {
                    // The undo and redo callback writes only the field. It does not go back
                    // through this setter.
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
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
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
                        "Description",
                        _description,
                        value,
                        (v, _) => _description = v,
                        TransactionHints.Semantic);

                    _description = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type definition GUID.
        /// <remarks> Not to be confused with TableRow.TypeGuid. </remarks>
        /// </summary>
        public string TypeGuid
        {
            get
            {
                return _typeGuid;
            }

            set
            {
                if (_typeGuid != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
                        "TypeGuid",
                        _typeGuid,
                        value,
                        (v, _) => _typeGuid = v,
                        TransactionHints.Semantic);

                    _typeGuid = value;
                }
            }
        }

        /// <inheritdoc />
        protected override void Initialize(IElementCreateInfo info)
        {
            // When parsing, the template, height and base node come from the stored state. Only
            // new elements get the defaults below.
            if (!info.ForParse)
            {
                Template = ViewElementTemplate.ListView;
                // This is the height of an empty list view, header plus footer with no terminal
                // rows.
                Height = ListViewHeaderHeight + ListViewFooterHeight;

                // This may be null if the creation info offers no base node, which leaves the node
                // disconnected. The setter also puts a BaseNodeWrapper at component index 0.
                BaseNode = info.QueryService<BaseNode>().FirstOrDefault();
            }

            // The base initialization runs after the template and base node are set, so it sees
            // them.
            base.Initialize(info);
        }

        /// <inheritdoc />
        public override void EnsureView(EnsureViewHints hints)
        {
            // The full view pass is skipped when the terminals are already stacked evenly. Slot n
            // is expected at TopMargin + hotspot offset + n * 15; with the header at 40, rows sit
            // 40, 55 and 70 plus the offset.
            bool viewEnsureNeeded = false;
            try
            {
                var listViewTerminalCollection = ListViewTerminalCollection.Create(this);
                float expectedYHotspot = TopMargin + TerminalHotspotVerticalOffset;
                foreach (var terminalSlot in listViewTerminalCollection.Slots)
                {
                    // This is an exact float comparison. Any drift at all triggers the full pass.
                    if (terminalSlot.ListViewYHotspot != expectedYHotspot)
                    {
                        viewEnsureNeeded = true;
                        break;
                    }

                    expectedYHotspot += TerminalHeight;
                }
            }
            catch (InvalidOperationException)
            {
                // We throw InvalidOperationException when trying to keep an element at the same visible position.
                // ListViewTerminalCollection.InsertIntoListView triggers some of these, we don't know a better way
                // to predict if we will have to do it.
                viewEnsureNeeded = true;
            }

            if (viewEnsureNeeded)
            {
                base.EnsureView(hints);
            }
            else
            {
                // Only the outputs are rearranged when the vertical layout is already consistent.
                ArrangeListViewOutputs();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports delete and rewire.
        /// </summary>
        /// <value><c>true</c> if this instance supports delete and rewire; otherwise, <c>false</c>.</value>
        public override bool SupportsDeleteAndRewire
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override IEnumerable<Element> ComponentsForGenerate(ElementGenerationOptions options)
        {
            // The returned components include the BaseNodeWrapper kept at index 0.
            return Components;
        }

        public override float ListViewHeaderHeight => 40f;

        /// <summary>
        /// Gets the preferred side for the given terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        protected internal virtual TerminalSide GetPreferredTerminalSide(MappingDiagramNodeTerminal terminal)
        {
            return TerminalSide.Left;
        }

        /// <summary>
        /// Gets the MappingTerminals for this node.
        /// </summary>
        /// <value>
        /// The mapping terminals.
        /// </value>
        public IEnumerable<MappingDiagramNodeTerminal> MappingTerminals
        {
            get { return Terminals.OfType<MappingDiagramNodeTerminal>(); }
        }

        /// <summary>
        /// Tells whether the terminal can be renamed.
        /// </summary>
        public virtual bool CanRenameTerminal(MappingDiagramNodeTerminal nodeTerminal)
        {
            // Bundle terminals can always be renamed. Non-bundle channel terminals cannot be renamed at first, so we return the opposite.
            return nodeTerminal.IsBundle;
        }

        /// <summary>
        /// Rename a terminal.
        /// </summary>
        /// <param name="nodeTerminal">The terminal that we want to rename.</param>
        /// <param name="newName">The new name.</param>
        public virtual bool RenameTerminal(MappingDiagramNodeTerminal nodeTerminal, string newName)
        {
            bool successful = false;
            // A terminal with no base node is renamed like a bundle, directly by its own name.
            var baseNode = nodeTerminal.BaseNodes.FirstOrDefault();
            // We should change the terminal name only, if it's a bundle, as non-bundle terminal names are automatically assigned from the connected channel's name
            if (nodeTerminal.IsBundle || baseNode == null)
            {
                // An empty or null name is rejected and the method returns false.
                if (!string.IsNullOrEmpty(newName))
                {
                    nodeTerminal.Name = newName;
                    successful = true;
                }
            }
            else
            {
                // The underlying base node is renamed. newName is passed by ref and may come back
                // changed.
                if (nodeTerminal.EnlistRenameBaseNode(baseNode, ref newName))
                {
                    // Restore documentation to default for all referencing terminals.
                    nodeTerminal.SetNameToDefault();
                    successful = true;
                }
            }

            return successful;
        }

        /// <summary>
        /// Gets or sets the layout strategy for terminals.
        /// </summary>
        public TerminalLayoutStrategy TerminalLayoutStrategy
        {
            get
            {
                return _terminalLayoutStrategy;
            }

            set
            {
                // When the layout cannot change, the assignment is ignored without a transaction.
                if (!CanChangeTerminalLayout)
                {
                    return;
                }

                var oldValue = _terminalLayoutStrategy;
                if (oldValue != value)
                {
                    // The Visual hint marks a layout-only change, not a model change.
                    TransactionRecruiter.EnlistPropertyItem(
                        this,
                        "TerminalLayoutStrategy",
                        oldValue,
                        value,
                        (v, _) => _terminalLayoutStrategy = v,
                        TransactionHints.Visual);

                    _terminalLayoutStrategy = value;

                    // This runs after the field is updated, so every mapping terminal re-lays
                    // itself against the new strategy.
                    RefreshTerminalLayoutStrategy();
                }
            }
        }

        private void RefreshTerminalLayoutStrategy()
        {
            foreach (var terminal in MappingTerminals)
            {
                terminal.AdhereToLayoutStrategy();
            }
        }

        /// <summary>
        /// Gets the VeriStandHelper instance.
        /// </summary>
        public VeriStandHelper VeriStandHelper
        {
            // This is null when the node has no host.
            get { return Host?.GetSharedExportedValue<VeriStandHelper>(); }
        }

        /// <summary>
        /// Gets a value describing whether the mapping diagram node can be auto mapped.
        /// </summary>
        public virtual bool CanAutoMap
        {
            get { return IsConnectedToSystemDefinition; }
        }

        /// <inheritdoc/>
        public override bool CanHideTerminals => false;

        /// <summary>
        /// Gets a value indicating whether the node can change layout of terminals (top, bottom, left, right)
        /// </summary>
        public virtual bool CanChangeTerminalLayout => true;

        /// <summary>
        /// Gets a value indicating whether the mapping diagram terminals can get hidden.
        /// </summary>
        public virtual bool CanHideMappingTerminals
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the entry in the system's hierarchy.
        /// </summary>
        internal BaseNode BaseNode
        {
            get { return _node; }
            set
            {
                // The _node field is set directly, without a transaction item.
                _node = value;

                // Invariant: component 0 holds the wrapper for this node's base node. If the first
                // component is anything else, a new wrapper is inserted ahead of it.
                var wrapper = Components.FirstOrDefault() as BaseNodeWrapper;
                if (wrapper == null)
                {
                    wrapper = BaseNodeWrapper.Create(ElementCreateInfo.ForNew);
                    InsertComponent(0, wrapper);
                }
                // A null value is also forwarded, so the wrapper exists even when disconnected.
                wrapper.BaseNode = value;
            }
        }

        /// <summary>
        /// Gets the value describing whether the mapping diagram is connected to system definition.
        /// </summary>
        public virtual bool IsConnectedToSystemDefinition
        {
            get { return BaseNode != null; }
        }

        /// <summary>
        /// Creates the target node that this node represents in the system.
        /// </summary>
        /// <param name="name">The name being give to the node.</param>
        /// <param name="parent">The new node's intended parent.</param>
        protected internal BaseNode CreateBaseNode(string name, BaseNode parent, bool isCopyPaste)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty name falls back to the label text, which is null when there is no
                // label.
                name = Label?.Text;
            }

            var node = OnCreateBaseNode(name, parent, isCopyPaste);
            // Only the first node created is adopted. It is stored in the field, bypassing the
            // BaseNode setter and its wrapper insertion. Later calls return their node without
            // replacing it.
            if (_node == null)
            {
                _node = node;
            }

            return node;
        }

        /// <summary>
        /// Gets the target that this node represents in the system.
        /// </summary>
        protected internal Target Target => ((TargetDefinition)Definition)?.Target;

        /// <summary>
        /// Gets the node path with namespace for a terminal.
        /// </summary>
        protected internal virtual string GetNamespacedName(MappingDiagramNodeTerminal mappingDiagramNodeTerminal)
        {
            // Only a terminal with exactly one wrapper gets a path-based name. Bundles and
            // terminals without wrappers fall back to the terminal's own name.
            var wrapper = mappingDiagramNodeTerminal.BaseNodeWrappers.HasExactly(1) ? mappingDiagramNodeTerminal.BaseNodeWrappers.First() : null;
            var name = (wrapper?.NodePath).CreateNamespacedName(BaseNode?.NodePath);

            if (string.IsNullOrEmpty(name))
            {
                name = mappingDiagramNodeTerminal.Name;
            }

            return name;
        }

        /// <summary>
        /// Creates the target node that this node represents in the system.
        /// </summary>
        /// <param name="name">The name being give to the node.</param>
        /// <param name="parent">The new node's intended parent.</param>
        protected virtual BaseNode OnCreateBaseNode(string name, BaseNode parent, bool isCopyPaste)
        {
            // Returning null leaves CreateBaseNode's field unset, so the node stays disconnected.
            return null;
        }

        internal bool RemoveTerminal(MappingDiagramNodeTerminal sourceTerminal)
        {
            // Wired terminals and terminals owned by another node are refused, and nothing is
            // changed.
            if (sourceTerminal.ConnectedWire != null || sourceTerminal.Owner != this)
            {
                return false;
            }

            // The steps run in order: base nodes, list view entry, wireable terminal, then the
            // chunk count.
            sourceTerminal.RemoveBaseNodes();

            var listViewCollection = ListViewTerminalCollection.Create(this);
            listViewCollection.RemoveFromListView(ListViewTerminal.Create(listViewCollection, sourceTerminal));
            RemoveWireableTerminal(sourceTerminal);

            // There is one terminal per vertical chunk, so this mirrors the increment in
            // AddTerminalToListView.
            VerticalChunkCount--;

            return true;
        }

        internal virtual void PreviewRemoveBaseNode(BaseNode node)
        {
            foreach (var terminal in MappingTerminals)
            {
                // The list is snapshotted because RemoveBaseNodes changes terminal.BaseNodes
                // during the loop.
                foreach (var data in terminal.BaseNodes.Where(bn => bn.GetDataSource() == node).ToList())
                {
                    // Every entry sourced from the removed node loses its source. A non-bundle
                    // terminal keeps its base node with the source cleared.
                    data.SetDataSource(null, this);

                    if (terminal.IsBundle)
                    {
                        // A bundle drops the entry. Once only one channel remains, its name resets
                        // to the default, which follows that channel.
                        terminal.RemoveBaseNodes(data.ToEnumerable());
                        if (terminal.HasSingleChannel)
                        {
                            terminal.SetNameToDefault();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a mapping terminal.
        /// </summary>
        internal MappingDiagramNodeTerminal AddMappingTerminal(
            BaseNode channel,
            Direction direction)
        {
            return AddMappingTerminal(new[] { channel }, direction);
        }

        /// <summary>
        /// Adds a mapping terminal.
        /// </summary>
        internal MappingDiagramNodeTerminal AddMappingTerminal(
            IEnumerable<BaseNode> channels,
            Direction direction)
        {
            return AddMappingTerminal(channels, direction, null);
        }

        private MappingDiagramNodeTerminal AddMappingTerminal(
            IEnumerable<BaseNode> channels,
            Direction direction,
            SMPoint? hotspot)
        {
            // Callers must pass at least one channel.
            Log.Assert(1768037204u, channels.Any(), "Channels should not be empty.");

            // The "as" cast gives null if CreateTerminal returns another terminal type, and
            // InitializeTerminal would then fail on it.
            var terminal = AddTerminal(string.Empty) as MappingDiagramNodeTerminal;
            InitializeTerminal(terminal, channels, direction, hotspot);
            return terminal;
        }

        private void InitializeTerminal(
            MappingDiagramNodeTerminal terminal,
            IEnumerable<BaseNode> channels,
            Direction direction,
            SMPoint? hotspot)
        {
            terminal.Initialize(channels, direction);
            AddTerminalToListView(terminal, hotspot);
        }

        protected void AddTerminalToListView(MappingDiagramNodeTerminal terminal, SMPoint? hotspot = null)
        {
            var listViewCollection = ListViewTerminalCollection.Create(this);
            var listViewTerminal = ListViewTerminal.Create(listViewCollection, terminal);
            if (hotspot.HasValue)
            {
                // An explicit hotspot places the terminal at that position in the list view.
                listViewCollection.InsertIntoListView(listViewTerminal, hotspot.Value, true);
            }
            else
            {
                // Without a hotspot, the terminal is appended at the end of the visible area,
                // keeping its current X.
                listViewCollection.AddToEndOfVisibleArea(listViewTerminal, terminal.Hotspot.X);
            }

            // X is recomputed from the terminal side only after placement.
            terminal.UpdateHotspotXFromTerminalSide();

            // This keeps VerticalChunkCount equal to the number of list view terminals, one per
            // chunk.
            VerticalChunkCount++;
        }

        /// <inheritdoc/>
        public override Terminal CreateTerminal(string identifier)
        {
            // The direction and type are placeholders. Initialize sets the real direction later.
            return new MappingDiagramNodeTerminal(Direction.InputOutput, NITypes.Double, identifier);
        }

        /// <inheritdoc/>
        public override WireableTerminal GetTerminalToWire(DiagramPoint currentPoint)
        {
            // A disconnected node offers no wire target at all.
            if (!IsConnectedToSystemDefinition)
            {
                return null;
            }

            // We don't want to connect to removed terminals
            var nonExpandedTerminals = VisibleTerminals.OfType<MappingDiagramNodeTerminal>().Where(terminal => !terminal.IsRemovedContent);
            return nonExpandedTerminals.GetClosestWireableTerminal(currentPoint);
        }

        /// <inheritdoc/>
        protected override IDocumentation CreateDocumentation()
        {
            var documentation = base.CreateDocumentation();

            // The documentationof the name don't match with the ones of the labels of the node.
            return new Documentation
            {
                Name = documentation.Name,
                Description = documentation.Description,
                InstanceName = Name
            };
        }

        /// <inheritdoc/>
        public override IDocumentation CreateDocumentationForTerminal(Terminal terminal)
        {
            // The cast throws for terminals that are not mapping terminals.
            var nodeTerminal = (MappingDiagramNodeTerminal)terminal;
            var terminalKey = nodeTerminal.PropertyName ?? string.Empty;
            // Resource keys use underscores, so "CC:Lowpass:Chan" is looked up as
            // "CC_Lowpass_Chan". A null property name gives an empty key.
            terminalKey = terminalKey.Replace(':', '_');

            var documentation = new Documentation(ResourceBasedDocumentation.RetrieveForTerminal(Host, terminal, terminalKey));

            // Resource text wins. The terminal's own name and description only fill in fields left
            // blank.
            if (!string.IsNullOrEmpty(nodeTerminal.Name) && string.IsNullOrEmpty(documentation.Name))
            {
                documentation.Name = nodeTerminal.Name;
                documentation.InstanceName = nodeTerminal.Name;
            }

            if (!string.IsNullOrEmpty(nodeTerminal.Description) && string.IsNullOrEmpty(documentation.Description))
            {
                documentation.Description = nodeTerminal.Description;
            }

            return documentation;
        }

        /// <summary>
        /// Shows terminals that are attached to the BaseNode but not present on the node.
        /// </summary>
        /// <param name="numberOfTerminalsToShow">Maximum number of show.</param>
        public void ShowTerminals(int numberOfTerminalsToShow = MaximumTerminalAutoShowCount)
        {
            // First go through removed bundle terminals and clear out all non-wired channels because we're going to add new terminals for all of those later
            foreach (var terminal in MappingTerminals.Where(t => !t.Connected).ToList())
            {
                // Expanding splits each unwired bundle into one terminal per channel before the
                // count below.
                terminal.ExpandTerminal();
            }

            // The count is taken after expansion. If it already meets the cap, the method returns
            // with no message.
            var shownCount = MappingTerminals.Count();
            if (shownCount >= numberOfTerminalsToShow)
            {
                return;
            }

            // Then go through all the base nodes of the model to add any missing terminal
            foreach (var typeToAdd in FindBaseNodeTypesWithoutTerminal())
            {
                // The message appears only when at least one type is still left. With a cap of
                // 200, 190 shown and exactly 10 missing, all 10 are added silently; with 15
                // missing, 10 are added and then the message shows.
                if (shownCount >= numberOfTerminalsToShow)
                {
                    NIMessageBox.Show(string.Format("Showing the first {0} terminals. Expand the node manually to show more.", numberOfTerminalsToShow));
                    break;
                }
                // Each missing type gets a fresh base node and a single-channel terminal, with the
                // direction taken from its hint.
                var baseNode = SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode(typeToAdd);
                AddMappingTerminal(
                    baseNode,
                    baseNode.GetDirectionHint());

                shownCount++;
            }
        }

        /// <summary>
        /// Determines whether the terminal can be expanded.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        public virtual bool CanExpandTerminal(MappingDiagramNodeTerminal terminal)
        {
            return terminal.IsBundle;
        }

        /// <summary>
        /// Expands the terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        public bool ExpandTerminal(MappingDiagramNodeTerminal terminal)
        {
            if (!terminal.CanExpandTerminal)
            {
                return false;
            }

            // A wired terminal is split by unbundling its cable. The result reports whether any
            // pieces came out.
            var wire = terminal.ConnectedWireTerminal?.Wire;
            if (wire != null)
            {
                return wire.UnbundleCable().Any();
            }
            else
            {
                // ReSharper disable once ReturnValueOfPureMethodIsNotUsed
                ExpandTerminalImplementation(terminal);

                // It's always possible to expand a terminal.
                return true;
            }
        }

        /// <summary>
        /// Expands the terminal. It creates a terminal per base node (channel/group) in the terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        protected internal virtual IEnumerable<MappingDiagramNodeTerminal> ExpandTerminalImplementation(MappingDiagramNodeTerminal terminal)
        {
            // A non-bundle is returned unchanged, and nothing on the node is modified.
            if (!terminal.IsBundle)
            {
                return new[] { terminal };
            }

            var list = new List<MappingDiagramNodeTerminal>();

            // The wrappers are snapshotted first. Each extraction inserts at the bundle's current
            // index, which pushes the bundle down, so the new terminals keep wrapper order ahead
            // of it.
            foreach (var baseNodeWrapper in terminal.BaseNodeWrappers.ToList())
            {
                list.Add(ExtractBaseNode(terminal, baseNodeWrapper));
            }

            // We use "RemoveTerminal" because it removes wires around the element
            terminal.Node.RemoveTerminal(terminal);

            return list;
        }

        /// <summary>
        /// Extracts a base node from its parent terminal and create a new terminal for it.
        /// </summary>
        /// <param name="terminal">The parent terminal</param>
        /// <param name="baseNodeWrapperToExtract">The BaseNodeWrapper to extract.</param>
        /// <returns>The newly created terminal.</returns>
        protected internal MappingDiagramNodeTerminal ExtractBaseNode(
            MappingDiagramNodeTerminal terminal,
            BaseNodeWrapper baseNodeWrapperToExtract)
        {
            // The new terminal takes the bundle's component index, placing it directly before the
            // bundle.
            int index = ComponentsForModify.IndexOf(terminal);
            var baseNode = baseNodeWrapperToExtract.BaseNode;

            var mappingDiagramNodeTerminal = (MappingDiagramNodeTerminal)CreateTerminal(string.Empty);

            ComponentsForModify.Insert(index++, mappingDiagramNodeTerminal);

            // We need to take into account the case where the base node doesn't come from the system storage.
            var direction = terminal.Direction;
            // The bundle's direction is inherited unless the wrapper has no data source, in which
            // case the base node's hint decides.
            if (baseNodeWrapperToExtract.DataSource == null)
            {
                direction = baseNode.GetDirectionHint();
            }

            // The same wrapper instance moves to the new terminal. It is not copied.
            mappingDiagramNodeTerminal.Initialize(
                new[] { baseNodeWrapperToExtract },
                direction);

            // This also increments VerticalChunkCount for the new terminal.
            AddTerminalToListView(
                mappingDiagramNodeTerminal,
                null);

            return mappingDiagramNodeTerminal;
        }

        /// <summary>
        /// Tries to add wires between terminals based on the data source relationship.
        /// </summary>
        /// <param name="markNewContent">Whether to mark resulting wires as new content.</param>
        protected internal IEnumerable<Wire> RefreshConnections(bool markNewContent)
        {
            List<Wire> resultWires = new List<Wire>();

            // A disconnected node returns an empty list and creates no wires.
            if (!IsConnectedToSystemDefinition)
            {
                return resultWires;
            }

            // We don't need to care about output terminals, because output->input connections will be found as their counterpart's inputs.
            foreach (var inputTerminal in InputTerminals.OfType<MappingDiagramNodeTerminal>())
            {
                resultWires.AddRange(RefreshConnectionsForInputTerminal(inputTerminal, markNewContent));
            }

            // The system definition modification tag is added only when at least one wire was
            // produced.
            if (resultWires.Any())
            {
                this.AddSystemDefinitionModificationTag();
            }

            // Distinct, because several inputs can end up on the same wire.
            return resultWires.Distinct();
        }

        /// <summary>
        /// Creates wire with MappingDiagramNode as InputTerminal and possibly several additional
        /// MappingDiagramNodes as OutputTerminals based on the given input terminal.
        /// </summary>
        /// <param name="inputTerminal">The target input terminal</param>
        /// <param name="markNewContent">Whether to mark resulting wires as new content.</param>
        protected internal virtual IEnumerable<Wire> RefreshConnectionsForInputTerminal(
            MappingDiagramNodeTerminal inputTerminal,
            bool markNewContent = false)
        {
            List<Wire> resultWires = new List<Wire>();

            // Only wrappers whose recorded data source still matches their base node's current
            // source count. When both are null, WhereNotNull drops the entry.
            foreach (var outputTerminal in inputTerminal.BaseNodeWrappers
                .Where(WrapperDataSourceIsUpToDate)
                .Select(w => w.DataSource?.Owner)
                .WhereNotNull()
                .OfType<MappingDiagramNodeTerminal>())
            {
                // A null wire counts as not connected, because the comparison is against true.
                if (inputTerminal.ConnectedWire?.ConnectedWireableTerminals?.Contains(outputTerminal) != true)
                {
                    // Wires are created on the root diagram. After this, ConnectedWire is the wire
                    // that was joined.
                    OwningDiagram.FindRootDiagram().WireBetween(outputTerminal, inputTerminal);
                    Log.AssertIsNotNull(1200126548u, inputTerminal.ConnectedWire, "Failed to create wire.");

                    // Memoize the wire to be returned
                    resultWires.Add(inputTerminal.ConnectedWire);

                    if (markNewContent)
                    {
                        inputTerminal.ConnectedWire.MarkAsNewContent();
                    }
                }
            }

            // Several outputs feeding one input share one wire, so duplicates are removed.
            return resultWires.Distinct();
        }

        private bool WrapperDataSourceIsUpToDate(BaseNodeWrapper wrapper)
        {
            var baseNode = wrapper.BaseNode;
            var dataSource = baseNode?.GetDataSource();
            return dataSource == wrapper.DataSource?.BaseNode;
        }

        internal virtual bool OnTerminalDisconnected(NodeTerminal nodeTerminal)
        {
            return false;
        }

        /// <summary>
        /// Updates the SD when a connection is made.
        /// </summary>
        /// <param name="sourceTerminal">The source terminal.</param>
        /// <param name="destinationTerminal">The destination terminal.</param>
        internal virtual void ReflectConnectionInSystemDefinition(
            MappingDiagramNodeTerminal sourceTerminal,
            MappingDiagramNodeTerminal destinationTerminal)
        {
            // A destination with no base nodes has nothing to map, and the system definition is
            // left as is.
            if (!destinationTerminal.BaseNodes.Any())
            {
                return;
            }

            var baseNodes = sourceTerminal.BaseNodes.ToList();
            var wasExistingConnection = false;

            foreach (var baseNode in destinationTerminal.BaseNodes)
            {
                var dataSource = baseNode.GetDataSource();

                // Every destination node sourced from a different terminal is cleared. This
                // happens even when a later node turns out to be an existing connection and the
                // method returns early.
                if (dataSource != null)
                {
                    if (baseNodes.Contains(dataSource))
                    {
                        // User wired a terminal of a bundle to the same terminal as before.
                        wasExistingConnection = true;
                    }
                    else
                    {
                        // There is already a connection to another terminal.
                        baseNode.SetDataSource(null, destinationTerminal);
                    }
                }
            }

            if (wasExistingConnection)
            {
                return;
            }

            // The new mapping is written only when no destination node was already sourced from
            // this source terminal.
            sourceTerminal.MapFromWireCreation(destinationTerminal);
        }

        internal void ReportMessages()
        {
            // Node messages are reported first, then those for each terminal.
            ReportMessagesForNode();
            foreach (var terminal in MappingTerminals)
            {
                ReportMessagesForTerminal(terminal);
            }
        }

        protected virtual void ReportMessagesForNode()
        {
            // A disconnected node reports a single error and skips all other checks.
            if (!IsConnectedToSystemDefinition)
            {
                string removedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_NodeRemoved, Name);
                ReportMessage(this, MessageSeverity.Error, removedText);
                return;
            }

            ChannelsChangedUserSetting channelsChangedSetting;
            // A channels-changed message replaces the "added" message; it already covers additions
            // and removals.
            if (this.HasChangedChannels(out channelsChangedSetting))
            {
                channelsChangedSetting.ReportMessageForElement(this);
                return;
            }

            // Only do this if changed channels wasn't triggered (those messages contain add/remove too)
            if (this.IsNewContent())
            {
                string addedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_NodeAdded, Name);
                ReportMessage(this, MessageSeverity.Info, addedText);
            }
        }

        protected virtual void ReportMessagesForTerminal(MappingDiagramNodeTerminal terminal)
        {
            // These three branches are exclusive, and each requires a connected node. The bundle
            // branch applies only to unwired terminals.
            if (terminal.IsRemovedContent && IsConnectedToSystemDefinition)
            {
                // Handle removed terminal on single channel terminal
                string removedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_ChannelRemoved, terminal.Documentation.Name);
                ReportMessage(terminal, MessageSeverity.Error, removedText);
            }
            else if (terminal.HasRemovedContent && terminal.ConnectedWire == null && IsConnectedToSystemDefinition)
            {
                // Handle terminal with one or more removed channels
                var removedBaseNodePaths =
                    terminal
                        .BaseNodeWrappers
                        .Where(wrapper => wrapper.BaseNode == null)
                        .Select(wrapper => wrapper.NodePath);

                string removedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_MultipleChannelsRemovedFromTerminalBundle,
                                                                       removedBaseNodePaths.FormatNamespacedChannelNames(terminal.Node.BaseNode));
                ReportMessage(terminal, MessageSeverity.Error, removedText);
            }
            else if (terminal.IsNewContent() && IsConnectedToSystemDefinition)
            {
                string addedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_ChannelAdded, terminal.Documentation.Name);
                ReportMessage(terminal, MessageSeverity.Info, addedText);
            }

            // It is possible to get our own terminal from another node. Mapping to self is not allowed, so display a message.
            foreach (var dataPoint in terminal.BaseNodes.OfType<IChannel>().Where(c => c.DataSource == (BaseNode)c))
            {
                string selfMappedText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_ChannelMappedToSelf, ((BaseNode)dataPoint).Name);
                ReportMessage(terminal, MessageSeverity.Info, selfMappedText);
            }
        }

        internal virtual bool CanRemoveContentForTerminal(MappingDiagramNodeTerminal terminal)
        {
            return true;
        }

        /// <summary>
        /// Create a Message for this element.
        /// </summary>
        /// <param name="reportingElement">The owning element</param>
        /// <param name="severity">The severity.</param>
        /// <param name="messageText">The message</param>
        protected void ReportMessage(Element reportingElement, MessageSeverity severity, string messageText)
        {
            var message = MappingDiagramMessageService.CreateMessage(reportingElement, null, severity, messageText);
            reportingElement.ReportMessage(message);
        }

        /// <inheritdoc />
        public override QueryResult<T> QueryService<T>()
        {
            if (typeof(T) == typeof(ISearchable))
            {
                    return new QueryResult<T>(new DefaultSearchableService(this)
                    {
                        CanReplaceText = replaceInfo => Name.ToLower(CultureInfo.CurrentCulture)
                                                .Contains(replaceInfo.OldText.ToLower(CultureInfo.CurrentCulture)),
                        ReplaceFunction = replaceInfo => Name = SearchableHelper.ReplaceTextInField(Name, replaceInfo.OldText, replaceInfo.NewText),
                        SearchableProperties = GetSearchableProperties()
                    } as T);
            }

            return base.QueryService<T>();
        }

        private IEnumerable<SearchableProperty> GetSearchableProperties()
        {
            // The node name is always the first searchable entry.
            var result = new List<SearchableProperty>{ new SearchableProperty(Name) };

            var shouldFindHiddenChannels = Restricted.FeatureToggles.VeriStandFeatureToggles.IsFindChannelsInMappingDiagramEnabled;
            // When we are connected to SD, make the model-derived channels searchable.
            if (shouldFindHiddenChannels && BaseNode != null)
            {
                var modelChannelPaths = GetDescendantChannels()
                    .Select(bnt => bnt.NodePath.CreateNamespacedName(BaseNode.NodePath));

                foreach (var path in modelChannelPaths)
                {
                    result.Add(new SearchableProperty(path));
                }
            }

            foreach (var terminal in MappingTerminals)
            {
                // Skip channel terminals - their auto-names would pollute search results with already found results e.g. find And.sin -> finds And.sin and sin.sin, which is redundant
                if (shouldFindHiddenChannels && terminal.Name == terminal.BaseNodes?.FirstOrDefault()?.Name)
                {
                    continue;
                }
                result.Add(new SearchableProperty(terminal.Name));
            }

            return result;
        }

        public virtual void HideUnusedTerminals()
        {
            // This applies only to the list view template; other templates are left untouched.
            if (Template != ViewElementTemplate.ListView)
            {
                return;
            }

            // The list is snapshotted because RemoveTerminal changes the terminal collection.
            foreach (var terminal in MappingTerminals.ToList())
            {
                if (!terminal.Connected)
                {
                    RemoveTerminal(terminal);
                }
            }

            var listView = ListViewTerminalCollection.Create(this);
            // After removals, the height collapses to the list view minimum.
            Height = listView.ChangeHeight(listView.MinListViewHeight);
        }

        public virtual void HideRemovedTerminals()
        {
            if (Template != ViewElementTemplate.ListView)
            {
                return;
            }

            foreach (var terminal in MappingTerminals.ToList())
            {
                if (terminal.IsRemovedContent)
                {
                    // The wire terminal is deleted first, because RemoveTerminal refuses terminals
                    // that still have a wire.
                    terminal.ConnectedWireTerminal?.Delete();
                    RemoveTerminal(terminal);
                }
            }

            var listView = ListViewTerminalCollection.Create(this);
            Height = listView.ChangeHeight(listView.MinListViewHeight);
        }

        /// <summary>
        /// Deletes all mapping wires only within the given node, thus keeping these connections within the node into consideration.
        /// </summary>
        protected void DeleteAllMappings()
        {
            // The list is snapshotted because disconnecting changes the terminal collection.
            foreach (var terminal in Terminals.OfType<MappingDiagramNodeTerminal>().ToList())
            {
                var wire = terminal.ConnectedWire;
                if (wire != null)
                {
                    var connectedWireableTerminals = wire.ConnectedWireableTerminals;
                    // A point-to-point wire is disconnected on both ends. A bundle wire is
                    // disconnected only from this terminal's side.
                    if (connectedWireableTerminals.HasFewerThanOrExactly(2))
                    {
                        // If there are only two wireable terminals, we can use their "HandleDisconnect" method to remove effect routers around them
                        // See CR 902524 for why we need to perform this removal on both terminals.
                        foreach (var wireableTerminal in connectedWireableTerminals)
                        {
                            ((MappingDiagramNodeTerminal)wireableTerminal).HandleDisconnect();
                        }
                    }
                    else
                    {
                        // If there are more than 2 wireable terminals (bundle), we should only connect from this side, as we don't know which terminal pairs up with which
                        terminal.HandleDisconnect();
                    }

                    // The wire branch is removed only after the disconnect handlers have run.
                    terminal.RemoveConnectedWireBranch();
                }
            }
        }

        protected override void OnDeleting()
        {
            // Mappings are torn down while the wires still exist. The base node removal is
            // enlisted after that, and the base deletion runs last.
            DeleteAllMappings();

            // Unmap everything by removing BaseNode from the hierarchy.
            if (BaseNode != null)
            {
                this.EnlistBaseNodeRemove(BaseNode.GetParent(), BaseNode);
            }

            base.OnDeleting();
        }

        /// <summary>
        /// Gets the basenodes without terminal.
        /// </summary>
        /// <returns>channels in list.</returns>
        public IEnumerable<BaseNodeType> FindBaseNodeTypesWithoutTerminal()
        {
            // The terminal base nodes are materialized once. Except also collapses duplicate
            // descendants, so each missing type appears once.
            var baseNodeTypesInTerminals = MappingTerminals
                .SelectMany(t => t.BaseNodes.Select(b => b.BaseNodeType))
                .ToArray();

            return GetDescendantChannels().Except(baseNodeTypesInTerminals);
        }

        /// <summary>
        /// Gets any hidden descendant channel.
        /// </summary>
        /// <returns>An enumerable of all descendant channels.</returns>
        public IEnumerable<BaseNodeType> GetDescendantChannels()
        {
            return GetDescendantChannels(recursePredicate: null);
        }

        /// <summary>
        /// Gets any hidden descendant channel.
        /// </summary>
        /// <returns>An enumerable of all descendant channels.</returns>
        public virtual IEnumerable<BaseNodeType> GetDescendantChannels(Predicate<BaseNodeType> recursePredicate)
        {
            // A disconnected node yields no channels, so ShowTerminals, MaximumSize and
            // CreateTerminalsForVerticalChunk add nothing.
            return BaseNode?.BaseNodeType.GetDescendantChannels(recursePredicate: recursePredicate) ?? Enumerable.Empty<BaseNodeType>();
        }

        internal virtual void RefreshFromBaseNode()
        {
            // There is no null check, so callers must ensure a base node is present. The values go
            // through the setters and are enlisted; Name is not refreshed here.
            Description = BaseNode.Description;
            TypeGuid = BaseNode.TypeGUID;
        }

        /// <summary>
        /// Called right after the element's property <paramref name="item"/> has been committed to the store.
        /// </summary>
        /// <param name="item">The transaction item.</param>
        /// <remarks>
        /// If all nodes support undo/redo of changes in their names and descriptions, then there is no need for implementation to this override
        /// because this base class also strives to relay PropertyChanged of Name and Description to SystemDefinition.
        ///
        /// Unfortunately, the SD API didn't support undo/redo of name and descriptions for a long time and hasn't done so properly.
        /// See CR 635725.
        /// </remarks>
        protected override void OnPropertyTransacted(TransactionItem item)
        {
            base.OnPropertyTransacted(item);

            // Changes the batch rule rejects never reach the base node.
            if (!TargetDefinitionBatchRule.ShouldApplyChangesToSystemDefinition(item))
            {
                return;
            }

            if (IsConnectedToSystemDefinition)
            {
                UpdateBaseNodeRepresentationOnPropertyChange(item);
            }
        }

        /// <summary>
        /// On undo/redo, change the properties saved in SystemDefinition, e.g. name and description for most MappingDiagramNodes.
        /// </summary>
        /// <param name="item">The transaction item.</param>
        protected virtual void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            // We can't just do the obvious and choose 'if item name is Name, BaseNode.Name = Name and if item name is Description, BaseNode.Description = Description.
            // Subclasses should override this method with their specializations.
        }

        /// <summary>
        /// Gets the new relation between SD and the diagram. Filling in the existing terminals
        /// should be performed separately.
        /// </summary>
        /// <param name="markChangedChannels">Whether we should mark that channels changed (provide info node saying we added/removed terminals)</param>
        protected virtual void Reconnect(ModelSnapshot initialState, IEnumerable<string> removedChannels, bool markChangedChannels = false)
        {
            // Wrappers are relinked first, so the comparisons below see the current base nodes.
            var reconnectedWrappers = ReconnectBaseNodeWrappers();

            // It is necessary to identify object paths here. Resulting from undo/redo, model objects can be equal while not reference-equal.
            if (markChangedChannels)
            {
                var reconnectedBaseNodes = reconnectedWrappers.Select(w => w.BaseNode);
                var objectsToCreate = GetDescendantChannels()
                    .Select(SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode)
                    .ToList();

                // These are channels the model has that no detached wrapper was relinked to.
                var removedObjects = objectsToCreate.Except(reconnectedBaseNodes);

                // CR 1005130 : Only add/remove terminals don't mark this element as changed, removed content is preserved until the user removes it.
                // Compare removed channels with the ones used to create Removed terminals - this is neccessary when undoing so that we detect the change introduced by RC
                removedChannels = removedChannels
                    ?? initialState.Channels.Except(objectsToCreate.Select(FindRelativePath));

                var addedTerminalObjects = removedObjects.Select(FindRelativePath).Except(initialState.Channels).ToArray();
                // Removed channels already shown as terminals in the snapshot are not counted
                // again.
                var removedTerminalObjects = removedChannels.Except(initialState.TerminalChannels).ToArray();
                if (addedTerminalObjects.Length > 0 || removedTerminalObjects.Length > 0)
                {
                    // Removed count comes first, then added. For example, 2 added and 1 removed
                    // gives MarkAsChannelsChanged(1, 2).
                    this.MarkAsChannelsChanged(removedTerminalObjects.Length, addedTerminalObjects.Length);
                }
            }

            // For terminals that don't have any wrappers, delete anything with no base nodes, this indicates that they are removed and have no wrappers for the new channels
            RemoveDisconnectedTerminalBaseNodes();
            // New wires are marked as new content only when channel changes are being marked.
            RefreshConnections(markChangedChannels);
        }

        protected void RemoveDisconnectedTerminalBaseNodes()
        {
            foreach (var terminal in MappingTerminals)
            {
                terminal.RemoveDisconnectedBaseNodes();
            }
        }

        protected internal string FindRelativePath(BaseNode baseNode)
        {
            return FindRelativePath(baseNode.BaseNodeType);
        }

        protected internal string FindRelativePath(BaseNodeType baseNodeType)
        {
            // This requires a connected node, because BaseNode.NodePath is read without a null
            // check. Paths use '/' as the separator.
            return Internal.PathUtilities.FindRelativePath(BaseNode.NodePath, baseNodeType.NodePath, '/');
        }

        public virtual IEnumerable<int> HandledErrorCodes => Enumerable.Empty<int>();

        /// <summary>
        /// Reconnect the base nodes in the hierarchy with base node wrappers in the present diagram.
        /// Returns the resulting list, but also changes the BaseNodeWrappers' BaseNode references
        /// to point to those in the reconnected objects.
        /// </summary>
        internal IEnumerable<BaseNodeWrapper> ReconnectBaseNodeWrappers()
        {
            // Only detached wrappers are keyed by path. ToDictionary throws ArgumentException if
            // two of them share a path, and throws on a null path.
            var wrappersToRestore = GetDescendantsBreadthFirst()
                .OfType<BaseNodeWrapper>()
                .Where(w => w.BaseNode == null)
                .ToDictionary(w => w.NodePath);

            var result = new List<BaseNodeWrapper>();

            foreach (var channel in GetDescendantChannels().Select(SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode))
            {
                BaseNodeWrapper wrapper;
                if (!wrappersToRestore.TryGetValue(channel.NodePath, out wrapper))
                {
                    // A channel with no detached wrapper at its path is skipped. Wrappers with no
                    // matching channel stay detached.
                    continue;
                }

                // The base node is set before the data source is restored from it.
                wrapper.BaseNode = channel;
                wrapper.RestoreDataSource();
                result.Add(wrapper);
            }

            return result;
        }

        /// <summary>
        /// Centralized method to enlist element properties changed for each terminal that has its removed state changed
        /// Can be used by consumers that include their own implementation of RemoveToggleButtons (i.e. in real-time sequencing and reporting).
        /// </summary>
        /// <param name="previousTerminalsState">Dictionary for the terminals states in the previous transaction</param>
        /// <param name="currentTerminalsState">Dictionary for the terminals states in the current transaction</param>
        protected void EnlistTerminalsRemoveContentChanged(IDictionary<string, bool> previousTerminalsState, IDictionary<string, bool> currentTerminalsState)
        {
            foreach (var terminal in MappingTerminals.Where(terminal =>
            {
                bool previousRemovedState;
                bool currentRemovedState;
                // Terminals are matched by name. A terminal missing from either dictionary, or
                // whose state did not change, is skipped.
                return previousTerminalsState.TryGetValue(terminal.Name, out previousRemovedState)
                       && currentTerminalsState.TryGetValue(terminal.Name, out currentRemovedState)
                       && previousRemovedState != currentRemovedState;
            }))
            {
                var recruiter = terminal.TransactionRecruiter;
                // A terminal outside a transaction gets no change notice.
                if (recruiter == null)
                {
                    continue;
                }

                recruiter.EnlistPropertyChanged(terminal, "IsRemovedContent");
            }
        }

        /// <summary>
        /// The top vertical edge of the node, specified as an offset from the minimum y value for a node.
        /// </summary>
        public override float TopMargin => ListViewHeaderHeight;

        /// <summary>
        /// The bottom vertical edge of the node, specified as an offset from the maximum y value for a node.
        /// </summary>
        public override float BottomMargin => ListViewFooterHeight;

        /// <summary>
        /// The height of one terminal in a vertical chunk.
        /// </summary>
        public override float TerminalHeight => 15f;

        /// <summary>
        /// The change in Y from the minimum y value of the node to a terminal hotspot.
        /// For nodes with one terminal in the vertical chunk, the TopMargin should specify
        /// this change.
        /// </summary>
        public override float TerminalHotspotVerticalOffset => TerminalHotspots.LargeTerminalHotspotOffset;

        /// <summary>
        /// Gets the height of a vertical chunk.
        /// </summary>
        /// <param name="chunkIndex">The index of a vertical chunk.</param>
        public override float GetVerticalChunkHeight(int chunkIndex)
        {
            // We are impossibly trying to use our IViewVerticalGrowNode contract in a Terminal node the way we ended up using it from
            // our base class and through extension methods.
            return TerminalHeight;
        }

        /// <summary>
        /// Gets the y value of the 'top' of the indexed chunk.
        /// </summary>
        /// <param name="chunkIndex">Index of the chunk</param>
        /// <returns></returns>
        public override float OffsetForVerticalChunk(int chunkIndex = 0)
        {
            // Chunk n starts below the 40-unit header. If the fixed chunk height is the 15-unit
            // terminal height, chunk 3 starts at 40 + 3 * 15 = 85.
            return TopMargin + (chunkIndex * this.GetFixedSizeVerticalChunkHeight());
        }

        /// <summary>
        /// Returns a node height for a given chunk count
        /// </summary>
        /// <param name="chunkCount">The number of chunks</param>
        /// <returns>Returns a node height</returns>
        public override float NodeHeightForVerticalChunkCount(int chunkCount)
        {
            // The height is header + chunkCount * chunk height + footer. With zero chunks it
            // equals the initial height set in Initialize.
            return TopMargin + (chunkCount * this.GetFixedSizeVerticalChunkHeight()) + BottomMargin;
        }

        /// <summary>
        /// The number of terminals that are never included in a vertical chunk.
        /// </summary>
        public override int FixedTerminalCount => 0;

        /// <summary>
        /// The minimum acceptable vertical chunk count for the node, given its FixedTerminalCount.
        /// </summary>
        public override int MinimumVerticalChunkCount => 0;

        /// <summary>
        /// Gets the number of terminals that are in a vertical chunk.
        /// </summary>
        /// <param name="chunkIndex">The index of a vertical chunk.</param>
        /// <returns></returns>
        public override int GetNumberOfTerminalsInVerticalChunk(int chunkIndex)
        {
            // One terminal per chunk keeps VerticalChunkCount equal to the list view terminal
            // count.
            return 1;
        }

        /// <inheritdoc/>
        public override SMSize MaximumSize
        {
            get
            {
                // This is the current height plus one 15-unit row per channel still lacking a
                // terminal; 3 missing allows 45 more. The descendants are enumerated on every
                // read.
                return new SMSize(
                    base.MaximumSize.Width,
                    Height + (TerminalHeight * FindBaseNodeTypesWithoutTerminal().Count()));
            }
        }

        /// <summary>
        /// Create terminals for a vertical chunk.
        /// </summary>
        /// <param name="chunkIndex">The index of a vertical chunk.</param>
        public override IList<WireableTerminal> CreateTerminalsForVerticalChunk(int chunkIndex)
        {
            var terminals = new List<WireableTerminal>();

            // Each chunk takes only the first channel still lacking a terminal. When none remain,
            // an empty list is returned.
            var groupNode = FindBaseNodeTypesWithoutTerminal().FirstOrDefault();
            if (groupNode != null)
            {
                var baseNode = SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode(groupNode);
                var direction = baseNode.GetDirectionHint();
                // The terminal is placed at the chunk's top offset with X 0. Adding it increments
                // VerticalChunkCount.
                var hotspot = new SMPoint(0, this.OffsetForVerticalChunk(chunkIndex));
                var terminal = AddMappingTerminal(new[] { baseNode }, direction, hotspot);

                terminals.Add(terminal);
            }

            return terminals;
        }
    }
}
