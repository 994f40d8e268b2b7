using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Integer codes for custom formula validation errors. Because they are int constants, code
    /// that tests an error by value depends on these exact numbers, so renumbering one changes
    /// which errors it matches. Each code must stay unique, or a handler could not tell the two
    /// conditions apart.
    /// </summary>
    internal static class CustomFormulaErrorCodes
    {
        /// <summary>
        /// Code 200 means the formula refers to no variables at all. It starts this range, and the
        /// next condition takes 201.
        /// </summary>
        public const int NoVariablesUsed = 200;
        /// <summary>
        /// Code 201 means a variable name in the formula starts or ends with white space. A new
        /// code added here must not reuse 200 or 201, or the conditions could no longer be told
        /// apart.
        /// </summary>
        public const int LeadingOrTrailingWhiteSpaceInVariable = 201;
    }

    /// <summary>
    /// Defines the possible layouts that individual mappings may have within a larger collection.
    /// </summary>
    public enum TerminalLayoutStrategy
    {
        /// <summary>
        /// Un-set input and output terminal layout strategy.  This is not intended for users of the API.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Indicates that inputs and outputs will be laid out on the left of the mappings same as read-only channels on the left of write-only channels.
        /// </summary>
        InputsAndOutputsOnLeft,

        /// <summary>
        /// Indicates that inputs and outputs will be laid out on the right of the mappings same as read-only channels on the left of write-only channels.
        /// </summary>
        InputsAndOutputsOnRight,

        /// <summary>
        /// Indicates that inputs will be laid out on the left and outputs will be laid out on the right of the mappings same as read-only channels on the left of write-only channels..
        /// </summary>
        InputsOnLeftOutputsOnRight,

        /// <summary>
        /// Indicates that inputs will be laid out on the right and outputs will be laid out on the left of the mappings same as read-only channels on the left of write-only channels..
        /// </summary>
        InputsOnRightOutputsOnLeft,
    }

/// <summary>
/// Interface defining the methods that convert system definition mapping content into source model mapping content.
/// </summary>
public interface ISystemDefinitionContentConverter
    {
        /// <summary>
        /// Converts the system definition mapping content from a base node and content to a source model mapping content instance.
        /// </summary>
        /// <param name="baseNode">The base node that is the source of the system definition mapping content</param>
        /// <param name="content">The content that will be mutated to be a source model mapping content </param>
        /// <returns>A source model mapping content instance.</returns>
        NationalInstruments.SourceModel.Content MutateMappingContent(NationalInstruments.VeriStand.SystemDefinitionAPI.BaseNode baseNode, NationalInstruments.SourceModel.Content content);

        /// <summary>
        /// Converts the system difintion mapping content from a base node and target into source model mapping content instance.
        /// Uses the default sample period and a sample count of 1.
        /// </summary>
        /// <param name="baseNode">The base node that is the source of the system definition mapping content</param>
        /// <param name="target">The target to pass into the system definition mapping content</param>
        /// <param name="createInfo">Information about the context in which the content is being created, e.x. ViewElement usage or Transient Subsystem usage.</param>
        /// <returns>A source model mapping content instance.</returns>
        NationalInstruments.SourceModel.Content CreateMappingContent(
            NationalInstruments.VeriStand.SystemDefinitionAPI.BaseNode baseNode,
            NationalInstruments.VeriStand.SystemDefinitionAPI.Target target,
            NationalInstruments.SourceModel.ElementCreateInfo createInfo);
    }

    /// <summary>
    /// These constants are used for the stale value if the relevant file was not 
    /// opened and deserialized when checking notifications from a SysDef node to the it's source model element
    /// </summary>
    internal enum SimulationModelChangeReason
    {
        /// <summary>
        /// Flag is not set if model changed reason is not available
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// System definition is not deserialized because it was deleted
        /// </summary>
        NodeDeleted,

        /// <summary>
        /// System definition is not deserialized because it hasn't been opened when resolving edit site map changed
        /// </summary>
        FileLoaded,
    }

/// <summary>
/// Interface allowing for registering an error handler with the system definition content converter of matched codes.
/// </summary>
public interface ISystemDefinitionErrorHandler
    {
        /// <summary>
        /// Enumerable of all of the handled error codes.
        /// </summary>
        IEnumerable<int> HandledErrorCodes { get; }
    }
}
