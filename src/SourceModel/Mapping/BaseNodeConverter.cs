using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A type used to convert BaseNodes to channel content.
    /// </summary>
    internal class BaseNodeConverter
    {
        /// <summary>
        /// Creates a BaseNodeConverter for the specified Target and Diagram.
        /// </summary>
        public static BaseNodeConverter Create(Target target, Diagram diagram)
        {
            // A root converter has no owning node; children inherit this diagram.
            return new BaseNodeConverter { BaseNode = target, Diagram = diagram };
        }

        /// <summary>
        /// Creates a BaseNodeConverter for the specified BaseNode
        /// using the owner of the supplied converter as the parent
        /// object for the BaseNode. The owning diagram and the owning
        /// node will be derived from the structure of the system definition.
        /// Effectively this is required to map the structure of diagrams
        /// through child folders in the system definition.
        /// </summary>
        public static BaseNodeConverter Create(BaseNode baseNode, BaseNodeConverter owner)
        {
            // Calculated channels are downcast to their concrete type. Later type-name lookups and
            // base node comparisons then see the specific subclass.
            var calculatedChannel = baseNode as SystemDefinitionAPI.CalculatedChannel;
            if (calculatedChannel != null)
            {
                baseNode = calculatedChannel.Downcast();
            }

            // A child starts with its parent's owning node. FindOrCreateSourceModel may later
            // replace it with a closer one.
            return new BaseNodeConverter { BaseNode = baseNode, Diagram = owner.Diagram, OwningNode = owner.OwningNode };
        }

        /// <summary>
        /// Creates a BaseNodeConverter using the specified owner
        /// for the node, and the specified baseNode.
        /// </summary>
        public static BaseNodeConverter Create(MappingDiagramNode owner, BaseNode baseNode)
        {
            var calculatedChannel = baseNode as SystemDefinitionAPI.CalculatedChannel;
            if (calculatedChannel != null)
            {
                baseNode = calculatedChannel.Downcast();
            }

            return new BaseNodeConverter { BaseNode = baseNode, Diagram = owner.OwningDiagram, OwningNode = owner };
        }

        public bool MarkNewContent { get; set; }

        /// <summary>
        /// Creates all children that can recursively be converted. The createAction parameter
        /// will be called after the conversion with channel content as the parameter
        /// and should be used to put the converted printout into a collection. This method
        /// will also ensure that a mapping diagram has been derived for the parent diagram
        /// prior to returning.
        /// </summary>
        public void CreateChildren(Action<BaseNodeConverter> createAction)
        {
            CreateChildren(createAction, null);
        }

        /// <summary>
        /// Creates all children that can recursively be converted. The createAction parameter
        /// will be called after the conversion with channel content as the parameter and
        /// should be used to put the converted printout into a collection. The canExecuteCreateAction
        /// stops invocation of the createAction provided that the predicate returns false.
        /// This method will also ensure that a mapping diagram
        /// has been derived for the parent diagram prior to returning.
        /// </summary>
        public void CreateChildren(Action<BaseNodeConverter> createAction, Func<BaseNodeConverter, bool> canExecuteCreateAction)
        {
            // Walks depth-first, parent before children. The predicate gates only createAction, so
            // descendants are still visited when it returns false. A null createAction only walks.
            var childBaseNodes = BaseNode.GetChildren();
            foreach (var childBaseNode in childBaseNodes)
            {
                var childConverter = Create(childBaseNode, this);
                if (canExecuteCreateAction == null || canExecuteCreateAction(childConverter))
                {
                    if (createAction != null)
                    {
                        createAction(childConverter);
                    }
                }
                childConverter.CreateChildren(createAction, canExecuteCreateAction);
            }
        }

        #region Methods for old printouts

        internal void FindOrCreateSourceModel(IEnumerable<Lazy<ISystemDefinitionContentConverter>> converters)
        {
            // Lookups run in order: wrapper table, then the diagram's channel search, then a node
            // bound to the same base node. Each result from another definition is rejected.
            var content = BaseNodeToContentTable.GetContentWrapperOwnerOrSelf(BaseNode, Diagram);

            if (content == null || content.Definition != Diagram.Definition)
            {
                content = Diagram.FindChannelDiagramContentForBaseNode(BaseNode, b => true);
                if (content == null || content.Definition != Diagram.Definition)
                {
                    content = Diagram.Nodes.OfType<MappingDiagramNode>().FirstOrDefault(n => n.BaseNode == BaseNode);
                }
            }

            if (content != null)
            {
                // Converters are invoked in order until one returns non-null content, which
                // replaces the found content. If none does, the original content is kept.
                content = converters.Select(c => c.Value.MutateMappingContent(BaseNode, content)).FirstOrDefault(s => s != null) ?? content;
            }

            var terminal = content as MappingDiagramNodeTerminal;
            if (terminal != null)
            {
                terminal.AddBaseNode(BaseNode);
            }

            var owningNode = content as MappingDiagramNode;
            if (owningNode != null && owningNode.BaseNode == null)
            {
                owningNode.BaseNode = BaseNode;
            }

            // The owning node is the content itself or its nearest MappingDiagramNode ancestor.
            owningNode = content?.GetFirstSelfAndAncestorOfType<MappingDiagramNode>();

            var node = BaseNode;
            if (owningNode == null)
            {
                var createInfo = new ElementCreateInfo(Diagram.Host);
                createInfo.AttachService(node);

                var target = ((TargetDefinition)Diagram.Definition).Target;
                // Converters get the first chance. The reflection fallback then looks for a type
                // in this Mapping namespace with the base node's type name and calls its static
                // Create with the create info. For example, a system definition Acceleration maps
                // to Mapping.Acceleration.Create.
                owningNode = converters.Select(c => c.Value.CreateMappingContent(BaseNode, target, createInfo)).OfType<MappingDiagramNode>().FirstOrDefault();
                if (owningNode == null)
                {
                    var eventKind = BaseNode.GetType().Name;

                    // Passing false makes an unknown name yield null instead of throwing. A
                    // namespace-qualified name is searched only in the calling assembly and the
                    // core library.
                    var type = Type.GetType("NationalInstruments.VeriStand.SourceModel.Mapping." + eventKind, false);
                    if (type != null)
                    {
                        var createMethod = type.GetMethod("Create");
                        owningNode = createMethod?.Invoke(null, new object[] { createInfo }) as MappingDiagramNode;
                    }
                }

                if (owningNode != null)
                {
                    Diagram.AddContent(owningNode);
                }
            }

            if (owningNode != null)
            {
                OwningNode = owningNode;
                var calculatedChannelMappingNode = owningNode as CalculatedChannel;
                // An unbound calculated channel node adopts this base node only when the found
                // terminal is its own calculated channel terminal.
                if (calculatedChannelMappingNode != null && calculatedChannelMappingNode.BaseNode == null && calculatedChannelMappingNode.CalculatedChannelTerminal == terminal)
                {
                    calculatedChannelMappingNode.BaseNode = node;
                }

                // Name and state are copied only when the node is bound to this exact base node.
                if (owningNode.BaseNode == node)
                {
                    owningNode.Name = node.Name;
                    owningNode.RefreshFromBaseNode();
                }
            }
        }
        #endregion

        public BaseNode BaseNode { get; private set; }
        public MappingDiagramNode OwningNode { get; private set; }

        public MappingDiagramNodeTerminal FindTerminal()
        {
            var terminal = BaseNodeToContentTable.GetContentWrapperOwnerOrSelf(BaseNode, Diagram) as MappingDiagramNodeTerminal;
            if (terminal == null)
            {
                terminal = Diagram.FindTerminalForBaseNode(BaseNode);
            }

            // A terminal on another diagram is discarded, and a missing terminal also returns
            // null.
            if (terminal?.Diagram != Diagram)
            {
                return null;
            }

            return terminal;
        }

        public MappingDiagramNodeTerminal CreateTerminal(Direction direction)
        {
            // Requires OwningNode to be set, as done by the owner-based Create or
            // FindOrCreateSourceModel.
            return OwningNode.AddMappingTerminal(BaseNode, direction);
        }

        public Diagram Diagram { get; private set; }
    }
}
