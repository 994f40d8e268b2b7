using System;
using System.Collections.Generic;
using System.Globalization;

using NationalInstruments.Core;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.VeriStand.Resources;

using Antlr.Runtime;
using Antlr.Runtime.Tree;

using FormulaAnalyzerResources = NationalInstruments.ConfigurationUI.FormulaAnalyzer.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// This class is used to convert an internal syntax error code (<see cref="SyntaxErrorCode"/>) into a <see cref="ISyntaxDiagnosticMessage"/>
    /// </summary>
    public class SyntaxDiagnosticMessage : SyntaxDiagnosticMessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxDiagnosticMessage" /> class for a semantic error using a CommonTree
        /// to specify its position.
        /// </summary>
        /// <param name="code">The <see cref="SyntaxErrorCode"/>.</param>
        /// <param name="tree">A <see cref="CommonTree"/> representing the SyntaxDiagnosticMessage.</param>
        /// <param name="attributes">A map of data associated with the SyntaxDiagnosticMessage.</param>
        public SyntaxDiagnosticMessage(int code, CommonTree tree, IDictionary<ErrorMessageAttributes, object> attributes = null)
            : base(code, attributes)
        {
            // Checks the tree before SetSemanticErrorPosition reads its token or children.
            Verifier.VerifyArgumentIsNotNull(tree, "tree");
            SetSemanticErrorPosition(tree);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxDiagnosticMessage" /> class for a lexer/parser error using RecognitionException
        /// to specify its position.
        /// </summary>
        /// <param name="code">The <see cref="SyntaxErrorCode"/>.</param>
        /// <param name="exception">The individual exception that describes the error</param>
        /// <param name="attributes">A map of data associated with the SyntaxDiagnosticMessage.</param>
        public SyntaxDiagnosticMessage(int code, RecognitionException exception, IDictionary<ErrorMessageAttributes, object> attributes = null)
            : base(code, attributes)
        {
            // Checks the exception before SetRecognitionErrorPosition reads its position data.
            Verifier.VerifyArgumentIsNotNull(exception, "exception");
            SetRecognitionErrorPosition(exception);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxDiagnosticMessage" /> class
        /// for semantic analysis errors.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="startIndex">The starting index at which to apply the error.</param>
        /// <param name="stopIndex">The stopping index at which to apply the error.</param>
        /// <param name="line">The line at which to apply the error.</param>
        /// <param name="column">The column at which to apply the error.</param>
        /// <param name="attributes">The dictionary of key/value pairs Errors might need to display.</param>
        public SyntaxDiagnosticMessage(int code, int startIndex, int stopIndex, int line, int column, Dictionary<ErrorMessageAttributes, object> attributes = null)
            : base(code, attributes)
        {
            // Positions are stored as given, with no check that they are non-negative or that
            // start is not after stop.
            StartIndex = startIndex;
            StopIndex = stopIndex;
            Line = line;
            Column = column;
        }

        /// <summary>
        /// Sets the error position based on a parsed tree.
        /// </summary>
        /// <param name="tree"> The parsed tree that pinpints the error</param>
        protected void SetSemanticErrorPosition(CommonTree tree)
        {
            // Relies on ErrorCode already being set by the base constructor, which runs before the
            // constructor body that calls this method.
            switch (ErrorCode)
            {
                case SyntaxErrorCode.InvalidVariableName:
                case SyntaxErrorCode.LeadingOrTrailingWhiteSpaceInVariable:
                case SyntaxErrorCode.InvalidFunctionOrVariableName:
                case SyntaxErrorCode.OutOfRangeNumericConstant:
                    // Takes the position from this node's own token; the cast throws if Token is
                    // not a CommonToken.
                    var startStopToken = (CommonToken)tree.Token;
                    Line = startStopToken.Line;
                    Column = startStopToken.CharPositionInLine;
                    StartIndex = startStopToken.StartIndex;
                    StopIndex = startStopToken.StopIndex;
                    break;
                case SyntaxErrorCode.InvalidFunctionName:
                case SyntaxErrorCode.WrongNumberOfArguments:
                    // The position comes from the first child's token, not the node itself, so the
                    // tree must have at least one child whose Token is a CommonToken, or this line
                    // throws.
                    var firstChild = (CommonToken)((CommonTree)tree.Children[0]).Token;
                    Line = firstChild.Line;
                    Column = firstChild.CharPositionInLine;
                    StartIndex = firstChild.StartIndex;
                    StopIndex = firstChild.StopIndex;
                    break;
                default:
                    // Codes without a known anchor get -1 for every position field, meaning "no
                    // location". Callers should test for -1 before using them as text offsets.
                    Line = -1;
                    Column = -1;
                    StartIndex = -1;
                    StopIndex = -1;
                    break;
            }
        }


        /// <summary>
        /// Generates the localized syntax error message based on the error code.
        /// </summary>
        /// <returns>
        /// The message describing the syntax error.
        /// </returns>
        public override string BuildDescription()
        {
            switch (ErrorCode)
            {
                // NoError yields an empty description rather than a generic message.
                case SyntaxErrorCode.NoError: // Shouldn't be used
                    return string.Empty;
                // These low-level codes all share the generic message because they carry no
                // identifier to show.
                case SyntaxErrorCode.LexerGenericError: // Shouldn't be used
                case SyntaxErrorCode.WrongCharacterRange: // Shouldn't be used
                case SyntaxErrorCode.ParserGenericError: // Shouldn't be used
                case SyntaxErrorCode.TreeGenericError: // Shouldn't be used
                    return FormulaAnalyzerResources.LocalizedStrings.Error_GenericErrorMessage; // Generic error message
                case SyntaxErrorCode.MismatchedLexButExpectedCharacter:
                    return FormatLexerMismatchedTokenError(GetIdentifierNameFromAttributes);
                case SyntaxErrorCode.MismatchedParseButWithExpectedCharacter:
                    return FormatParserMismatchedTokenError(GetIdentifierNameFromAttributes);
                case SyntaxErrorCode.InvalidVariableName:
                    return FormatInvalidVariableNameError(GetIdentifierNameFromAttributes);
                case SyntaxErrorCode.InvalidFunctionName:
                    return string.Format(CultureInfo.CurrentCulture, FormulaAnalyzerResources.LocalizedStrings.Error_InvalidFunctionName, GetIdentifierNameFromAttributes);
                case SyntaxErrorCode.WrongNumberOfArguments:
                    return FormatInvalidArgumentNumberError(GetIdentifierNameFromAttributes);
                // Source Model specific errors
                case SyntaxErrorCode.InvalidFunctionOrVariableName:
                    // Convey that there could be an issue either with a function name or a variable name
                    return string.Format(CultureInfo.CurrentCulture, Resources.LocalizedStrings.FormulaError_InvalidFunctionOrVariable, GetIdentifierNameFromAttributes);
                // This message takes no identifier, so the attributes are not read.
                case SyntaxErrorCode.NoVariablesUsed:
                    return LocalizedStrings.FormulaError_NoVariablesUsed;
                case SyntaxErrorCode.LeadingOrTrailingWhiteSpaceInVariable:
                    return string.Format(CultureInfo.CurrentCulture, Resources.LocalizedStrings.FormulaError_LeadingOrTrailingWhiteSpaceInVariable, GetIdentifierNameFromAttributes);
                case SyntaxErrorCode.OutOfRangeNumericConstant:
                    // The constant's text is not included in the message, even though the position
                    // points at its token.
                    return FormulaAnalyzerResources.LocalizedStrings.Error_NumericConstantOutOfRange;
                // Any code not listed above, including new codes, falls back to the generic
                // message instead of throwing.
                default: // unknown value
                    return FormulaAnalyzerResources.LocalizedStrings.Error_GenericErrorMessage; // generic error message
            }
        }

        /// <summary>
        /// Determines which error to return based on the token string of the mismatch token
        /// </summary>
        /// <param name="tokenString"> The token that was the was expected but mismatched at the lexer level</param>
        /// <returns> The localized error message</returns> 
        static string FormatLexerMismatchedTokenError(string tokenString)
        {
            // This is an exact match that includes the quote characters. Any other expected token,
            // including a missing value, is reported as a missing closing bracket.
            if (tokenString == "'['")
            {
                return string.Format(CultureInfo.CurrentCulture, FormulaAnalyzerResources.LocalizedStrings.Error_MismatchedCharacter, tokenString.Trim(']'));
            }
            return Resources.LocalizedStrings.FormulaError_ClosingBracketMissing;
        }

        /// <summary>
        /// Determines which error to return based on the token string of the mismatch token
        /// </summary>
        /// <param name="tokenString"> The token that was the was expected but mismatched at the parser level</param>
        /// <returns> The localized error message</returns> 
        static string FormatParserMismatchedTokenError(string tokenString)
        {
            // This is an exact match on the token name. Every other expected token is shown with
            // leading and trailing '[' characters removed.
            if (tokenString == "RIGHTPARENTHESIS")
            {
                return Resources.LocalizedStrings.FormulaError_ClosingParenthesisMissing;
            }

            return string.Format(CultureInfo.CurrentCulture, FormulaAnalyzerResources.LocalizedStrings.Error_MismatchedCharacter, tokenString.Trim('['));
        }

        ///<summary>
        ///Formats a localized error string based on the variable name that is invalid.
        ///</summary>
        ///<param name="tokenString">The invalid variable name in the formula.</param>
        ///<returns>localized error message</returns>
        static string FormatInvalidVariableNameError(string tokenString)
        {
            // The variable name is inserted unchanged, including any whitespace or brackets it
            // contains.
            return string.Format(CultureInfo.CurrentCulture, Resources.LocalizedStrings.FormulaError_InvalidVariableName, tokenString);
        }

        ///<summary>
        ///Formats a localized error string providing the function name and the number of expected parameters
        ///</summary>
        ///<param name="functionName">The name of the invalid function.</param>
        static string FormatInvalidArgumentNumberError(string functionName)
        {
            int expectedArguments = 0;

            // If the function is not in the table, TryGetValue leaves expectedArguments at 0. The
            // failure is logged but a message is still built, so "foo" with no entry reports 0
            // expected arguments.
            if (!FormulaSyntaxFacts.FunctionsToExpectedArguments.TryGetValue(functionName, out expectedArguments))
            {
                Log.ReportErrorInternal(2737744082, "Invalid number of arguments error for an unknown function.");
            }

            // Passes the function name first and the expected count second.
            return string.Format(CultureInfo.CurrentCulture, FormulaAnalyzerResources.LocalizedStrings.Error_WrongNumberOfArguments, functionName, expectedArguments);
        }
    }
}
