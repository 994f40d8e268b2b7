using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// This class provides a set of UI commands for sequence related items.
    /// </summary>
    public static class SequenceCommands
    {
        /// <summary>
        /// Defines the Sequence settings group command.
        /// </summary>
        public static readonly ICommandEx SequenceConfigGroupCommand = new ShellRelayCommand
        {
            UniqueId = "NI.SequenceCommands:SequenceConfigGroupCommand",
            LabelTitle = LocalizedStrings.SequenceCommands_SequenceConfigGroupCommandName,
            Weight = 0.1
        };

        /// <summary>
        /// Defines the command used to select the path to the control's sequence.
        /// </summary>
        public static readonly ICommandEx SequencePathCommand = new ShellSelectionRelayCommand(SetSequenceCommand,
            CanSetSequence)
        {
            LabelTitle = "Sequence Path: ",
            UniqueId = "NI.SequenceCommands:SequencePathCommand"
        };

        /// <summary>
        /// Defines the command used to select the target of the control's sequence.
        /// </summary>
        public static readonly ShellSelectionRelayCommand SequenceTargetCommand = new ShellSelectionRelayCommand()
        {
            LabelTitle = "Target: ",
            UniqueId = "NI.SequenceCommands:SequenceTargetCommand"
        };

        /// <summary>
        /// Defines the command used to launch the ParameterConfigurationDialogBox
        /// </summary>
        public static readonly ShellSelectionRelayCommand LaunchConfigureParametersCommand = new ShellSelectionRelayCommand(LaunchConfigureParameters, CanConfigureParameters)
    {
        LabelTitle = "Configure Parameters",
        UniqueId = "NI.SequenceCommands:SetupTriggerMappingsCommand",
        UIType = "button"
    };

        /// <summary>
        /// Defines the command used to update the IsLabelBoundToSequence state.
        /// </summary>
        public static readonly ICommandEx SequenceLabelCommand = new ShellSelectionRelayCommand(UpdateIsLabelBoundToSequence, CanChangeBindSequenceName)
        {
            LabelTitle = LocalizedStrings.SequenceCommands_SequenceLabelCommand_LabelTitle,
            UniqueId = "NI.SequenceCommands:BindLabelCommand",
            UIType = "checkBox"
        };

        /// <summary>
        /// Determine whether the user can configure the parameters of one or more parameter providers selected.
        /// </summary>
        /// <param name="parameter">Parameters for this command.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Composition host.</param>
        /// <param name="site">The site of the diagram window.</param>
        /// <returns>true if all the models in the selection are valid paramter providers.</returns>
        private static bool CanConfigureParameters(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The selection is enumerated several times below, so it is materialised once.
            var viewModels = selection as IViewModel[] ?? selection.ToArray();

            if (viewModels.FirstOrDefault(vm => vm is IParameterProvider) is IParameterProvider provider)
            {
                var sequenceControlModel = viewModels.First().Model as SequenceControlModel;
                var isSequenceStopped = sequenceControlModel != null && (sequenceControlModel.SequenceControlState == SequenceControlState.Idle ||
                                                                sequenceControlModel.SequenceControlState == SequenceControlState.Stopped);

                // Enabled when the provider has at least one parameter and the first selected
                // element is either not a sequence control or a sequence control that is Idle or
                // Stopped. For example, a running sequence control at the head of the selection
                // disables the command.
                return provider.SequenceParameters.Any() && (isSequenceStopped || !(viewModels.First().Model is SequenceControlModel));
            }

            // A selection without any parameter provider disables the command.
            return false;
        }

        /// <summary>
        /// Launch the ParameterConfigurationDialogBox.
        /// </summary>
        private static void LaunchConfigureParameters(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Only the first element that is both a parameter provider and a ViewElementViewModel
            // is configured.
            if (selection.FirstOrDefault(vm => vm is IParameterProvider && vm is ViewElementViewModel) is IParameterProvider provider)
            {
                // create the UI and launch it
                var dialogBox = new ParameterConfigurationDialogBox();
                var viewModel = new ParameterConfigurationDialogBoxViewModel(provider, dialogBox);
                dialogBox.DataContext = viewModel;
                dialogBox.Title = "Configure Parameters";

                // The parent window is read on the calling thread before the dialog is queued.
                var parentWindow = VeriStandInterop.GetApplicationCurrentWindow(site);

                // Show as a modal dialog, which will only close if the user hits Done or Cancel.
                // We queue this onto the host dispatcher to avoid a crash when running in process,
                // due to two modal dialogs running at once.
                host.Dispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, new Action(() =>
                {
                    // The callback runs when the dialog closes and decides whether the edits are
                    // committed or cancelled.
                    dialogBox.ShowModal(parentWindow, (window, sender) =>
                        {
                            // DialogResult is a nullable bool. Only an explicit true commits;
                            // false or null cancels.
                            if (dialogBox.DialogResult == true)
                            {
                                viewModel.Commit();
                            }
                            else
                            {
                                viewModel.Cancel();
                            }
                        });
                }), "LaunchConfigureParameters");
            }
        }

        /// <summary>
        /// Finds all the available targets in the target folder of the system definition file.
        /// </summary>
        /// <param name="host">Current composition host.</param>
        /// <returns>The available targets.</returns>
        public static IEnumerable<ShellCommandInstance> GetTargetCommands(ICompositionHost host)
        {
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            // An invalid system definition yields no target entries.
            if (helper.IsSystemDefinitionValid)
            {
                // Every child matching this fixed GUID becomes one target entry.
                var targetFolder = helper.ActiveSystemDefinition.Root.FindChildrenByGUID("775504BB-1485-13A6-56755DBF2C326980");
                foreach (var target in targetFolder)
                {
                    // A fresh GUID makes each UniqueId distinct, even for two targets with the
                    // same name. Because the method yields lazily, each enumeration creates new
                    // commands with new ids.
                    var newCommand = new ShellSelectionRelayCommand(ExecuteSetTarget, CanSetTarget)
                    {
                        LabelTitle = target.Name,
                        UniqueId = "NI.SequenceCommands:SetTarget." + Guid.NewGuid()
                    };
                    // The target name is the command parameter that ExecuteSetTarget and
                    // CanSetTarget read back.
                    yield return new ShellCommandInstance(newCommand, target.Name);
                }
            }
        }

        /// <summary>
        /// Sets the target of the control models in the selection.
        /// </summary>
        /// <param name="parameter">Command parameter which is the name of the target to set.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current composition host.</param>
        /// <param name="site">The site of the diagram window.</param>
        private static void ExecuteSetTarget(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // A parameter that is not a string changes nothing.
            if (parameter.Parameter is string targetName)
            {
                foreach (IViewModel viewModel in selection)
                {
                    if (viewModel is SequenceControlViewModel sequenceControlViewModel)
                    {
                        // Each control gets its own transaction.
                        using (var transaction = sequenceControlViewModel.TransactionManager.BeginTransaction("Set action", TransactionPurpose.User))
                        {
                            ((SequenceControlModel)sequenceControlViewModel.Model).Target = targetName;
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the sequence path can be set for the selection and shows the current path.
        /// </summary>
        internal static bool CanSetSequence(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var viewModels = selection as IList<IViewModel> ?? selection.ToList();
            // At least one sequence control must be selected; First throws
            // InvalidOperationException otherwise. The box shows only the first control's path.
            var firstModel = viewModels.GetSelectedModels<SequenceControlModel>().First();
            ((TextCommandParameter)parameter).Text = firstModel.SequencePath;
            // Enabled only when every selected element is a sequence control that is Idle or
            // Stopped; a single running control disables it.
            return viewModels.All(s => s.Model is SequenceControlModel && (((SequenceControlModel) s.Model).SequenceControlState == SequenceControlState.Idle ||
                                       ((SequenceControlModel) s.Model).SequenceControlState == SequenceControlState.Stopped));
        }

        private static void SetSequenceCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            foreach (var model in selection.GetSelectedModels<SequenceControlModel>())
            {
                using (var transaction = model.TransactionManager.BeginTransaction("Set action", TransactionPurpose.User))
                {
                    // Every selected sequence control receives the same path text.
                    model.SequencePath = ((TextCommandParameter)parameter).Text;
                    transaction.Commit();
                }
            }
        }

        internal static bool CanSetTarget(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Non-sequence view models map to null here, and the null-conditional reads below
            // tolerate them.
            var modelSelection = selection.Select(viewModel => viewModel.Model as SequenceControlModel);
            // First throws InvalidOperationException on an empty selection.
            var firstTarget = modelSelection.First()?.Target;
            var parameterTarget = (string)parameter.Parameter;
            // The parameter must be checkable. A non-checkable parameter leaves this null, and the
            // assignments below then throw NullReferenceException.
            var checkableParameter = parameter as ICheckableCommandParameter;

            // Checked only when every selected control has the same target and it equals this
            // entry's name. Targets A and A check entry A; targets A and B leave every entry
            // unchecked.
            if (modelSelection.All(model => model?.Target == firstTarget) && firstTarget == parameterTarget)
            {
                checkableParameter.IsChecked = true;
            }
            else
            {
                checkableParameter.IsChecked = false;
            }

            var viewModels = selection as IList<IViewModel> ?? selection.ToList();
            return viewModels.All(s => s.Model is SequenceControlModel && (((SequenceControlModel)s.Model).SequenceControlState == SequenceControlState.Idle ||
                                                                ((SequenceControlModel)s.Model).SequenceControlState == SequenceControlState.Stopped));
        }

        /// <summary>
        /// Determines whether the label binding can be changed and shows the current IsLabelBoundToSequence state in the checkbox.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current composition host.</param>
        /// <param name="site">The site of the diagram window.</param>
        private static bool CanChangeBindSequenceName(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The checkbox shows the first sequence control's state, and a selection without one
            // disables it.
            var model = selection.GetSelectedModels<SequenceControlModel>().FirstOrDefault();
            if (model != null)
            {
                ((ICheckableCommandParameter)parameter).IsChecked = model.IsLabelBoundToSequence;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the IsLabelBoundToSequence property to the checkbox state.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current composition host.</param>
        /// <param name="site">The site of the diagram window.</param>
        private static void UpdateIsLabelBoundToSequence(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Each control's flag is inverted separately, so a mixed selection stays mixed.
            selection.GetSelectedModels<SequenceControlModel>().TransactOnElements("Toggle bind label to sequence",
                controlModel => controlModel.IsLabelBoundToSequence = !controlModel.IsLabelBoundToSequence);
        }
    }
}
