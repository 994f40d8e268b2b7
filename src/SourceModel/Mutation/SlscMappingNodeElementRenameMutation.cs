namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Xml.Linq;
    using DynamicProperties;
    using NationalInstruments.SourceModel.Mutation;

    /// <summary>
    /// Mutation to rename <c>BasicMappingDiagramNode</c> to <c>SlscMappingNode</c>
    /// </summary>
    internal class SlscMappingNodeElementRenameMutation : ElementRenameMutation
    {
        private static readonly XName _basicMappingDiagramNodeName = XName.Get("BasicMappingDiagramNode", "http://www.ni.com/VeriStand");
        private static readonly XName _slscMappingNodeName = XName.Get("SlscMappingNode", "http://www.ni.com/VeriStand");

        /// <summary>
        /// Initializes a new instance of the <see cref="SlscMappingNodeElementRenameMutation" /> class.
        /// </summary>
        /// <param name="version">The version on which the mutation has been applied</param>
        /// <param name="dateAdded">The date the configuration has been changed</param>
        public SlscMappingNodeElementRenameMutation(string version, DateTime dateAdded)
            : base(_basicMappingDiagramNodeName, _slscMappingNodeName, VersionExtensions.Parse(version), dateAdded, MutationAttributes.DoesRequireOnlyAddedContent)
        {
        }

        /// <inheritdoc />
        protected override bool ShouldRename(XElement element, XName oldName)
        {
            // This narrows the base rule. A BasicMappingDiagramNode is renamed only if the base
            // accepts it and its Name is "SLSC".
            if(base.ShouldRename(element, oldName))
            {
                // A missing Name gives null, so the element is not renamed. The match is
                // case-sensitive, so "slsc" is not renamed.
                return element.Attribute("Name")?.Value == "SLSC";
            }

            return false;
        }
    }
}
