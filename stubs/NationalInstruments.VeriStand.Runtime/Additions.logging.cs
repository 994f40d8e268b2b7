// Stand-in for VeriStand's real-time sequence utilities (namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities):
// the formula check the logging triggers call; written from the plug-in's callers; not NI code.
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities
{
    public static partial class ExpressionUtilities
    {
        /// <summary>
        /// Reads a formula (numbers, variables, function calls, operators and parentheses) and returns the names of its
        /// variables in order of first use. An identifier followed by '(' is a function, not a variable.
        /// <paramref name="isValid"/> tells whether the formula is well formed; <paramref name="errorText"/> says why not.
        /// </summary>
        public static string[] GetVariableNames(string formula, out bool isValid, out string errorText)
        {
            var names = new List<string>();
            isValid = true;
            errorText = string.Empty;
            formula = formula ?? string.Empty;
            int depth = 0;
            bool expectOperand = true;
            int i = 0;
            while (i < formula.Length)
            {
                char c = formula[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < formula.Length && char.IsDigit(formula[i + 1])))
                {
                    int start = i;
                    while (i < formula.Length && (char.IsDigit(formula[i]) || formula[i] == '.'))
                    {
                        i++;
                    }
                    if (i < formula.Length && (formula[i] == 'e' || formula[i] == 'E'))
                    {
                        int e = i + 1;
                        if (e < formula.Length && (formula[e] == '+' || formula[e] == '-'))
                        {
                            e++;
                        }
                        if (e < formula.Length && char.IsDigit(formula[e]))
                        {
                            i = e;
                            while (i < formula.Length && char.IsDigit(formula[i]))
                            {
                                i++;
                            }
                        }
                    }
                    if (!double.TryParse(formula.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        return Fail(names, out isValid, out errorText, "Invalid number at position " + start + ".");
                    }
                    if (!expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Missing operator before position " + start + ".");
                    }
                    expectOperand = false;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < formula.Length && (char.IsLetterOrDigit(formula[i]) || formula[i] == '_'))
                    {
                        i++;
                    }
                    if (!expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Missing operator before position " + start + ".");
                    }
                    string name = formula.Substring(start, i - start);
                    int next = i;
                    while (next < formula.Length && char.IsWhiteSpace(formula[next]))
                    {
                        next++;
                    }
                    if (next < formula.Length && formula[next] == '(')
                    {
                        // A function call: its arguments follow.
                        continue;
                    }
                    if (!names.Contains(name))
                    {
                        names.Add(name);
                    }
                    expectOperand = false;
                }
                else if (c == '(')
                {
                    if (!expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Missing operator before position " + i + ".");
                    }
                    depth++;
                    i++;
                }
                else if (c == ')')
                {
                    if (depth == 0 || expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Unexpected ')' at position " + i + ".");
                    }
                    depth--;
                    i++;
                }
                else if (c == ',')
                {
                    if (depth == 0 || expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Unexpected ',' at position " + i + ".");
                    }
                    expectOperand = true;
                    i++;
                }
                else if ("+-!~".IndexOf(c) >= 0 && expectOperand)
                {
                    // A unary operator.
                    i++;
                }
                else if ("+-*/%^<>=!&|?:".IndexOf(c) >= 0)
                {
                    if (expectOperand)
                    {
                        return Fail(names, out isValid, out errorText, "Missing operand before position " + i + ".");
                    }
                    i++;
                    while (i < formula.Length && "=&|*<>".IndexOf(formula[i]) >= 0)
                    {
                        i++;
                    }
                    expectOperand = true;
                }
                else
                {
                    return Fail(names, out isValid, out errorText, "Unexpected character '" + c + "' at position " + i + ".");
                }
            }
            if (depth != 0)
            {
                return Fail(names, out isValid, out errorText, "Missing ')'.");
            }
            if (expectOperand && formula.Trim().Length > 0)
            {
                return Fail(names, out isValid, out errorText, "The formula ends with an operator.");
            }
            return names.ToArray();
        }

        private static string[] Fail(List<string> names, out bool isValid, out string errorText, string reason)
        {
            isValid = false;
            errorText = reason;
            return names.ToArray();
        }
    }
}

namespace NationalInstruments.VeriStand.ClientAPI.Logging
{
    /// Constants of the comma-separated (CSV) log files.
    public static partial class CsvConstants
    {
        /// The extension of a CSV log file.
        public const string DefaultFileExtension = ".csv";
    }
}
