/*
 * Splits formula text into tokens using the ANTLR runtime. mTokens asks the DFA7 predictor which
 * of seventeen rules applies at the current position and runs that rule's method. Each rule method
 * consumes characters and records the token type and channel in the shared recognizer state, which
 * the base Lexer turns into a token. The number rules consult their own predictors, DFA4 and DFA5,
 * to choose among the forms with digits on one or both sides of the separator, and comma-separated
 * numbers are rewritten to use a dot. Whitespace goes to a hidden channel, and recognition errors
 * go into a supplied diagnostic list when one is given.
 */
using System.Collections.Generic;
using Antlr.Runtime;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Lexer for mapping formulas.
    /// </summary>
    public class FormulaLexer : Lexer, IFormulaLexer
    {
        /// <summary>
        /// Token type numbers stamped on the tokens each rule emits; mTokens dispatches on its own
        /// alternative numbers, not on these values, so the two numberings are unrelated
        /// (alternative 1 emits PLUS, whose type is 4).
        /// </summary>
        public const int RIGHTSQUAREBRACKET = 12;
        public const int LEFTPARENTHESIS = 8;
        public const int LETTER = 24;
        public const int VARIABLENAME = 21;
        public const int WHITESPACE = 23;
        public const int UNARY_MINUS = 16;
        public const int INT = 18;
        public const int FLOAT_WITH_COMMA = 20;
        public const int MULT = 6;
        public const int MINUS = 5;
        public const int ID = 22;
        /// <summary>
        /// EOF uses -1, the same value the character stream returns from LA(1) past the end, which
        /// is why the character range tests in the rules below start at 0.
        /// </summary>
        public const int EOF = -1;
        public const int UNARY_PLUS = 15;
        public const int LEFTSQUAREBRACKET = 11;
        public const int POW = 13;
        public const int COMMA = 10;
        public const int RIGHTPARENTHESIS = 9;
        public const int PLUS = 4;
        public const int FLOAT_WITH_DOT = 19;
        public const int CALL = 17;
        public const int DIV = 7;
        public const int DOT = 14;

        /// <summary>
        /// Channel 99 is the ANTLR hidden channel; tokens placed there stay in the token stream,
        /// but a parser reading the default channel 0 skips them.
        /// </summary>
        private const int HiddenChannel = 99;

        /// <summary>
        /// Predictors for the choices inside FLOAT_WITH_DOT and FLOAT_WITH_COMMA and for the
        /// top-level token choice; they must exist before mTokens runs, so every constructor calls
        /// InitializeCyclicDFAs directly or through chaining.
        /// </summary>
        protected DFA4 dfa4;
        protected DFA5 dfa5;
        protected DFA7 dfa7;

        /// <summary>
        /// Packed tables for the FLOAT_WITH_DOT predictor; they are unpacked once into the static
        /// arrays further down and handed to DFA4, so editing any entry changes which alternative
        /// DFA4 predicts.
        /// </summary>
        private const string DFA4_eotS = "\u0003\uFFFF\u0001\u0004\u0002\uFFFF";
        private const string DFA4_eofS = "\u0006\uFFFF";
        private const string DFA4_minS = "\u0001\u002E\u0001\u0000\u0001\u002E\u0001\u0030\u0002\u0000";
        private const string DFA4_maxS = "\u0001\u0039\u0001\u0000\u0002\u0039\u0002\u0000";
        private const string DFA4_acceptS = "\u0001\uFFFF\u0001\u0002\u0002\uFFFF\u0001\u0003\u0001\u0001";
        private const string DFA4_specialS = "\u0006\uFFFF}>";

        /// <summary>
        /// Same layout as the tables above, consumed by DFA5.
        /// </summary>
        private const string DFA5_eotS = "\u0003\uFFFF\u0001\u0004\u0002\uFFFF";
        private const string DFA5_eofS = "\u0006\uFFFF";
        private const string DFA5_minS = "\u0001\u002C\u0001\u0000\u0001\u002C\u0001\u0030\u0002\u0000";
        private const string DFA5_maxS = "\u0001\u0039\u0001\u0000\u0002\u0039\u0002\u0000";
        private const string DFA5_acceptS = "\u0001\uFFFF\u0001\u0002\u0002\uFFFF\u0001\u0003\u0001\u0001";
        private const string DFA5_specialS = "\u0006\uFFFF}>";

        /// <summary>
        /// Tables for the top-level predictor DFA7; its special-state entries can send a state to
        /// DFA7_SpecialStateTransition instead of the transition table.
        /// </summary>
        private const string DFA7_eotS = "\u0007\uFFFF\u0001\u000F\u0003\uFFFF\u0001\u0013\u0002\uFFFF\u0001\u0015\u0007\uFFFF";
        private const string DFA7_eofS = "\u0016\uFFFF";
        private const string DFA7_minS = "\u0001\u0009\u0006\u0000\u0001\u0030\u0003\u0000\u0001\u0030\u0002\u0000\u0001\u002C\u0007\u0000";
        private const string DFA7_maxS = "\u0001\u007A\u0006\u0000\u0001\u0039\u0003\u0000\u0001\u0039\u0002\u0000\u0001\u0039\u0007\u0000";
        private const string DFA7_acceptS = "\u0001\uFFFF\u0001\u0001\u0001\u0002\u0001\u0003\u0001\u0004\u0001\u0005\u0001\u0006\u0002\uFFFF\u0001\u0009\u0001\u000A\u0001\uFFFF\u0001\u000C\u0001\u000E\u0001\uFFFF\u0001\u0007\u0001\u0010\u0001\u0008\u0001\u000D\u0001\u000B\u0001\u000F\u0001\u0011";
        private const string DFA7_specialS = "\u0008\uFFFF\u0001\u0000\u000D\uFFFF";

        /// <summary>
        /// Optional sink for diagnostics; it is null unless the three-argument constructor is used,
        /// and only DisplayRecognitionError reads it.
        /// </summary>
        private readonly IList<ISyntaxDiagnosticMessage> _errors;

        /// <summary>
        /// Creates a lexer with no input stream; only the predictors are set up.
        /// </summary>
        public FormulaLexer()
        {
            InitializeCyclicDFAs();
        }

        /// <summary>
        /// Passing null state lets the base recognizer create its own shared state.
        /// </summary>
        public FormulaLexer(ICharStream input)
            : this(input, null)
        {
        }

        public FormulaLexer(ICharStream input, RecognizerSharedState state)
            : base(input, state)
        {
            InitializeCyclicDFAs();
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so the predictors exist before the error
        /// list is stored; pass a list to have errors collected instead of reported by the base
        /// class.
        /// </summary>
        public FormulaLexer(ICharStream stream, RecognizerSharedState state, IList<ISyntaxDiagnosticMessage> errors)
            : this(stream, state)
        {
            _errors = errors;
        }

        /// <summary>
        /// Grammar path the ANTLR runtime can show alongside recognition messages.
        /// </summary>
        public override string GrammarFileName
        {
            get { return "SourceModel\\Mapping\\Formula.g"; }
        }

        /// <summary>
        /// Gets the index of the first character of the current token.
        /// </summary>
        public int CurrentTokenStart
        {
            // The base Lexer sets this index before each call to mTokens, so it is meaningful
            // while a token is being matched or an error in it is reported.
            get { return state.tokenStartCharIndex; }
        }

        /// <summary>
        /// Called by the runtime when a rule throws a recognition exception while a token is being
        /// produced.
        /// </summary>
        public override void DisplayRecognitionError(string[] tokenNames, RecognitionException e)
        {
            if (_errors == null)
            {
                base.DisplayRecognitionError(tokenNames, e);
                return;
            }
            // Each error becomes a SyntaxDiagnosticMessage built by the helper from the exception
            // and this lexer; the lambda only forwards the code, exception and dictionary that the
            // helper supplies.
            _errors.Add(AntlrSourceExceptionHelper.HandleLexerException(
                e,
                this,
                new AntlrSourceExceptionHelper.MessageCreator(
                    (code, exception, dictionary) => new SyntaxDiagnosticMessage(code, exception, dictionary))));
        }

        /// <summary>
        /// Single-character rules share one pattern: Match consumes the expected character or
        /// throws, and only after it succeeds are the type and channel written to the shared state
        /// that the base Lexer reads when it builds the token.
        /// </summary>
        public void mPLUS()
        {
            int tokenType = PLUS;
            int channel = 0;
            Match('+');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mMINUS()
        {
            int tokenType = MINUS;
            int channel = 0;
            Match('-');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mMULT()
        {
            int tokenType = MULT;
            int channel = 0;
            Match('*');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mDIV()
        {
            int tokenType = DIV;
            int channel = 0;
            Match('/');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mLEFTPARENTHESIS()
        {
            int tokenType = LEFTPARENTHESIS;
            int channel = 0;
            Match('(');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mRIGHTPARENTHESIS()
        {
            int tokenType = RIGHTPARENTHESIS;
            int channel = 0;
            Match(')');
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Also called from mFLOAT_WITH_COMMA, where the outer rule later overwrites the COMMA type
        /// written here.
        /// </summary>
        public void mCOMMA()
        {
            int tokenType = COMMA;
            int channel = 0;
            Match(',');
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Also used to open mVARIABLENAME, whose final assignment replaces this type.
        /// </summary>
        public void mLEFTSQUAREBRACKET()
        {
            int tokenType = LEFTSQUAREBRACKET;
            int channel = 0;
            Match('[');
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Also used to close mVARIABLENAME.
        /// </summary>
        public void mRIGHTSQUAREBRACKET()
        {
            int tokenType = RIGHTSQUAREBRACKET;
            int channel = 0;
            Match(']');
            state.type = tokenType;
            state.channel = channel;
        }

        public void mPOW()
        {
            int tokenType = POW;
            int channel = 0;
            Match('^');
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// mFLOAT_WITH_DOT reuses this rule for the decimal point.
        /// </summary>
        public void mDOT()
        {
            int tokenType = DOT;
            int channel = 0;
            Match('.');
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Consumes one or more of tab, line feed, form feed, carriage return and space; vertical
        /// tab (11) is not included. A run of two spaces and a tab becomes one token three
        /// characters long.
        /// </summary>
        public void mWHITESPACE()
        {
            int tokenType = WHITESPACE;
            int channel = 0;
            int count = 0;
            while (true)
            {
                int alternative = 2;
                int next = input.LA(1);
                // count lets the loop stop at the first other character only after at least one
                // whitespace character has been consumed; with none, EarlyExitException reports
                // decision 1.
                if ((next >= '\t' && next <= '\n') || (next >= '\f' && next <= '\r') || next == ' ')
                {
                    alternative = 1;
                }

                if (alternative == 1)
                {
                    if ((input.LA(1) >= '\t' && input.LA(1) <= '\n') || (input.LA(1) >= '\f' && input.LA(1) <= '\r') || input.LA(1) == ' ')
                    {
                        input.Consume();
                    }
                    else
                    {
                        var mismatch = new MismatchedSetException(null, input);
                        Recover(mismatch);
                        throw mismatch;
                    }
                }
                else
                {
                    if (count >= 1)
                    {
                        break;
                    }
                    throw new EarlyExitException(1, input);
                }
                count++;
            }
            // Set after the loop so the finished token lands on the hidden channel rather than
            // channel 0.
            channel = HiddenChannel;
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Matches a bracketed name: '[' then any characters up to the first ']', then ']'. For '[a
        /// b]' the token text is the whole '[a b]', brackets included; a '[' inside, as in '[a[b]',
        /// is kept as ordinary text.
        /// </summary>
        public void mVARIABLENAME()
        {
            int tokenType = VARIABLENAME;
            int channel = 0;
            mLEFTSQUAREBRACKET();
            while (true)
            {
                int alternative = 2;
                int next = input.LA(1);
                // These ranges leave out only ']', so the loop stops at the first closing bracket;
                // end of input (-1) also falls outside and ends the loop, leaving
                // mRIGHTSQUAREBRACKET to raise a recognition error for an unclosed name.
                if ((next >= 0 && next <= '\\') || (next >= '^' && next <= '\uFFFF'))
                {
                    alternative = 1;
                }

                if (alternative != 1)
                {
                    break;
                }

                if ((input.LA(1) >= 0 && input.LA(1) <= 11) || (input.LA(1) >= 13 && input.LA(1) <= '\uFFFF'))
                {
                    input.Consume();
                }
                else
                {
                    var mismatch = new MismatchedSetException(null, input);
                    Recover(mismatch);
                    throw mismatch;
                }
            }
            // The closing bracket's rule writes its own type, so the VARIABLENAME type must be
            // assigned after this call.
            mRIGHTSQUAREBRACKET();
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// An identifier starts with an ASCII letter and continues with letters, digits or
        /// underscores, so 'sin2_x' is one ID while '_x' or '2x' cannot begin one.
        /// </summary>
        public void mID()
        {
            int tokenType = ID;
            int channel = 0;
            mLETTER();
            while (true)
            {
                int alternative = 2;
                int next = input.LA(1);
                if ((next >= '0' && next <= '9') || (next >= 'A' && next <= 'Z') || next == '_' || (next >= 'a' && next <= 'z'))
                {
                    alternative = 1;
                }

                if (alternative != 1)
                {
                    break;
                }

                if ((input.LA(1) >= '0' && input.LA(1) <= '9') || (input.LA(1) >= 'A' && input.LA(1) <= 'Z') || input.LA(1) == '_' || (input.LA(1) >= 'a' && input.LA(1) <= 'z'))
                {
                    input.Consume();
                }
                else
                {
                    var mismatch = new MismatchedSetException(null, input);
                    Recover(mismatch);
                    throw mismatch;
                }
            }
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// DFA4 looks ahead to choose among the three forms listed in DFA4.Description, in the same
        /// order as the cases: '1.5' takes case 1, '.5' case 2 and '5.' case 3.
        /// </summary>
        public void mFLOAT_WITH_DOT()
        {
            int tokenType = FLOAT_WITH_DOT;
            int channel = 0;
            int alternative = 3;
            alternative = dfa4.Predict(input);
            switch (alternative)
            {
                case 1:
                    mINT();
                    mDOT();
                    mINT();
                    break;
                case 2:
                    mDOT();
                    mINT();
                    break;
                case 3:
                    mINT();
                    mDOT();
                    break;
            }
            // The nested INT and DOT calls each overwrite state.type, so the FLOAT_WITH_DOT type
            // is written only after they finish.
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Accepts the same three shapes with a comma as the separator, then replaces the comma in
        /// the token text: '3,5' yields '3.5', ',5' yields '.5' and '5,' yields '5.'. The token
        /// type stays FLOAT_WITH_COMMA.
        /// </summary>
        public void mFLOAT_WITH_COMMA()
        {
            int tokenType = FLOAT_WITH_COMMA;
            int channel = 0;
            int alternative = 3;
            alternative = dfa5.Predict(input);
            switch (alternative)
            {
                case 1:
                    mINT();
                    mCOMMA();
                    mINT();
                    // Assigning Text overrides the characters the token would otherwise carry; the
                    // input stream itself is unchanged.
                    Text = Text.Replace(",", ".");
                    break;
                case 2:
                    mCOMMA();
                    mINT();
                    Text = Text.Replace(",", ".");
                    break;
                case 3:
                    mINT();
                    mCOMMA();
                    Text = Text.Replace(",", ".");
                    break;
            }
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Matches one or more decimal digits through MatchRange, which consumes each digit; an
        /// empty run throws EarlyExitException for decision 6. When nested inside a float rule, the
        /// INT type written here is overwritten.
        /// </summary>
        public void mINT()
        {
            int tokenType = INT;
            int channel = 0;
            int count = 0;
            while (true)
            {
                int alternative = 2;
                int next = input.LA(1);
                if (next >= '0' && next <= '9')
                {
                    alternative = 1;
                }

                if (alternative == 1)
                {
                    MatchRange('0', '9');
                }
                else
                {
                    if (count >= 1)
                    {
                        break;
                    }
                    throw new EarlyExitException(6, input);
                }
                count++;
            }
            state.type = tokenType;
            state.channel = channel;
        }

        /// <summary>
        /// Consumes a single ASCII letter and sets no type or channel, so it has meaning only as
        /// the first step of mID. Any other character, including an underscore or a digit, throws
        /// MismatchedSetException after Recover.
        /// </summary>
        public void mLETTER()
        {
            if ((input.LA(1) >= 'A' && input.LA(1) <= 'Z') || (input.LA(1) >= 'a' && input.LA(1) <= 'z'))
            {
                input.Consume();
                return;
            }

            var mismatch = new MismatchedSetException(null, input);
            Recover(mismatch);
            throw mismatch;
        }

        /// <summary>
        /// Entry point the base Lexer calls once per token. DFA7 inspects the lookahead without net
        /// consumption and returns an alternative from 1 to 17, in the order given by
        /// DFA7.Description; the chosen rule then consumes the characters.
        /// </summary>
        public override void mTokens()
        {
            // The initial 17 is always replaced by Predict, which throws instead of returning when
            // no alternative fits.
            int alternative = 17;
            alternative = dfa7.Predict(input);
            switch (alternative)
            {
                case 1:
                    mPLUS();
                    break;
                case 2:
                    mMINUS();
                    break;
                case 3:
                    mMULT();
                    break;
                case 4:
                    mDIV();
                    break;
                case 5:
                    mLEFTPARENTHESIS();
                    break;
                case 6:
                    mRIGHTPARENTHESIS();
                    break;
                case 7:
                    mCOMMA();
                    break;
                case 8:
                    mLEFTSQUAREBRACKET();
                    break;
                case 9:
                    mRIGHTSQUAREBRACKET();
                    break;
                case 10:
                    mPOW();
                    break;
                case 11:
                    mDOT();
                    break;
                case 12:
                    mWHITESPACE();
                    break;
                case 13:
                    mVARIABLENAME();
                    break;
                case 14:
                    mID();
                    break;
                case 15:
                    mFLOAT_WITH_DOT();
                    break;
                case 16:
                    mFLOAT_WITH_COMMA();
                    break;
                case 17:
                    mINT();
                    break;
            }
        }

        /// <summary>
        /// Builds the three predictors over the shared static tables; DFA7 also binds this
        /// instance's DFA7_SpecialStateTransition.
        /// </summary>
        private void InitializeCyclicDFAs()
        {
            dfa4 = new DFA4(this);
            dfa5 = new DFA5(this);
            dfa7 = new DFA7(this);
        }

        /// <summary>
        /// Resolves the states that DFA7 marks as special. For special index 0, any character from
        /// 0 to FFFF leads to state 18 and end of input (-1) leads to state 17; any other index
        /// raises NoViableAltException citing decision 7.
        /// </summary>
        protected internal int DFA7_SpecialStateTransition(DFA dfa, int s, IIntStream _input)
        {
            IIntStream stream = _input;
            // Kept because s is reassigned below, and the exception must report the state that was
            // asked about.
            int originalState = s;
            if (s == 0)
            {
                int next = stream.LA(1);
                s = -1;
                if (next >= 0 && next <= '\uFFFF')
                {
                    s = 18;
                }
                else
                {
                    s = 17;
                }

                if (s >= 0)
                {
                    return s;
                }
            }

            var noViableAlternative = new NoViableAltException(dfa.Description, 7, originalState, stream);
            dfa.Error(noViableAlternative);
            throw noViableAlternative;
        }

        /// <summary>
        /// Unpacked from ANTLR's packed string encoding once, when the class is first used, into
        /// the short and char arrays that the DFA base class walks in Predict.
        /// </summary>
        private static readonly string[] DFA4_transitionS = new string[] { "\u0001\u0001\u0001\uFFFF\u000A\u0002", "", "\u0001\u0003\u0001\uFFFF\u000A\u0002", "\n\u0005", "", "" };
        private static readonly short[] DFA4_eot = DFA.UnpackEncodedString(DFA4_eotS);
        private static readonly short[] DFA4_eof = DFA.UnpackEncodedString(DFA4_eofS);
        private static readonly char[] DFA4_min = DFA.UnpackEncodedStringToUnsignedChars(DFA4_minS);
        private static readonly char[] DFA4_max = DFA.UnpackEncodedStringToUnsignedChars(DFA4_maxS);
        private static readonly short[] DFA4_accept = DFA.UnpackEncodedString(DFA4_acceptS);
        private static readonly short[] DFA4_special = DFA.UnpackEncodedString(DFA4_specialS);
        private static readonly short[][] DFA4_transition = System.Array.ConvertAll(DFA4_transitionS, DFA.UnpackEncodedString);

        /// <summary>
        /// Same unpacking, for the FLOAT_WITH_COMMA predictor.
        /// </summary>
        private static readonly string[] DFA5_transitionS = new string[] { "\u0001\u0001\u0003\uFFFF\u000A\u0002", "", "\u0001\u0003\u0003\uFFFF\u000A\u0002", "\n\u0005", "", "" };
        private static readonly short[] DFA5_eot = DFA.UnpackEncodedString(DFA5_eotS);
        private static readonly short[] DFA5_eof = DFA.UnpackEncodedString(DFA5_eofS);
        private static readonly char[] DFA5_min = DFA.UnpackEncodedStringToUnsignedChars(DFA5_minS);
        private static readonly char[] DFA5_max = DFA.UnpackEncodedStringToUnsignedChars(DFA5_maxS);
        private static readonly short[] DFA5_accept = DFA.UnpackEncodedString(DFA5_acceptS);
        private static readonly short[] DFA5_special = DFA.UnpackEncodedString(DFA5_specialS);
        private static readonly short[][] DFA5_transition = System.Array.ConvertAll(DFA5_transitionS, DFA.UnpackEncodedString);

        /// <summary>
        /// Same unpacking, for the top-level token predictor; as static fields, these arrays are
        /// shared by every FormulaLexer instance.
        /// </summary>
        private static readonly string[] DFA7_transitionS = new string[] { "\u0002\u000C\u0001\uFFFF\u0002\u000C\u0012\uFFFF\u0001\u000C\u0007\uFFFF\u0001\u0005\u0001\u0006\u0001\u0003\u0001\u0001\u0001\u0007\u0001\u0002\u0001\u000B\u0001\u0004\u000A\u000E\u0007\uFFFF\u001A\u000D\u0001\u0008\u0001\uFFFF\u0001\u0009\u0001\u000A\u0002\uFFFF\u001A\u000D", "", "", "", "", "", "", "\n\u0010", "\0\u0012", "", "", "\n\u0014", "", "", "\u0001\u0010\u0001\uFFFF\u0001\u0014\u0001\uFFFF\u000A\u000E", "", "", "", "", "", "", "" };
        private static readonly short[] DFA7_eot = DFA.UnpackEncodedString(DFA7_eotS);
        private static readonly short[] DFA7_eof = DFA.UnpackEncodedString(DFA7_eofS);
        private static readonly char[] DFA7_min = DFA.UnpackEncodedStringToUnsignedChars(DFA7_minS);
        private static readonly char[] DFA7_max = DFA.UnpackEncodedStringToUnsignedChars(DFA7_maxS);
        private static readonly short[] DFA7_accept = DFA.UnpackEncodedString(DFA7_acceptS);
        private static readonly short[] DFA7_special = DFA.UnpackEncodedString(DFA7_specialS);
        private static readonly short[][] DFA7_transition = System.Array.ConvertAll(DFA7_transitionS, DFA.UnpackEncodedString);

        /// <summary>
        /// Predictor for the FLOAT_WITH_DOT alternatives; it only assigns the shared tables, and
        /// the DFA base class does the prediction.
        /// </summary>
        protected class DFA4 : DFA
        {
            public DFA4(BaseRecognizer recognizer)
            {
                this.recognizer = recognizer;
                decisionNumber = 4;
                eot = DFA4_eot;
                eof = DFA4_eof;
                min = DFA4_min;
                max = DFA4_max;
                accept = DFA4_accept;
                special = DFA4_special;
                transition = DFA4_transition;
            }

            /// <summary>
            /// Text used in NoViableAltException messages; its alternatives appear in the order of
            /// the case numbers mFLOAT_WITH_DOT switches on.
            /// </summary>
            public override string Description
            {
                get { return "153:1: FLOAT_WITH_DOT : ( INT DOT INT | DOT INT | INT DOT );"; }
            }
        }

        /// <summary>
        /// Mirror of DFA4 for FLOAT_WITH_COMMA, with decision number 5.
        /// </summary>
        protected class DFA5 : DFA
        {
            public DFA5(BaseRecognizer recognizer)
            {
                this.recognizer = recognizer;
                decisionNumber = 5;
                eot = DFA5_eot;
                eof = DFA5_eof;
                min = DFA5_min;
                max = DFA5_max;
                accept = DFA5_accept;
                special = DFA5_special;
                transition = DFA5_transition;
            }

            public override string Description
            {
                get { return "163:1: FLOAT_WITH_COMMA : ( INT COMMA INT | COMMA INT | INT COMMA );"; }
            }
        }

        /// <summary>
        /// Unlike DFA4 and DFA5, this passes the lexer's special-state handler to the base
        /// constructor, so the cast requires the recognizer to be a FormulaLexer.
        /// </summary>
        protected class DFA7 : DFA
        {
            public DFA7(BaseRecognizer recognizer)
                : base(((FormulaLexer)recognizer).DFA7_SpecialStateTransition)
            {
                this.recognizer = recognizer;
                decisionNumber = 7;
                eot = DFA7_eot;
                eof = DFA7_eof;
                min = DFA7_min;
                max = DFA7_max;
                accept = DFA7_accept;
                special = DFA7_special;
                transition = DFA7_transition;
            }

            /// <summary>
            /// Lists the 17 alternatives in the order of the cases in mTokens.
            /// </summary>
            public override string Description
            {
                get { return "1:1: Tokens : ( PLUS | MINUS | MULT | DIV | LEFTPARENTHESIS | RIGHTPARENTHESIS | COMMA | LEFTSQUAREBRACKET | RIGHTSQUAREBRACKET | POW | DOT | WHITESPACE | VARIABLENAME | ID | FLOAT_WITH_DOT | FLOAT_WITH_COMMA | INT );"; }
            }
        }
    }
}
