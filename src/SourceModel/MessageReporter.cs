/*
 * Shows the errors of each finished source model transaction in one message box. The constructor
 * subscribes to the transaction manager's TransactionEnded event, and the handler reads the
 * TransactionErrorTag entries of the transaction that just ended.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.Core;
using System.Linq;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Responsible for reporting source model transaction failures.
    /// </summary>
    internal class MessageReporter
    {
        internal MessageReporter(ITransactionManager transactionManager)
        {
            _transactionManager = transactionManager;

            // The subscription keeps this reporter reachable from the manager for as long as the
            // manager lives.
            _transactionManager.TransactionEnded += TransactionManager_TransactionEnded;
        }

        private void TransactionManager_TransactionEnded(object sender, TransactionEventArgs e)
        {
            var errors = e.TransactionInfo.GetTag<TransactionErrorTag>();

            // Transactions without errors show nothing.
            if (errors.Any())
            {
                var errorMessages = errors.Select(error => error.ErrorMessage).ToArray();
                
                if (errorMessages.Length == 1)
                {
                    NIMessageBox.Show(errorMessages[0]);
                }
                else
                {
                    // Two messages A and B display as "Multiple errors reported:A\nB".
                    NIMessageBox.Show($"Multiple errors reported:" + string.Join("\n", errorMessages));
                }
            }
        }

        ITransactionManager _transactionManager; 
    }
}
