using System.Collections.Generic;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents a result of analysing VeriStand channel formula. Contains information about
    /// all found errors in the analised formula and the structure of all variables used in the formula.   
    /// </summary>
    internal class FormulaAnalysisResult
    {
        /// <summary>
        /// Starts empty, never null.
        /// </summary>
        public IList<string> NonWhiteSpaceTokens { get; set; } = new List<string>();

        public FormulaAnalysisResult(IList<ISyntaxDiagnosticMessage> errors,
            IDictionary<string, IList<int>> map)
        {
            // Both collections are stored as given, not copied, so AddLocationForVariableName
            // writes into the caller's dictionary.
            Errors = errors;
            UsedVariableToLocationMap = map;
        }

        /// <summary>
        /// Errors detected in the formula.
        /// </summary>
        public IList<ISyntaxDiagnosticMessage> Errors { get; private set; }

        /// <summary>
        /// A map representing the structure of all variables in the formula.
        /// Maps variable name to its position in the formula.
        /// </summary>
        public IDictionary<string, IList<int>> UsedVariableToLocationMap { get; private set; }

        /// <summary>
        /// Adds the character location to the variable with the given name.
        /// Creates an item in the usage map if necessary.
        /// </summary>
        /// <param name="firstCharacterIndex">The character index in the formula string.</param>
        /// <param name="variableName">The name of the variable.</param>
        public void AddLocationForVariableName(int firstCharacterIndex, string variableName)
        {
            IList<int> usages;
            // Indices are appended in call order and duplicates are kept. For example, calling
            // with 0 and then 7 for "x" gives x → [0, 7].
            if (!UsedVariableToLocationMap.TryGetValue(variableName, out usages))
            {
                usages = new List<int>();
                UsedVariableToLocationMap.Add(variableName, usages);
            }
            usages.Add(firstCharacterIndex);
        }
    }
}
