using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Provides a <see cref="Transaction"/> tag used to signify that an error
    /// has been reported against an element on the system definition. This
    /// error will also cause a dialog box to pop to allow the user to acknowledge
    /// the error. This tag is supported partly so CommonModel users can tell
    /// what transactions include CommonModel errors.
    /// </summary>
    internal class TransactionErrorTag : ITag
    {
        #region const
        private const string TransactionErrorTagName = "VeriStandError";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs an instance of <see cref="TransactionErrorTag"/> class.
        /// </summary>
        public TransactionErrorTag()
        {
        }
        #endregion // Constructor

        #region Properties
        internal string ErrorMessage { get; set; }
        #endregion // Properties

        #region ITag Members
        /// <summary>
        /// Reports an error against the element. While a transaction is active the error
        /// is added as a tag to it; otherwise the error is shown in a message box.
        /// </summary>
        /// <param name="element">The element to report the error against.</param>
        /// <param name="errorMessage">The error message to display in the dialog.</param>
        /// <param name="caption">The caption to display in the dialog.</param>
        public static void ReportError(Element element, string errorMessage, string caption)
        {
            if (element.TransactionManager.IsTransacting)
            {
                var ourTag = new TransactionErrorTag() { ErrorMessage = errorMessage };
                element.TransactionManager.ActiveCompositeTransaction
                    .AddTag(ourTag);
            }
            else
            {
                NationalInstruments.Core.NIMessageBox.Show(errorMessage, caption);
            }
        }

        /// <inheritdoc />
        public string TagName
        {
            get { return TransactionErrorTagName; }
        }

        /// <inheritdoc />
        public bool ParticipatesInUndoRedo
        {
            get { return false; }
        }
        #endregion // ITag Members
    }
}
