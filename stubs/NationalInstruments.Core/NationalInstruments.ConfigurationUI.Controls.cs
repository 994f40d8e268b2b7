// Stand-in for NI's configuration UI (namespace NationalInstruments.ConfigurationUI.Controls): written from the plug-in's callers; not NI code.
using System;

namespace NationalInstruments.ConfigurationUI.Controls
{
    /// The data a formula editor completes and checks against.
    public partial interface IFormulaDataService
    {
    }

    /// Completion for the formula editor: which characters open and close the completion list.
    public abstract partial class FormulaCompletionProviderBase
    {
        protected FormulaCompletionProviderBase(IFormulaDataService dataService)
        {
        }

        protected abstract string CharactersToOpenOn { get; }

        protected abstract string CharactersToCloseOn { get; }

        protected abstract string CharactersThatDelimitCompletionSelection { get; }

        protected abstract char ChannelNameDelimiter { get; }
    }

    /// Marks the formula errors in the formula editor.
    public partial class ErrorSquiggler
    {
    }
}
