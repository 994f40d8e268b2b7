using System;
using System.Collections.Generic;

using NationalInstruments.Core;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;

using Antlr.Runtime.Tree;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Provides facts and logic about the formula syntax.
    /// </summary>
    internal static class FormulaSyntaxFacts
    {
        /// <summary>
        /// Characters that are not allowed in a variable name.
        /// </summary>
        internal static readonly char[] InvalidVariableNameInputs = { '\n', '\r', '\t', '[', ']' };

        /// <summary>
        /// This maps functions and the number of arguments expected for them in a formula string.
        /// </summary>
        internal static readonly Dictionary<string, int> FunctionsToExpectedArguments =
            new Dictionary<string, int> { { "exp", 1 }, { "sqrt", 1 }, { "sin", 1 }, { "asin", 1 }, { "sign", 1 },
                { "rand", 1 }, { "cos", 1 }, { "acos", 1 }, { "abs", 1 }, { "int", 1 }, { "tan", 1 }, { "atan", 1} };

        /// <summary>
        /// Checks if the token string is a variable token
        /// </summary>
        /// <param name="token">token string</param>
        /// <returns>true if the string is a variable token</returns>
        internal static bool IsVariableToken(string token)
        {
            // Requires both brackets: "[x]" and "[]" are true, while "[x" is false.
            return token.StartsWith("[") && token.EndsWith("]");
        }

        /// <summary>
        /// Gets the variable name from the variable token.
        /// </summary>
        /// <param name="variableToken">variable token string</param>
        /// <returns>variable name.</returns>
        internal static string GetVariableName(string variableToken)
        {
            // The token must be at least two characters long. Anything shorter makes Substring
            // throw ArgumentOutOfRangeException.
            return variableToken.Substring(1, variableToken.Length - 2);
        }

        /// <summary>
        /// Determines which SyntaxErrorCode to use to describe a function tree that isn't valid. If the function call has all
        /// valid required arguments, then the node is valid and it will return SyntaxErrorCode.NoError
        /// </summary>
        /// <param name="tree">The tree that represents the function call</param>
        /// <returns>An appropriate syntax error code</returns>
        internal static int IsValidFunctionCall(CommonTree tree)
        {
            string functionName = GetFunctionName(tree);

            int numberOfExpectedArguments;
            // The dictionary uses the default comparer, so lookup is case-sensitive: "sin" is
            // found, but "Sin" gives InvalidFunctionName.
            bool succes = FunctionsToExpectedArguments.TryGetValue(functionName, out numberOfExpectedArguments);

            // If the function exists
            if (!succes)
            {
                // An unknown name takes priority; in that case the argument count is never
                // checked.
                return SyntaxErrorCode.InvalidFunctionName;
            }

            // If it has a differet number of arguments, then return that the arguments provided are wrong.
            if ((tree.ChildCount - 1) != numberOfExpectedArguments)
            {
                return SyntaxErrorCode.WrongNumberOfArguments;
            }
            return SyntaxErrorCode.NoError;
        }

        /// <summary>
        /// Gets a string representing the name of the function represented by a function call tree
        /// </summary>
        /// <param name="tree">A call node from the commontree</param>
        /// <returns>The function name represented by the tree</returns>
        internal static string GetFunctionName(CommonTree tree)
        {
            if (tree.ChildCount < 1)
            {
                Log.ReportErrorInternal(2293680925, "Tree is not a call node - Call has no child!");
            }
            return ((CommonTree)tree.Children[0]).Text;
        }


    }
}
