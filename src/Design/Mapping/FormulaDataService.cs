using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using NationalInstruments.ConfigurationUI.Controls;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Supplies completion items and error messages for a formula editor.
    /// </summary>
    internal sealed class FormulaDataService : IFormulaDataService, System.ComponentModel.INotifyPropertyChanged, IModelObserver
    {
        private readonly Formula _formulaModel;
        private readonly FormulaCompletionItemService _completionItemService;

        /// <summary>
        /// Gets a list of dynamically loaded items used in the most recent syntax check.
        /// </summary>
        public IEnumerable<CompletionItem> DynamicItems
        {
            // Variables from the completion service serve as the dynamic items, and Functions
            // below serve as the static ones.
            get { return _completionItemService.Variables; }
        }

        /// <summary>
        /// Gets a list of statically registered completion items, such as keywords.
        /// </summary>
        public  IEnumerable<CompletionItem> StaticItems
        {
            get { return _completionItemService.Functions; }
        }

        /// <summary>Gets a list of messages from the most recent validation.</summary>
        public IEnumerable<ISyntaxDiagnosticMessage> Errors
        {
            get { return _formulaModel.FormulaStringErrors; }
        }

        /// <summary>Gets a list of used aliases.</summary>
        public IEnumerable<string> UsedAliases
        {
            get { return Enumerable.Empty<string>(); }
        }

        /// <summary>Gets a list of valid aliases.</summary>
        public IEnumerable<string> ValidAliases
        {
            get { return Enumerable.Empty<string>(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaDataService" /> class.
        /// </summary>
        /// <param name="formulaModel">The element that owns the formula text.</param>
        public FormulaDataService(Formula formulaModel)
        {
            _formulaModel = formulaModel;
            // Registers this service as an observer so ModelPropertyChanged can relay formula
            // error changes. The model field is assigned first because the observer call uses it.
            _formulaModel.AddObserver(this);
            _completionItemService = new FormulaCompletionItemService(_formulaModel);
        }

        #region ModelObserver

        /// <inheritdoc />
        public void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // Only changes to FormulaStringErrors are forwarded; every other model property change
            // is ignored, since Errors is the only property here that reads model state directly.
            if (propertyName == nameof(Formula.FormulaStringErrors))
            {
                // The handler is copied to a local so that a subscriber detaching between the null
                // check and the call cannot cause a null reference.
                var handler = PropertyChanged;
                if (handler != null)
                {
                    // The name must match the Errors property, not the model property, or bindings
                    // to Errors will not refresh.
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs("Errors"));
                }
            }
        }

        /// <inheritdoc />
        public void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        /// <inheritdoc />
        public void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        /// <inheritdoc />
        public bool ModelDetached(Element modelElement)
        {
            return true;
        }

        #endregion

        /// <inheritdoc />
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
