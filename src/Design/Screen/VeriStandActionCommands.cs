/*
 * Provides the configuration-pane commands for action buttons: one that switches the action type
 * to Sequence, and a Target drop-down with one entry per target found in the active system
 * definition. GetTargetCommands builds these entries on demand. Each entry's parameter is the
 * target's name. ExecuteSetTarget writes that name into every selected button model's Target. The
 * two can-execute checks show the drop-down, enable its entries and tick the matching one only
 * while the selection's run type is Sequence.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Commands for choosing the action type and the sequence target of action controls.
    /// </summary>
    public static class VeriStandActionCommands
    {
        /// <summary>
        /// Gets the Sequence target selection commands.
        /// </summary>
        public readonly static ShellSelectionRelayCommand TargetCommand = new ShellSelectionRelayCommand(null, CanSetAnyTarget)
        {
            LabelTitle = "Target: ",
            UniqueId = "NI.ActionCommands:SequenceTargetCommand"
        };

        /// <summary>
        /// Gets the command that sets the action type to Sequence.
        /// </summary>
        public readonly static ICommandEx SetActionTypeSequenceCommand = new ShellSelectionRelayCommand(ActionCommands.SetActionType, ActionCommands.CanSetActionType)
        {
            LabelTitle = LocalizedStrings.VeriStandActionType_Sequence,
            UniqueId = "NI.ActionCommands:SetActionTypeSequenceCommand"
        }.SetParameter((int)NationalInstruments.VeriStand.SourceModel.Screen.ActionTypes.Sequence);

        /// <summary>
        /// Gets the Sequence targets
        /// </summary>
        public static IEnumerable<ShellCommandInstance> GetTargetCommands(ICompositionHost host)
        {
            // No entries are produced while the system definition is invalid, so the Target
            // drop-down stays empty.
            if (host.GetSharedExportedValue<VeriStandHelper>().IsSystemDefinitionValid)
            {
                // Targets are the children of the system definition root that match this fixed
                // GUID.
                BaseNode[] targets = ((BaseNode)host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root).FindChildrenByGUID("775504BB-1485-13A6-56755DBF2C326980");
                foreach (var target in targets)
                {
                    // Every target entry shares the same execute and can-execute handlers; only
                    // the label and parameter differ.
                    ShellSelectionRelayCommand command = new ShellSelectionRelayCommand(ExecuteSetTarget, CanSetTarget);
                    command.LabelTitle = target.Name;
                    // A fresh GUID is appended on each call, so the entries built for one call
                    // never share IDs with those from another call.
                    command.UniqueId = "NI.ActionCommands:SetTarget." + System.Guid.NewGuid().ToString();
                    // The target name becomes the command parameter; ExecuteSetTarget stores it
                    // and CanSetTarget compares against it.
                    yield return new ShellCommandInstance(command, target.Name);
                }
            }
        }

        /// <summary>
        /// Execute call for Action Target.
        /// </summary>
        private static void ExecuteSetTarget(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // A parameter that is not a string makes the command do nothing.
            string value = parameter.Parameter as string;
            if (value != null)
            {
                foreach (var viewModel in selection)
                {
                    // Selected items that are not action buttons are skipped.
                    VeriStandActionBooleanButtonViewModel actionViewModel = viewModel as VeriStandActionBooleanButtonViewModel;
                    if (actionViewModel != null)
                    {
                        // Each button is changed in its own transaction, so one change is recorded
                        // per selected button.
                        using (var transaction = actionViewModel.TransactionManager.BeginTransaction("Set action", TransactionPurpose.UserInterfaceStateUpdate))
                        {
                            ((VeriStandActionBooleanButtonModel)actionViewModel.Model).Target = value;
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Can execute call for Action Target.
        /// </summary>
        private static bool CanSetAnyTarget(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // A null result from the selection lookup never equals Sequence, so in that case the
            // drop-down is hidden.
            int? value = ShellCommandHelpers.GetSelectedValue<VeriStandActionBooleanButtonModel, int>(selection, model => model.ActionRunType);
            parameter.Visible = value == (int)NationalInstruments.VeriStand.SourceModel.Screen.ActionTypes.Sequence;
            // Visibility is the only gate here; the group itself is always enabled.
            return true;
        }

        /// <summary>
        /// Can execute call for Action Target.
        /// </summary>
        private static bool CanSetTarget(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var actionType = ShellCommandHelpers.GetSelectedValue<VeriStandActionBooleanButtonModel, int>(selection, model => model.ActionRunType);
            var models = selection.Select(viewModel => viewModel.Model as VeriStandActionBooleanButtonModel);
            // The first selected model's target is the reference that all other selected models
            // must match.
            string value = models.First()?.Target;

            string modelCheckType = (string)parameter.Parameter;
            var checkedParameter = parameter as ICheckableCommandParameter;
            // An entry is ticked only if every selected model has the same target and that target
            // equals the entry's name. For example, with two buttons targeting "A", the "A" entry
            // is ticked; if one button targets "B" instead, no entry is ticked.
            if (models.All(model => model?.Target == value) && value == modelCheckType)
            {
                checkedParameter.IsChecked = true;
            }
            else
            {
                checkedParameter.IsChecked = false;
            }

            // Entries are enabled only while the selection's run type is Sequence.
            return actionType == (int)NationalInstruments.VeriStand.SourceModel.Screen.ActionTypes.Sequence;
        }
    }
}
