using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Screen;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// The commands specific to an alarm control
    /// </summary>
    public static class AlarmCommands
    {
        /// <summary>
        /// Command for setting the channel of an bool led.
        /// </summary>
        public static readonly ISelectionCommand SetDataSourceCommand = new ShellSelectionRelayCommand(SetDataSource, CanSetDataSource)
        {
            UniqueId = "NI.AlarmCommands:SetDataSourceCommand"
        };

        /// <summary>
        /// Command for setting the whether to bind the label to the Alarm
        /// </summary>
        public static readonly ICommandEx AlarmLabelCommand = new ShellSelectionRelayCommand(ChangeBindAlarmName, CanChangeBindAlarmName)
        {
            LabelTitle = LocalizedStrings.AlarmCommands_AlarmLabelCommand_LabelTitle,
            UniqueId = "NI.AlarmCommands:BindLabelCommand",
            UIType = "checkBox"
        };

        /// <summary>
        /// Command for the alarm blink period rate property.
        /// </summary>
        public static readonly PropertySymbolCommand BlinkPeriodRateCommand = new PropertySymbolCommand(AlarmControlModelImplementation<AlarmBooleanLedModel>.BlinkPeriodSymbol, UIModelPropertySymbolDataModel.GetCreator())
        {
            LabelTitle = LocalizedStrings.AlarmHeaders_AlarmBlinkPeriodLabel,
            UniqueId = "NI.AlarmCommands:BlinkPeriodCommand"
        };

        /// <summary>
        /// A button that allows the user to acknowledge an alarm from the GUI triggering this alarm state evaluation in LVRT
        /// </summary>
        public static readonly ShellSelectionRelayCommand AcknowledgeAlarmCommand = new ShellSelectionRelayCommand(AcknowledgeAlarm, CanAcknowledgeAlarm)
        {
            LabelTitle = "Acknowledge Alarm",
            UniqueId = "NI.AlarmCommands:AcknowledgeAlarmCommand",
            UIType = "button",
        };

        /// <summary>
        /// A button that allows the user to unacknowledge an alarm from the GUI triggering this alarm state evaluation in LVRT
        /// </summary>
        public static readonly ShellSelectionRelayCommand UnacknowledgeAlarmCommand = new ShellSelectionRelayCommand(UnacknowledgeAlarm, CanUnacknowledgeAlarm)
        {
            LabelTitle = "Unacknowledge Alarm",
            UniqueId = "NI.AlarmCommands:UnacknowledgeAlarmCommand",
            UIType = "button",
        };

        /// <summary>
        /// The command to bind an alarm control content to a text box.
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand ContentCommand =
            new DynamicCanExecutePropertySymbolCommand(NationalInstruments.Controls.SourceModel.BooleanControlModel.ContentSymbol,
                NationalInstruments.Shell.UIModelPropertySymbolDataModel.GetCreator(), CanExecute)
            {
                LabelTitle = "Content",
                UIType = "textBox",
                UniqueId = "NI.AlarmCommands:ContentCommand"
            };

        /// <summary>
        /// Command for binding an alarm name.
        /// </summary>
        public static readonly PropertySymbolCommand AlarmBindContentCommand = new PropertySymbolCommand(AlarmControlModelImplementation<AlarmBooleanLedModel>.IsContentBoundToAlarmSymbol, UIModelPropertySymbolDataModel.GetCreator())
        {
            LabelTitle = "Content Matches Alarm Name",
            UniqueId = "NI.AlarmCommands:BindContentCommand",
            UIType = "checkBox"
        };

        /// <summary>
        /// Determines whether a data-source can be assigned to the selected VeriStand alarms of the selected ontrols.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        /// <returns>True if a data-source channel can be assigned to the selected VeriStand alarms of the selected controls.</returns>
        private static bool CanSetDataSource(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Only the first selected alarm control supplies the text shown in the box; the other
            // selected controls are not compared with it.
            var firstDataSourceModel = selection.GetSelectedModels<IAlarmControlModel>().FirstOrDefault();
            if (firstDataSourceModel != null)
            {
                ((ITextCommandParameter)parameter).Text = firstDataSourceModel.Alarm;
                return true;
            }
            // The command is enabled even when no alarm control is selected; the text is then left
            // as it was.
            return true;
        }

        private static void SetDataSource(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
        }

        /// <summary>
        /// Determines whether the alarm names can be toggled whether to bind the alarm name with the label name.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        /// <returns>True if the alarm name can be toggled to bind with the label name.</returns>
        private static bool CanChangeBindAlarmName(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // The checkbox reflects the first alarm control only, so with a mixed selection it
            // shows that control's state.
            var items = selection.GetSelectedModels<IAlarmControlModel>();
            var firstAlarm = items.FirstOrDefault();
            if (firstAlarm != null)
            {
                ((ICheckableCommandParameter)parameter).IsChecked = firstAlarm.IsLabelBoundToAlarm;
                return true;
            }
            // A selection without any alarm control disables the checkbox.
            return false;
        }

        /// <summary>
        /// Performs toggling whether or not to bind the label name to the alarm name.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        private static void ChangeBindAlarmName(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Each selected control's flag is inverted on its own, so a mixed selection stays
            // mixed: two controls at true and false become false and true. The transaction runs on
            // each LogicalModel, which is cast back to IAlarmControlModel, so a logical model that
            // does not implement it throws InvalidCastException.
            selection.GetSelectedModels<IAlarmControlModel>()
                .Select(model => model.LogicalModel)
                .TransactOnElements("Toggle bind label to alarm", controlModel =>
               {
                   ((IAlarmControlModel)controlModel).IsLabelBoundToAlarm = !((IAlarmControlModel)controlModel).IsLabelBoundToAlarm;
               });
        }

        /// <summary>
        /// Determines if the alarm is empty
        /// </summary>
        /// <param name="selection">Current selection.</param>
        /// <returns> True if the alarm property is populated, false otherwise.</returns>
        private static bool AlarmIsPopulated(IEnumerable<IViewModel> selection)
        {
            // Null entries are skipped. Any other element whose model is not an alarm control, or
            // whose Alarm is null or empty, disables the command for the whole selection. An empty
            // selection returns true.
            foreach (var viewModel in selection)
            {
                if (viewModel is null)
                {
                    continue;
                }

                // A null Model also fails this pattern and returns false.
                if (!(viewModel.Model is IAlarmControlModel item))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(item.Alarm))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Determines whether the command executed is a <see cref="IAlarmControlModel"/>, and the alarm property is populated to acknowledge alarm
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        /// <returns>True if the command executed is a <see cref="IAlarmControlModel"/>, and the alarm property is populated.</returns>
        private static bool CanAcknowledgeAlarm(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Acknowledge and unacknowledge share one enabling rule: every non-null selected
            // element must be an alarm control with a non-empty Alarm.
            return AlarmIsPopulated(selection);
        }
        /// <summary>
        /// Performs the command of acknowledging the alarm
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        private static void AcknowledgeAlarm(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Only VisualViewModel entries whose model is an alarm control are acknowledged. Other
            // entries are skipped without error, even though the enabling check does not filter by
            // view model type.
            foreach (var viewModel in selection)
            {
                if(viewModel is VisualViewModel)
                {
                    if (viewModel.Model is IAlarmControlModel item)
                    {
                        item.AcknowledgeAlarm();
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether the command executed is a <see cref="IAlarmControlModel"/>, and the alarm property is populated to acknowledge alarm
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        /// <returns>True if the command executed is a <see cref="IAlarmControlModel"/>, and the alarm property is populated.</returns>
        private static bool CanUnacknowledgeAlarm(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // The current acknowledgement state is not consulted, so both buttons are enabled
            // whenever the alarm name is set.
            return AlarmIsPopulated(selection);
        }

        /// <summary>
        /// Performs the command of unacknowledging the alarm
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        private static void UnacknowledgeAlarm(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Uses the same filtering as acknowledging: non-visual view models and non-alarm
            // models are skipped.
            foreach (var viewModel in selection)
            {
                if (viewModel is VisualViewModel)
                {
                    if (viewModel.Model is IAlarmControlModel item)
                    {
                        item.UnacknowledgeAlarm();
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether the ContentCommand can execute the corresponding property
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">Current selection.</param>
        /// <param name="host">Current host</param>
        /// <param name="site">The site where the edit is taking place.</param>
        /// <returns>True if the command can be toggled on the selected control.</returns>
        private static bool CanExecute(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Enabled only while no selected alarm control has its content bound to the alarm,
            // because bound content is taken from the alarm name instead of the Content property
            // (see SetProperty in AlarmLedViewModel). Models that are not alarm controls are
            // ignored by OfType, and an empty selection enables the command.
            return
                selection
                    .Select(s => s.Model)
                    .OfType<IAlarmControlModel>()
                    .All(alarmControlModel => !alarmControlModel.IsContentBoundToAlarm);
        }
    }
}
