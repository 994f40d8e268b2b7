/*
 * Extends the container minimum-size batch rule so that changes to children of sequence controls
 * also cause resizing. The factory exports the rule for BaseScreenModel. The override adds, to the
 * transactions the base rule selects, every transaction that changes the Left, Top, Width, Height
 * or Visible property of a visible visual child owned by a SequenceControlModel.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel;
namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    [ExportBatchRuleFactory(typeof(BaseScreenModel))]
    public sealed class SequenceContainerMinimumSizeRuleFactory : BatchRuleFactory<SequenceContainerMinimumSizeRule>
    {
    }

    /// <summary>
    /// This class is an IBatchRule that sets a minimum size on containers
    /// </summary>
    public class SequenceContainerMinimumSizeRule : ControlContainerMinimumSizeRule
    {
        protected override IEnumerable<CollapsedPropertyExpressionTransactionItem> GetContainersRequiringChanges(
            IEnumerable<CollapsedPropertyExpressionTransactionItem> propertyItems)
        {
            IEnumerable<CollapsedPropertyExpressionTransactionItem> sequenceTransactions = propertyItems.Where
               (item =>
               {
                   var propertyName = item.PropertyName;
                   var controlModel = item.TargetModel as VisualModel;
                   return controlModel != null && controlModel.IsVisualChild && controlModel.Visible &&
                          controlModel.Owner is SequenceControlModel &&
                   (propertyName == "Left" || propertyName == "Top" || propertyName == "Width" ||
                    propertyName == "Height" || propertyName == "Visible");
               });
            // The base rule's selection comes first, followed by the sequence-child items. Concat
            // keeps every item from both sequences.
            return base.GetContainersRequiringChanges(propertyItems).Concat(sequenceTransactions);
        }
    }
}
