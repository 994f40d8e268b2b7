/*
 * View model for a Formula node that adds a formula editor and an error text to the configuration
 * pane through two static commands. Edits are written to every selected Formula in a sustained
 * transaction. Each CanExecute call copies the model's current text back into the command
 * parameter, or empty when the selected values differ. FormulaErrorDescription is recomputed from
 * the model's diagnostics when FormulaStringErrors or BaseNode changes. InvalidateRequerySuggested
 * then lets CanExecuteFormulaErrorCommand display it. Input terminals also get a rule that rejects
 * invalid variable-name characters.
 */
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.CommonModel;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    public class FormulaViewModel : CalculatedChannelViewModel
    {
        private readonly FormulaDataService _formulaDataService;

        public FormulaViewModel(Formula node) : base(node)
        {
            // The data service wraps this node's model and feeds the editor's FormulaLanguage in
            // CreateCommandContent.
            _formulaDataService = new FormulaDataService(Model);
            // Computed here so existing diagnostics show before any property change arrives.
            FormulaErrorDescription = GetFirstErrorMessageString(Model.FormulaStringErrors);
        }

        public Formula Model => (Formula)base.Model;

        internal string FormulaErrorDescription { get; private set; }

        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            if (propertyName == nameof(Model.FormulaStringErrors) || propertyName == nameof(Model.BaseNode))
            {
                this.FormulaErrorDescription = GetFirstErrorMessageString(Model.FormulaStringErrors);
                // Requerying makes the shell call CanExecuteFormulaErrorCommand, which pushes the
                // new description into the displayed text.
                CommandExtensions.InvalidateRequerySuggested();
            }
        }

        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                // A NaN width lets the editor size to the pane, and the vertical orientation puts
                // the "Formula" label above the editor.
                context.Add(FormulaStringCommand.SetUniqueId("NI.FormulaViewModel:FormulaString").SetLabelTitle("Formula"),
                    new FormulaSyntaxEditorFactory(new FormulaLanguage(_formulaDataService))
                    {
                        Width = double.NaN,
                        LabelOrientation = Orientation.Vertical
                    });

                // Shown as wrapping, unlabeled static text; its content comes from
                // CanExecuteFormulaErrorCommand.
                context.Add(FormulaErrorCommand.SetUniqueId("NI.FormulaViewModel:FormulaError"),
                    new StaticTextFactory()
                    {
                        Margin = new SMThickness(0, 4, 5, 0),
                        CreateLabel = false,
                        TextAlignment = System.Windows.TextAlignment.Left,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    });
            }
        }

        /// <summary>
        /// Picks the first Error, then the first Warning, then the first Information, and otherwise
        /// the first message. For example, [Warning W, Error E] gives E's description. An empty
        /// sequence gives an empty string, and the sequence is enumerated up to five times.
        /// </summary>
        private static string GetFirstErrorMessageString(IEnumerable<ISyntaxDiagnosticMessage> errors)
        {
            if (!errors.Any())
            {
                return string.Empty;
            }

            ISyntaxDiagnosticMessage firstError =
                errors.FirstOrDefault(m => m.ErrorCode.GetErrorKind() == ErrorKind.Error)
                    ?? errors.FirstOrDefault(m => m.ErrorCode.GetErrorKind() == ErrorKind.Warning)
                    ?? errors.FirstOrDefault(m => m.ErrorCode.GetErrorKind() == ErrorKind.Information)
                    ?? errors.First();

            return firstError.BuildDescription();
        }

        private static void ExecuteFormulaStringCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // OfType skips any selected view model whose model is not a Formula. Each Formula's
            // FormulaString is set to the parameter text inside one sustained transaction.
            ShellCommandHelpers.SustainedTransactOnElements(selection.Select(v => v.Model).OfType<Formula>(), parameter,
                "Edit formula string", (Formula node) => node.FormulaString = TextCommandParameter.GetText(parameter));
        }

        private static bool CanExecuteFormulaStringCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var formulas = selection.Select(v => v.Model).OfType<Formula>();
            // Needs at least one selected Formula, because First() throws on an empty sequence.
            var newFormulaText = formulas.First().FormulaString;

            // If all of them have the same formula string, show that. If not, just show empty.
            if (!formulas.All(model => model.FormulaString == newFormulaText))
            {
                newFormulaText = string.Empty;
            }

            // The text is only set when it differs, so an unchanged value raises no change event.
            if (TextCommandParameter.GetText(parameter) != newFormulaText)
            {
                // This will fire the CanExecuteChanged event when the text has changed
                TextCommandParameter.SetText(parameter, newFormulaText);
            }

            // Enablement depends only on the base class check over the selected formulas.
            return CanConfigureCalculatedChannels(formulas);
        }

        private static void ExecuteFormulaErrorCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Changes only the view model's description, not the Formula model.
            var selectedFormulaViewModels = selection.OfType<FormulaViewModel>();
            foreach (FormulaViewModel viewModel in selectedFormulaViewModels)
            {
                viewModel.FormulaErrorDescription = TextCommandParameter.GetText(parameter);
            }
        }

        private static bool CanExecuteFormulaErrorCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var selectedFormulaViewModels = selection.OfType<FormulaViewModel>();
            // Needs at least one selected FormulaViewModel, because First() throws otherwise.
            var newErrorText = selectedFormulaViewModels.First().FormulaErrorDescription;

            // If all of them have the same error description, show that. If not, just show empty.
            if (!selectedFormulaViewModels.All(viewModel => viewModel.FormulaErrorDescription == newErrorText))
            {
                newErrorText = string.Empty;
            }

            if (TextCommandParameter.GetText(parameter) != newErrorText)
            {
                // This will fire the CanExecuteChanged event when the text has changed
                TextCommandParameter.SetText(parameter, newErrorText);
            }

            // The error text command is always enabled; it only exists to display text.
            return true;
        }

        /// <summary>
        /// Input terminals are labeled Variable, and every other direction is labeled Channel.
        /// </summary>
        internal override string GetTerminalMenuItemDescriptor(MappingDiagramNodeTerminalViewModel terminal) => (terminal.Terminal.Direction != Direction.Input) ? NationalInstruments.VeriStand.Resources.LocalizedStrings.Channel : NationalInstruments.VeriStand.Resources.LocalizedStrings.Variable;

        internal override IEnumerable<ValidationRule> GetTerminalNameValidationRules(MappingDiagramNodeTerminalViewModel terminalViewModel)
        {
            var rules = base.GetTerminalNameValidationRules(terminalViewModel).ToList();

            // Ignore channel sources
            if (terminalViewModel.Terminal.IsInput())
            {
                // Only input terminals, which are formula variables, get the character check on
                // top of the base rules.
                rules.Add(new VariableRenameRule());
            }

            return rules;
        }

        #region Commands

        /// <summary>
        /// Static commands are shared by all instances and act on whatever is selected, not on one
        /// view model.
        /// </summary>
        public static readonly ShellSelectionRelayCommand FormulaStringCommand = new ShellSelectionRelayCommand(ExecuteFormulaStringCommand, CanExecuteFormulaStringCommand);
        public static readonly ShellSelectionRelayCommand FormulaErrorCommand = new ShellSelectionRelayCommand(ExecuteFormulaErrorCommand, CanExecuteFormulaErrorCommand);

        #endregion

        private class VariableRenameRule : ValidationRule
        {
            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // Whitespace entries are dropped, so they are neither checked nor listed in the
                // message. For example, from ' ' and '+', only '+' is tested.
                var invalidCharacters = FormulaSyntaxFacts.InvalidVariableNameInputs
                    .Where(character => !string.IsNullOrWhiteSpace(character.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                // Assumes a non-null value, because ToString() is called on it directly.
                var inputText = value.ToString();

                if (invalidCharacters.Any(character => inputText.Contains(character)))
                {
                    // The message lists every checked character separated by spaces, not just the
                    // ones found in the input.
                    var message = string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        NationalInstruments.VeriStand.Resources.LocalizedStrings.MappingDiagram_TerminalName_InvalidCharactersMessage,
                        string.Join(
                            " ",
                            invalidCharacters));
                    return new ValidationResult(false, message);
                }

                return new ValidationResult(true, null);
            }
        }
    }
}
