using System.Collections.Generic;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Parser for mapping formulas. Builds a tree over the tokens of <see cref="FormulaLexer"/>:
    /// operators are roots with their operands as children, a function call is a CALL node whose first child is
    /// the function name and whose other children are the arguments, a unary sign is an UNARY_PLUS/UNARY_MINUS node.
    /// </summary>
    /// <remarks>
    /// Grammar (recursive descent):
    /// script : expression EOF ;
    /// expression : term ((PLUS | MINUS) term)* ;
    /// term : factor ((MULT | DIV) factor)* ;
    /// factor : unary (POW factor)? ;
    /// unary : (PLUS | MINUS) unary | atom ;
    /// atom : INT | FLOAT_WITH_DOT | FLOAT_WITH_COMMA | VARIABLENAME | ID (LEFTPARENTHESIS arguments? RIGHTPARENTHESIS)?
    ///      | LEFTPARENTHESIS expression RIGHTPARENTHESIS ;
    /// arguments : expression (COMMA expression)* ;
    /// </remarks>
    public class FormulaParser : Parser
    {
        private static readonly string[] FormulaTokenNames = new string[]
        {
            "<invalid>", "<EOR>", "<DOWN>", "<UP>", "PLUS", "MINUS", "MULT", "DIV", "LEFTPARENTHESIS", "RIGHTPARENTHESIS",
            "COMMA", "LEFTSQUAREBRACKET", "RIGHTSQUAREBRACKET", "POW", "DOT", "UNARY_PLUS", "UNARY_MINUS", "CALL", "INT",
            "FLOAT_WITH_DOT", "FLOAT_WITH_COMMA", "VARIABLENAME", "ID", "WHITESPACE", "LETTER"
        };

        private readonly IList<ISyntaxDiagnosticMessage> _errors;

        public FormulaParser(ITokenStream input)
            : this(input, null)
        {
        }

        public FormulaParser(ITokenStream input, RecognizerSharedState state)
            : base(input, state)
        {
        }

        public FormulaParser(ITokenStream input, RecognizerSharedState state, IList<ISyntaxDiagnosticMessage> errors)
            : this(input, state)
        {
            _errors = errors;
        }

        public override string[] TokenNames
        {
            get { return FormulaTokenNames; }
        }

        public override string GrammarFileName
        {
            get { return "SourceModel\\Mapping\\Formula.g"; }
        }

        public override void DisplayRecognitionError(string[] tokenNames, RecognitionException e)
        {
            if (_errors == null)
            {
                base.DisplayRecognitionError(tokenNames, e);
                return;
            }
            _errors.Add(AntlrSourceExceptionHelper.HandleParserException(
                e,
                tokenNames,
                new AntlrSourceExceptionHelper.MessageCreator(
                    (code, exception, dictionary) => new SyntaxDiagnosticMessage(code, exception, dictionary))));
        }

        /// <summary>
        /// Parses a whole formula. Tokens left over after the first expression are reported as an error and parsed as
        /// further expressions, which then become siblings under a nil root.
        /// </summary>
        /// <returns>The rule result; its tree is the formula's tree.</returns>
        public AstParserRuleReturnScope<CommonTree, IToken> script()
        {
            var retval = new AstParserRuleReturnScope<CommonTree, IToken>();
            var root = new CommonTree();
            if (LA1() == CharStreamConstants.EndOfFile)
            {
                // Nothing to parse (the lexer reports why)
                retval.Tree = root;
                return retval;
            }
            retval.Start = input.LT(1);
            root.AddChild(expression());
            while (LA1() != CharStreamConstants.EndOfFile)
            {
                int index = input.Index;
                ReportError(new MismatchedTokenException(CharStreamConstants.EndOfFile, input));
                root.AddChild(expression());
                if (input.Index == index)
                {
                    input.Consume();
                }
            }
            retval.Stop = input.LT(-1);
            retval.Tree = root.ChildCount == 1 ? (CommonTree)root.GetChild(0) : root;
            return retval;
        }

        private CommonTree expression()
        {
            CommonTree left = term();
            while (LA1() == FormulaLexer.PLUS || LA1() == FormulaLexer.MINUS)
            {
                left = Binary(left, term);
            }
            return left;
        }

        private CommonTree term()
        {
            CommonTree left = factor();
            while (LA1() == FormulaLexer.MULT || LA1() == FormulaLexer.DIV)
            {
                left = Binary(left, factor);
            }
            return left;
        }

        private CommonTree factor()
        {
            CommonTree left = unary();
            if (LA1() == FormulaLexer.POW)
            {
                left = Binary(left, factor);
            }
            return left;
        }

        private CommonTree unary()
        {
            int type = LA1();
            if (type == FormulaLexer.PLUS || type == FormulaLexer.MINUS)
            {
                var sign = new CommonToken(input.LT(1)) { Type = type == FormulaLexer.PLUS ? FormulaLexer.UNARY_PLUS : FormulaLexer.UNARY_MINUS };
                input.Consume();
                var node = new CommonTree(sign);
                node.AddChild(unary());
                return node;
            }
            return atom();
        }

        private CommonTree atom()
        {
            switch (LA1())
            {
                case FormulaLexer.INT:
                case FormulaLexer.FLOAT_WITH_DOT:
                case FormulaLexer.FLOAT_WITH_COMMA:
                case FormulaLexer.VARIABLENAME:
                    return new CommonTree(Expect(LA1()));
                case FormulaLexer.ID:
                    var name = new CommonTree(Expect(FormulaLexer.ID));
                    if (LA1() != FormulaLexer.LEFTPARENTHESIS)
                    {
                        return name;
                    }
                    var call = new CommonTree(new CommonToken(name.Token) { Type = FormulaLexer.CALL });
                    call.AddChild(name);
                    Expect(FormulaLexer.LEFTPARENTHESIS);
                    if (LA1() != FormulaLexer.RIGHTPARENTHESIS)
                    {
                        call.AddChild(expression());
                        while (LA1() == FormulaLexer.COMMA)
                        {
                            input.Consume();
                            call.AddChild(expression());
                        }
                    }
                    Expect(FormulaLexer.RIGHTPARENTHESIS);
                    return call;
                case FormulaLexer.LEFTPARENTHESIS:
                    Expect(FormulaLexer.LEFTPARENTHESIS);
                    var inner = expression();
                    Expect(FormulaLexer.RIGHTPARENTHESIS);
                    return inner;
                default:
                    // No operand here: report it, skip the offending token (never EOF) and leave an error node.
                    IToken start = input.LT(1);
                    var error = new NoViableAltException(string.Empty, 0, 0, input);
                    ReportError(error);
                    if (LA1() != CharStreamConstants.EndOfFile && LA1() != FormulaLexer.RIGHTPARENTHESIS)
                    {
                        input.Consume();
                    }
                    return new CommonErrorNode(input, start, input.LT(-1) ?? start, error);
            }
        }

        /// <summary>
        /// The type of the next token. A buffered stream that drops off-channel tokens keeps no EOF token, so the end of
        /// its buffer counts as EOF.
        /// </summary>
        private int LA1()
        {
            if (input is LegacyCommonTokenStream && input.Index >= input.Count)
            {
                return CharStreamConstants.EndOfFile;
            }
            return input.LA(1);
        }

        /// <summary>
        /// Builds the tree of a binary operator: the operator token becomes the root over both operands.
        /// </summary>
        private CommonTree Binary(CommonTree left, System.Func<CommonTree> right)
        {
            var node = new CommonTree(input.LT(1));
            input.Consume();
            node.AddChild(left);
            node.AddChild(right());
            return node;
        }

        /// <summary>
        /// Consumes the next token if it has the expected type; else reports the mismatch and returns a made-up token
        /// of that type without consuming anything (single token insertion).
        /// </summary>
        private IToken Expect(int tokenType)
        {
            IToken token = input.LT(1);
            if (LA1() == tokenType)
            {
                input.Consume();
                state.errorRecovery = false;
                return token;
            }
            ReportError(new MismatchedTokenException(tokenType, input));
            return new CommonToken(tokenType, "<missing " + FormulaTokenNames[tokenType] + ">");
        }
    }
}
