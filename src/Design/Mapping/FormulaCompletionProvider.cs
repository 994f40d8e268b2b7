/*
 * Configures the base formula completion provider with regex character classes. A letter, "[" or
 * "(" opens the list, and ^ / * + - ) or ] closes it.
 */
using NationalInstruments.ConfigurationUI.Controls;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    public class FormulaCompletionProvider : FormulaCompletionProviderBase
    {
        protected override string CharactersToOpenOn => @"\p{L}\[\(";

        protected override string CharactersToCloseOn => @"\^/*+\-\)\]";

        /// <summary>
        /// The selection is also split at an opening bracket, an opening parenthesis or whitespace.
        /// </summary>
        protected override string CharactersThatDelimitCompletionSelection => CharactersToCloseOn + @"\[\(\s";

        protected override char ChannelNameDelimiter => '[';

        public FormulaCompletionProvider(IFormulaDataService dataService) : base(dataService)
        {
        }
    }
}
