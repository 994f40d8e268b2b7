using System.ComponentModel.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Interface used in defining a translation between custom types backed up by the 
    /// system definition and content nodes to be rendered in the mapping diagram.
    /// </summary>
    /// <remarks>
    /// MEF contract exports derived types of this type.
    /// Note: <see cref="SystemDefinitionContentConverter"/> is also an abstract class than can be
    /// used to register a system definition content converter using MEF.
    /// </remarks>
    [InheritedExport]
    public interface ISystemDefinitionContentConverter
    {
        /// <summary>
        /// Creates the content of the type that will be added to the node
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <param name="target">The target that contains the base node, may be null.</param>
        /// <param name="createInfo">The create info for the parent node.</param>
        /// <returns>A new instance of the content to be rendered in the mapping diagram, 
        /// returns null if the base node type is not supported.</returns>
        Content CreateMappingContent(BaseNode baseNode, VeriStand.SystemDefinitionAPI.Target target, ElementCreateInfo createInfo);

        /// <summary>
        /// Returns a new content, needs to be called when a property on the base node is changed and 
        /// we need to examine if the type of the diagram node needs to change. 
        /// </summary>
        /// <param name="baseNode">The base node that has been modified.</param>
        /// <param name="content">The content of the corresponding diagram node.</param>
        /// <returns>The content that corresponds to the base node argument, returns the original content 
        /// if the type has not changed.</returns>
        Content MutateMappingContent(BaseNode baseNode, Content content);
    }
}
