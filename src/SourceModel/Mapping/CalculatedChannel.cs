using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Core;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using SysDefApi = NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage.Utilities;
using StorageLookup = NationalInstruments.VeriStand.SystemStorage.Utilities.NodeLookup;
using NationalInstruments.VeriStand.ServiceModel;
using SystemStorageType = NationalInstruments.VeriStand.SystemStorage.BaseNodeType;
using PropertyContent = NationalInstruments.VeriStand.SystemStorage.PropertyContent;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A <see cref="MappingDiagramNode"/> that represents a Calculated Channel.
    /// </summary>
    public abstract class CalculatedChannel : MappingDiagramNode
    {
        #region Protected constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedChannel"/> class.
        /// </summary>
        protected CalculatedChannel()
        {
        }

        #endregion
        #region Dynamic properties
        
        /// <summary>
        /// The dynamic property symbol that provides access to Units.
        /// </summary>
        public static readonly PropertySymbol UnitsPropertySymbol
            = ExposeStaticProperty<CalculatedChannel>("Units", obj => obj.Units, (obj, value) => obj.Units = (string)value, PropertySerializers.StringSerializer, string.Empty, PropertySymbolAttributes.DoNotPersistDefault);

        private string _units = string.Empty;

        /// <summary>
        /// Gets/sets the units.
        /// </summary>
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                // Skips unchanged values so no empty transaction item is recorded; the old value
                // is enlisted before assignment so it can be restored.
                if (_units != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, "Units", _units, value, (v, _) => _units = v, TransactionHints.Semantic);
                    _units = value;
                }
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Determines whether the instance can be used in automap.
        /// </summary>
        public override bool CanAutoMap => false;

        /// <summary>
        /// Determines whether the <see cref="MappingDiagramNode"/> can be hidden.
        /// </summary>
        public override bool CanHideMappingTerminals => false;

        /// <summary>
        /// Determines whether the <see cref="Terminal"/> can be renamed.
        /// </summary>
        /// <param name="nodeTerminal">The NodeTerminal.</param>
        public override bool CanRenameTerminal(MappingDiagramNodeTerminal nodeTerminal)
        {
            return false;
        }

        #endregion
        #region Protected properties
        /// <summary>
        /// Gets a value indicating whether this instance is connected to the system definition.
        /// </summary>
        public override bool IsConnectedToSystemDefinition
        {
            get
            {
                var output = CalculatedChannelTerminal;
                // Connected only when the output terminal holds at least one base node.
                return output != null && output.BaseNodes.Any();
            }
        }

        /// <summary>
        /// Determines whether content should be removed from the diagram for the specified terminal.
        /// </summary>
        /// <param name="terminal">The terminal to evaluate.</param>
        /// <returns>
        ///   <see langword="true"/> if the terminal is not an input; otherwise, <see langword="false"/>.
        /// </returns>
        internal override bool CanRemoveContentForTerminal(MappingDiagramNodeTerminal terminal)
        {
            // Only the output terminal's content may be removed; inputs are cleared through their
            // dependent values instead.
            return !terminal.IsInput();
        }

        #endregion

        #region Overriden protected methods

        /// <summary>
        /// Initializes the specified information.
        /// </summary>
        /// <param name="info">The information.</param>
        protected override void Initialize(IElementCreateInfo info)
        {
            // New, unparsed nodes start with one chunk (the output terminal only) and are resized
            // before base initialization; parsed nodes keep their persisted layout.
            if (!info.ForParse)
            {
                this.SetVerticalChunkCount(1);
                this.RecalculateNodeHeight();
            }

            base.Initialize(info);
            // Attaches BaseNode to the output terminal only when the terminal has none, so a
            // parsed binding is not duplicated; this is what makes IsConnectedToSystemDefinition
            // true.
            if (BaseNode != null)
            {
                if (!CalculatedChannelTerminal.BaseNodes.Any())
                {
                    CalculatedChannelTerminal.AddBaseNode(BaseNode);
                }
            }
        }

        /// <summary>
        /// Initializes the label.
        /// </summary>
        /// <param name="label">The label.</param>
        public override void InitializeLabel(DiagramLabel label)
        {
            base.InitializeLabel(label);
            // Label editing stays enabled for calculated channels.
            label.IsReadOnly = false;
        }

        /// <summary>
        /// Refreshes from the <see cref="MappingDiagramNode.BaseNode"/>.
        /// </summary>
        internal override void RefreshFromBaseNode()
        {
            // Void terminal types are replaced with Double before the rest of the refresh reads
            // the terminals.
            UpdateTerminalDataTypes();
            if (!CalculatedChannelTerminal.BaseNodes.Any())
            {
                CalculatedChannelTerminal.AddBaseNode(BaseNode);
            }

            UpdateNameFromBaseNode(BaseNode);
            // Precondition: BaseNode must be a SysDefApi.Channel, otherwise the cast throws
            // InvalidCastException.
            Units = ((SysDefApi.Channel)BaseNode).Units;
            base.RefreshFromBaseNode();
        }

        /// <summary>
        /// Called when creating <see cref="MappingDiagramNode.BaseNode"/>.
        /// </summary>
        /// <param name="name">Name to use for creating the base node.</param>
        /// <param name="parent">The parent that base node is created under.</param>
        /// <param name="isCopyPaste">If <see langword="true"/> we are creating for from copy and paste and no defaults should be filled.</param>
        /// <returns></returns>
        protected override BaseNode OnCreateBaseNode(string name, BaseNode parent, bool isCopyPaste)
        {
            // A null parent is replaced before the unique name is computed, because uniqueness is
            // checked against that parent's children.
            parent = EnsureValidParent(parent);

            // A null name falls back to "Calculated Channel", made unique among the parent's
            // existing children.
            var calculatedChannelName = VeriStandHelper.FindUniqueNameForChild(parent.BaseNodeType, name ?? "Calculated Channel", false);

            // The channel is added under the parent before the output terminal is bound to it and
            // the terminal types are updated.
            var newCalculatedChannel = this.CreateCalculatedChannel(calculatedChannelName, isCopyPaste);
            this.EnlistBaseNodeAdd(parent, newCalculatedChannel);
            this.UpdateNameFromBaseNode(newCalculatedChannel);
            this.SetOutputTerminalBaseNode(newCalculatedChannel);
            this.UpdateTerminalDataTypes();
            return newCalculatedChannel;
        }

        private void SetOutputTerminalBaseNode(BaseNode baseNode)
        {
            // Wrappers without a base node are dropped before the new channel is attached to the
            // output terminal.
            CalculatedChannelTerminal.RemoveEmptyWrappers();
            CalculatedChannelTerminal.AddBaseNode(baseNode);
        }

        private void UpdateTerminalDataTypes()
        {
            // Only void terminals are changed; terminals that already have a type keep it.
            foreach (var modelTerminal in MappingTerminals.Where(t => t.DataType.IsVoid()))
            {
                modelTerminal.DataType = NITypes.Double;
            }
        }

        /// <summary>
        /// Gets the parent with which to base the node.
        /// </summary>
        /// <param name="parent">The parent base node.</param>
        private BaseNode EnsureValidParent(BaseNode parent)
        {
            // With no parent given, the parent of the output's existing node path is reused if it
            // belongs to the same target; otherwise the target's CalculatedChannels collection is
            // used.
            if (parent == null)
            {
                BaseNode existingParent;
                if (GetExistingParent(out existingParent) && StorageLookup.GetOwningTarget(existingParent.BaseNodeType) == Target.BaseNodeType)
                {
                    parent = existingParent;
                }
                else
                {
                    parent = Target.GetCalculatedChannels();
                }
            }

            // A parent of the wrong type is logged but still returned, so creation continues under
            // it.
            if (!(parent is CalculatedChannels || parent is CalculatedChannelFolder))
            {
                Log.ReportErrorInternal(4263059887, "Should only create underneath CalculatedChannels or a CalculatedChannel Folder");
            }

            return parent;
        }

        /// <summary>
        /// Gets the parent via the NodePath of the connected wire (derived from the local NodePath).
        /// </summary>
        /// <param name="parent">The parent.</param>
        private bool GetExistingParent(out BaseNode parent)
        {
            parent = default(BaseNode);
            string parentNodePath = null;
            var output = CalculatedChannelTerminal.BaseNodeWrappers.FirstOrDefault();
            // A missing output or node path yields an empty array and the method returns false.
            // For a three-segment path, the parent path is its first two segments.
            var nodePath = StringArrayToNodePathUtils.NodePathToStringArray(output?.NodePath ?? string.Empty);
            if (nodePath.Length > 0)
            {
                parentNodePath = StringArrayToNodePathUtils.PathArrayToString(nodePath.Take(nodePath.Length - 1).ToArray());
            }

            if (string.IsNullOrEmpty(parentNodePath))
            {
                return false;
            }

            return ((BaseNode)Target.GetDocumentRoot()).FindNodeByPath(parentNodePath, out parent);
        }

        /// <summary>
        /// Update this node's name to match the <see cref="MappingDiagramNode.BaseNode"/>'s name.
        /// </summary>
        /// <param name="baseNode">The baseNode.</param>
        private void UpdateNameFromBaseNode(BaseNode baseNode)
        {
            Name = baseNode.Name;
            // Label can be null, so only Name is updated in that case.
            if (Label != null)
            {
                Label.Text = Name;
            }
        }

        /// <summary>
        /// Gets the preferred side of the terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        protected internal override TerminalSide GetPreferredTerminalSide(
            MappingDiagramNodeTerminal terminal)
        {
            return terminal.Direction == Direction.Input ? TerminalSide.Left : TerminalSide.Right;
        }
        #endregion

        /// <summary>
        /// Gets the Calculated Channel terminal
        /// </summary>
        public MappingDiagramNodeTerminal CalculatedChannelTerminal
        {
            get
            {
                // This throws if there are no output terminals; it relies on chunk 0 always
                // creating the output terminal.
                return (MappingDiagramNodeTerminal)OutputTerminals.First();
            }
        }

        /// <summary>
        /// Creates a Calculated Channel node terminal.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="name">The name.</param>
        protected MappingDiagramNodeTerminal CreateCalculatedChannelTerminal(Direction direction, string name)
        {
            var terminal = new MappingDiagramNodeTerminal(direction, NITypes.Double, name);

            // Output hotspots sit on the right edge (the current Width) and inputs on the left
            // edge (0), matching GetPreferredTerminalSide.
            var x = direction == Direction.Output
                ? Width
                : 0;

            terminal.SetHotspotX(x);

            return terminal;
        }

        /// <summary>
        /// Called when this <see cref="MappingDiagramNode"/> is deleting.
        /// </summary>
        protected override void OnDeleting()
        {
            // Before deletion, each input property is set to null on the base node so the system
            // definition keeps no stale input links.
            if (this.BaseNode != null)
            {
                foreach (var propertyName in InputTerminalNames)
                {
                    this.EnlistSetDependentNodeValue(BaseNode, propertyName, null, true);
                }
            }

            base.OnDeleting();
        }

        /// <summary>
        /// Called when a <see cref="NodeTerminal"/> is disconnected.
        /// </summary>
        /// <param name="nodeTerminal">The node terminal.</param>
        internal override bool OnTerminalDisconnected(NodeTerminal nodeTerminal)
        {
            // Disconnecting an input clears the system definition dependency, unless the terminal
            // is removed content; inputs always return true and never reach the base handler.
            if (nodeTerminal.IsInput())
            {
                var terminal = (MappingDiagramNodeTerminal)nodeTerminal;
                if (this.IsConnectedToSystemDefinition && !terminal.IsRemovedContent)
                {
                    SetInputToBaseNode(BaseNode, terminal.PropertyName, null);
                }

                return true;
            }
            else
            {
                return base.OnTerminalDisconnected(nodeTerminal);
            }
        }

        /// <summary>
        /// Make Calculated Channel <see cref="MappingDiagramNode.BaseNode"/> from the connection if needed or valid.
        /// </summary>
        /// <param name="sourceTerminal">The Source modeled <see cref="MappingDiagramNodeTerminal"/>.</param>
        /// <param name="destinationTerminal">The Destination modeled <see cref="MappingDiagramNodeTerminal"/>.</param>
        internal override void ReflectConnectionInSystemDefinition(MappingDiagramNodeTerminal sourceTerminal, MappingDiagramNodeTerminal destinationTerminal)
        {
            // The only part of a calculated channel that can be connected to the source node is its input terminals
            if (destinationTerminal.IsInput())
            {
                ReflectInputTerminalConnectionToSystemDefinition(destinationTerminal);
            }
            else
            {
                base.ReflectConnectionInSystemDefinition(sourceTerminal, destinationTerminal);
            }
        }

        /// <summary>
        /// Gets called before a base node is removed.
        /// </summary>
        /// <param name="node">The node (which may be a descendant of this element's <see cref="MappingDiagramNode.BaseNode"/>.</param>
        internal override void PreviewRemoveBaseNode(SysDefApi.BaseNode node)
        {
            // Clear all inputs whose source is the node being removed
            foreach (MappingDiagramNodeTerminal inputTerminal in this.InputTerminals.OfType<MappingDiagramNodeTerminal>().Where
                (t => this.GetSourceBaseNodeForInputTerminal(t) == node))
            {
                SetInputToBaseNode(BaseNode, inputTerminal.PropertyName, null);
            }

            base.PreviewRemoveBaseNode(node);
        }

        /// <summary>
        /// Gets the base node for the input terminal
        /// </summary>
        /// <param name="terminal">The input terminal</param>
        public BaseNode GetSourceBaseNodeForInputTerminal(MappingDiagramNodeTerminal terminal)
        {
            // Null when the output terminal has no base node or the input property has no source.
            var baseNode = CalculatedChannelTerminal.BaseNodes.FirstOrDefault();
            var sourceStorageNode = baseNode != null ? GetSourceNodeForProperty(baseNode, terminal.PropertyName) : null;
            return sourceStorageNode == null ? null : SysDefApi.Utilities.CreateBaseNodeFromSystemStorageNode(sourceStorageNode);
        }

        #region Messages processing
        /// <summary>
        /// Report messages
        /// </summary>
        /// <param name="terminal">Terminal that has the messages</param>
        protected override void ReportMessagesForTerminal(MappingDiagramNodeTerminal terminal)
        {
            base.ReportMessagesForTerminal(terminal);

            // Captured once so that every check below sees the same connection state.
            var isConnectedToSystemDefinitionPriorToProcessingErrors = this.IsConnectedToSystemDefinition;

            if (terminal.IsInput())
            {
                string inaccessibleTargetMessageText;
                if (IsTerminalWithInputChannelOnInaccessibleTarget(terminal, out inaccessibleTargetMessageText))
                {
                    this.ReportMessage(terminal, MessageSeverity.Error, inaccessibleTargetMessageText);
                }

                string notConfiguredMessageText;
                if (IsInputChannelNotSpecified(terminal) && ShouldReportChannelNotSpecifiedMessageForInputTerminal(terminal, out notConfiguredMessageText))
                {
                    this.ReportMessage(terminal, MessageSeverity.Error, notConfiguredMessageText);
                }

                if (IsWiredToCable(terminal))
                {
                    this.ReportMessage(terminal, MessageSeverity.Error, LocalizedStrings.MappingDiagram_CalculatedChannelInputConnectedToBundle);
                }

                // While the node is not bound to a system definition channel, the wire's
                // new-content and channels-changed flags are cleared.
                if (terminal.ConnectedWire != null && !isConnectedToSystemDefinitionPriorToProcessingErrors)
                {
                    terminal.ConnectedWire.ClearNewContentUserSetting();
                    terminal.ConnectedWire.ClearChannelsChangedUserSetting();
                }

                if ((terminal.ConnectedWire != null) && IsChannelConfiguredToUseConstantValue(terminal))
                {
                    this.ReportMessage(terminal.ConnectedWire, MessageSeverity.Info, LocalizedStrings.MappingDiagram_CalculatedChannelInputConfiguredToUseConstant);
                }
            }
        }

        private bool IsTerminalWithInputChannelOnInaccessibleTarget(MappingDiagramNodeTerminal inputTerminal, out string inaccessibleTargetMessageText)
        {
            inaccessibleTargetMessageText = string.Empty;
            if (!this.IsConnectedToSystemDefinition)
            {
                return false;
            }

            // First() cannot throw here: IsConnectedToSystemDefinition above guarantees at least
            // one base node.
            var baseNode = this.CalculatedChannelTerminal.BaseNodes.First();
            var sourceStorageNode = StorageLookup.ResolveToAChannel(GetSourceNodeForProperty(baseNode, inputTerminal.PropertyName));
            if (sourceStorageNode == null)
            {
                return false;
            }

            var calcChanTarget = baseNode.BaseNodeType;
            // An input is accessible when it resolves to the same owning target, or when both
            // owning targets use reflective memory.
            var succeekd = calcChanTarget.ResolvesToSameOwningTarget(sourceStorageNode) || ShareReflectiveMemory(calcChanTarget, sourceStorageNode);
            if (!succeekd)
            {
                inaccessibleTargetMessageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputOnInaccessibleTarget;
            }

            return !succeekd;
        }

        private bool ShareReflectiveMemory(SystemStorageType baseNodeTypeOne, SystemStorageType baseNodeTypeTwo)
        {
            return baseNodeTypeOne.IsReflectiveMemoryUsedByOwningTarget() && baseNodeTypeTwo.IsReflectiveMemoryUsedByOwningTarget();
        }

        private bool IsInputChannelNotSpecified(MappingDiagramNodeTerminal inputTerminal)
        {
            if (!this.IsConnectedToSystemDefinition)
            {
                return false;
            }

            // The channel counts as unspecified when GetSourceNodeForProperty finds no BaseNode
            // value for this input's property.
            return GetSourceNodeForProperty(this.CalculatedChannelTerminal.BaseNodes.First(), inputTerminal.PropertyName) == null;
        }

        /// <summary>
        /// Function to determine if the "channel not set" message shows for the input
        /// </summary>
        /// <param name="inputTerminal">The terminal</param>
        /// <param name="messageText">The message output parameter</param>
        /// <returns></returns>
        protected virtual bool ShouldReportChannelNotSpecifiedMessageForInputTerminal(MappingDiagramNodeTerminal inputTerminal, out string messageText)
        {
            // The base class always reports the message; subclasses can override this to suppress
            // it or change its text.
            messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecified;
            return true;
        }

        /// <summary>
        /// Function to determine whether shows the input terminal is configured to use a constant
        /// </summary>
        /// <param name="inputTerminal">The terminal</param>
        /// <returns></returns>
        protected virtual bool IsChannelConfiguredToUseConstantValue(MappingDiagramNodeTerminal inputTerminal)
        {
            // The base class never treats an input as constant-configured.
            return false;
        }

        private bool IsWiredToCable(MappingDiagramNodeTerminal terminal)
        {
            var wire = terminal.ConnectedWire;
            if (wire == null)
            {
                return false;
            }

            return wire.IsCable();
        }
        #endregion

        /// <summary>
        /// Gets the handled error codes for this element.
        /// </summary>
        public override IEnumerable<int> HandledErrorCodes
        {
            get
            {
                return base.HandledErrorCodes.Append<int>(-307828);
            }
        }
        #region Interface implementation

        /// <summary>
        /// Reestablish the relationship between the diagram and the
        /// System Definition file for the input terminal.
        /// </summary>
        /// <param name="inputTerminal">The input terminal.</param>
        /// <param name="markNewContent">Whether Refresh should mark new content if the connection does not already exist. Intended only for diagram refresh from changed system def.</param>
        protected internal override IEnumerable<Wire> RefreshConnectionsForInputTerminal(MappingDiagramNodeTerminal inputTerminal, bool markNewContent)
        {
            var wires = new List<Wire>();

            var baseNode = this.BaseNode;

            // No source, or a source on a different owning target, means the stored dependency is
            // not valid here, so no wires are produced.
            var sourceStorageNode = GetSourceNodeForProperty(baseNode, inputTerminal.PropertyName);
            if (sourceStorageNode == null || !baseNode.BaseNodeType.ResolvesToSameOwningTarget(sourceStorageNode))
            {
                // System definition is invalid - no valid input
                return wires;
            }

            var sourceBaseNode = SysDefApi.Utilities.CreateBaseNodeFromSystemStorageNode(sourceStorageNode);
            var wrapper = this.FindContentForBaseNode(sourceBaseNode, null) as BaseNodeWrapper;
            var sourceTerminal = this.FindOrCreateTerminalForBaseNode(sourceBaseNode);

            // When the source sits inside a bundle, it is pulled out into its own terminal and the
            // bundle is rewired; those wires are returned together with the new one.
            if (sourceTerminal.IsBundle && wrapper != null)
            {
                wires.AddRange(sourceTerminal.ExtractBaseNodeAndRewire(wrapper));
                sourceTerminal = wrapper.Owner as MappingDiagramNodeTerminal;
            }

            // An unwired terminal, or one that is not an input, is turned into an output so that
            // it can act as a wire source.
            if (sourceTerminal.ConnectedWire == null || !sourceTerminal.IsInput())
            {
                // Broken terminals should be dragged to the right as they are pure inputs
                sourceTerminal.Direction = Direction.Output;
            }

            // A wire is created only if this source is not already connected, so repeated
            // refreshes do not add duplicate wires.
            if (!MappingDiagramNodeTerminal.GetSourceMappingDiagramNodeTerminals(inputTerminal).Contains(sourceTerminal))
            {
                wires.Add(this.OwningDiagram.FindRootDiagram().WireBetween(sourceTerminal, inputTerminal).SingleResults.First().Wire);
                if (markNewContent)
                {
                    // ConnectedWire is the wire just created by WireBetween above.
                    inputTerminal.ConnectedWire.MarkAsNewContent();
                }
            }

            // Distinct drops wires that appear both in the rewire results and as the new wire.
            return wires.Distinct();
        }

        /// <summary>
        /// Gets source StorageType for input terminal.
        /// </summary>
        protected static SystemStorageType GetSourceNodeForProperty(SysDefApi.BaseNode baseNode, string propertyName)
        {
            PropertyContent dataType;
            SystemStorageType sourceNode;

            // Returns null when the property is missing, is not a BaseNode-typed property, or has
            // no value set.
            if (!baseNode.BaseNodeType.HasNodeProperty(propertyName, out dataType) || dataType != PropertyContent.BaseNode || !baseNode.BaseNodeType.GetDependentNodeValue(propertyName, out sourceNode))
            {
                return null;
            }

            return sourceNode;
        }

        /// <summary>
        /// Updates the SystemDefinition model to reflect the connection setup in the MappingDiagram.
        /// </summary>
        /// <param name="inputTerminal">Target diagram terminal</param>
        private void ReflectInputTerminalConnectionToSystemDefinition(MappingDiagramNodeTerminal inputTerminal)
        {
            // Removed content and nodes not yet bound to a system definition channel never write
            // back.
            if (inputTerminal.IsRemovedContent || !IsConnectedToSystemDefinition)
            {
                return;
            }

            SysDefApi.BaseNode sourceBaseNode = null;
            var sourceTerminals = MappingDiagramNodeTerminal.GetSourceMappingDiagramNodeTerminals(inputTerminal);
            // A source is recorded only when exactly one source terminal carries a single channel;
            // two sources or a bundle leave it null, which clears the input in the system
            // definition.
            if (sourceTerminals.HasExactly(1))
            {
                var sourceMappingDiagramNodeTerminal = sourceTerminals.Single();
                if (sourceMappingDiagramNodeTerminal.HasSingleChannel)
                {
                    sourceBaseNode = sourceMappingDiagramNodeTerminal.BaseNodes.Single();
                }
            }

            // Inputs configured to use a constant keep their value and are not overwritten by the
            // wiring.
            if (!IsChannelConfiguredToUseConstantValue(inputTerminal))
            {
                SetInputToBaseNode(BaseNode, inputTerminal.PropertyName, sourceBaseNode);
            }
        }

        /// <summary>
        /// Sets the input to the mapped node.
        /// </summary>
        /// <param name="calculatedChannel">The Calculated channel.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="input">The input.</param>
        protected virtual void SetInputToBaseNode(SysDefApi.BaseNode calculatedChannel, string propertyName, SysDefApi.BaseNode input)
        {
            this.EnlistSetDependentNodeValue(calculatedChannel, propertyName, input, true);
        }

        /// <summary>
        /// Hides unused terminals.
        /// </summary>
        public override void HideUnusedTerminals()
        {
            // We shouldn't allow hiding as this isn't supported.
        }

        /// <summary>
        /// Gets the input terminal names.
        /// </summary>
        public virtual IEnumerable<string> InputTerminalNames
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Gets the minimum vertical chunk count.
        /// </summary>
        public override int MinimumVerticalChunkCount
        {
            // One chunk per input terminal plus one for the output. For example, 2 inputs give 3
            // chunks; Maximum equals Minimum, so the node height cannot vary.
            get { return this.InputTerminalNames.Count() + 1; }
        }

        /// <summary>
        /// Gets the maximum vertical chunk count.
        /// </summary>
        public override int MaximumVerticalChunkCount
        {
            get { return this.MinimumVerticalChunkCount; }
        }

        /// <summary>
        /// Returns the list of modeled terminals to add for the specified chunk.
        /// </summary>
        /// <param name="chunkIndex">The index of the chunk.</param>
        public override IList<WireableTerminal> CreateTerminalsForVerticalChunk(int chunkIndex)
        {
            // Chunk 0 always holds the output terminal, named OutputTerminalName; chunk i (i ≥ 1)
            // holds an input named InputTerminalNames[i - 1]. For example, chunk 2 gets the second
            // input name.
            return new List<WireableTerminal>
            {
                this.CreateCalculatedChannelTerminal(chunkIndex == 0 ? Direction.Output : Direction.Input,
                    this.InputTerminalNames.Prepend(this.OutputTerminalName).ElementAt(chunkIndex))
            };
        }

        /// <summary>
        /// Gets Namespaced name of the specified mapping diagram node terminal.
        /// </summary>
        protected internal override string GetNamespacedName(MappingDiagramNodeTerminal mappingDiagramNodeTerminal)
        {
            // The output terminal uses its plain name, without a namespace prefix.
            if (mappingDiagramNodeTerminal == CalculatedChannelTerminal)
            {
                return mappingDiagramNodeTerminal.Name;
            }

            return base.GetNamespacedName(mappingDiagramNodeTerminal);
        }

        #endregion

        /// <summary>
        /// Creates the calculated channel in the sys def.
        /// </summary>
        /// <param name="uniqueName">The unique name for the new channel.</param>
        /// <param name="isCopyPaste">Whether the channel is created from copy and paste.</param>
        /// <returns></returns>
        protected abstract SysDefApi.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste);

        /// <summary>
        /// Gets the name of the output terminal.
        /// </summary>
        public abstract string OutputTerminalName
        {
            get;
        }
    }
}
