using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using NationalInstruments.Core;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;

using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    ///<summary>
    ///FormulaAnalyzer analyzes a formula and returns diagnostic errors, if any, as well as the actual variables used in the formula.
    ///This analyzer is created as part of providing syntax diagnostic Information for formulas passed to Calculated Channel Formula
    ///, Source Processors, Mapping Channels etc.
    ///</summary>
    internal static class FormulaAnalyzer
    {
        // Token types of the formula grammar
        private const int CallTokenType = FormulaLexer.CALL;
        /// <summary>
        /// Switch case labels need compile-time constants, so the lexer's token type values are
        /// copied into consts here.
        /// </summary>
        private const int IntTokenType = FormulaLexer.INT;
        private const int FloatTokenType = FormulaLexer.FLOAT_WITH_DOT;
        private const int FloatWithCommaTokenType = FormulaLexer.FLOAT_WITH_COMMA;
        private const int VariableTokenType = FormulaLexer.VARIABLENAME;
        private const int IdentifierTokenType = FormulaLexer.ID;

        /// <summary>
        /// Analyzes the formula passed.
        /// </summary>
        /// <param name="formulaString">formula to be analyzed.</param>
        /// <returns>FormulaAnalysisResult containing diagnostics information</returns>
        public static FormulaAnalysisResult Analyze(string formulaString)
        {
            // Both collections start empty. Parsing, the tree walk and the final check all add to
            // this one result.
            var result = new FormulaAnalysisResult(new List<NationalInstruments.ConfigurationUI.FormulaAnalyzer.ISyntaxDiagnosticMessage>(),
                new Dictionary<string, IList<int>>());

            // Validate the arguments. formulaString cannot be null or empty
            if (string.IsNullOrEmpty(formulaString))
            {
                // Positions of -1 mean the message points at no place in the text. Returning here
                // skips lexing, so NonWhiteSpaceTokens is not assigned for null or empty input.
                var message = new SyntaxDiagnosticMessage(SyntaxErrorCode.NoVariablesUsed, -1, -1, -1, -1);
                result.Errors.Add(message);
                return result;
            }

            // Parse the formula
            var tree = Parse(formulaString, result);

            // Traverser the parsed tree and save the relevant results
            VisitTree(tree, result);

            // Add a No Variables error if no variables are used in the formula
            if (!result.UsedVariableToLocationMap.Any())
            {
                // This runs after the walk, and rejected variables never enter the map. So a
                // formula whose only variables were rejected gets this error on top of their own
                // errors.
                result.Errors.Add(new SyntaxDiagnosticMessage(SyntaxErrorCode.NoVariablesUsed, -1, -1, -1, -1));
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Parses the formulaString and returns a parsed commontree. Uses the existing syntax for formula editor.
        /// </summary>
        /// <param name="formulaString">Formula to be parsed.</param>
        /// <param name="result">existing formula analysis result</param>
        /// <returns>CommonTree</returns>
        private static CommonTree Parse(string formulaString, FormulaAnalysisResult result)
        {
            // The lexer and the parser get the same Errors list, so lexing, parsing and tree-walk
            // diagnostics all end up in one list.
            var tokens = new LegacyCommonTokenStream(new FormulaLexer(new ANTLRStringStream(formulaString), null, result.Errors));
            // Off-channel tokens such as white space are dropped, so neither the saved token list
            // nor the parser sees them.
            tokens.SetDiscardOffChannelTokens(true);

            // Save all the tokens of interest (white space is hidden) in the result
            var tokenArray = new List<string>();
            // The token texts are read from the same stream that the parser consumes below.
            foreach (IToken token in tokens.GetTokens())
            {
                tokenArray.Add(token.Text);
            }
            result.NonWhiteSpaceTokens = tokenArray;

            var parser = new FormulaParser(tokens, null, result.Errors);

            // return the parsed tree
            return (CommonTree)parser.script().Tree;
        }

        /// <summary>
        /// The visit tree method which recursively visits all nodes of the tree and collects
        /// diagnostics and variable locations.
        /// </summary>
        /// <param name="tree">a commontree represnting the formula</param>
        /// <param name="result">result to be updated as we traverse the tree</param>
        internal static void VisitTree(CommonTree tree, FormulaAnalysisResult result)
        {
            var type = tree.Type;

            // Variable, call, identifier and number nodes are handled only by their own visitors
            // and are not descended here. Operators and the root go to the default branch, which
            // visits every child in order.
            switch (type)
            {
                case VariableTokenType:
                    VisitVariableName(tree, result);
                    break;
                // VisitCall skips child 0, the function name, so the name is never reported as an
                // unexpected identifier.
                case CallTokenType:
                    VisitCall(tree, result);
                    break;
                case IdentifierTokenType:
                    VisitIdentifier(tree, result);
                    break;
                case IntTokenType:
                case FloatTokenType:
                case FloatWithCommaTokenType:
                    VisitNumber(tree, result);
                    break;
                default:
                    for (int i = 0; i < tree.ChildCount; i++)
                    {
                        // Recursively build the result
                        VisitTree((CommonTree)tree.Children[i], result);
                    }
                    break;
            }
        }

        /// <summary>
        /// This method visits the number token, validtes it and checks if it is within
        /// the range of what is supported and adds it to the diagnostics results.
        /// </summary>
        /// <param name="tree">CommonTree representing the number node to be validated</param>
        /// <param name="result">FormulaAnalysisResult to which diagnostics information is added</param>
        static void VisitNumber(CommonTree tree, FormulaAnalysisResult result)
        {
            // This stays false when the token type is unexpected, so that case also gets an
            // out-of-range error after it is logged.
            bool succes = false;

            if (tree.Token.Type == IntTokenType)
            {
                succes = VisitInteger(tree.Token, result);
            }
            else if (tree.Token.Type == FloatTokenType || tree.Token.Type == FloatWithCommaTokenType)
            {
                // Check if the float values (written with a dot or a comma) are within the range supported
                succes = VisitFloat(tree.Token, result);
            }
            else
            {
                // Logging does not return; the out-of-range error below is still added.
                Log.ReportErrorInternal(3143506636, "Invalid token type, expected INT or FLOAT");
            }
            if (!succes)
            {
                // Out of range error
                result.Errors.Add(new SyntaxDiagnosticMessage(SyntaxErrorCode.OutOfRangeNumericConstant, tree));
            }
        }

        /// <summary>
        /// This method visits the float token, validtes it and checks if it is within
        /// the range of what is supported and returns.
        /// </summary>
        /// <param name="token">Float token to be validated.</param>
        /// <param name="result">FormulaAnalysisResult to which diagnostics information is added</param>
        /// <returns>true if the float is within the supported range; otherwise, false </returns>
        static bool VisitFloat(IToken token, FormulaAnalysisResult result)
        {
            // out of range If TryParse fails (or, on .NET Core, overflows to infinity)
            return double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// This method visits the int token, validtes it and checks if it is within
        /// the range of what is supported and returns.
        /// </summary>
        /// <param name="token">Integer token to be validated.</param>
        /// <param name="result">FormulaAnalysisResult to which diagnostics information is added</param>
        /// <returns>true if the integer is within the supported range; otherwise, false </returns>
        static bool VisitInteger(IToken token, FormulaAnalysisResult result)
        {
            // Try parsing int
            bool success = int.TryParse(token.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int _);
            // Text that does not fit in an int is retried as a double. For example, "3000000000"
            // is above 2147483647 but parses as 3e9, so it is accepted.
            if (!success)
            {
                // Try parsing float if int won't parse. This is important in some contexts as floats
                // are valid when ints are not -- Out of Range Numeric Constant.
                success = VisitFloat(token, result);
                // If Parsed as float, set type as float
                if (success)
                {
                    // This changes the shared token object itself, so anything that later reads
                    // this node sees a float token type.
                    token.Type = FloatTokenType;
                }
            }
            return success;
        }

        /// <summary>
        /// Visits a call node and validates the function name as well as the arguments passed to the function.
        /// </summary>
        /// <param name="tree">Function call commontree node</param>
        /// <param name="result">FormulaAnalysisResult to add diagnostics information to</param>
        static void VisitCall(CommonTree tree, FormulaAnalysisResult result)
        {
            // Check if it is a valid call.
            int syntaxErrorCode = FormulaSyntaxFacts.IsValidFunctionCall(tree);
            // A bad name or argument count is reported, but the arguments are still visited so
            // that errors inside them are reported too.
            if (syntaxErrorCode != SyntaxErrorCode.NoError)
            {
                var attributes = new Dictionary<ErrorMessageAttributes, object>
                {
                    { ErrorMessageAttributes.TokenString, FormulaSyntaxFacts.GetFunctionName(tree) }
                };
                result.Errors.Add(new SyntaxDiagnosticMessage(syntaxErrorCode, tree, attributes));
            }

            // Evaluate the arguments
            for (int i = 1; i < tree.ChildCount; i++)
            {
                // Arguments start at child 1 because child 0 holds the function name.
                VisitTree((CommonTree)tree.Children[i], result);
            }

        }

        /// <summary>
        /// This method visits a variable node and extracts the variable name as well as it's new location in the formula.
        /// </summary>
        /// <param name="tree">CommonTree representing the node</param>
        /// <param name="result">FormulaAnalysisResult to which updated formula information is added</param>
        static void VisitVariableName(CommonTree tree, FormulaAnalysisResult result)
        {
            // Drops the first and last characters, which are the brackets: "[a b]" gives "a b",
            // and "[]" gives "".
            string variableName = FormulaSyntaxFacts.GetVariableName(tree.Text);

            var attributes = new Dictionary<ErrorMessageAttributes, object>
            {
                { ErrorMessageAttributes.TokenString, variableName }
            };

            // Invalid variable Name.
            if (String.IsNullOrWhiteSpace(variableName) || variableName.IndexOfAny(FormulaSyntaxFacts.InvalidVariableNameInputs) >= 0)
            {
                // The early return keeps invalid names out of UsedVariableToLocationMap. Empty and
                // all-white-space names are caught here, before the trim check.
                result.Errors.Add(new SyntaxDiagnosticMessage(SyntaxErrorCode.InvalidVariableName, tree, attributes));
                return;
            }

            // If it contains white space characters at the beginning or the end
            if (variableName != variableName.Trim())
            {
                // For example, "[ x]" gives " x", which differs from its trimmed form and so is
                // rejected instead of recorded.
                result.Errors.Add(new SyntaxDiagnosticMessage(SyntaxErrorCode.LeadingOrTrailingWhiteSpaceInVariable, tree, attributes));
                return;
            }

            // Add the variable to the UsedVariableToLocationList
            result.AddLocationForVariableName(tree.Token.CharPositionInLine, variableName);
        }

        /// <summary>
        /// This method adds an error message for unexpected identifier.
        /// </summary>
        /// <param name="tree">CommonTree representing the node</param>
        /// <param name="result">FormulaAnalysisResult to which updated formula information is added</param>
        static void VisitIdentifier(CommonTree tree, FormulaAnalysisResult result)
        {
            // The lexer and the grammer do not differentiate functions and variables
            // so any unexpected identifiers are flagged as invalid function or variable 
            // name errors.
            const int errorCode = SyntaxErrorCode.InvalidFunctionOrVariableName;

            var attributes = new Dictionary<ErrorMessageAttributes, object>
            {
                { ErrorMessageAttributes.TokenString, tree.Text }
            };

            // Bare identifiers are always an error here; this node is not descended further.
            result.Errors.Add(new SyntaxDiagnosticMessage(errorCode, tree, attributes));
        }
    }
}
