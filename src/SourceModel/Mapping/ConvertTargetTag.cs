/*
 * Transaction tag that carries a target definition and a snapshot of mapping diagram nodes, and
 * takes no part in undo or redo.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.SourceModel;
using NationalInstruments.Hmi.Core;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    internal class ConvertTargetTag : ITag
    {
        public ConvertTargetTag(TargetDefinition targetDefinition, IEnumerable<MappingDiagramNode> currentNodes)
        {
            this.TargetDefinition = targetDefinition;
            // Copies the nodes into a new list, so later changes to the source sequence do not
            // alter the tag's view.
            CurrentNodes = currentNodes.ToList();
        }
        public TargetDefinition TargetDefinition { get; }
        public IReadOnlyList<MappingDiagramNode> CurrentNodes { get; }
        public bool ParticipatesInUndoRedo => false;
        public string TagName => nameof(ConvertTargetTag);
    }
}
