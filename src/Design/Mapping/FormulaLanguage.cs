using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments.Implementation;

using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text.Tagging.Implementation;
using NationalInstruments.ConfigurationUI.Controls;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Custom language type for Edit Formula dialog's formula text.
    /// </summary>
    class FormulaLanguage : SyntaxLanguage
    {
        /// <summary>
        /// The key under which formula languages are registered.
        /// </summary>
        public static readonly string FormulaLanguageKey = "FormulaLanguage";

        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaLanguage"/> class.
        /// </summary>
        /// <param name="dataService"><see cref="IFormulaDataService"/> instance</param>
        public FormulaLanguage(IFormulaDataService dataService)
            : base(FormulaLanguageKey)
        {
            // Registered under the interface type, so lookups for IFormulaDataService find this
            // instance whatever its concrete class.
            this.RegisterService<IFormulaDataService>(dataService);
            // The completion provider shares the same data service, so completions follow the
            // items that service reports.
            this.RegisterService(new FormulaCompletionProvider(dataService));
            // The hint manager and error squiggler are given by type, so their providers create
            // one per view or document.
            this.RegisterService(new AdornmentManagerProvider<FormulaHintAdornmentManager>(typeof(FormulaHintAdornmentManager)));
            this.RegisterService(new CodeDocumentTaggerProvider<ErrorSquiggler>(typeof(ErrorSquiggler)));
        }

        /// <summary>
        /// Extends the HintAdornmentManager class with a message to let the user know
        /// they can type into the formula editor.
        /// </summary>
        private class FormulaHintAdornmentManager : HintAdornmentManager
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="FormulaHintAdornmentManager"/> class.
            /// </summary>
            /// <param name="view">The view.</param>
            public FormulaHintAdornmentManager(IEditorView view)
                : base(view)
            {
            }

            /// <summary>
            /// Gets the hint text.
            /// </summary>
            protected override string HintText
            {
                get
                {
                    // Shown while the editor is empty, as an example of a function call on a
                    // bracketed name.
                    return "Start typing...Try: sin([Var0])";
                }
            }
        }
    }
}
