using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.CommonModel;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.Utilities;
using Path = System.IO.Path;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Useful methods for interacting with VeriStand System Definition's element model
    /// </summary>
    public static class VeriStandSourceModelExtensions
    {
        /// <summary>
        /// The property name under which rename transactions are recorded.
        /// </summary>
        public const string BaseNodeNameProperty = "BaseNodeName";

        /// <summary>
        /// Determines the common direction of the collection's members
        /// </summary>
        /// <param name="baseNodes">The objects to consider</param>
        /// <returns>The direction the group is hinting at</returns>
        public static Direction GetDirectionHint(this IEnumerable<BaseNode> baseNodes)
        {
            // Stays null until the first node, so an empty sequence yields NotSpecified.
            Direction? dir = null;

            foreach (var node in baseNodes)
            {
                var thisDir = GetDirectionHint(node);
                // A single Source decides the whole group at once. Example: Destination,
                // NotSpecified, Source gives Source.
                if (thisDir == Direction.Source)
                {
                    return thisDir;
                }

                if (!dir.HasValue)
                {
                    dir = thisDir;
                }
                else if (dir != thisDir)
                {
                    // A disagreement sticks, because once the result is NotSpecified, later
                    // Destinations never turn it back. Example: Destination, Destination gives
                    // Destination; Destination, NotSpecified, Destination gives NotSpecified.
                    dir = Direction.NotSpecified;
                }
            }

            return dir ?? Direction.NotSpecified;
        }

        /// <summary>
        /// Determines the direction for the channel, if possible.
        /// Otherwise, will return NotSpecified
        /// </summary>
        /// <param name="baseNode">The BaseNode from which this should be determined</param>
        /// <returns>The hinted Direction of the object, or NotSpecified</returns>
        public static Direction GetDirectionHint(this BaseNode baseNode)
        {
            // Anything that is not an IChannel stays NotSpecified.
            var direction = Direction.NotSpecified;

            if (baseNode is IChannel chan)
            {
                // A channel that is not writable hints Source.
                if (!chan.IsWritable)
                {
                    direction = Direction.Source;
                }
                else if (chan.DataSource != null)
                {
                    direction = Direction.Destination;
                }
            }

            return direction;
        }

        /// <summary>
        /// Determines if the node belongs to the same SystemDefinition target as the reference node
        /// </summary>
        /// <param name="baseNodeType">The BaseNode from which this should be determined</param>
        /// <param name="referenceBaseNodeType">The reference BaseNode with which we are checking</param>
        public static bool ResolvesToSameOwningTarget(this BaseNodeType baseNodeType, BaseNodeType referenceBaseNodeType)
        {
            // Each side is resolved to a channel when possible, otherwise compared as given. A
            // null on either side gives false.
            var node = NodeLookup.ResolveToAChannel(baseNodeType) ?? baseNodeType;
            var refNode = NodeLookup.ResolveToAChannel(referenceBaseNodeType) ?? referenceBaseNodeType;

            return node != null
                   && refNode != null
                   && NodeLookup.IsNodeUnderSameTarget(node, refNode);
        }

        public static bool IsReflectiveMemoryUsedByOwningTarget(this BaseNodeType baseNodeType)
        {
            // Returns false when there is no owning target, when it is not a Target, or when no
            // chassis list is available.
            var targetNode = NodeLookup.GetOwningTarget(baseNodeType);
            if (targetNode == null)
            {
                return false;
            }

            var target = Utilities.CreateBaseNodeFromSystemStorageNode(targetNode) as NationalInstruments.VeriStand.SystemDefinitionAPI.Target;
            if (target == null)
            {
                return false;
            }

            // Because IChassisSummary exposes both the data sharing and LabVIEW options in CobraLab,
            // we need to be sure that reflective memory is actually selected there.
            var chassii = target.GetHardware()?.GetChassisList();
            if (chassii == null)
            {
                return false;
            }

            // True as soon as any chassis has a reflective memory data sharing setting.
            return chassii.Any(c => c.GetDataSharing()?.GetReflectiveMemory() != null);
        }

        public static T DowncastCalculatedChannel<T>(this BaseNode baseNode) where T : SystemDefinitionAPI.CalculatedChannel
        {
            // The cast throws InvalidCastException unless baseNode is a CalculatedChannel. A
            // downcast result of a type other than T gives null.
            return ((SystemDefinitionAPI.CalculatedChannel) baseNode).Downcast() as T;
        }

        /// <summary>
        /// Imports aliases from a specified file into the system definitions associated with an element.
        /// </summary>
        /// <param name="systemDefinition">The system definition whose aliases will be imported into</param>
        /// <param name="filePath">The file path of the aliases file</param>
        /// <param name="forWho">The current transaction</param>
        public static void ImportAliasesFromFile(this SystemDefinition systemDefinition, string filePath, Element forWho)
        {
            // Imports without a tree filter, so every alias in the file is considered; the success
            // result is not passed on.
            ImportAliasesFromFile(systemDefinition, filePath, forWho, null);
        }

        /// <summary>
        /// Imports aliases from a specified file into the system definitions associated with an element.
        /// </summary>
        /// <param name="systemDefinition">The system definition whose aliases will be imported into</param>
        /// <param name="filePath">The file path of the aliases file</param>
        /// <param name="forWho">The current transaction</param>
        /// <param name="treeFilter">Tree nodes to which the aliases must belong to be included, or null to not filter</param>
        /// <returns>True if the alias file was successfully loaded, false otherwise</returns>
        public static bool ImportAliasesFromFile(this SystemDefinition systemDefinition, string filePath, Element forWho, IEnumerable<BaseNode> treeFilter)
        {
            var aliases = systemDefinition.Root.GetAliases();
            // Snapshot taken before the import: alias node path to linked channel. Paths found
            // here afterwards count as existing aliases, all others as added by the import.
            // ToDictionary throws if two aliases share a node path.
            var channelsByFrameworkPath = aliases.FindChildrenByGUID("2c11e122-dad9-44da-989c-a66ff203fa31")
                .OfType<Alias>()
                .ToDictionary(a => a.NodePath, a => a.LinkedChannel);
            // Folder paths before the import, compared afterwards so that only folders the import
            // created get enlisted.
            var aliasFoldersBefore = aliases.FindChildrenByGUID("A579F6FF-5680-1F22-249C-2C499E16CDB8").Select(f => f.NodePath).ToList();

            if (treeFilter == null)
            {
                // With no filter, the alias section itself is the only folder, so every alias path
                // under it passes the prefix test.
                treeFilter = aliases.ToEnumerable();
            }

            var importSucceeds = true;
            try
            {
                // Prefix match on node path text: an alias path passes when it begins with the
                // NodePath of any folder in treeFilter.
                aliases.ImportAliasesFromFile(filePath, aliasPath => treeFilter.Any(folder => aliasPath.StartsWith(folder.NodePath)));
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // A failed import still falls through to the syncing below, so whatever it
                // attached before failing is enlisted. The caller only sees false.
                importSucceeds = false;
            }

            //We always need to sync the alias folders to what we just loaded so we dont loose ones with no aliases in them.
            foreach (var folder in aliases.FindChildrenByGUID("A579F6FF-5680-1F22-249C-2C499E16CDB8").Where(folder => !aliasFoldersBefore.Contains(folder.NodePath)))
            {
                // skipAdd is true because the import has already attached the folder, so only the
                // undo/redo item is recorded.
                forWho.EnlistBaseNodeAdd(folder.GetParent(), folder, true);
            }
            foreach (var alias in aliases.FindChildrenByGUID("2c11e122-dad9-44da-989c-a66ff203fa31").OfType<Alias>())
            {
                if (channelsByFrameworkPath.TryGetValue(alias.NodePath, out var newChannel))
                {
                    if (newChannel != alias.LinkedChannel)
                    {
                        // The dictionary holds each alias's link from before the import, so that
                        // link goes in as the old value and the link the import left goes in as
                        // the new one. Undo therefore restores the pre-import channel through the
                        // setter.
                        forWho.TransactionRecruiter.RecordTransaction(
                            new TypedBaseNodePropertyTransactionItem<BaseNodeType>(forWho, alias, "Referenced Channel", newChannel?.BaseNodeType,
                                alias.LinkedChannel?.BaseNodeType, (v, r) => { alias.BaseNodeType.SetDependentNodeValue("Referenced Channel", v); })
                            {Hints = TransactionHints.Semantic});
                    }
                }
                else
                {
                    // An alias whose path was not there before was created by the import, so it is
                    // enlisted as an add without being attached again.
                    forWho.EnlistBaseNodeAdd(alias.GetParent(), alias, true);
                }
            }

            return importSucceeds;
        }

        public static IEnumerable<MappingImportResult> ImportMappingsFromFile(this Root root,
                                                                              string filePath,
                                                                              Element forWho)
        {
            // The list is built eagerly, one result per CSV row, so every row is processed before
            // this returns.
            var results = new List<MappingImportResult>();

            foreach (var mapping in CsvReader.LoadCsvFile(filePath))
            {
                results.Add(new MappingImportResult(root, mapping, forWho));
            }

            return results;
        }

        public static void ExportMappingsToFile(this Root root, string filePath)
        {
            root.GetChannelMappings(out var sources, out var destinations);

            // Tab-separated output; the StreamWriter replaces any existing file at filePath.
            using (var csvWriter = new CsvWriter(new System.IO.StreamWriter(filePath), "\t"))
            {
                // Sources and destinations are paired by index, so destinations must hold at least
                // as many entries as sources.
                for (int i = 0; i < sources.Length; i++)
                {
                    csvWriter.WriteMultipleElementLine(new string[] { sources[i], destinations[i] });
                }
            }
        }

        /// <summary>
        /// Given an element and a baseNode, find terminal Content whose Source represents the given baseNode. If not
        /// found, return null.
        /// </summary>
        /// <param name="forWho">The Element.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <returns>The MappingDiagramNodeTerminal.</returns>
        public static MappingDiagramNodeTerminal FindTerminalForBaseNode(this Element forWho, BaseNode baseNode)
        {
            using (forWho.AcquireModelReadLock())
            {
                var content = forWho.FindChannelDiagramContentForBaseNode(baseNode);
                // A calculated channel counts through its own terminal; any other content gives
                // null.
                return content as MappingDiagramNodeTerminal ?? (content as Mapping.CalculatedChannel)?.CalculatedChannelTerminal;
            }
        }

        /// <summary>
        /// Given an element and a baseNode, find (and if necessary add) a terminal Content whose Source represents the
        /// given baseNode.
        /// </summary>
        /// <param name="forWho">The Element.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <returns>The MappingDiagramNodeTerminal.</returns>
        public static MappingDiagramNodeTerminal FindOrCreateTerminalForBaseNode(this Element forWho, BaseNode baseNode)
        {
            using (forWho.AcquireModelReadLock())
            {
                // Only content that is itself a MappingDiagramNodeTerminal counts as found here.
                // Anything else, including a calculated channel, leads to a new terminal on the
                // enclosing MappingDiagramNode, using the node's direction hint.
                if (!(forWho.FindChannelDiagramContentForBaseNode(baseNode) is MappingDiagramNodeTerminal returnValue))
                {
                    var applicableNode = forWho.FindNodeForBaseNode(baseNode);
                    Log.AssertIsNotNull(271040826, applicableNode, "If we don't find a node, then we've gone seriously wrong, as no node is a parent of the passed in baseNode.");
                    returnValue = applicableNode.AddMappingTerminal(baseNode, baseNode.GetDirectionHint());
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Given a set of channel mapping diagrams and a baseNode, find the best node to attach it to. Nodes whose
        /// target resolves to the same owning target as the baseNode are preferred; otherwise the first node found is
        /// returned, or null if there is none.
        /// </summary>
        /// <param name="diagrams">The channel mapping diagram enumerable.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <returns></returns>
        public static MappingDiagramNode FindNodeForBaseNode(this IEnumerable<ChannelMappingDiagram> diagrams, BaseNode baseNode)
        {
            // OrderByDescending on a bool puts true first, and LINQ ordering is stable, so among
            // nodes that tie the earliest diagram wins.
            return diagrams.Select(diagram => diagram.FindNodeForBaseNode(baseNode))
                .WhereNotNull()
                .OrderByDescending(n => ResolvesToSameOwningTarget(n.Target?.BaseNodeType, baseNode.BaseNodeType))
                .FirstOrDefault();
        }

        /// <summary>
        /// Find the MappingDiagramNode in the forWho element that is associated with the given baseNode.
        /// </summary>
        /// <param name="forWho">For who.</param>
        /// <param name="baseNode">For base node.</param>
        /// <returns></returns>
        public static MappingDiagramNode FindNodeForBaseNode(this Element forWho, BaseNode baseNode)
        {
            using (forWho.AcquireModelReadLock())
            {
                // The nearest MappingDiagramNode at or above the content.
                return forWho.FindChannelDiagramContentForBaseNode(baseNode)?.GetFirstSelfAndAncestorOfType<MappingDiagramNode>();
            }
        }
        
        /// <summary>
        /// Given an element and NodeStorage node, find the closest Content to the node that itself corresponds to a
        /// BaseNodeWrapper, and return that value.
        /// </summary>
        /// <param name="forWho">The Element.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <returns>The Content if found, or null.</returns>
        public static Content FindChannelDiagramContentForBaseNode(this Element forWho, BaseNode baseNode)
        {
            // Target is the default point where the upward search stops.
            return forWho.FindChannelDiagramContentForBaseNode(baseNode, IsTarget);
        }
        
        /// <summary>
        /// Given an element, NodeStorage node, and a target stop condition, find the closest Content to the node that itself corresponds to a BaseNodeWrapper along the path to the target node, and return that value.
        /// </summary>
        /// <param name="forWho">The Element.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <param name="stopCondition">A function to check if this is the place the search should stop.</param>
        /// <returns>The Content if found, or null.</returns>
        public static Content FindChannelDiagramContentForBaseNode(this Element forWho, BaseNode baseNode, Func<BaseNode, bool> stopCondition)
        {
            var content = forWho.FindContentForBaseNode(baseNode, stopCondition);
            // A Content that belongs to a BaseNodeWrapper is replaced by the wrapper's owner.
            return content != null ? BaseNodeWrapper.WrapperOwnerOrSelf(content) : null;
        }

        /// <summary>
        /// Given an element, NodeStorage node, and a target stop condition, find the closest Content to the node, and return that value.
        /// </summary>
        /// <param name="forWho">The Element.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <param name="stopCondition">A function to check if this is the place the search should stop.</param>
        /// <returns>The Content if found, or null.</returns>
        public static Content FindContentForBaseNode(this Element forWho, BaseNode baseNode, Func<BaseNode, bool> stopCondition)
        {
            Content content = null;
            using (forWho.AcquireModelReadLock())  // Should readlock to protect channelDiagramContent::BaseNodeToContentTable
            {
                // Walks from baseNode toward the root with one lookup per node, stopping at the
                // first Content found. The starting node is always looked up. An ancestor that
                // satisfies stopCondition ends the walk before it is looked up itself. A null
                // stopCondition walks up to the root.
                while (baseNode != null && content == null)
                {
                    content = BaseNodeToContentTable.GetContent(baseNode, forWho);
                    // GetParent overwrites baseNode, so from here on baseNode is the parent that
                    // the stop test and the next lookup see.
                    if (!baseNode.GetParent(out baseNode))
                    {
                        break; // Not really expected to happen because the parent is the root, which should be a node                    
                    }

                    if (stopCondition != null && stopCondition(baseNode))
                    {
                        break; // Looked from base up to the target which should have a Content, but we didn't find one
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Function that checks if an object is a target node or not
        /// </summary>
        /// <param name="check">The object to check</param>
        /// <returns>True, if object is a target, false otherwise</returns>
        public static bool IsTarget(BaseNode check)
        {
            return check is Target;
        }

        /// <summary>
        /// Determine the proper namespaced name for the given channel, with the given owner.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="owner">Possible owner node of the channel.</param>
        /// <returns>A fully qualified name properly namespaced within the owner.</returns>
        public static string CreateNamespacedName(this BaseNode channel, BaseNode owner)
        {
            return CreateNamespacedName(channel?.NodePath, owner?.NodePath);
        }
        
        public static string CreateNamespacedName(this string childNodePath, string ownerNodePath)
        {
            // A null or empty path on either side returns the child path unchanged, or an empty
            // string for a null child.
            if (string.IsNullOrEmpty(childNodePath) || string.IsNullOrEmpty(ownerNodePath)) { return childNodePath ?? string.Empty; }
            // Every occurrence of the owner path text is removed, and the rest is split into
            // segments joined with dots. Example: the owner path followed by the segments Channels
            // and Speed gives "Channels.Speed".
            var children = StringArrayToNodePathUtils.NodePathToStringArray(childNodePath.Replace(ownerNodePath, string.Empty));
            return string.Join(".", children).TrimStart('.');
        }
        
        /// <summary>
        /// Format a set of node paths into a user-friendly summary that will fit in a GUI.
        /// </summary>
        /// <param name="nodePaths">List of full node paths, for example "\\Targets\\Cool Target\\Channels"</param>
        /// <param name="owner">The owner node, which is used to "trim" the full path to a user-friendly summary</param>
        /// <returns>A string like "SomeChannel\nAnotherChannel\n..."</returns>
        public static string FormatNamespacedChannelNames(this IEnumerable<string> nodePaths, BaseNode owner)
        {
            var namespaceStringBuilder = new StringBuilder();
            // At most two names are shown, and "..." marks more. Example: three paths give the
            // first two names and "..." on separate lines, while two paths give just the two
            // names. The trailing newline is trimmed. nodePaths is enumerated twice, here and by
            // HasMoreThan.
            foreach (var nodePath in nodePaths.Take(2))
            {
                namespaceStringBuilder.AppendLine(CreateNamespacedName(nodePath, owner.NodePath));
            }

            if (nodePaths.HasMoreThan(2)) { namespaceStringBuilder.Append("..."); }

            return namespaceStringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Add a BaseNode to an element as an add transaction.
        /// </summary>
        /// <typeparam name="TOwner">The BaseNode owner type.</typeparam>
        /// <typeparam name="TChild">The BaseNode child type.</typeparam>
        /// <param name="element">The element.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="child">The child.</param>
        public static void EnlistBaseNodeAdd<TOwner, TChild>(this Element element, TOwner owner, TChild child)
            where TOwner : BaseNode
            where TChild : BaseNode
        {
            element.EnlistBaseNodeAdd(owner, child, false);
        }

        /// <summary>
        /// Add a BaseNode to an element as an add transaction.
        /// </summary>
        /// <typeparam name="TOwner">The BaseNode owner type.</typeparam>
        /// <typeparam name="TChild">The BaseNode child type.</typeparam>
        /// <param name="element">The element.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="child">The child.</param>
        /// <param name="skipAdd">Determines if the item is already added to the owner.</param>
        public static void EnlistBaseNodeAdd<TOwner, TChild>(this Element element, TOwner owner, TChild child, bool skipAdd)
            where TOwner : BaseNode
            where TChild : BaseNode
        {
            // skipAdd is for children already attached to owner, as the alias import passes it;
            // only the undo/redo item is recorded then.
            if (!skipAdd)
            {
                owner.AddChild(child);
            }

            // The same child is passed as both old and new value, and the callback acts only on
            // the reason, undo or redo.
            element.TransactionRecruiter.EnlistPropertyItem(element,
                "BaseNode",
                child,
                child,
                (v, r) => HandleUndoRedoAddNode(owner, child, r),
                TransactionHints.Semantic);
        }

        /// <summary>
        /// Adds a child BaseNode to parent BaseNode
        /// Instead of the AddRemove helper, this allows proper namespacing of these objects
        /// </summary>
        /// <param name="parent">The parent node</param>
        /// <param name="child">The child node</param>
        /// <returns>True, if successful. Not successful only on error.</returns>
        public static bool AddChild(this BaseNode parent, BaseNode child)
        {
            // Only SectionType parents accept children; any other parent returns false with
            // nothing added.
            if (!(parent.BaseNodeType is SectionType parentType))
            {
                return false;
            }

            try
            {
                // Channel, section and alias types are supported, and any other child type falls
                // through to false. Each is wrapped in a one-element array because the Add methods
                // take arrays by ref.
                switch (child.BaseNodeType)
                {
                    case ChannelType channelType:
                        var channelTypes = new[] {channelType};
                        parentType.AddMultipleChannelType(ref channelTypes, DuplicateOp.NoSort);
                        return true;
                    case SectionType sectionType:
                        var sectionTypes = new[] {sectionType};
                        parentType.AddMultipleSectionType(ref sectionTypes, DuplicateOp.NoSort);
                        return true;
                    case AliasType aliasType:
                        var aliasTypes = new[] {aliasType};
                        parentType.AddMultipleAliasType(ref aliasTypes, DuplicateOp.NoSort);
                        return true;
                }
            }
            catch (NationalInstruments.VeriStand.DataTypes.VeriStandException vsException)
            {
                // A VeriStandException is logged and turned into false; other exceptions
                // propagate.
                Log.ReportErrorInternal(786511709, vsException);
            }

            return false;
        }

        private static void HandleUndoRedoAddNode<TOwner, TChild>(TOwner parent, TChild child, TransactionItemCallbackReason r)
            where TOwner : BaseNode
            where TChild : BaseNode
        {
            if (r == TransactionItemCallbackReason.Undo)
            {
                // Undo of an add detaches the child; redo attaches the same instance again through
                // AddChild.
                child.BaseNodeType.RemoveNode(true);
            }
            else if (r == TransactionItemCallbackReason.Redo)
            {
                parent.AddChild(child);
            }
        }
        
        /// <summary>
        /// Remove a BaseNode from the element as a remove transaction.
        /// </summary>
        /// <typeparam name="TOwner">The BaseNode owner type.</typeparam>
        /// <typeparam name="TChild">The BaseNode child type.</typeparam>
        /// <param name="element">The element.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="child">The child to remove.</param>
        public static void EnlistBaseNodeRemove<TOwner, TChild>(this Element element,
            TOwner owner,
            TChild child)
            where TOwner : BaseNode
            where TChild : BaseNode
        {
            // Observers are enlisted first, while the subtree is still attached and its node paths
            // can be compared. The removal follows, and then its own undo item.
            EnlistRemovalForObservingNodes(element, child.BaseNodeType);
            child.BaseNodeType.RemoveNode(true);
            element.TransactionRecruiter.EnlistPropertyItem(element,
                "BaseNode",
                child,
                child,
                (v, r) => HandleUndoRedoRemoveNode(owner, child, r),
                TransactionHints.Semantic);
        }

        private static void EnlistRemovalForObservingNodes(Element element, BaseNodeType removedNode)
        {
            // properties on adjacent channels that (may) reference this channel or its children
            foreach (var removedElement in removedNode.GetNodeChildren(true).Append(removedNode))
            {
                foreach (var observer in removedElement.GetObservingNodes())
                {
                    foreach (var property in observer.Properties.Where(p => p.Item is DependentNodeProperty))
                    {
                        // Copied so the closure keeps this property's name.
                        string propertyName = property.Name;

                        // Only dependent-node properties whose stored path equals this node's path
                        // are enlisted.
                        if (((DependentNodeProperty)property.Item).Path == removedElement.NodePath)
                        {
                            element.TransactionRecruiter.EnlistPropertyItem(element,
                                "BaseNode",
                                removedElement,
                                removedElement,
                                (v, r) => HandleUndoRedoRemoveNodeForObserver(observer, propertyName, removedElement, r),
                                TransactionHints.Semantic);
                        }
                    }
                }
            }
        }

        private static void HandleUndoRedoRemoveNodeForObserver(BaseNodeType observer, string propertyName, BaseNodeType removedNode, TransactionItemCallbackReason r)
        {
            // Only undo acts here, pointing the observer back at the restored node. On redo, the
            // node removal item removes the node again.
            if (r == TransactionItemCallbackReason.Undo)
            {
                observer.SetDependentNodeValue(propertyName, removedNode);
            }
        }

        private static void HandleUndoRedoRemoveNode<TOwner, TChild>(TOwner parent, TChild child, TransactionItemCallbackReason r)
            where TOwner : BaseNode
            where TChild : BaseNode
        {
            if (r == TransactionItemCallbackReason.Redo)
            {
                // The inverse of the add case: redo detaches the child again, undo reattaches the
                // same instance under parent.
                child.BaseNodeType.RemoveNode(true);
            }
            else if (r == TransactionItemCallbackReason.Undo)
            {
                parent.AddChild(child);
            }
        }

        /// <summary>
        /// Rename a BaseNode to the specified name. If the new name is not unique, the BaseNode will be renamed to a
        /// unique name and that value will be given back to the caller.
        /// </summary>
        /// <param name="element">The current transaction.</param>
        /// <param name="baseNode">The node to be renamed.</param>
        /// <param name="newName">The new name for the BaseNode and the name that it is actually renamed to.</param>
        /// <returns>Returns whether or not the rename was successful.</returns>
        public static bool EnlistRenameBaseNode(this Element element, BaseNode baseNode,
            ref string newName)
        {
            var oldName = baseNode.Name;
            // The same name counts as success with nothing enlisted. String comparison is exact,
            // so a case-only change goes on to rename.
            if (oldName == newName)
            {
                return true;
            }

            baseNode.BaseNodeType.GetParent(out var parentBaseNodeType);
            // The requested name is replaced by one unique among the parent's children before
            // renaming. It is written back through ref even when the rename then fails, so the
            // caller sees the name actually tried.
            newName = VeriStandHelper.FindUniqueNameForChild(parentBaseNodeType, newName, true);

            if (baseNode.RenameNode(newName))
            {
                // Undo and redo call RenameNode directly with the stored name, without a second
                // uniqueness check.
                element.TransactionRecruiter.EnlistBaseNodePropertyItem(element, baseNode, BaseNodeNameProperty, oldName, newName,
                    (v, r) => { baseNode.RenameNode(v); },
                    TransactionHints.Semantic);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enlists the current description as the undo value before applying the new one; an
        /// unchanged description enlists nothing.
        /// </summary>
        public static void EnlistSetDescription(this Element element, BaseNode baseNode, string description)
        {
            // UI controls will send initial change setting it instead to a blank string
            if (description != baseNode.Description)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    "Description",
                    baseNode.Description,
                    description,
                    (v, r) => { baseNode.Description = v; },
                    TransactionHints.Semantic);
                baseNode.Description = description;
            }
        }

        public static void EnlistSetUnits(this Element element, BaseNode baseNode, string units)
        {
            var channel = baseNode as IChannel;
            // A node that is not an IChannel fails this check, because channel comes from the
            // as-cast above.
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));
            if (units != channel.Units)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    "Units",
                    channel.Units,
                    units,
                    (v, r) => { channel.Units = v; },
                    TransactionHints.Semantic);
                channel.Units = units;
            }
        }

        /// <summary>
        /// Exact double comparison, so a NaN initial value never equals itself and is enlisted on
        /// every call.
        /// </summary>
        public static void EnlistSetInitialValue(this Element element, UserChannel channel, double initialValue)
        {
            // UI controls will initially set it to 0.0
            if (initialValue != channel.InitialValue)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    "InitialValue",
                    channel.InitialValue,
                    initialValue,
                    (v, r) => { channel.InitialValue = v; },
                    TransactionHints.Semantic);
                channel.InitialValue = initialValue;
            }
        }

        /// <summary>
        /// Sets the referenced node value on the BaseNode using "propertyName" as the key.
        /// </summary>
        /// <param name="element">The current transaction.</param>
        /// <param name="baseNode">base node.</param>
        /// <param name="propertyName">The property's name key.</param>
        /// <param name="dependentNode">The new referenced node value.</param>
        /// <param name="forceEnlist">If true, will always enlist an item, even if the value is unchanged.</param>
        public static void EnlistSetDependentNodeValue(this Element element, BaseNode baseNode, string propertyName, BaseNode dependentNode, bool forceEnlist = false)
        {
            BaseNodeType currentValue = null;
            var setValue = dependentNode?.BaseNodeType;

            baseNode.BaseNodeType.GetDependentNodeValue(propertyName, out currentValue);
            // Node types are compared by reference, and forceEnlist records an item even when the
            // node already points at setValue. A null dependentNode sets the property to null; it
            // does not remove it.
            if (currentValue != setValue || forceEnlist)
            {
                element.TransactionRecruiter.EnlistBaseNodePropertyItem(
                    element,
                    baseNode,
                    propertyName, 
                    currentValue, 
                    setValue,
                    (v, r) => baseNode.BaseNodeType.SetDependentNodeValue(propertyName, v),
                    TransactionHints.Semantic);

                baseNode.BaseNodeType.SetDependentNodeValue(propertyName, setValue);
            }
        }
        
        /// <summary>
        /// Adds the referenced node value on the BaseNode using "propertyName" as the key.
        /// </summary>
        /// <param name="element">The current transaction.</param>
        /// <param name="baseNode">The base node.</param>
        /// <param name="dependentNode">The new referenced node value.</param>
        /// <param name="propertyName">The property's name key.</param>
        public static void EnlistAddDependentNode(this Element element, BaseNode baseNode, BaseNode dependentNode, string propertyName)
        {
            // Verify that this node does not already have a dependent node property
            if (baseNode.BaseNodeType.GetDependentNodeValue(propertyName, out var unused))
            {
                // A duplicate is only logged, and the property is still overwritten below.
                Log.ReportErrorInternal(1811313349, "The dependent node property already exists on the specified node.");
            }

            element.TransactionRecruiter.EnlistPropertyItem(element,
                propertyName,
                dependentNode,
                dependentNode,
                (v, r) => HandleUndoRedoAddDependentNode(baseNode, v, propertyName, r),
                TransactionHints.Semantic);

            baseNode.BaseNodeType.SetDependentNodeValue(propertyName, dependentNode?.BaseNodeType);
        }

        private static void HandleUndoRedoAddDependentNode(BaseNode baseNode, BaseNode dependentNode, string propertyName, TransactionItemCallbackReason r)
        {
            // Undo removes the property outright rather than restoring any earlier value.
            if (r == TransactionItemCallbackReason.Undo)
            {
                // Remove the property
                baseNode.BaseNodeType.RemoveProperty(propertyName);
            }
            else if (r == TransactionItemCallbackReason.Redo)
            {
                // Add the property
                baseNode.BaseNodeType.SetDependentNodeValue(propertyName, dependentNode?.BaseNodeType);
            }
        }

        /// <summary>
        /// Removes the referenced node value on the BaseNode using "propertyName" as the key.
        /// </summary>
        /// <param name="element">The current transaction.</param>
        /// <param name="baseNode">The base node.</param>
        /// <param name="propertyName">The property's name key.</param>
        public static void EnlistRemoveDependentNode(this Element element, BaseNode baseNode, string propertyName)
        {
            // Propertys can be null, even upon full SD load, so its not worth verifying that its not Null before using it

            if (baseNode.BaseNodeType.GetDependentNodeValue(propertyName, out var oldValue))
            {
                // The removed node is passed as both values so each callback receives it. Only an
                // existing property is enlisted and removed.
                element.TransactionRecruiter.EnlistPropertyItem(element, propertyName, oldValue, oldValue,
                    (v, r) => HandleUndoRedoRemoveDependentNode(baseNode, v, propertyName, r),
                    TransactionHints.Semantic);

                // Remove the property
                baseNode.BaseNodeType.RemoveProperty(propertyName);
            }
        }

        private static void HandleUndoRedoRemoveDependentNode(BaseNode baseNode, BaseNodeType dependentNode, string propertyName, TransactionItemCallbackReason r)
        {
            if (r == TransactionItemCallbackReason.Undo)
            {
                // Add the property
                baseNode.BaseNodeType.SetDependentNodeValue(propertyName, dependentNode);
            }
            else if (r == TransactionItemCallbackReason.Redo)
            {
                // Remove the property
                baseNode.BaseNodeType.RemoveProperty(propertyName);
            }
        }

        public static void EnlistAddError(this Element element, BaseNode baseNode, string key, bool isError, int errorCode, string message)
        {
            if (baseNode.BaseNodeType.Errors.Any(e => e.Key == key))
            {
                // A duplicate key is only logged, and the error is still added below.
                Log.ReportErrorInternal(3441764653, "An error with the specified key already exists on the node.");
            }

            // The error's fields travel as one tuple so that redo can add the same error again.
            element.TransactionRecruiter.EnlistPropertyItem(
                element,
                "Error",
                (key, isError, errorCode, message),
                (key, isError, errorCode, message),
                (v, r) => HandleUndoRedoEnlistAddError(baseNode, v.Item1, v.Item2, v.Item3, v.Item4, r),
                TransactionHints.Semantic);
            
            baseNode.BaseNodeType.AddError(key, isError, errorCode, message);
        }

        private static void HandleUndoRedoEnlistAddError(BaseNode baseNode, string key, bool isError, int errorCode, string message, TransactionItemCallbackReason r)
        {
            if (r == TransactionItemCallbackReason.Undo)
            {
                baseNode.BaseNodeType.RemoveError(key);
            }
            else if (r == TransactionItemCallbackReason.Redo)
            {
                baseNode.BaseNodeType.AddError(key, isError, errorCode, message);
            }
        }

        public static void EnlistRemoveError(this Element element, BaseNode baseNode, ErrorEntry errorEntry)
        {
            // Contains uses ErrorEntry equality, while the removal below goes by key alone.
            if (baseNode.BaseNodeType.Errors.Contains(errorEntry))
            {
                element.TransactionRecruiter.EnlistPropertyItem(
                    element,
                    "Error",
                    errorEntry,
                    errorEntry,
                    (v, r) => HandleUndoRedoEnlistRemoveError(baseNode, errorEntry, r),
                    TransactionHints.Semantic);

                baseNode.BaseNodeType.RemoveError(errorEntry.Key);
            }
        }

        private static void HandleUndoRedoEnlistRemoveError(BaseNode baseNode, ErrorEntry errorEntry, TransactionItemCallbackReason r)
        {
            if (r == TransactionItemCallbackReason.Undo)
            {
                baseNode.BaseNodeType.AddError(errorEntry.Key, errorEntry.IsError, errorEntry.Code, errorEntry.Message);
            }
            else if (r == TransactionItemCallbackReason.Redo)
            {
                baseNode.BaseNodeType.RemoveError(errorEntry.Key);
            }
        }

        public static void EnlistSetDoubleProperty(this Element element, BaseNode baseNode, string propertyName, double value)
        {
            // When the property is absent, oldVal is whatever GetDoubleProperty assigns to its out
            // parameter, and that becomes the undo value. The comparison is exact, so NaN is
            // enlisted on every call.
            baseNode.BaseNodeType.GetDoubleProperty(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetDoubleProperty(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetDoubleProperty(propertyName, value);
            }
        }

        public static void EnlistSetU16Property(this Element element, BaseNode baseNode, string propertyName, ushort value)
        {
            // Same pattern as the double setter: enlist the old value, then apply, and do nothing
            // when the values are equal.
            baseNode.BaseNodeType.GetU16Property(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetU16Property(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetU16Property(propertyName, value);
            }
        }


        public static void EnlistSetU32Property(this Element element, BaseNode baseNode, string propertyName, uint value)
        {
            // Same pattern as the double setter, for unsigned 32-bit values.
            baseNode.BaseNodeType.GetU32Property(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetU32Property(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetU32Property(propertyName, value);
            }
        }

        public static void EnlistSetI32Property(this Element element, BaseNode baseNode, string propertyName, int value)
        {
            // Same pattern as the double setter, for signed 32-bit values.
            baseNode.BaseNodeType.GetI32Property(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetI32Property(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetI32Property(propertyName, value);
            }
        }

        public static void EnlistSetStringProperty(this Element element, BaseNode baseNode, string propertyName, string value)
        {
            // String == is ordinal, so a case-only change is enlisted.
            baseNode.BaseNodeType.GetStringProperty(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetStringProperty(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetStringProperty(propertyName, value);
            }
        }

        public static void EnlistSetStringArrayProperty(this Element element, BaseNode baseNode, string propertyName, string[] value)
        {
            // String arrays may easily be null
            baseNode.BaseNodeType.GetStringArrayProperty(propertyName, out var oldVal);
            // Both null means nothing to do, and one null is always a change. Otherwise the arrays
            // are compared element by element, so a new array {"a","b"} against a stored {"a","b"}
            // enlists nothing.
            if (oldVal == null && value == null)
            {
               return;
            }
            else if (oldVal == null || value == null || !oldVal.SequenceEqual(value))
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetStringArrayProperty(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetStringArrayProperty(propertyName, value);
            }
        }

        public static void EnlistSetBooleanProperty(this Element element, BaseNode baseNode, string propertyName, bool value)
        {
            // Same pattern as the double setter, for boolean values.
            baseNode.BaseNodeType.GetBooleanProperty(propertyName, out var oldVal);
            if (value != oldVal)
            {
                element.TransactionRecruiter.EnlistPropertyItem(element,
                    propertyName,
                    oldVal,
                    value,
                    (v, r) => { baseNode.BaseNodeType.SetBooleanProperty(propertyName, v); },
                    TransactionHints.Semantic);
                baseNode.BaseNodeType.SetBooleanProperty(propertyName, value);
            }
        }

        /// <summary>
        /// Gets the envoy from the project associated with the current SystemDefinitionPath stored in VeriStandHelper.
        /// </summary>
        /// <returns>Envoy for the active SystemDefinition.</returns>
        public static Envoy GetActiveSystemDefinitionEnvoy(this Project project)
        {
            var helper = project.Host.GetSharedExportedValue<VeriStandHelper>();
            var systemDefinitionPath = helper.SystemDefinitionPath;

            return GetSystemDefinitionEnvoy(project, systemDefinitionPath);
        }

        /// <summary>
        /// Gets the system definition element wrapping the SD file associated with the current SystemDefinitionPath stored in VeriStandHelper.
        /// </summary>
        /// <returns>System definition element wrapping the SD file associated with the current SystemDefinitionPath stored in VeriStandHelper.</returns>
        public static Element GetActiveSystemDefinitionElement(this ICompositionHost host)
        {
            // Null when the active project has no envoy for the helper's path.
            return host.GetActiveProject().GetActiveSystemDefinitionEnvoyManager();
        }

        /// <summary>
        /// Given a project, searches for a savedInProject SD envoy that matches the given path.
        /// </summary>
        /// <param name="project">Project</param>
        /// <param name="systemDefinitionPath">Path to a system definition</param>
        /// <returns>If found, the matching Envoy, otherwise null.</returns>
        public static Envoy GetSystemDefinitionEnvoy(this Project project, string systemDefinitionPath)
        {
            // The first envoy whose storage path matches, or null when none does.
            return project.EnvoyManagerReferencesInSourceFile.FirstOrDefault(e => e.MatchesStoragePath(systemDefinitionPath));
        }
        
        /// <summary>
        /// Gets the EnvoyManager for the active SystemDefinition.
        /// </summary>
        /// <param name="project">Project</param>
        /// <returns>The EnvoyManager for the active SD, or null otherwise.</returns>
        public static EnvoyManager GetActiveSystemDefinitionEnvoyManager(this Project project)
        {
            var systemDefenvoy = project.GetActiveSystemDefinitionEnvoy();
            return systemDefenvoy?.GetReferencedEnvoyManager();
        }
        
        /// <summary>
        /// Given a project, searches for a savedInProject SD envoy that matches the given path, and if not found,
        /// creates one.
        /// </summary>
        /// <param name="project">Project</param>
        /// <param name="systemDefinitionPath">Path to a system definition</param>
        /// <returns>If found, the matching Envoy, otherwise a newly created Envoy.</returns>
        public static Envoy GetOrCreateSystemDefinitionEnvoy(this Project project, string systemDefinitionPath)
        {
            var envoy = project.GetSystemDefinitionEnvoy(systemDefinitionPath);

            if (envoy == null)
            {
                string name = LongPath.GetFileName(systemDefinitionPath);
                // An envoy in the project file with the same last name segment but a path that did
                // not match is deleted, in its own committed transaction, before the new envoy is
                // created.
                Envoy badEnvoy = project.EnvoysInSourceFile.FirstOrDefault(e => e.Name.Last == name);
                if (badEnvoy != null)
                {
                    // With no path given, the deleted envoy's path is reused, so the replacement
                    // refers to the same file.
                    if (string.IsNullOrEmpty(systemDefinitionPath))
                    {
                        systemDefinitionPath = badEnvoy.GetFilePath();
                    }
                    using (var trans = project.TransactionManager.BeginTransaction("Remove old", TransactionPurpose.User))
                    {
                        badEnvoy.Delete();
                        trans.Commit();
                    }
                }

                // If the path is still empty, the project file's name is used with the extension
                // replaced. Example: a project stored as Bench with any extension gives
                // "Bench.nivssdf", with no directory.
                if (string.IsNullOrEmpty(systemDefinitionPath))
                {
                    // Use the name of the project file with a sdf file extension
                    systemDefinitionPath = LongPath.GetFileNameWithoutExtension(project.StoragePath) +
                                            ".nivssdf";
                }
                envoy = project.CreateSystemDefinitionEnvoy(systemDefinitionPath);
            }
            return envoy;
        }

        private static Envoy CreateSystemDefinitionEnvoy(this Project project, string path)
        {
            Envoy actualSdEnvoy;

            var fileTypeManager = project.Host.GetSharedExportedValue<IFileTypeManager>();
            using (var actTrans = project.TransactionManager.BeginTransaction("Add SystemDefinition document", TransactionPurpose.User))
            {
                IFileType sdFileType = fileTypeManager.GetFileType(SystemDefinitionDefinition.BindingKeyword);

                // Create a SystemDefinition
                if (!LongPathFile.Exists(path))
                {
                    // An existing file at the path is used as is; only a missing one is written,
                    // and a failed save is reported through Log.Assert.
                    var sysDef = new SystemDefinition(LongPath.GetFileNameWithoutExtension(path), string.Empty, string.Empty, new Version(2019, 0, 0, 0).ToString(), "Controller", "Windows", path);
                    Log.Assert(1546126071, sysDef.SaveSystemDefinitionFile(out var op), "Failure creating system definition: "+op);
                }

                // Create the envoy for that file in the active target.
                EnvoyCreateInfo sdCreateInfo = EnvoyCreateInfo.CreateForFile(SystemDefinitionDefinition.BindingKeyword, path);
                // The envoy is added under the project's active target, inside the same user
                // transaction.
                actualSdEnvoy = sdFileType.AddEnvoyForFile(project.ActiveTargetEnvoy, sdCreateInfo);

                // Save off changes.
                actTrans.Commit();
            }

            return actualSdEnvoy;
        }

        /// <summary>
        /// Determines if the the model element is associated with the SystemDefiniton that the project
        /// is working with.
        /// </summary>
        /// <param name="envoy">The model element we want to determine is a parent to the active SystemDefinition.</param>
        /// <returns>True if the envoy matches the storage path for the SD wish is specified in the VeriStandHelper singleton.</returns>
        internal static bool IsActiveSystemDefinitionEnvoy(this Envoy envoy)
        {
            var helper = envoy.Host.GetSharedExportedValue<VeriStandHelper>();
            string systemDefinitionFilePath = helper.SystemDefinitionPath;

            // Plain string equality, so the path must match the helper's exactly, including case.
            return envoy.GetFilePath() == systemDefinitionFilePath;
        }
        
        internal static async Task MakeActiveSystemDefinitionAsync(this Envoy envoy)
        {
            var helper = envoy.Host.GetSharedExportedValue<VeriStandHelper>();
            var currentPath = helper.SystemDefinitionPath;
            var envoyPath = envoy.GetFilePath();
            // Nothing happens when the envoy is already active; this comparison uses
            // LongPath.PathNameEquals. The legacy project is updated only after the load
            // completes.
            if (!LongPath.PathNameEquals(currentPath, envoyPath))
            {
                await helper.SetAndLoadActiveSystemDefinitionAsync(envoyPath);
                await envoy.Host.UpdateSystemDefinitionInLegacyProjectAsync();
            }
        }

        /// <summary>
        /// Gets the reference to embedded calibration definition
        /// </summary>
        /// <returns>Envoy for embedded calibration</returns>
        public static Envoy GetCalibrationEnvoy(this Project project)
        {
            // The first envoy with this keyword, or null.
            return project.FindEnvoysWithBindingKeyword((BindingKeyword)".nivscf").FirstOrDefault();
        }

        /// <summary>
        /// Sets the gateway address in the project for both the new project and the environment iobrowser versions.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="address">The new address to set.</param>
        public static void SetGatewayAddress(this Project project, string address)
        {
            // Order of updates: the gateway definition, then the helper, then the legacy project,
            // which is not awaited.
            project.SetGatewayDefinitionIPAddress(address);

            //Update the RequestHandler's ActiveMachine for now, in case we aren't running within the VenturaBrowser process, for local connections.
            //This should be deprecated for the new GatewayDefinition.
            project.Host.GetSharedExportedValue<VeriStandHelper>().Gateway = address;

            project.Host.SetGatewayAddressForLegacyProject(project.GetGatewayDefinition(), address);
        }

        internal static void SetGatewayDefinitionIPAddress(this Project project, string address)
        {
            using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Update value"))
            {
                project.GetGatewayDefinition().IPAddress = address;
                // The transaction may be null, so Commit runs only on a transaction begun here.
                transaction?.Commit();
            }
        }

        /// <summary>
        /// Sets the gateway address for the legacy project system.
        /// </summary>
        /// <param name="host">The ICompositionHost of the active project.</param>
        /// <param name="definition">The GatewayDefinition to read properties from.</param>
        /// <param name="address">The new address to set.</param>
        internal static void SetGatewayAddressForLegacyProject(this ICompositionHost host,
                                                               GatewayDefinition definition,
                                                               string address)
        {
            // -1 is what the legacy project receives for an indefinite timeout, the same value
            // SetIndefiniteDeploymentTimeout sends. Example: indefinite set with DeploymentTimeout
            // 30 gives -1; indefinite off gives 30.
            int timeout = definition.IndefiniteDeploymentTimeout ? -1 : definition.DeploymentTimeout;
            // Work item 752071, please avoid an unnecessary IGNORE await deficiency here
            AsyncHelpers.IgnoreAwait(host.SetLegacyProjectPropertiesAsync(address, timeout), "SetGatewayAddressForLegacyProject");
        }

        internal static async Task SetLegacyProjectPropertiesAsync(this ICompositionHost host,
                                                                   string address,
                                                                   int deployTimeout)
        {
            // Without a connection to the legacy project service, this does nothing.
            if (host.CanConnectToLegacyProjectService())
            {
                await host.GetLegacyProjectService().SetProjectPropertiesAsync(address, deployTimeout);
            }
        }

        /// <summary>
        /// Gets the gateway address of the project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>The project gateway address.</returns>
        public static string GetGatewayAddress(this Project project)
        {
            return project.GetGatewayDefinition().IPAddress;
        }

        /// <summary>
        /// Sets the deployment time out in the <see cref="Project"/>
        /// </summary>
        /// <param name="project">The current <see cref="Project"/></param>
        /// <param name="timeout">The deployment's new timeout value</param>
        public static void SetDeploymentTimeout(this Project project, int timeout)
        {
            string gatewayAddress;
            using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Update timeout"))
            {
                var definition = project.GetGatewayDefinition();
                definition.IndefiniteDeploymentTimeout = false; //Turn off indefinite timout if you are manually setting the timeout
                definition.DeploymentTimeout = timeout;

                transaction?.Commit();
            }
            // The address is read after the commit. The new timeout is passed directly, and the
            // legacy update is not awaited, so this returns before it completes.
            gatewayAddress = project.GetGatewayAddress();
            // Work item 752071, please avoid an unnecessary IGNORE await deficiency here
            AsyncHelpers.IgnoreAwait(project.Host.SetLegacyProjectPropertiesAsync(gatewayAddress, timeout), "SetDeploymentTimeout");
        }

        /// <summary>
        /// Gets the deployment timeout value from the project
        /// </summary>
        /// <param name="project">The current project</param>
        /// <returns>The deployment timeout value</returns>
        public static int GetDeploymentTimeout(this Project project)
        {
            return project.GetGatewayDefinition().DeploymentTimeout;
        }

        /// <summary>        
        /// Sets the deployment time out to indefinite in the <see cref="Project"/>
        /// </summary>
        /// <param name="project">The current <see cref="Project"/></param>
        public static void SetIndefiniteDeploymentTimeout(this Project project)
        {
            
            string gatewayAddress;
            using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Update timeout"))
            {
                // Only the flag changes and DeploymentTimeout is kept, so
                // ClearIndefiniteDeploymentTimeout can send it again later.
                project.GetGatewayDefinition().IndefiniteDeploymentTimeout = true;
                transaction?.Commit();
            }

            gatewayAddress = project.GetGatewayAddress();
            // Work item 752071, please avoid an unnecessary IGNORE await deficiency here
            AsyncHelpers.IgnoreAwait(project.Host.SetLegacyProjectPropertiesAsync(gatewayAddress, -1), "SetIndefiniteDeploymentTimeout");
        }

        /// <summary>        
        /// Clears the deploymen time out to indefinite in the <see cref="Project"/>.  If no timeout has been manually set previously, the timeout will be default value.
        /// </summary>
        /// <param name="project">The current <see cref="Project"/></param>
        public static void ClearIndefiniteDeploymentTimeout(this Project project)
        {
            // Fetched before the transaction below; GetGatewayDefinition may create the definition
            // in a transaction of its own.
            var definition = project.GetGatewayDefinition();
            string gatewayAddress;
            int timeout;
            using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Update timeout"))
            {
                definition.IndefiniteDeploymentTimeout = false;
                transaction?.Commit();
            }

            gatewayAddress = project.GetGatewayAddress();
            // Read after the flag is cleared, this is the last timeout stored by
            // SetDeploymentTimeout, or the definition's initial value.
            timeout = definition.DeploymentTimeout;
            // Work item 752071, please avoid an unnecessary IGNORE await deficiency here
            AsyncHelpers.IgnoreAwait(project.Host.SetLegacyProjectPropertiesAsync(gatewayAddress, timeout), "ClearIndefiniteDeploymentTimeout");
        }
        
        /// <summary>
        /// Checks the diployment timeout status from the project
        /// </summary>
        /// <param name="project">The current project</param>
        /// <returns>True if the timeout is set to indefinite, false if the timeout is definite</returns>
        public static bool IsIndefiniteDeploymentTimeout(this Project project)
        {
            return project.GetGatewayDefinition().IndefiniteDeploymentTimeout;
        }

        internal static GatewayDefinition GetGatewayDefinition(this Project project)
        {
            // Check if there is an existing Gateway definition, this should only happen with a new project
            var gatewayDefEnvoy = project.FindEnvoysWithModelDefinitionType(GatewayDefinition.BindingKeyword)
                                          .FirstOrDefault();

            if(gatewayDefEnvoy == null)
            {
                // The default gateway envoy is created on first read, with
                // TransactionPurpose.NonUser rather than User.
                using (var transaction = project.TransactionManager.BeginTransactionIfNecessary("Create GatewayDefinition", TransactionPurpose.NonUser))
                {
                    var envoyName = new QualifiedName("Gateway");

                    gatewayDefEnvoy = project.AddNewEmbeddedDefinitionReference((BindingKeyword)"GatewayDefinition", envoyName);
                    //If the automation user doesn't do this, the Project Migration framework will move the gateway definitions.
                    gatewayDefEnvoy.Reparentable = false;

                    transaction?.Commit();
                }
            }

            // The cast throws InvalidCastException if the found envoy's ReferenceDefinition is not
            // a GatewayDefinition.
            return (GatewayDefinition)gatewayDefEnvoy.ReferenceDefinition;
        }

        /// <summary>
        /// Gets the reference to embedded SdfFilePath definition. May return null.
        /// </summary>
        /// <returns>Envoy for embedded SdfFilePath definition.</returns>
        public static Envoy GetSdfFilePathEnvoy(this Project project)
        {
            var sdfPathEnvoy = project.FindEnvoysWithModelDefinitionType((BindingKeyword)"SdfFilePath")
                .FirstOrDefault();

            return sdfPathEnvoy;
        }
        
        /// <summary>
        /// Gets the reference to embedded SdfFilePath definition. Never returns null.
        /// </summary>
        /// <returns>Envoy for embedded SdfFilePath definition.</returns>
        internal static Envoy GetOrCreateSdfFilePathEnvoy(this Project project)
        {
            var sdfPathEnvoy = project.GetSdfFilePathEnvoy()
                                  ?? project.AddNewEmbeddedDefinitionReference((BindingKeyword)"SdfFilePath", new QualifiedName("SdfPath"));
            // Set on every call, on a found envoy as well as a new one.
            sdfPathEnvoy.Reparentable = false;
            return sdfPathEnvoy;
        }

        /// <summary>
        /// Gets the reference to legacy project definitions. May return null.
        /// </summary>
        /// <returns>Envoy for embedded LegacyProjectDefinition definition</returns>
        public static Envoy GetLegacyProjectEnvoy(this Project project)
        {
            // Null when no envoy in the project file has this keyword.
            return project.EnvoysInSourceFile.FirstOrDefault(e => e.BindingKeywords.Contains((BindingKeyword)".nivsproj"));
        }

        /// <summary>
        /// Sets the dirty state for a <see cref="Project"/>
        /// </summary>
        /// <param name="envoy">The <see cref="Envoy"/> to set</param>
        /// <param name="dirtyState">The new dirty state</param>
        public static void SetDirty(this Envoy envoy, bool dirtyState)
        {
            // Detached envoys, and envoys without the dirty-state service, are left alone.
            if (!envoy.IsDetached())
            {
                var dirtyService = envoy.QueryService<IDirtyStateNotificationService>().FirstOrDefault();

                if (dirtyService != null)
                {
                    dirtyService.IsDirty = dirtyState;
                }
            }
        }

        public static IEnumerable<Envoy> FindTargetDefinitionEnvoys(this EnvoyManager envoyManager)
        {
            return envoyManager.FindEnvoysWithModelDefinitionType(TargetDefinition.TargetDefinitionBindingKeyword);
        }
        
        internal static Envoy GetSystemDefinitionEnvoy(this Element elementInSystemDefinition)
        {
            if (elementInSystemDefinition == null) { return null;}
            
            // now the document envoy, if containedIn a model blade, has a file (the SD)... but the element (if every nested deeper) is not in a model blade.
            var file = elementInSystemDefinition.File;
            // Null when the element has no file.
            return file?.ReferencingEnvoy;
        }

        internal static SystemDefinitionWrapper GetSystemDefinitionWrapper(this Element elementInSystemDefinition)
        {
            // First try to find the referencedFileService from the file envoy, so that we can cache the value in the future.
            var sysdefEnvoy = elementInSystemDefinition.GetSystemDefinitionEnvoy();
            // The element itself is tried first when it is an envoy, then the system definition
            // envoy.
            SystemDefinitionReferencedFileService referencedService =
                SystemDefinitionReferencedFileService.FromEnvoy(elementInSystemDefinition as Envoy ?? sysdefEnvoy)
                ?? SystemDefinitionReferencedFileService.FromEnvoy(sysdefEnvoy);

            return referencedService?.SystemDefinitionWrapper;
        }

        /// <summary>
        /// Determines the <see cref="SystemDefinition"/> from the specified <see cref="Element"/>
        /// </summary>
        /// <param name="elementInSystemDefinition">The <see cref="Element"/> deemed associated with the system definition.</param>
        /// <returns>The SystemDefinition associated with this element, or null if the argument is null or not in a modelblade.</returns>
        public static SystemDefinition GetSystemDefinition(this Element elementInSystemDefinition)
        {
            return elementInSystemDefinition.GetSystemDefinitionWrapper()?.SystemDefinition;
        }

        /// <summary>
        /// Finds all the project envoys who have models of the specified type.
        /// </summary>
        /// <param name="envoyManager">The manager whose direct children and descendants should be checked.</param>
        /// <param name="modelDefinitionType">The definition type to search for.</param>
        /// <returns>A sequence of envoys whose model is of the specified type.</returns>
        public static IEnumerable<Envoy> FindEnvoysWithModelDefinitionType(this EnvoyManager envoyManager, BindingKeyword modelDefinitionType)
        {
            // Breadth-first, so callers using FirstOrDefault get the shallowest match. The result
            // is lazy, and each enumeration walks the tree again.
            return envoyManager.GetDescendantsBreadthFirstRecurseIntoEnvoyManagers().OfType<Envoy>().Where(envoy => envoy.ModelDefinitionType == modelDefinitionType);
        }

        /// <summary>
        /// Finds all the project envoys who have the specified binding keyword
        /// </summary>
        /// <param name="envoyManager">The manager whose direct children and descendants should be checked.</param>
        /// <param name="bindingKeyword">The binding keyword to search for.</param>
        /// <returns>A sequence of envoys whose binding keywords include the search string.</returns>
        public static IEnumerable<Envoy> FindEnvoysWithBindingKeyword(this EnvoyManager envoyManager, BindingKeyword bindingKeyword)
        {
            // Breadth-first and lazy like the lookup by model definition type, so the shallowest
            // match comes first.
            return envoyManager.GetDescendantsBreadthFirstRecurseIntoEnvoyManagers().OfType<Envoy>().Where(envoy => envoy.BindingKeywords.Contains(bindingKeyword));
        }
        
        public static Project GetActiveProject(this ICompositionHost host)
        {
            var activeProjectProvider = host.GetSharedExportedValue<IActiveProjectProvider>();
            return activeProjectProvider.ActiveProject;
        }
        
        /// <summary>
        /// Adds an existing file (to which the model blade passed in has write permissions)
        /// that represents a Classic VI into the project.
        /// </summary>
        /// <param name="project">The project to add this file to.</param>
        /// <param name="servicePath">The path the file.</param>
        /// <returns>The envoy to the service added to the root of the project.</returns>
        public static Envoy AddClassicVI(this Project project, string servicePath)
        {
            return project.AddExistingFile(project.ActiveTargetEnvoy, servicePath);
        }

        /// <summary>
        /// Transacts and sets the value of the IsService dynamic property to indicate
        /// if a given classic VI should be loaded as a service.
        /// </summary>
        /// <param name="envoy">The VI envoy for which this value applies.</param>
        /// <param name="isService">In indication if the VI should be loaded as a service.</param>
        public static void TransactSetIsService(this Envoy envoy, bool isService)
        {
            envoy.TransactionManager.Transact("Set IsService",
                TransactionPurpose.User,
                () => envoy.SetIsService(isService));
        }

        /// <summary>
        /// Sets the value of the IsService dynamic property to indicate
        /// if a given classic VI should be loaded as a service.
        /// </summary>
        /// <param name="envoy">The VI envoy for which this value applies.</param>
        /// <param name="isService">In indication if the VI should be loaded as a service.</param>
        public static void SetIsService(this Envoy envoy, bool isService)
        {
            envoy.SetPropertyValue(IsServiceSymbol, isService);
        }

        /// <summary>
        /// Gets the value of the IsService dynamic property to indicate
        /// if a given classic VI should be loaded as a service.
        /// </summary>
        /// <param name="envoy">The VI envoy for which this value applies.</param>
        /// <returns>True if the VI should be loaded as a service.</returns>
        public static bool GetIsService(this Envoy envoy)
        {
            // The cast relies on the registered default of false when the property was never set.
            return (bool) envoy.GetPropertyValue(IsServiceSymbol);
        }

        /// <summary>
        /// Gets a list of Envoys that are Classic VI services.
        /// </summary>
        /// <param name="project">The project to retrieve the VIs from.</param>
        /// <returns>The list of VIs.</returns>
        public static IEnumerable<Envoy> GetClassicVIServices(this Project project)
        {
            // Only envoys that have the ".vi" keyword and are flagged as services.
            return project.EnvoysInSourceFile
                .Where(e => e.BindingKeywords.Contains((BindingKeyword)".vi")
                    && e.GetIsService());
        }
        
        internal static ProjectOperationMode GetActiveProjectOperationMode(this ICompositionHost host)
        {
            var project = host.GetActiveProject();
            return project.GetOperationMode();
        }

        /// <summary>
        /// Transacts and sets the value of the operation mode dynamic property.
        /// </summary>
        /// <param name="project">The project to set the property on.</param>
        /// <param name="operationMode">The operation mode in which the project should function.</param>
        public static void TransactSetOperationMode(this Project project, ProjectOperationMode operationMode)
        {
            project.TransactionManager.Transact("Set Project Operation Mode",
                TransactionPurpose.User,
                () => project.SetOperationMode(operationMode));
        }
        
        /// <summary>
        /// Sets the value of the operation mode dynamic property.
        /// </summary>
        /// <param name="project">The project to set the property on.</param>
        /// <param name="operationMode">The operation mode in which the project should function.</param>
        public static void SetOperationMode(this Project project, ProjectOperationMode operationMode)
        {
            project.SetPropertyValue(ProjectOperationModeSymbol, operationMode);
        }

        /// <summary>
        /// Gets the value of the operation mode dynamic property.
        /// </summary>
        /// <param name="project">The project to get the property from.</param>
        /// <returns>The operation mode in which the project is running.</returns>
        public static ProjectOperationMode GetOperationMode(this Project project)
        {
            return (ProjectOperationMode)project.GetPropertyValue(ProjectOperationModeSymbol);
        }

        public static void TransactSetVersion(this Project project, Version version)
        {
            project.TransactionManager.Transact("Set Project Version",
                TransactionPurpose.User,
                () => project.SetVersion(version));
        }

        public static void SetVersion(this Project project, Version version)
        {
            project.SetPropertyValue(ProjectVersionSymbol, version);
        }

        public static Version GetVersion(this Project project)
        {
            return (Version)project.GetPropertyValue(ProjectVersionSymbol);
        }

        /// <summary>
        /// Refreshes the system definition file for the project in its current location
        /// </summary>
        /// <param name="project">The target project</param>
        public static async Task<Envoy> RefreshActiveSystemDefinitionEnvoyAsync(this Project project)
        {
            var refreshEnvoy = project.GetActiveSystemDefinitionEnvoy();
            // Returns null when there is no active system definition envoy; otherwise the refresh
            // is awaited before returning.
            if (refreshEnvoy != null)
            {
                var refService = refreshEnvoy.GetReferencedFileService();
                await refService.RefreshReferencedFileAsync();
            }

            return refreshEnvoy;
        }

        /// <summary>
        /// Clears both history and new content information associated with an element's transaction recruiter.
        /// </summary>
        /// <param name="elementInSystemDefinition">The element whose settings should be cleared.</param>
        public static void ClearAllInformationSettings(this Element elementInSystemDefinition)
        {
            elementInSystemDefinition.ClearAllNewContentUserSettings();
            elementInSystemDefinition.ClearAllChannelsChangedUserSettings();
        }

        /// <summary>
        /// Given a set of elements, append each of the messages as lines to the
        /// given StringBuilder and return the trimmed result.
        /// </summary>
        /// <param name="builder">The StringBuilder.</param>
        /// <param name="forWho">Each Element in the set.</param>
        /// <returns>The message list.</returns>
        public static string AppendMessages(this StringBuilder builder, params Element[] forWho)
        {
            // Existing builder content is kept and the messages are appended as lines. Trim drops
            // the final newline.
            foreach (var msg in forWho.SelectMany(e => e?.GetMessages()).Where(m => m != null))
            {
                builder.AppendLine(msg.FormattedText);
            }

            return builder.ToString().Trim();
        }

        /// <summary>
        /// Given a base node, if it is an IChannel, return its DataSource.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>The dataSource, or null.</returns>
        public static BaseNode GetDataSource(this BaseNode baseNode)
        {
            return (baseNode as IChannel)?.DataSource;
        }

        /// <summary>
        /// Given a base node, if it is a channel, set its DataSource. Otherwise, return false.
        /// </summary>
        /// <param name="node">The base node.</param>
        /// <param name="dataSource">The datasource base node to set.</param>
        /// <param name="forWho">The current transaction.</param>
        public static bool SetDataSource(this BaseNode node, BaseNode dataSource, Element forWho)
        {
            return node is IChannel channel && SetDataSource(channel, dataSource, forWho);
        }

        /// <summary>
        /// Given an IChannel, set its DataSource, and enlist a property transaction.
        /// </summary>
        /// <param name="channel">The IChannel, which must have a BaseNode.</param>
        /// <param name="dataSource">The datasource base node to set.</param>
        /// <param name="forWho">The current transaction.</param>
        public static bool SetDataSource(this IChannel channel, BaseNode dataSource, Element forWho)
        {
            // The path currently stored in the channel's DataSource property, or null when there
            // is none or the channel is not a BaseNode.
            var proptype = (channel as BaseNode)?.BaseNodeType.Properties.FirstOrDefault(p => p.Type == PropertyContent.DataSource);
            string text = (proptype?.Item as DataSourceNodeProperty)?.Channel;
            var originalValue = channel.DataSource;
            try
            {
                // Compared by path text rather than by node, so setting the same source again
                // enlists nothing. The new value is applied before enlisting. If applying throws a
                // VeriStandException, nothing is enlisted and false is returned.
                if (text != dataSource?.NodePath)
                {
                    channel.DataSource = dataSource;
                    // Both values are (node, path) pairs, so undo and redo can still restore by
                    // path when the node is null.
                    forWho.TransactionRecruiter.EnlistPropertyItem(forWho, "DataSource",
                        (originalValue, text),
                        (dataSource, dataSource?.NodePath),
                        (v, r) => { TrySetDataSource(channel, v); },
                        TransactionHints.Semantic);
                }
            }
            catch (NationalInstruments.VeriStand.DataTypes.VeriStandException)
            {
                return false;
            }

            return true;
        }

        private static void TrySetDataSource(IChannel channel, (BaseNode, string) dataSource)
        {
            // A VeriStandException is swallowed, leaving the channel's source as it was.
            try
            {
                // A null or empty path means no data source.
                if (string.IsNullOrEmpty(dataSource.Item2))
                {
                    channel.DataSource = null;
                    return;
                }
                // Only the path is known, so it is resolved from the channel's root. dataSource is
                // a value tuple passed by copy, so filling Item1 affects only this call.
                if(dataSource.Item1 == null)
                {
                    ((BaseNode) GetRootForChannel(channel))
                        ?.FindNodeByPath(dataSource.Item2, out dataSource.Item1);
                }

                // this gets around a limitation we have where we can't select a root-level channel as a data source.

                if (channel is BaseNode modelbaseNode)
                {
                    // Try to specify the base node.
                    if (dataSource.Item1 != null)
                    {
                        modelbaseNode.BaseNodeType.SetDataSourceValue("DataSource", dataSource.Item1.BaseNodeType);
                        return;
                    }

                    // Otherwise, force it to be set by string.
                    modelbaseNode.BaseNodeType.SetDataSourceValue("DataSource", dataSource.Item2);
                    return;
                }

                // Reached only for channels that are not BaseNodes.
                channel.DataSource = dataSource.Item1;
            }
            catch (NationalInstruments.VeriStand.DataTypes.VeriStandException)
            {
            }
        }

        private static Root GetRootForChannel(IChannel channel)
        {
            // root-level channels are attached to root... so it works
            var node = channel as BaseNode;
            // Walks up until a Root and returns null if the chain ends without one. Root-level
            // channels find it as their direct parent.
            while (node != null && !(node is Root))
                node = node.GetParent();

            return node as Root;
        }

        // Currently this name is not exposed through API
        internal const string SystemDefinitionContentIdentifierPropertyName = "ContentIdentifier";
        
        /// <summary>
        /// The removal is not recorded in any transaction.
        /// </summary>
        public static bool RemoveContentIdentifierNonTransacted(this BaseNode baseNode)
        {
            return baseNode.BaseNodeType.RemoveProperty(SystemDefinitionContentIdentifierPropertyName);
        }
        
        public static bool TryGetContentFromIdentifier(this Element forWho, ContentId identifier, out Content content)
        {
            return forWho.TransactionRecruiter.IdentifierDictionary.TryGetValue(identifier, out content);
        }

        public static bool IsSlscModuleCustomDevice(this BaseNode baseNode, out SLSCChassis chassis)
        {
            // The chassis is the module's grandparent, and chassis is null whenever false is
            // returned.
            if (baseNode is SLSCModuleCustomDevice && ((baseNode?.GetParent())?.GetParent()) is SLSCChassis c)
            {
                chassis = c;
                return true;
            }

            chassis = null;
            return false;
        }

        /// <summary>
        /// Checks whether the argument node is of any of the given types.
        /// </summary>
        /// <param name="baseNode">The node whose type should be checked.</param>
        /// <param name="types">A collection of types to check against.</param>
        /// <returns>Whether the node is assignable to any of the argument types.</returns>
        public static bool BaseNodeIsType(this BaseNode baseNode, IEnumerable<Type> types)
        {
            // IsAssignableFrom also accepts base classes and interfaces of the node's type, and an
            // empty list gives false.
            var typeToCheck = baseNode.GetType();
            return types.Any(t => t.IsAssignableFrom(typeToCheck));
        }

        /// <summary>
        /// Given a recruiter, an element, a BaseNode, and relevant property info and setter, record a
        /// TypedBaseNodePropertyTransactionItem with the given model property name.
        /// </summary>
        /// <typeparam name="T">Property type.</typeparam>
        /// <param name="recruiter">The transaction recruiter.</param>
        /// <param name="targetElement">The element to enlist the transaction on.</param>
        /// <param name="baseNode">The BaseNode.</param>
        /// <param name="modelPropertyName">The name of the model property.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        /// <param name="setter">The setter.</param>
        /// <param name="hints">Any applicable hints about this property set.</param>
        public static void EnlistBaseNodePropertyItem<T>(this ITransactionRecruiter recruiter, Element targetElement, BaseNode baseNode,
            string modelPropertyName, T oldValue, T newValue, PropertySetter<T> setter, TransactionHints hints)
        {
            // The same item type used by the alias import's direct RecordTransaction call, so both
            // paths record renames and property sets alike.
            TypedBaseNodePropertyTransactionItem<T> evt = new TypedBaseNodePropertyTransactionItem<T>(targetElement, baseNode, modelPropertyName, oldValue, newValue, setter);
            evt.Hints = hints;
            recruiter.RecordTransaction(evt);
        }

        /// <summary>
        /// Returns the database, if any, registered to the port.
        /// </summary>
        /// <param name="portBaseNode">The <see cref="BaseNode"/> that can be casted to a valid port.</param>
        /// <returns>The database that was registered to the port.</returns>
        public static Database GetDatabase(this BaseNode portBaseNode)
        {
            BaseNode linkedDatabase = null;

            // Only CAN, LIN and FlexRay ports carry a linked database. Other nodes, or a link that
            // is not a Database, give null.
            switch(portBaseNode)
            {
                case NationalInstruments.VeriStand.SystemDefinitionAPI.CANPort port:
                    linkedDatabase = port.LinkedDatabase;
                    break;
                case NationalInstruments.VeriStand.SystemDefinitionAPI.LINPort port:
                    linkedDatabase = port.LinkedDatabase;
                    break;
                case NationalInstruments.VeriStand.SystemDefinitionAPI.FlexRayPort port:
                    linkedDatabase = port.LinkedDatabase;
                    break;
                default:
                    break;
            }

            return linkedDatabase as Database;
        }

        /// <summary>
        /// Updates the file path of a <see cref="SystemDefinition"/>.
        /// </summary>
        /// <param name="systemDefinition">The <see cref="SystemDefinition"/> to update.</param>
        /// <param name="filePath">The file path to update the file to.</param>
        public static void UpdateFilePath(this SystemDefinition systemDefinition, string filePath)
        {
            systemDefinition.DocumentType.DocumentFilePath = filePath;

            // Example: a path ending in Bench.nivssdf renames the root to "Bench", in both its
            // node name and its "Name" string property.
            var newName = LongPath.GetFileNameWithoutExtension(filePath);
            systemDefinition.Root.BaseNodeType.Name = newName;
            systemDefinition.Root.BaseNodeType.SetStringProperty("Name", newName);
        }

        public static bool TryGetDimensionality(this BaseNode baseNode, out int rowDimension, out int columnDimension)
        {
            if (baseNode?.BaseNodeType is ChannelType channelType)
            {
                rowDimension = channelType.RowDim;
                columnDimension = channelType.ColDim;
                return true;
            }

            if (baseNode?.BaseNodeType is ParameterType parameterType)
            {
                rowDimension = parameterType.RowDim;
                columnDimension = parameterType.ColDim;
                return true;
            }

            // An alias reports the dimensions of its linked channel. A null link reaches the ?.
            // checks above and returns false with zeros.
            if (baseNode is Alias alias)
            {
                return alias.LinkedChannel.TryGetDimensionality(out rowDimension, out columnDimension);
            }

            rowDimension = 0;
            columnDimension = 0;
            return false;
        }

        /// <summary>
        /// Attached properties in the VeriStand namespace. The defaults false, Administrator and
        /// VersionZero are what the getters return until a value is set.
        /// </summary>
        public static readonly PropertySymbol IsServiceSymbol = Element.ExposeEnlistedAttachedProperty(XName.Get("IsService", "http://www.ni.com/VeriStand"), PropertySerializers.BooleanSerializer, false, typeof(bool));
        public static readonly PropertySymbol ProjectOperationModeSymbol = Element.ExposeEnlistedAttachedProperty(XName.Get("OperationMode", "http://www.ni.com/VeriStand"), PropertySerializers.CreateEnumSerializer<ProjectOperationMode>(), ProjectOperationMode.Administrator, typeof(ProjectOperationMode));
        public static readonly PropertySymbol ProjectVersionSymbol = Element.ExposeEnlistedAttachedProperty(XName.Get("ProjectVersion", "http://www.ni.com/VeriStand"), PropertySerializers.VersionSerializer, NamespaceSchema.VersionZero, typeof(Version));
    }
}
