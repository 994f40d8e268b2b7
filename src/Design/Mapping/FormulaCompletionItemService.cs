/*
 * Builds IntelliPrompt completion items for the formula editor. Function entries come from the
 * keys of FormulaSyntaxFacts.FunctionsToExpectedArguments, and variable entries come from the keys
 * of the Formula model's VariableToDependentNodeMap. The function sequence is created once and
 * kept. Variables builds a new sequence on every read, so it follows the model's current
 * variables. Both kinds of item share icons that are loaded lazily and statically.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.Resources;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    internal class FormulaCompletionItemService
    {
        /// <summary>
        /// Each Lazy loads its icon on the first read of Value and shares it across all instances.
        /// The function icon is looked up through the IFormulaLexer type, and the variable icon
        /// through this class.
        /// </summary>
        private static readonly Lazy<System.Windows.Media.ImageSource> _functionImage = new Lazy<System.Windows.Media.ImageSource>(() => (System.Windows.Media.ImageSource)ResourceHelpers.LoadImage(typeof(ConfigurationUI.FormulaAnalyzer.IFormulaLexer), "Resources/AutoComplete_Function_16x16.png"));
        private static readonly Lazy<System.Windows.Media.ImageSource> _variableImage = new Lazy<System.Windows.Media.ImageSource>(() => (System.Windows.Media.ImageSource)ResourceHelpers.LoadImage(typeof(FormulaCompletionItemService), "Resources/AutoComplete_Variable_16x16.png"));

        private readonly Formula _formulaModel;

        private IEnumerable<CompletionItem> _functions;

        public static System.Windows.Media.ImageSource FunctionImageSource
        {
            get { return _functionImage.Value; }
        }

        public static System.Windows.Media.ImageSource VariableImageSource
        {
            get { return _variableImage.Value; }
        }

        public FormulaCompletionItemService(Formula model)
        {
            _formulaModel = model;
        }

        /// <summary>
        /// What is kept is the iterator, not a list. Each enumeration therefore runs
        /// CreateFunctionItems again and yields newly constructed CompletionItem objects.
        /// </summary>
        public IEnumerable<CompletionItem> Functions => _functions ?? (_functions = CreateFunctionItems());

        public IEnumerable<CompletionItem> Variables => CreateVariableItems();

        private IEnumerable<CompletionItem> CreateFunctionItems()
        {
            foreach (var function in FormulaSyntaxFacts.FunctionsToExpectedArguments.Keys)
            {
                // The item shows the function name and inserts name + "(" before the caret and ")"
                // after it. For a key f, accepting the item gives "f(|)".
                yield return new CompletionItem(
                    function,
                    new DirectImageSourceProvider(_functionImage.Value),
                    null,
                    function + "(",
                    ")");
            }
        }

        private IEnumerable<CompletionItem> CreateVariableItems()
        {
            foreach (var variableName in _formulaModel.VariableToDependentNodeMap.Keys)
            {
                // The brackets form the channel reference syntax that FormulaCompletionProvider
                // also uses as its delimiter. For example, "Speed" becomes "[Speed]", and that
                // text is both displayed and used in the tooltip.
                var variable = "[" + variableName + "]";
                yield return new CompletionItem(
                    variable,
                   new DirectImageSourceProvider(VariableImageSource),
                   new HtmlContentProvider(GetTooltipText(variable, LocalizedStrings.Variable, LocalizedStrings.FormulaEditor_Tooltip_VariableUsage)));
            }
        }

        /// <summary>
        /// The header resource is formatted with categoryName as argument 0 and identifier as
        /// argument 1. The usage text is then appended, formatted with identifier as argument 0.
        /// The result goes to an HtmlContentProvider, and 256 is only the builder's starting
        /// capacity.
        /// </summary>
        private string GetTooltipText(string identifier, string categoryName, string usageText)
        {
            var sb = new StringBuilder(256);
            sb.AppendFormat(CultureInfo.InvariantCulture,ConfigurationUI.FormulaAnalyzer.Resources.LocalizedStrings.Formula_Tooltip_Header, categoryName, identifier);
            sb.AppendFormat(CultureInfo.InvariantCulture, usageText, identifier);

            return sb.ToString();
        }
    }
}
