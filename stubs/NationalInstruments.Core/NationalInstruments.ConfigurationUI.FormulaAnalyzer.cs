// Stand-in for NI's configuration UI (namespace NationalInstruments.ConfigurationUI.FormulaAnalyzer): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using Antlr.Runtime;

namespace NationalInstruments.ConfigurationUI.FormulaAnalyzer
{
    /// A diagnostic (error, warning) found while analyzing a formula.
    public partial interface ISyntaxDiagnosticMessage
    {
        int ErrorCode { get; }
        int StartIndex { get; }
        int StopIndex { get; }
        int Line { get; }
        int Column { get; }
        string BuildDescription();
    }

    /// Keys of the data a diagnostic carries for its message.
    public enum ErrorMessageAttributes
    {
        TokenString,
    }

    /// Formula diagnostic codes.
    public static partial class SyntaxErrorCode
    {
        public const int NoError = 0;
        public const int LexerGenericError = 1;
        public const int WrongCharacterRange = 2;
        public const int ParserGenericError = 3;
        public const int TreeGenericError = 4;
        public const int MismatchedLexButExpectedCharacter = 5;
        public const int MismatchedParseButWithExpectedCharacter = 6;
        public const int InvalidVariableName = 7;
        public const int InvalidFunctionName = 8;
        public const int WrongNumberOfArguments = 9;
        public const int OutOfRangeNumericConstant = 10;
        public const int InvalidFunctionOrVariableName = 11;
        public const int NoVariablesUsed = 12;
        public const int LeadingOrTrailingWhiteSpaceInVariable = 13;
    }

    /// How severe a diagnostic code is.
    public enum ErrorKind
    {
        Information,
        Warning,
        Error,
    }

    public static partial class SyntaxErrorCodeExtensions
    {
        /// The kind of a diagnostic code: every code but NoError is an error.
        public static ErrorKind GetErrorKind(this int errorCode)
        {
            return errorCode == SyntaxErrorCode.NoError ? ErrorKind.Information : ErrorKind.Error;
        }
    }

    /// Base of formula diagnostics: the code, the data for the message and the position in the formula.
    public abstract partial class SyntaxDiagnosticMessageBase : ISyntaxDiagnosticMessage
    {
        protected SyntaxDiagnosticMessageBase(int code, IDictionary<ErrorMessageAttributes, object> attributes)
        {
            ErrorCode = code;
            Attributes = attributes ?? new Dictionary<ErrorMessageAttributes, object>();
            StartIndex = StopIndex = Line = Column = -1;
        }

        public int ErrorCode { get; }
        public IDictionary<ErrorMessageAttributes, object> Attributes { get; }
        public int StartIndex { get; protected set; }
        public int StopIndex { get; protected set; }
        public int Line { get; protected set; }
        public int Column { get; protected set; }

        /// The identifier (token text) the diagnostic is about, or an empty string.
        protected string GetIdentifierNameFromAttributes
        {
            get { return Attributes.TryGetValue(ErrorMessageAttributes.TokenString, out var token) ? token?.ToString() ?? string.Empty : string.Empty; }
        }

        public abstract string BuildDescription();

        /// Takes the position of a lexer or parser error.
        protected void SetRecognitionErrorPosition(RecognitionException exception)
        {
            Line = exception.Line;
            Column = exception.CharPositionInLine;
            if (exception.Token is CommonToken token && token.StartIndex >= 0)
            {
                StartIndex = token.StartIndex;
                StopIndex = token.StopIndex;
            }
            else
            {
                StartIndex = exception.Index;
                StopIndex = exception.Index;
            }
        }

        public override string ToString() => BuildDescription();
    }

    /// A formula lexer.
    public partial interface IFormulaLexer
    {
        /// Character index where the token being lexed starts.
        int CurrentTokenStart { get; }
    }

    /// Turns ANTLR recognition errors into formula diagnostics.
    public static partial class AntlrSourceExceptionHelper
    {
        public delegate ISyntaxDiagnosticMessage MessageCreator(int code, RecognitionException exception, IDictionary<ErrorMessageAttributes, object> attributes);

        /// Lexer errors: a mismatched character names the expected one.
        public static ISyntaxDiagnosticMessage HandleLexerException(RecognitionException exception, IFormulaLexer lexer, MessageCreator messageCreator)
        {
            var attributes = new Dictionary<ErrorMessageAttributes, object>();
            int code;
            switch (exception)
            {
                case MismatchedTokenException mismatched:
                    code = SyntaxErrorCode.MismatchedLexButExpectedCharacter;
                    attributes[ErrorMessageAttributes.TokenString] = mismatched.Expecting >= 0 ? "'" + (char)mismatched.Expecting + "'" : "EOF";
                    break;
                case MismatchedRangeException _:
                    code = SyntaxErrorCode.WrongCharacterRange;
                    break;
                default:
                    code = SyntaxErrorCode.LexerGenericError;
                    break;
            }
            return messageCreator(code, exception, attributes);
        }

        /// Parser errors: a mismatched token names the expected token type.
        public static ISyntaxDiagnosticMessage HandleParserException(RecognitionException exception, string[] tokenNames, MessageCreator messageCreator)
        {
            var attributes = new Dictionary<ErrorMessageAttributes, object>();
            int code = SyntaxErrorCode.ParserGenericError;
            if (exception is MismatchedTokenException mismatched)
            {
                code = SyntaxErrorCode.MismatchedParseButWithExpectedCharacter;
                attributes[ErrorMessageAttributes.TokenString] = tokenNames != null && mismatched.Expecting >= 0 && mismatched.Expecting < tokenNames.Length
                    ? tokenNames[mismatched.Expecting]
                    : "EOF";
            }
            return messageCreator(code, exception, attributes);
        }
    }

    /// The formula analyzer's texts.
    public static partial class Resources
    {
        public static partial class LocalizedStrings
        {
            public static string Error_GenericErrorMessage => "The formula is not valid.";
            public static string Error_InvalidFunctionName => "'{0}' is not a valid function name.";
            public static string Error_MismatchedCharacter => "Missing {0}.";
            public static string Error_NumericConstantOutOfRange => "The numeric constant is out of range.";
            public static string Error_WrongNumberOfArguments => "The function '{0}' expects {1} argument(s).";
            public static string Formula_Tooltip_Header => "{0}: {1}";
        }
    }
}
