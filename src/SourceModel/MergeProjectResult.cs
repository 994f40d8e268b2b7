using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Holds the values exactly as passed, with no null checks. The conflict sequence is stored
    /// without copying, so a lazy sequence is enumerated again on every read.
    /// </summary>
    public class MergeProjectResult
    {
        /// <param name="success">True if the merge was completed, false otherwise.</param>
        /// <param name="mergeConflicts">A list of items that need to be manually merged.</param>
        /// <param name="mergedDefinition">The System Definition as a result of the merge.</param>
        public MergeProjectResult(bool success, IEnumerable<string> mergeConflicts, SystemDefinition mergedDefinition)
        {
            Success = success;
            MergeConflicts = mergeConflicts;
            MergedDefinition = mergedDefinition;
        }

        /// <summary>
        /// True if merging was successful, false otherwise.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// A list of items that need to be manually merged.
        /// </summary>
        public IEnumerable<string> MergeConflicts { get; }

        /// <summary>
        /// The merged System Definition.
        /// </summary>
        public SystemDefinition MergedDefinition { get; }
    }
}
