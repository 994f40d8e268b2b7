using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using UIMessage = NationalInstruments.Controls.Tables.Model.Message<NationalInstruments.Controls.Tables.Model.IRowContent>;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using MessageSeverity = NationalInstruments.CommonModel.MessageSeverity;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Base ViewModel for tools written specifically for VeriStand.
    /// </summary>
    public abstract class ToolViewModel : ToolWindowViewModelBase
    {
        /// <summary>
        /// The number of items in the underlying table.
        /// </summary>
        /// <param name="tableViewModel">The table view model.</param>
        /// <returns>The number of items in the underlying table.</returns>
        public abstract int GetItemCount(SctViewModel tableViewModel);

        /// <summary>
        /// Gets the ItemsSource row at the index and column specified.
        /// </summary>
        /// <param name="tableViewModel">The table view model.</param>
        /// <param name="index">The index.</param>
        /// <returns>The row at the specified index.</returns>
        protected abstract IRowContent GetRowAt(SctViewModel tableViewModel, int index);

        /// <summary>
        /// Current view model in the Table property.  Used to figure out which table has the failures.
        /// </summary>
        protected abstract SctViewModel TableViewModel { get; }

        /// <summary>
        /// Gets or sets the composition host.
        /// </summary>
        /// <value>
        /// The composition host.
        /// </value>
        public abstract ICompositionHost Host { get; set; }

        #region Messages

        /// <summary>
        /// ToolLevelMessages contains messages not associated with any particular row in a tool. If you need to update this list,
        /// use AddTopLevelFailure or ClearTopLevelFailure as those are thread safe.
        /// </summary>
        private readonly Dictionary<string, string> _toolLevelMessages = new Dictionary<string, string>();
        /// <summary>
        /// Guards _toolLevelMessages. The writes and the Message read all take this lock, and
        /// ClearAllErrorMessages clears the dictionary under it outside its queued callback.
        /// </summary>
        private readonly object _toolLevelMessagesLock = new object();


        /// <summary>
        /// ToolLevelMessages contains messages not associated with any particular row in a tool. Messages set at
        /// this level will preempt messages set at the row level.
        /// </summary>
        private IDictionary<string, string> ToolLevelMessages
        {
            get { return _toolLevelMessages; }
        }

        /// <summary>
        /// True if there are tool level messages
        /// </summary>
        public bool HasMessages
        {
            get
            {
                return ToolLevelMessages.Count != 0;
            }
        }

        /// <summary>
        /// The rows which currently have errors reported on them.
        /// </summary>
        private readonly List<SctRowViewModel> _rowsWithErrors = new List<SctRowViewModel>();
        /// <summary>
        /// Exposes the live list, not a copy. Its contents change only inside callbacks queued
        /// through Host.BeginInvokeIfNecessary.
        /// </summary>
        internal IEnumerable<SctRowViewModel> RowsWithErrors
        {
            get
            {
                return _rowsWithErrors;
            }
        }


        /// <summary>
        /// Gets all top-level failure messages, each followed by a line break. If there is no message, returns String.Empty.
        /// </summary>
        public string Message
        {
            get
            {
                // Every value is followed by "\n", including the last. For example, two messages
                // "A" and "B" give "A\nB\n", and an empty dictionary gives string.Empty.
                var retr = string.Empty;
                lock (_toolLevelMessagesLock)
                {
                    foreach (var message in ToolLevelMessages)
                    {
                        retr = retr + message.Value + "\n";
                    }
                }
                return retr;
            }
        }

        internal bool RowsHaveMessages
        {
            get
            {
                // Walks every row up to TotalRowCount and stops at the first row with messages. A
                // row whose view model is null counts as having none.
                for (int i = 0; i < TableViewModel.TotalRowCount; i++)
                {
                    SctRowViewModel row = TableViewModel.GetRowViewModel(i);
                    if (row != null && row.Messages.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region Helper Methods

        /// <summary>
        /// Adds a top-level failure to the top-level messages. If a top-level failure with the given category already
        /// exists, it is removed first. Top-level failures will show up anywhere nothing else is to be shown.
        /// </summary>
        /// <param name="category">A string uniquely identifying the failure.</param>
        /// <param name="error">The message to be shown at the top level.</param>
        protected void AddTopLevelFailure(string category, Exception error)
        {
            lock (_toolLevelMessagesLock)
            {
                // Dictionary.Add throws on a duplicate key, so the old entry is removed first. A
                // later failure in the same category replaces the earlier one.
                if (ToolLevelMessages.ContainsKey(category))
                {
                    ToolLevelMessages.Remove(category);
                }
                // Coded exceptions carry their own resolved message
                var veristandEx = error as CodedException;
                if (veristandEx != null)
                {
                    ToolLevelMessages.Add(category, veristandEx.ResolvedErrorMessage);
                }
                else
                {
                    // If it's some other exception, then make sure it's not the inner exception
                    var innerException = GetResolvedErrorMessageIfAvailable(error);
                    ToolLevelMessages.Add(category, innerException);
                }
            }
        }

        /// <summary>
        /// Clears the top-level message of the given category.
        /// </summary>
        /// <param name="category">Identifies the failure to be cleared.</param>
        protected void ClearTopLevelFailure(string category)
        {
            lock (_toolLevelMessagesLock)
            {
                // Clearing a category that was never added does nothing.
                if (ToolLevelMessages.ContainsKey(category))
                {
                    ToolLevelMessages.Remove(category);
                }
            }
        }

        /// <summary>
        /// Adds a row failure about the specified row. Row failures with the same (row, column) pair will override each other.
        /// </summary>
        /// <param name="row">The row at which the failure occurred.</param>
        /// <param name="error">The error message.</param>
        /// <param name="column">The column of the row to highlight; if null, the entire row is highlighted.</param>
        /// <param name="isWarning">Indicates whether the message should be displayed as a Warning. If false, the message will be shown as an Error.</param>
        protected void ReportErrorOnRow(int row, string error, IDataColumn column, bool isWarning = false)
        {
            // The row is checked against TableViewModel inside the queued callback, not here.
            ReportErrorOnRow(row, error, column, isWarning, this.TableViewModel);
        }

        /// <summary>
        /// Checks to see if a row has an error
        /// </summary>
        /// <param name="row">The row to check for errors</param>
        /// <returns>true if the row has an error, false otherwise</returns>
        protected bool RowHasError(int row)
        {
            // Reads the row's messages directly, without going through Host. It reflects only
            // reports whose queued callbacks have already run.
            var viewModel = TableViewModel.GetRowViewModel(row);
            if (viewModel == null)
            {
                return false;
            }
            return viewModel.Messages.Any();
        }

        /// <summary>
        /// Adds a row failure about the specified row. Row failures with the same (row, column) pair will override each other.
        /// </summary>
        /// <param name="row">The row at which the failure occurred.</param>
        /// <param name="error">The error message.</param>
        /// <param name="column">The column of the row to highlight; if null, the entire row is highlighted.</param>
        /// <param name="isWarning">Indicates whether the message should be displayed as a Warning. If false, the message will be shown as an Error.</param>
        /// <param name="tableViewModel">The <see cref="SctViewModel"/> the errors will be added to.</param>
        protected void ReportErrorOnRow(int row, string error, IDataColumn column, bool isWarning, SctViewModel tableViewModel)
        {
            // The range check runs inside the queued callback, so it uses the row counts at the
            // time the callback runs, not at the time of the call. The row must be below both
            // GetItemCount and TotalRowCount. An out-of-range row is dropped without any message.
            Host.BeginInvokeIfNecessary(PriorityGroups.ErrorReportingPriority,
                                        () =>
                                        {
                                            if ((row >= 0) && (row < GetItemCount(tableViewModel)) && (row < tableViewModel.TotalRowCount))
                                            {
                                                // Fetch the view model for the channel we have to validate, and set its failure.
                                                var rowFailure = new UIMessage(GetRowAt(tableViewModel, row), column, isWarning ? MessageSeverity.Warning : MessageSeverity.Error, error);

                                                var viewModel = tableViewModel.GetRowViewModel(row);
                                                if (viewModel != null)
                                                {
                                                    // Clearing first leaves each row with a single
                                                    // message. A later report on the same row replaces
                                                    // it, whatever its column.
                                                    viewModel.Messages.Clear();
                                                    viewModel.Messages.Add(new MessageViewModel(rowFailure));
                                                    // A row reported more than once appears more than
                                                    // once in this list. ClearAllErrorMessages clears
                                                    // every entry.
                                                    _rowsWithErrors.Add(viewModel);
                                                }
                                            }
                                        }, "ReportErrorOnRow");
        }

        /// <summary>
        /// Clears all of the errors associated with a particular row
        /// </summary>
        /// <param name="row">The row to be cleared of errors</param>
        protected void ClearErrorOnRow(int row)
        {
            ClearErrorOnRow(row, TableViewModel);
        }

        /// <summary>
        /// Clears all of the errors associated with a particular row
        /// </summary>
        /// <param name="row">The row to be cleared of errors</param>
        /// <param name="tableModel">The table model from which to remove the error.</param>
        protected void ClearErrorOnRow(int row, SctViewModel tableModel)
        {
            // Unlike ReportErrorOnRow, the range check here runs at call time, before queueing.
            // The callback only guards against a null view model.
            if ((row >= 0) && (row < GetItemCount(tableModel)) && (row < tableModel.TotalRowCount))
            {
                Host.BeginInvokeIfNecessary(PriorityGroups.ErrorReportingPriority,
                                            () =>
                                            {
                                                var viewModel = tableModel.GetRowViewModel(row);
                                                if (viewModel != null)
                                                {
                                                    viewModel.Messages.Clear();
                                                    // Once removed, ClearAllErrorMessages no longer
                                                    // visits this row.
                                                    _rowsWithErrors.Remove(viewModel);
                                                }
                                            }, "ClearErrorOnRow");
            }
        }

        /// <summary>
        /// Adds a failure about all rows.
        /// </summary>
        /// <param name="error">The error message.</param>
        /// <param name="column">The column of the row to highlight; if null (which is expected in this overridden function), the entire row is highlighted.</param>
        /// <param name="isWarning">Indicates whether the message should be displayed as a Warning. If false, the message will be shown as an Error.</param>
        protected void ReportErrorOnAllRows(string error, IDataColumn column, bool isWarning)
        {
            ReportErrorOnAllRows(error, column, isWarning, TableViewModel);
        }

        /// <summary>
        /// Adds a failure about all rows.
        /// </summary>
        /// <param name="error">The error message.</param>
        /// <param name="column">The column to associate the error with.</param>
        /// <param name="isWarning">Indicates whether the message should be displayed as a Warning. If false, the message will be shown as an Error.</param>
        /// <param name="tableViewModel">The <see cref="SctViewModel"/> the errors will be added to.</param>
        protected void ReportErrorOnAllRows(string error, IDataColumn column, bool isWarning, SctViewModel tableViewModel)
        {
            // Each row goes through ReportErrorOnRow, so every row gets the same range check and
            // has its existing messages replaced.
            Host.BeginInvokeIfNecessary(PriorityGroups.ErrorReportingPriority,
                                        () =>
                                        {
                                            for (int i = 0; i < tableViewModel.TotalRowCount; i++)
                                            {
                                                ReportErrorOnRow(i, error, column, isWarning, tableViewModel);
                                            }
                                        }, "ReportErrorOnAllRows");
        }

        /// <summary>
        /// Clears all rows of failures.
        /// </summary>
        protected void ClearAllErrorMessages()
        {
            ClearAllErrorMessages(TableViewModel);
        }

        /// <summary>
        /// Clears all rows of failures.
        /// </summary>
        /// <param name="tableViewModel">The <see cref="SctViewModel"/> the errors will be removed from.</param>
        protected void ClearAllErrorMessages(SctViewModel tableViewModel)
        {
            Host.BeginInvokeIfNecessary(PriorityGroups.ErrorReportingPriority,
                                        () =>
                                        {
                                            // Clear the messages of all rows with errors.
                                            foreach(var viewModel in _rowsWithErrors)
                                            {
                                                viewModel.Messages.Clear();
                                            }
                                            _rowsWithErrors.Clear();
                                        }, "ClearAllErrorMessages");

            // Tool-level messages are cleared right away under the lock. Row messages are cleared
            // later by the queued callback, so the two may happen at different times.
            lock (_toolLevelMessagesLock)
            {
                ToolLevelMessages.Clear();
            }
        }

        /// <summary>
        /// Gets the innermost message if possible.  Used to avoid UI thread exceptions.
        /// </summary>
        /// <param name="error">The error to be examined.</param>
        /// <returns>The resolved error message.</returns>
        protected string GetResolvedErrorMessageIfAvailable(Exception error)
        {
            // Lookup order: the exception's own ResolvedErrorMessage, even if empty; then one
            // level of InnerException, using its Message when its resolved text is empty; then
            // error.Message. error must not be null.
            var veristandEx = error as VeriStandException;
            if (veristandEx != null)
            {
                return veristandEx.ResolvedErrorMessage;
            }
            var veristandInnerEx = error.InnerException as VeriStandException;
            if (veristandInnerEx != null)
            {
                return string.IsNullOrEmpty(veristandInnerEx.ResolvedErrorMessage)
                    ? veristandInnerEx.Message
                    : veristandInnerEx.ResolvedErrorMessage;
            }
            return error.Message;
        }
        #endregion
        #endregion
    }
}
