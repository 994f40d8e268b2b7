using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.XMLReader;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
	/// Rules to enforce data validation for a target definition graph.
	/// </summary>
	public class TargetDefinitionBatchRule : BatchRule
    {
        /// <summary>
        /// Initializes the BatchRule for a specified Transaction.
        /// </summary>
        /// <param name="context">The context for the rule to initialize execution within.</param>
        /// <returns>The <see cref="ModelBatchRuleExecuteLevels"/> that the rule plans to run in.</returns>
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context)
        {
            // Both phases run only when the root edit element is unset or is a
            // ChannelMappingDiagram. Otherwise None skips the rule.
            if (RootEditElementTagHelpers.IsRootElementUnsetOrMatches<ChannelMappingDiagram>(context))
            {
                return ModelBatchRuleExecuteLevels.Intermediate
                    | ModelBatchRuleExecuteLevels.Final;
            }
            return ModelBatchRuleExecuteLevels.None;
        }

        /// <summary>
        /// Executes the BatchRule core.
        /// </summary>
        /// <param name="transactions">The transactions being evaluated in the rule.</param>
        /// <param name="context">The rule execution context.</param>
        protected override void ExecuteCore(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            base.ExecuteCore(transactions, context);
            if (context.ShouldRunIntermediateRules)
            {
                RunIntermediateRules(transactions, context);
            }
            if (context.ShouldRunFinalRules)
            {
                RunFinalRules(transactions, context);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the changes should flow back into the System Definition.
        /// </summary>
        /// <param name="item">The transaction item.</param>
        /// <returns><see langword="true" /> if the changes should be applied.; <see langword="false" /> if not.</returns>
        public static bool ShouldApplyChangesToSystemDefinition(TransactionItem item)
        {
            var systemDefinitionTag = item.ParentTransaction.GetTag<SystemDefinitionTag>().FirstOrDefault();
            // Changes are applied unless a SystemDefinitionTag exists and explicitly sets
            // DoNotApplyChangesToSystemDefinition to true. No tag means apply.
            return systemDefinitionTag?.DoNotApplyChangesToSystemDefinition != true;
        }

        #region IntermediateRules
        void RunIntermediateRules(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            // The resize make-space step is skipped whenever the context carries an AutoLayoutTag.
            if (!context.HasTag(typeof(AutoLayoutTag)))
            {
                // place any items that contained within bounding box made by a new resize of a node
                var resizeChanges = context.MergeItems<BoundsChangeMerger<MappingDiagramNode>>().Where(element => element.IsResize);
                MakeSpaceIfNecessary(resizeChanges, context);
            }
        }
        #endregion

        #region FinalRules
        void RunFinalRules(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            // This part of the Rule checks the state of all MappingDiagramNodeTerminals after the end of every transaction and updates
            // the Terminal data type according to the wires on them.
            var nodesWithChangesToBackTrookCheck = new HashSet<MappingDiagramNodeTerminal>();

            foreach (var transaction in transactions)
            {
                var antiquatedTerminal = GetAntiquatedTerminal(transaction);
                if (antiquatedTerminal != null)
                {
                    // The base nodes have been swapped while there is still a wire on the terminal, so we need to eventually remove the
                    // terminal regardless of whether there are wires so that the terminal's name and data type can be correctly set.
                    nodesWithChangesToBackTrookCheck.Add(antiquatedTerminal);
                }

                HandleBaseNodeChange(transaction);
                HandleBaseNodeNameChange(transaction);
                HandleAliasLinkedChannelChanges(transaction);
                HandleDisconnectedTerminalChanges(transaction);
            }

            // Data types are updated after every transaction is handled, so each terminal sees its
            // final base nodes.
            foreach (var nodeTerminal in nodesWithChangesToBackTrookCheck)
            {
                // Could have been modified to now have multiple BaseNodes
                nodeTerminal.UpdateDataType();
            }

            // this part of our rules reflects nodes into the system definition - the rest of this function maintains that link

            var systemDefinition = context.GetTag<SystemDefinitionTag>().FirstOrDefault();
            // The terminal fixes above still run when reflection is disabled. Only pushing changes
            // into the system definition is skipped. This reads the tag from the rule context, not
            // from each item's transaction.
            if (systemDefinition?.DoNotApplyChangesToSystemDefinition ?? false)
            {
                return;
            }

            var modifiedWires = new HashSet<Wire>();

            // Only the last StartWiringTag and EndWiringTag terminals in the batch are kept. A
            // start terminal takes precedence for every modified wire, and both may be null.
            MappingDiagramNodeTerminal terminalToReflect = null;
            MappingDiagramNodeTerminal reconnectEndTerminal = null;

            foreach (var transaction in transactions)
            {
                if (transaction is OwnerComponentTransactionItem ownerTransaction)
                {
                    HandleOwnerChanges(ownerTransaction, modifiedWires);
                    // Owner transactions carry no property to switch on and are fully handled
                    // here.
                    continue;
                }

                var affectedElement = transaction.TargetElement as MappingDiagramNodeTerminal;

                switch (transaction.PropertyName)
                {
                    case "Text":
                        HandleLabelNameChange(transaction);
                        break;
                    case "StartWiringTag":
                        reconnectEndTerminal = affectedElement;
                        break;
                    case "EndWiringTag":
                        terminalToReflect = affectedElement;
                        break;
                }
            }

            foreach (var wire in modifiedWires)
            {
                // Every modified wire is reflected against the same single terminal, not one per
                // wire.
                wire.ReflectWireToSystemDefinition(reconnectEndTerminal ?? terminalToReflect);
            }
        }

        private void HandleBaseNodeChange(TransactionItem transaction)
        {
            if (transaction.PropertyName == "BaseNode")
            {
                var changedBaseNodeWrapper = transaction.TargetElement as BaseNodeWrapper;
                var baseNodeWrapper = changedBaseNodeWrapper;

                // Enlisting IsRemovedContent records a change of that property on the owning
                // terminal in the current transaction. Unrooted wrappers are ignored.
                if (changedBaseNodeWrapper != null && baseNodeWrapper.Rooted)
                {
                    if (baseNodeWrapper.Owner is MappingDiagramNodeTerminal ownerTerminal)
                    {
                        ownerTerminal.TransactionRecruiter.EnlistPropertyChanged(
                            ownerTerminal,
                            nameof(MappingDiagramNodeTerminal.IsRemovedContent));
                    }
                }
            }
        }

        private void HandleBaseNodeNameChange(TransactionItem transaction)
        {
            var baseNodeTransactionItem = transaction as TypedBaseNodePropertyTransactionItem<string>;
            if (baseNodeTransactionItem != null && transaction.PropertyName == "BaseNodeName")
            {
                var baseNode = baseNodeTransactionItem.TargetBaseNode;
                var targetDefinitionElements = GetTargetDefinitionsInSystemDefinition(transaction.TargetElement);

                foreach (var targetDefinition in targetDefinitionElements)
                {
                    var correspondingContent = targetDefinition.RootDiagram.FindChannelDiagramContentForBaseNode(baseNode);
                    // A single-channel terminal takes the new default name. For a node, only
                    // bundle terminals that have a base node under the renamed one and whose name
                    // still contains the old name are renamed. This is a substring test: old name
                    // "Engine" also matches a terminal named "Engine2".
                    if (correspondingContent is MappingDiagramNodeTerminal mappingDiagramNodeTerminal
                        && mappingDiagramNodeTerminal.HasSingleChannel)
                    {
                        // set the name of the terminal to the new default name
                        mappingDiagramNodeTerminal.SetNameToDefault();
                    }
                    else if (correspondingContent is MappingDiagramNode diagramNode)
                    {
                        // check for bundles
                        var terminalsToRename = diagramNode.MappingTerminals.Where(
                            t => t.BaseNodes.Any(
                                b => baseNode.IsSelfOrAncestorOf(b)) && t.Name.Contains(baseNodeTransactionItem.OldValueAsType));
                        foreach (var terminalToRename in terminalsToRename)
                        {
                            terminalToRename.SetNameToDefault();
                        }
                    }
                }
            }
        }

        private IEnumerable<TargetDefinition> GetTargetDefinitionsInSystemDefinition(Element systemDefinitionElement)
        {
            EnvoyManager matchingEmbeddedServices = null;
            // Other element kinds yield no manager, and the method returns an empty sequence,
            // never null.
            if (systemDefinitionElement is EnvoyManager envoyManager)
            {
                matchingEmbeddedServices = envoyManager;
            }
            else if (systemDefinitionElement.Definition is TargetDefinition targetDef)
            {
                matchingEmbeddedServices = targetDef.ElementServices.ReferencingEnvoy.EnvoyManager;
            }

            // The cast throws if a found envoy's reference definition is not a TargetDefinition.
            IEnumerable<TargetDefinition> returnValue = matchingEmbeddedServices?.FindTargetDefinitionEnvoys()?.Select(e => (TargetDefinition)e.ReferenceDefinition);
            return returnValue ?? Enumerable.Empty<TargetDefinition>();
        }

        private void HandleAliasLinkedChannelChanges(TransactionItem transaction)
        {
            var aliasTransactionItem = transaction as TypedBaseNodePropertyTransactionItem<BaseNodeType>;
            if (aliasTransactionItem != null && transaction.PropertyName == "Referenced Channel")
            {
                if (aliasTransactionItem.TargetBaseNode is SystemDefinitionAPI.Alias alias)
                {
                    BaseNodeType oldBaseNodeType = aliasTransactionItem.OldValueAsType;
                    BaseNodeType newBaseNodeType = aliasTransactionItem.NewValueAsType;
                    // Only a move from one channel to another is handled. Setting the channel from
                    // null, or clearing it to null, leaves every use untouched.
                    if (oldBaseNodeType != null && newBaseNodeType != null)
                    {
                        // Uses are matched by NodePath anywhere below the target element, not by
                        // object reference.
                        var allUses = transaction.TargetElement.GetDescendantsBreadthFirst(_ => true).OfType<BaseNodeWrapper>()
                            .Where(w => w.NodePath == alias.NodePath);

                        // When old and new channels resolve to the same owning target, wrappers
                        // keep their link and only the direction step below runs.
                        bool needsUpdate = !oldBaseNodeType.ResolvesToSameOwningTarget(newBaseNodeType);

                        foreach (var use in allUses)
                        {
                            if (needsUpdate)
                            {
                                // update the node state. either it now points to the same target as before, in which case we just update the reference
                                // or we need to snapshot the Alias and unlink it.
                                if (newBaseNodeType.ResolvesToSameOwningTarget(((TargetDefinition)use.Definition).Target.BaseNodeType))
                                {
                                    use.BaseNode = alias;
                                }
                                else
                                {
                                    use.SnapshotState();
                                    use.BaseNode = null;
                                }
                            }

                            // Wrappers unlinked just above no longer match and keep their
                            // direction.
                            if (use.BaseNode == alias)
                            {
                                // change any unconnected terminals "Direction" to the aliases'
                                if (use.Owner is MappingDiagramNodeTerminal mappingDiagramNodeTerminal
                                    && !mappingDiagramNodeTerminal.IsRemovedContent
                                    && mappingDiagramNodeTerminal.ConnectedWire == null)
                                {
                                    mappingDiagramNodeTerminal.Direction = mappingDiagramNodeTerminal.BaseNodes.GetDirectionHint();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void HandleDisconnectedTerminalChanges(TransactionItem transaction)
        {
            if (transaction.PropertyName == "ConnectedTerminal")
            {
                var changedTerminal = transaction.TargetElement as MappingDiagramNodeTerminal;
                var terminal = changedTerminal;

                // A terminal that loses its connection takes the direction hinted by its base
                // nodes. One without base nodes keeps its direction.
                if (changedTerminal != null && terminal.ConnectedTerminal == null && terminal.BaseNodes.Any())
                {
                    terminal.Direction = terminal.BaseNodes.GetDirectionHint();
                }
            }
        }

        private MappingDiagramNodeTerminal GetAntiquatedTerminal(TransactionItem transaction)
        {
            // Any owner change under a terminal, or a change to its BaseNodes property, marks the
            // terminal for a data type update.
            if (transaction is OwnerComponentTransactionItem ownerTransaction)
            {
                if (ownerTransaction.AnyOwner is MappingDiagramNodeTerminal ownerTerminal)
                {
                    return ownerTerminal;
                }

                return null;
            }

            var affectedElement = transaction.TargetElement as MappingDiagramNodeTerminal;
            if (affectedElement != null && transaction.PropertyName.Equals("BaseNodes"))
            {
                return affectedElement;
            }

            return null;
        }

        private void HandleOwnerChanges(OwnerComponentTransactionItem ownerTransaction, HashSet<Wire> modifiedWires)
        {
            // A wire terminal changing owner marks the wire for reflection, but only when that
            // owner is rooted.
            if (ownerTransaction.TargetElement is WireTerminal && ownerTransaction.AnyOwner.Rooted)
            {
                modifiedWires.Add((Wire)ownerTransaction.AnyOwner);
            }

            HandleBaseNodeWrapperOwnerChange(ownerTransaction);

            // if this is a new logical bundle, create a BaseNode
            var changedNode = ownerTransaction.TargetElement as MappingDiagramNode;
            var node = changedNode;
            // A node with no base node that goes from no owner to an owner is a new logical
            // bundle. The duplicate flag tells CreateBaseNode whether this is part of an
            // interactive duplicate.
            if (changedNode != null && node.BaseNode == null && ownerTransaction.OldOwner == null && ownerTransaction.NewOwner != null)
            {
                bool isInteractiveOperation = ownerTransaction.ParentTransaction.IsInteractiveOperation(InteractiveOperationKind.TransactionDuplicate);
                node.CreateBaseNode(node.Name, null, isInteractiveOperation);
            }
        }

        private void HandleBaseNodeWrapperOwnerChange(OwnerComponentTransactionItem ownerTransaction)
        {
            // If we have a BaseNode wrapper that's getting removed, we need to update our bundle
            if (ownerTransaction.TargetElement is BaseNodeWrapper && ownerTransaction.AnyOwner is MappingDiagramNodeTerminal mappingDiagramNodeTerminal
                && mappingDiagramNodeTerminal.Rooted
                && mappingDiagramNodeTerminal.IsBundle
                && mappingDiagramNodeTerminal.Direction == Direction.Destination)
            {
                // The bundle is expanded only when its remaining base nodes all share one data
                // source. Two nodes from the same source expand it, two from different sources
                // keep the bundle, and zero nodes gives no distinct source and keeps it.
                if (mappingDiagramNodeTerminal.BaseNodes.Select(bn => VeriStandSourceModelExtensions.GetDataSource(bn)).Distinct().HasExactly(1))
                {
                    mappingDiagramNodeTerminal.ExpandTerminal();
                }
            }
        }
        private void HandleLabelNameChange(TransactionItem transaction)
        {
            var changedNameLabel = transaction.TargetElement as DiagramLabel;
            var diagramElement = changedNameLabel?.AttachedTo;
            var mappingDiagramNodeTerminal = diagramElement as MappingDiagramNode;
            var labelText = changedNameLabel?.Text;
            var labelName = labelText;
            var baseNode = mappingDiagramNodeTerminal?.BaseNode;

            // Only a rooted label attached to a MappingDiagramNode that has a base node, and whose
            // text differs from the node name, is handled. Setting the label back to the node name
            // below therefore matches the name and is skipped on any later pass.
            if (changedNameLabel?.Rooted != true || mappingDiagramNodeTerminal == null
                || mappingDiagramNodeTerminal.Name == labelName || baseNode == null)
            {
                return;
            }

            bool renameSucceeded = false;
            var newNamePath = labelName;
            // The rename can change the requested path through the ref argument. The label is then
            // rewritten to the accepted path so label and node agree.
            if (mappingDiagramNodeTerminal.EnlistRenameBaseNode(baseNode, ref newNamePath))
            {
                renameSucceeded = true;
                if (labelName != newNamePath)
                {
                    labelName = newNamePath;
                    changedNameLabel.Text = newNamePath;
                }
            }
            else
            {
                // the rename failed, notify the user and send them back to the old name.
                LogHelper.LogUserMessage(mappingDiagramNodeTerminal.Host, new DebugMessage("Name Change", DebugMessageSeverity.Error, "Name change failed"));
            }

            // if either the new or old name was used, we need to update the node.
            if (renameSucceeded)
            {
                // change happened, update the node
                mappingDiagramNodeTerminal.Name = labelName;
            }
            else
            {
                // regenerate name from object model (ie undo the label change we just made).
                changedNameLabel.Text = mappingDiagramNodeTerminal.Name;
            }
        }
        #endregion

        #region AutoLayoutMakeSpace
        void MakeSpaceIfNecessary(IEnumerable<BoundsChange<MappingDiagramNode>> boundsChanges, IRuleExecuteContext context)
        {
            // The sequence is lazy, so Any and both loops below each re-run the resize filter.
            if (!boundsChanges.Any())
                return;

            var makeSpaceHelperTag = MakeSpaceHelperTag.GetTag(context);

            //Simple two part rule -
            //1. For each of the elements, initialize for sizing.
            //2. For each of the elements, call make space.
            foreach (var boundsMerger in boundsChanges)
            {
                makeSpaceHelperTag.InitializeForSizingElement(boundsMerger.TargetElement);
            }
            foreach (var boundsMerger in boundsChanges)
            {
                // Old bounds come from the merged change. New bounds are read from the element as
                // it is now.
                makeSpaceHelperTag.MakeSpaceOnResize(boundsMerger.TargetElement, boundsMerger.OldBounds, boundsMerger.TargetElement.Bounds, context, context.CommitLevel);
            }
        }
        #endregion
    }
}
