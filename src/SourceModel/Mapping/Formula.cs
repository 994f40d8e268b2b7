/*
 * Keeps an editable formula string in step with a system-definition formula base node. Each
 * formula edit is analyzed, input terminals are added or removed as variables appear or vanish,
 * and the base node's tokens, errors and variable-to-dependent-node links are updated through
 * enlisted transaction items. RefreshFromBaseNode goes the other way: it reads the formula back,
 * normalizes variable names and creates terminals for the variables it finds. Renaming an input
 * terminal rewrites the bracketed token in the formula and tags the transaction, so the
 * property-change handler carries the old variable's dependent node over to the new name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.XMLReader;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A MappingDiagramNode representing a VeriStand Formula.
    /// </summary>
    public class Formula : CalculatedChannel
    {
        /// <summary>
        /// Marker put on the active composite transaction when a terminal rename rewrites the
        /// formula; the property-change handler looks for it by TagName on the item's parent
        /// transaction.
        /// </summary>
        private class VariableRenameTag : ITag
        {
            public string TagName { get; } = nameof(VariableRenameTag);

            /// <summary>
            /// The tag is only a flag for the current change and plays no part in undo or redo.
            /// </summary>
            public bool ParticipatesInUndoRedo => false;
        }

        /// <summary>
        /// Contains error codes that should be suppressed when we detect them.
        /// </summary>
        private static readonly int[] _suppressedErrorCodes =
            {
                                (int)SdErrorOrWarningCodes.SD_COMPILE_FORMULA_ERROR,
                                (int)SdErrorOrWarningCodes.SD_COMPILE_FORMULA_INVALID_VARIABLE,
                                (int)SdErrorOrWarningCodes.SD_COMPILE_FORMULA_NO_SUCH_VARIABLE,
                                (int)HandledError.ExpressionError
            };

        /// <summary>
        /// Exposes the FormulaString property symbol.
        /// </summary>
        public static readonly PropertySymbol FormulaStringPropertySymbol =
            ExposeStaticProperty<Formula>(
                nameof(FormulaString), obj => obj.FormulaString, (obj, value) => obj.FormulaString = (string)value,
                PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// Base-node property that receives the formula, either as its non-whitespace tokens or,
        /// when analysis finds errors, as the single raw string.
        /// </summary>
        private const string SystemDefinitionFormulaStringPropertyName = "CalcCh:Formula:FormulaString";

        /// <summary>
        /// The name of the XML element for an Formula.
        /// </summary>
        public const string ElementName = "Formula";

        /// <summary>
        /// Starts empty, matching the default given to the exposed property symbol.
        /// </summary>
        private string _formulaString = string.Empty;

        /// <summary>
        /// The name of the XML element for an Formula.
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, "http://www.ni.com/VeriStand");

        public override string OutputTerminalName => "Output";

        /// <inheritdoc />
        protected Formula() { }

        /// <inheritdoc />
        public override IEnumerable<int> HandledErrorCodes =>
            base.HandledErrorCodes.Concat(_suppressedErrorCodes);

        #region Properties
        /// <summary>Abstract representation of a formula string.</summary>
        public string FormulaString
        {
            get { return _formulaString; }
            set
            {
                // Assigning an equal string creates no transaction item, so no base-node update
                // follows.
                if (_formulaString != value)
                {
                    // The undo/redo lambda writes the field directly rather than going through
                    // this setter, so restoring a value records no new item. Items carrying this
                    // property name are what UpdateBaseNodeRepresentationOnPropertyChange reacts
                    // to.
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(FormulaString), _formulaString, value,
                                   (v, _) => _formulaString = v, TransactionHints.Semantic);
                    _formulaString = value;
                }
            }
        }

        /// <summary>
        /// Latest analyzer errors; the list is cleared and refilled in place, and each entry is
        /// reported as a node error.
        /// </summary>
        private IList<ISyntaxDiagnosticMessage> _formulaStringErrors = new List<ISyntaxDiagnosticMessage>();

        /// <summary>
        /// Rebuilt from the base node on every read; nothing is cached.
        /// </summary>
        public IReadOnlyDictionary<string, BaseNode> VariableToDependentNodeMap => GetVariableMapFromBaseNode();
        
        public IEnumerable<ISyntaxDiagnosticMessage> FormulaStringErrors => _formulaStringErrors;

        /// <summary>
        /// Base node representation of the Formula.
        /// </summary>
        internal new NationalInstruments.VeriStand.SystemDefinitionAPI.Formula BaseNode
        {
            get => (NationalInstruments.VeriStand.SystemDefinitionAPI.Formula)base.BaseNode;
            set => base.BaseNode = value;
        }
        #endregion

        public override bool CanRenameTerminal(MappingDiagramNodeTerminal nodeTerminal)
        {
            // Only input terminals stand for formula variables; the output terminal has a fixed
            // name.
            return nodeTerminal.IsInput();
        }

        public override bool RenameTerminal(MappingDiagramNodeTerminal nodeTerminal, string newName)
        {
            var oldName = nodeTerminal.Name;

            // A rename to the same name succeeds without touching the formula or the base node.
            if (oldName == newName)
            {
                return true;
            }

            // Characters the analyzer rejects become underscores and the result is trimmed, then
            // the name is made unique among the base node's properties.
            var uniqueNewName = VeriStandHelper.FindUniqueNameForProperty(BaseNode.BaseNodeType, ReplaceInvalidVariableNameCharacters(newName));

            var res = base.RenameTerminal(nodeTerminal, uniqueNewName);

            if (res)
            {
                nodeTerminal.PropertyName = uniqueNewName;
                // Replaces the full bracketed token, so renaming a to b turns "[a]+[ab]" into
                // "[b]+[ab]"; the setter then enlists the formula change.
                FormulaString = FormulaString.Replace(ToVariableToken(oldName), ToVariableToken(uniqueNewName));
                // Without the tag, UpdateFormula treats this as an ordinary edit and does not copy
                // the old variable's dependent node to the new name.
                MarkVariableRenamed();
            }

            return res;
        }

        private void MarkVariableRenamed()
        {
            var activeCompositeTransaction = TransactionManager.ActiveCompositeTransaction;

            // With no composite transaction there is nothing to tag, and the rename is handled
            // like a plain edit.
            if (activeCompositeTransaction == null)
            {
                return;
            }

            activeCompositeTransaction.AddTag(new VariableRenameTag());
        }

        protected override NationalInstruments.VeriStand.SystemDefinitionAPI.CalculatedChannel CreateCalculatedChannel(string uniqueName, bool isCopyPaste)
        {
            // Builds a fresh base node from the current formula; errors are refreshed first so
            // they match what is written.
            var analysisResult = FormulaAnalyzer.Analyze(FormulaString);
            UpdateFormulaSemanticErrors(analysisResult.Errors);
            // Only variables the formula actually uses get entries; each is linked to the single
            // source feeding its input terminal, if there is one.
            var variableToDependentNodeMap = GetVariableMapFromTokensAndTerminals(analysisResult.UsedVariableToLocationMap.Keys.ToHashSet());

            var formula = new NationalInstruments.VeriStand.SystemDefinitionAPI.Formula(uniqueName, Description) { Units = Units };
            // The old map is empty, so every variable takes the add-dependent-node path.
            UpdateFormulaBaseNode(formula, FormulaString, analysisResult, new Dictionary<string, BaseNode>(), variableToDependentNodeMap);

            return formula;
        }

        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();

            foreach (var ruleViolatorResult in _formulaStringErrors)
            {
                // Each analyzer error becomes an error message on the node.
                ReportMessage(this, MessageSeverity.Error, ruleViolatorResult.ToString());
            }
        }

        internal override bool CanRemoveContentForTerminal(MappingDiagramNodeTerminal terminal)
        {
            // An input terminal whose name is no longer a base-node variable may also lose its
            // content.
            return base.CanRemoveContentForTerminal(terminal) ||
                   (terminal.IsInput() && !GetVariableMapFromBaseNode().ContainsKey(terminal.Name));
        }
        
        protected override void ReportMessagesForTerminal(MappingDiagramNodeTerminal terminal)
        {
            // A removed-content input terminal gets a variable-not-found warning in place of the
            // base checks.
            if (IsConnectedToSystemDefinition && terminal.IsInput() && terminal.IsRemovedContent)
            {
                ReportMessage(terminal, MessageSeverity.Warning, LocalizedStrings.MappingDiagram_Formula_VariableNotFound);
            }
            else
            {
                base.ReportMessagesForTerminal(terminal);
            }
        }

        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();

            // Kept so that spacing the base node dropped can be put back below.
            var previousFormulaString = FormulaString;
            // Taken before FormulaString is reassigned; these names are the base node's own,
            // before cleaning.
            var mapFromBaseNode = GetVariableMapFromBaseNode();

            FormulaString = BaseNode.FormulaString;

            var analysisResult = FormulaAnalyzer.Analyze(FormulaString);
            UpdateFormulaSemanticErrors(analysisResult.Errors);

            // Cleaning and write-back run only when the base node reports no errors.
            if (!BaseNode.BaseNodeType.Errors.Any())
            {
                Tuple<string, Dictionary<string, BaseNode>> cleaned = GetCleanFormulaBaseNodeData(mapFromBaseNode);
                var cleanFormulaString = cleaned.Item1;
                mapFromBaseNode = cleaned.Item2;

                // A mismatch means cleaning changed some variable names, so the cleaned string is
                // adopted and analyzed again.
                if (string.Join(string.Empty, analysisResult.NonWhiteSpaceTokens) != cleanFormulaString)
                {
                    FormulaString = cleanFormulaString;
                    analysisResult = FormulaAnalyzer.Analyze(FormulaString);
                    UpdateFormulaSemanticErrors(analysisResult.Errors);
                }
                else if (StringUtilities.RemoveAllWhiteSpace(previousFormulaString) == FormulaString)
                {
                    // The base node keeps only tokens, so if the previous text differs only in
                    // whitespace it is restored; for example "[a] + 1" comes back after a base
                    // node reading "[a]+1".
                    FormulaString = previousFormulaString;
                }

                // The old map holds the base node's current names and the new map the cleaned
                // ones, so a renamed variable is removed and added again under its clean name.
                UpdateFormulaBaseNode(BaseNode, FormulaString, analysisResult, GetVariableMapFromBaseNode(), mapFromBaseNode);
            }

            var previousVariableNames = InputTerminals.Select(terminal => ((MappingDiagramNodeTerminal)terminal).Name).ToHashSet();
            var currentVariableNames = mapFromBaseNode.Keys.ToHashSet();
            // Only adds terminals for variables that have none; terminals for variables that were
            // dropped are left in place here.
            CreateNewVariableTerminals(previousVariableNames, currentVariableNames);
        }

        /// <summary>
        /// Gets input terminal names that are not marked removed content. This excludes terminals that are in the
        /// diagram but not backed by the model.
        /// </summary>
        public override IEnumerable<string> InputTerminalNames =>
            InputTerminals
            .Cast<MappingDiagramNodeTerminal>()
            .Where(t => !t.IsRemovedContent)
            .Select(t => t.Name);

        /// <summary>
        /// Returns the cleaned formula text together with the variable map rekeyed by cleaned
        /// names.
        /// </summary>
        private Tuple<string, Dictionary<string, BaseNode>> GetCleanFormulaBaseNodeData(Dictionary<string, BaseNode> mapFromBaseNode)
        {
            var cleanVariableToDataMap = mapFromBaseNode.ToDictionary(pair => ReplaceInvalidVariableNameCharacters(pair.Key), pair => pair.Value);
            // Pairs each original token with its cleaned token by position across the two key
            // sequences.
            var entireFormulaVariableReplacements = mapFromBaseNode.Keys.Select(name => ToVariableToken(name)).Zip(
                cleanVariableToDataMap.Keys.Select(name => ToVariableToken(name)));
            // Replacements start from the base node's stored formula, not from this node's
            // FormulaString.
            var cleanFormulaString = BaseNode.FormulaString;
            foreach (var (oldVariable, newVariable) in entireFormulaVariableReplacements)
            {
                cleanFormulaString = cleanFormulaString.Replace(oldVariable, newVariable);
            }
            return new Tuple<string, Dictionary<string, BaseNode>>(cleanFormulaString, cleanVariableToDataMap);
        }

        private string ToVariableToken(string name)
        {
            // Variables appear in formulas in brackets, so "x" becomes "[x]".
            return $"[{name}]";
        }

        private string ReplaceInvalidVariableNameCharacters(string variableName)
        {
            foreach (var s in FormulaSyntaxFacts.InvalidVariableNameInputs)
            {
                // Each listed input is replaced wherever it occurs, not only at the start or end.
                variableName = variableName.Replace(s.ToString(CultureInfo.InvariantCulture), "_");
            }

            // Trimming runs after replacement, so only leading or trailing whitespace that is not
            // itself listed is removed.
            return variableName.Trim();
        }

        private void CreateInputTerminal(string name)
        {
            var terminal = CreateCalculatedChannelTerminal(Direction.Input, name);
            // Added as a component and also shown in the terminal list view.
            AddComponent(terminal);
            AddTerminalToListView(terminal);
        }

        internal Dictionary<string, BaseNode> GetVariableMapFromBaseNode()
        {
            // A missing BaseNode yields an empty map; the variables are the base-node type's
            // properties that hold base nodes.
            var variables = BaseNode?.BaseNodeType.GetAllPropertiesWithType(PropertyContent.BaseNode) ?? new string[0];
            return GetVariableMapFromBaseNodeWithVariables(variables.ToHashSet());
        }

        /// <summary>
        /// Keys are exactly the given names; a name with no dependent node, or with no BaseNode at
        /// all, maps to null.
        /// </summary>
        private Dictionary<string, BaseNode> GetVariableMapFromBaseNodeWithVariables(ISet<string> variableNames)
        {
            var result = new Dictionary<string, BaseNode>();
            foreach (var variableName in variableNames)
            {
                // Check to see if we have a dependent node
                BaseNodeType baseDependentNodeType = null;
                // The out value stays null when BaseNode is null, because the call is then
                // skipped.
                BaseNode?.BaseNodeType.GetDependentNodeValue(variableName, out baseDependentNodeType);
                var baseDependentNode = baseDependentNodeType == null
                    ? null
                    : SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode(baseDependentNodeType);
                result.Add(variableName, baseDependentNode);
            }
            return result;
        }

        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);

            if (item.PropertyName == nameof(FormulaString))
            {
                // The formula as stored before this update; it serves as the undo value for the
                // error list.
                var previousFormulaString = BaseNode.FormulaString;
                // Removed-content states are snapshotted before and after UpdateFormula so that
                // their change can be enlisted.
                var transientUnmappedTerminalMap = ModelSnapshot.SnapshotTerminalsRemovedContentState(this);
                // The tag marks a formula change that came from a terminal rename.
                UpdateFormula(FormulaString, item.ParentTransaction.HasTag(nameof(VariableRenameTag)));
                EnlistTerminalsRemoveContentChanged(transientUnmappedTerminalMap, ModelSnapshot.SnapshotTerminalsRemovedContentState(this));
                // Errors are enlisted as formula strings, so undo and redo re-analyze the matching
                // formula rather than storing error lists.
                EnlistFormulaSemanticErrorsChanged(previousFormulaString, FormulaString);
            }
        }

        private void EnlistFormulaSemanticErrorsChanged(string previousFormulaString, string updatedFormulaString)
        {
            // On undo or redo the lambda receives the old or new formula string and recomputes the
            // errors from it.
            TransactionRecruiter.EnlistPropertyItem(this, nameof(FormulaStringErrors), previousFormulaString, updatedFormulaString, (v, _) => UpdateFormulaSemanticErrors(v), TransactionHints.Semantic);
        }

        /// <summary>
        /// Links each variable to the first base node of the only source wired into its same-named
        /// input terminal.
        /// </summary>
        private IDictionary<string, BaseNode> GetVariableMapFromTokensAndTerminals(ISet<string> variableNames)
        {
            var inputTerminals = MappingTerminals.Where(terminal => terminal.IsInput());
            var result = new Dictionary<string, BaseNode>();
            foreach (var variableName in variableNames)
            {
                BaseNode mappedBaseNode = null;

                var matchingTerminal = inputTerminals.FirstOrDefault(t => t.Name == variableName);
                if (matchingTerminal != null)
                {
                    var sourceTerminals = MappingDiagramNodeTerminal.GetSourceMappingDiagramNodeTerminals(matchingTerminal);
                    // No source, or more than one, leaves the variable unlinked.
                    var singleSourceTerminal = sourceTerminals.HasExactly(1) ? sourceTerminals.Single() : null;
                    mappedBaseNode = singleSourceTerminal?.BaseNodes.FirstOrDefault();
                }

                // Variables without a matching terminal map to null.
                result[variableName] = mappedBaseNode;
            }
            return result;
        }

        private void UpdateFormula(string formulaString, bool isVariableRename)
        {
            // Old variable names come from the base node, not from the terminals.
            var oldVariableNamesToBaseDependentNodeMap = GetVariableMapFromBaseNode();
            var oldVariableNames = oldVariableNamesToBaseDependentNodeMap.Keys.ToHashSet();

            var analysisResult = FormulaAnalyzer.Analyze(formulaString);

            var currentVariableNames = analysisResult.UsedVariableToLocationMap.Keys.ToHashSet();
            var currentVariableNamesToBaseDependentNodeMap = GetVariableMapFromBaseNodeWithVariables(currentVariableNames);
            var currentVariableNamesToTerminalMap = GetVariableMapFromTokensAndTerminals(currentVariableNames);

            // Dependent nodes already stored on the base node win, and terminal sources only fill
            // the gaps.
            var mapToProposeFormulaBaseNode = AugmentVariableToDependentNodeMap(currentVariableNamesToBaseDependentNodeMap, currentVariableNamesToTerminalMap);
            if (isVariableRename)
            {
                // A rename must leave exactly one old variable gone and one new variable added,
                // otherwise Single throws; for "[a]*2" renamed to b, old {a} and current {b} give
                // b the dependent node a had.
                var oldVariable = oldVariableNames.Except(currentVariableNames).Single();
                var newVariable = currentVariableNames.Except(oldVariableNames).Single();
                mapToProposeFormulaBaseNode[newVariable] = oldVariableNamesToBaseDependentNodeMap[oldVariable];
            }

            CreateNewVariableTerminals(oldVariableNames, currentVariableNames);
            // Terminals are created before unused ones are removed; only unwired terminals are
            // removed.
            RemoveOldVariableTerminals(oldVariableNames, currentVariableNames);

            UpdateFormulaSemanticErrors(analysisResult.Errors);
            // Base-node writes come last, after terminals and errors match the new formula.
            UpdateFormulaBaseNode(BaseNode, formulaString, analysisResult, oldVariableNamesToBaseDependentNodeMap, mapToProposeFormulaBaseNode);
        }

        private IDictionary<string, BaseNode> AugmentVariableToDependentNodeMap(IDictionary<string, BaseNode> baseMap, IDictionary<string, BaseNode> supplementalMap)
        {
            var result = new Dictionary<string, BaseNode>();
            foreach (var key in baseMap.Keys)
            {
                // Keys come only from baseMap; a supplemental value is used only where the base
                // value is null.
                result[key] = baseMap[key] ?? (supplementalMap.ContainsKey(key) ? supplementalMap[key] : null);
            }
            return result;
        }

        /// <summary>
        /// Determines which variables in the formula script are new and need to be created as inputs
        /// </summary>
        /// <param name="previousVariableNames">A hashed set containing all the variable names
        /// that were known previously to the Formula node.</param>
        /// <param name="currentVariableNames">A hashed set containing all the variable names
        /// that are found to be present in the updated formula.</param>
        private void CreateNewVariableTerminals(ISet<string> previousVariableNames, ISet<string> currentVariableNames)
        {
            var inputTerminalsByName = InputTerminals.OfType<MappingDiagramNodeTerminal>().ToDictionary(terminal => terminal.Name);
            // Create the new ones
            foreach (var variable in currentVariableNames.Except(previousVariableNames))
            {
                MappingDiagramNodeTerminal _;
                // A terminal may already exist, for example one kept because it was still wired,
                // and then none is created.
                if (!inputTerminalsByName.TryGetValue(variable, out _))
                {
                    CreateInputTerminal(variable);
                }
            }
        }

        private void RemoveOldVariableTerminals(IEnumerable<string> previousVariableNames, IEnumerable<string> currentVariableNames)
        {
            var inputTerminalsByName = InputTerminals.OfType<MappingDiagramNodeTerminal>().ToDictionary(terminal => terminal.Name);
            // Try to remove the vestigial ones
            foreach (var removedVariableName in previousVariableNames.Except(currentVariableNames))
            {
                if (inputTerminalsByName.TryGetValue(removedVariableName, out var terminalToRemove))
                {
                    // A terminal with a connected wire stays even when its variable has left the
                    // formula.
                    if (terminalToRemove.ConnectedWire == null)
                    {
                        RemoveTerminal(terminalToRemove);
                    }
                }
            }
        }

        private void UpdateFormulaBaseNode(NationalInstruments.VeriStand.SystemDefinitionAPI.Formula baseNode, string formulaString, FormulaAnalysisResult analysisResult, IDictionary<string, BaseNode> oldVariableToDependentNodeMap, IDictionary<string, BaseNode> newVariableToDependentNodeMap)
        {
            // Every existing base-node error is removed before the current analysis errors are
            // added, so stale errors do not accumulate.
            foreach (var baseNodeError in baseNode.BaseNodeType.Errors.ToList())
            {
                VeriStandSourceModelExtensions.EnlistRemoveError(this, baseNode, baseNodeError);
            }

            for (var i = 0; i < analysisResult.Errors.Count; i++)
            {
                const int handledError = (int)HandledError.ExpressionError;
                // Each error is keyed by its index ("0", "1", ...) and carries the
                // expression-error code.
                VeriStandSourceModelExtensions.EnlistAddError(this, baseNode, i.ToString(CultureInfo.InvariantCulture), true, handledError, analysisResult.Errors.ElementAt(i).BuildDescription());
            }

            // With errors the raw string is stored as the only element, since tokens may not be
            // meaningful.
            VeriStandSourceModelExtensions.EnlistSetStringArrayProperty(this, baseNode, SystemDefinitionFormulaStringPropertyName, analysisResult.Errors.Any() ? new[] { formulaString } : analysisResult.NonWhiteSpaceTokens.ToArray());

            // Variables in the old map but not the new one lose their dependent node.
            var variablesToRemove = oldVariableToDependentNodeMap.Keys.Except(newVariableToDependentNodeMap.Keys);
            foreach (var variableToRemove in variablesToRemove)
            {
                VeriStandSourceModelExtensions.EnlistRemoveDependentNode(this, baseNode, variableToRemove);
            }

            // Variables only in the new map are added with their mapped node, which may be null.
            var variablesToAdd = newVariableToDependentNodeMap.Keys.Except(oldVariableToDependentNodeMap.Keys);
            foreach (var variableToAdd in variablesToAdd)
            {
                VeriStandSourceModelExtensions.EnlistAddDependentNode(this, baseNode, newVariableToDependentNodeMap[variableToAdd], variableToAdd);
            }

            // Shared variables have their value reset, whether it changed or not.
            var variablesToUpdate = oldVariableToDependentNodeMap.Keys.Intersect(newVariableToDependentNodeMap.Keys);
            foreach (var variableToUpdate in variablesToUpdate)
            {
                VeriStandSourceModelExtensions.EnlistSetDependentNodeValue(this, baseNode, variableToUpdate, newVariableToDependentNodeMap[variableToUpdate], false);
            }
        }

        /// <summary>
        /// Overload used by the undo/redo lambda, which supplies only a formula string.
        /// </summary>
        private void UpdateFormulaSemanticErrors(string updatedFormulaString)
        {
            var analysisResult = FormulaAnalyzer.Analyze(updatedFormulaString);
            UpdateFormulaSemanticErrors(analysisResult.Errors);
        }

        private void UpdateFormulaSemanticErrors(IEnumerable<ISyntaxDiagnosticMessage> errors)
        {
            // Cleared in place, so FormulaStringErrors keeps returning the same list instance.
            _formulaStringErrors.Clear();
            EnumerableHelper.AddRange(_formulaStringErrors, errors);
        }

        #region Persistence

        /// <summary>
        /// Method used by SourceModel for XML persistence.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static Formula Create(IElementCreateInfo elementCreateInfo)
        {
            // The constructor is protected, so XML loading creates instances through this factory
            // and then calls Initialize.
            var result = new Formula();
            result.Initialize(elementCreateInfo);
            return result;
        }

        #endregion
    }
}
