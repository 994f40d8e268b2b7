using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Base class for CAN/FlexRay/LIN mapping nodes
    /// </summary>
    public abstract class XNETDeviceMappingNode : MappingDiagramNode
    {
        #region Properties

        /// <summary>
        /// Database specified for linking the mapping diagram node
        /// </summary>
        public abstract Database LinkedDatabase { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Report missing linkage to respective database
        /// in XNET system
        /// </summary>
        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();
            // Nodes that are not connected to the system definition never get this warning, even
            // without a database.
            if (IsConnectedToSystemDefinition && LinkedDatabase == null)
            {
                ReportMessage(this, NationalInstruments.CommonModel.MessageSeverity.Warning, LocalizedStrings.MappingDiagram_XnetDeviceMappingNode_NoAssociatedDatabase);
            }
        }

        /// <summary>
        /// Gets the namespaced name for the provided terminal.
        /// </summary>
        /// <param name="mappingDiagramNodeTerminal">The terminal for which to get the namespaced name.</param>
        protected internal override string GetNamespacedName(MappingDiagramNodeTerminal mappingDiagramNodeTerminal)
        {
            // Only the first base node decides the name; an empty terminal gives null and falls
            // back to the base naming.
            BaseNode channel = mappingDiagramNodeTerminal.BaseNodes.FirstOrDefault();

            if (channel is IChannel)
            {
                // The channel's grandparent is used as the namespace; if there is none, the base
                // naming is used.
                var parent = channel.GetParent()?.GetParent();
                if (parent != null)
                {
                    return VeriStandSourceModelExtensions.CreateNamespacedName(channel, parent);
                }
            }

            return base.GetNamespacedName(mappingDiagramNodeTerminal);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Appends the XNET device mapping node error code to
        /// the base class's collection of <see cref="HandledErrorCodes"/>.
        /// </summary>
        public override IEnumerable<int> HandledErrorCodes
        {
            // Extends the base codes with one more code rather than replacing them.
            get { return base.HandledErrorCodes.Append(-307828); }
        }

        #endregion
    }
}
