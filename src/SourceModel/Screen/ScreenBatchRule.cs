using System.Linq;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// A rule that contains logic to run post transaction on screens.
    /// </summary>
    public class ScreenBatchRule : BatchRule
    {
        /// <summary>
        /// This method will filter transactions before calling the batch rule's execute method.
        /// </summary>
        /// <param name="context">Initial context.</param>
        /// <returns>Execute level of "FinalRules" if the root element is of type IRootPanel.</returns>
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context)
        {
            // Only transactions whose root element is unset or an IRootPanel take part. Any other
            // root returns None, so this rule does no work for it.
            if (context.IsRootElementUnsetOrMatches<IRootPanel>())
            {
                // Both levels are requested. The base ExecuteCore handles its own work, and
                // FinalRules is what lets ShouldRunFinalRules pass in ExecuteCore.
                return ModelBatchRuleExecuteLevels.Dependencies | ModelBatchRuleExecuteLevels.FinalRules;
            }

            return ModelBatchRuleExecuteLevels.None;
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            base.ExecuteCore(transactions, context);

            // Execute final rules
            if (context.ShouldRunFinalRules)
            {
                // Final rules run after the base processing, so their edits land on top of
                // whatever the base step changed.
                RunFinalRules(transactions, context);
            }
        }

        /// <summary>
        /// Implements rules for later in the SVE flow.
        /// </summary>
        /// <param name="transactions"> A collection of all changes transactions.</param>
        /// <param name="context"> Rule context.</param>
        private void RunFinalRules(TransactionItemCollection transactions, IRuleExecuteContext context)
        {
            foreach (var transaction in transactions)
            {
                // With the toggle off, this loop changes nothing. HandleReplacement is still
                // reached and checks the toggle itself.
                if (VeriStandFeatureToggles.IsArraysOnScreensEnabled)
                {
                    HandleArrayDimensionalityChange(transaction);
                }
            }

            // Runs once per execution, after every dimensionality change, because replacement
            // comes from the context tags and not from a single transaction.
            HandleReplacement(context);
        }

        /// <summary>
        /// Handles the case when an element is replaced with a different type.
        /// </summary>
        /// <param name="context"> Rule context.</param>
        private void HandleReplacement(IRuleExecuteContext context)
        {
            // Only the first ReplaceTag is used. With none, no replacement handling happens.
            var replaceTag = context.Tags.OfType<ReplaceTag>().FirstOrDefault();
            if (replaceTag != null)
            {
                var originalElement = replaceTag.OldContent;
                var ultimateElement = replaceTag.NewContent;

                if (VeriStandFeatureToggles.IsArraysOnScreensEnabled)
                {
                    // Both run, but at most one can act. The first needs both sides to be array
                    // viewers, and the second needs exactly one side to be.
                    HandleArrayReplacement(originalElement, ultimateElement);
                    HandleArrayScalarReplacement(originalElement, ultimateElement);
                }
            }
        }

        /// <summary>
        /// Handles the case of array-to-array replacements. It transfers old array viewer's properties to the new,
        /// so that instead of default new details, the old ones (more familiar to the user) are shown.
        /// </summary>
        /// <param name="oldContent">The old content in the replacement facility.</param>
        /// <param name="newContent">The new content of the replacement facility.</param>
        private void HandleArrayReplacement(Content oldContent, Content newContent)
        {
            if (oldContent is ChannelArrayViewerModel oldArrayModel && newContent is ChannelArrayViewerModel newArrayModel)
            {
                // The representation is carried over only when the old viewer had a channel set.
                // Otherwise the new viewer keeps its own default.
                if (ChannelUtilities.IsSet(oldArrayModel.GetChannelBoundModel().Channel))
                {
                    newArrayModel.RepresentationType = oldArrayModel.RepresentationType;
                }
            }
        }

        /// <summary>
        /// Handles the case of array-to-scalar and scalar-to-array replacements. It clears a channel name for scalar elements.
        /// </summary>
        /// <param name="oldContent">The old content in the replacement facility.</param>
        /// <param name="newContent">The new content of the replacement facility.</param>
        private void HandleArrayScalarReplacement(Content oldContent, Content newContent)
        {
            // This is true only when exactly one side is an array viewer (array-to-scalar or
            // scalar-to-array). Same-kind replacements keep their channel.
            if ((oldContent is ChannelArrayViewerModel) != (newContent is ChannelArrayViewerModel))
            {
                var ultimateChannelModel = newContent.GetChannelBoundModel();
                // Content with no channel-bound model is left untouched.
                if (ultimateChannelModel != null)
                {
                    ultimateChannelModel.Channel = string.Empty;
                }
            }
        }

        /// <summary>
        /// Handles the logic changeing rendering of the array control when its ArrayType changes.
        /// </summary>
        /// <param name="transaction">The transaction to handle.</param>
        private void HandleArrayDimensionalityChange(TransactionItem transaction)
        {
            // Only ArrayType changes whose old and new values are both NIType reach the layout
            // update. Every other transaction passes through unchanged.
            if (transaction is PropertyExpressionTransactionItem propExpTrans && transaction.PropertyName == "ArrayType")
            {
                if (transaction.TargetElement is ChannelArrayViewerModel arrayModel)
                {
                    if (propExpTrans.OldValue is NationalInstruments.DataTypes.NIType oldValue)
                    {
                        if (propExpTrans.NewValue is NationalInstruments.DataTypes.NIType newValue)
                        {
                            HandleArrayLayoutUpdateForTypeChange(arrayModel, oldValue, newValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the model properties when a dimensionality change to an ArrayControl occurs.
        /// </summary>
        /// <param name="arrayModel"> Array model being changed.</param>
        /// <param name="oldType"> Old type of array element.</param>
        /// <param name="newType"> New type of array element.</param>
        private void HandleArrayLayoutUpdateForTypeChange(ChannelArrayViewerModel arrayModel, NationalInstruments.DataTypes.NIType oldType, NationalInstruments.DataTypes.NIType newType)
        {
            // The rank-2 test comes first. For example, 1D to 2D gives a 3x3 horizontal grid with
            // hidden scroll bars. 2D to 1D, or non-array to 1D, gives 4 rows by 1 column with a
            // visible horizontal scroll bar. 2D to 2D matches neither branch.
            if (IsBecomingArrayWithDimensionality(oldType, newType, 2))
            {
                arrayModel.Rows = 3;
                arrayModel.Columns = 3;
                // Only NumericTextBoxModel elements get a new width. Other element types keep
                // theirs.
                if (arrayModel.ArrayElement is NumericTextBoxModel arrayElementModel)
                {
                    arrayElementModel.Width = 64;
                }

                arrayModel.HorizontalScrollBarVisibility = Core.SMScrollBarVisibility.Hidden;
                arrayModel.VerticalScrollBarVisibility = Core.SMScrollBarVisibility.Hidden;
                arrayModel.Orientation = Core.SMOrientation.Horizontal;
            }
            else if (IsBecomingArrayWithDimensionality(oldType, newType, 1))
            {
                arrayModel.Rows = 4;
                arrayModel.Columns = 1;
                if (arrayModel.ArrayElement is NumericTextBoxModel arrayElementModel)
                {
                    arrayElementModel.Width = 72;
                }

                arrayModel.HorizontalScrollBarVisibility = Core.SMScrollBarVisibility.Visible;
                arrayModel.VerticalScrollBarVisibility = Core.SMScrollBarVisibility.Hidden;
                arrayModel.Orientation = Core.SMOrientation.Horizontal;
            }
        }

        /// <summary>
        /// Helper function to compress long if statement.
        /// </summary>
        /// <param name="oldType"> New NIType.</param>
        /// <param name="newType"> Old NIType.</param>
        /// <param name="dimensionality"> Check against what dimension for the change.</param>
        /// <returns> True if changed dimensionality.</returns>
        private static bool IsBecomingArrayWithDimensionality(NationalInstruments.DataTypes.NIType oldType, NationalInstruments.DataTypes.NIType newType, int dimensionality)
        {
            var oldMatches = TypeHasDimensionality(oldType, dimensionality);
            var newMatches = TypeHasDimensionality(newType, dimensionality);
            // Only a change into the rank counts. If the old type already had it, this returns
            // false, so a change that keeps the rank leaves Rows, Columns and widths as the user
            // set them.
            return !oldMatches && newMatches;
        }

        /// <summary>
        /// Helper function to compress check whether it is an array and check its dimensionality if so.
        /// </summary>
        /// <param name="type"> Type to compare.</param>
        /// <param name="dimensionality"> Check against what dimension for the change.</param>
        /// <returns> True in it is an array of the correct dimensionality.</returns>
        private static bool TypeHasDimensionality(NationalInstruments.DataTypes.NIType type, int dimensionality)
        {
            // A non-array never matches any dimensionality. GetRank is consulted only for arrays.
            return type.IsArray() && type.GetRank() == dimensionality;
        }
    }
}
