/*
 * Provides the configuration-pane commands for a conditional calculated channel: a comparison-mode
 * choice and, for each of the Y, W and Z inputs, a checkbox that switches the input to a constant
 * plus a numeric box for that constant. Each command pairs an Execute method with a CanExecute
 * method. The Execute method writes the parameter's value into every Conditional in the selection
 * through one transacted edit. The CanExecute method copies the selection's common value back into
 * the parameter and enables the command only when every selected conditional can be configured.
 * CreateCommandContent places the seven commands in the pane's behavior group, and
 * ModelPropertyChanged redraws the node's control when one of the six constant-related properties
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.DataTypes;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Conditional viewmodel
    /// </summary>
    public class ConditionalViewModel : CalculatedChannelViewModel
    {
        /// <summary>
        /// Choices for the Condition combo box. Each one stores a Comparison value cast to ushort,
        /// the same type that ExecuteComparisonMode writes to ComparisonMode, and labels it with
        /// its operator symbol. CanExecuteComparisonMode assigns this array to the parameter each
        /// time it runs.
        /// </summary>
        private static readonly ChoiceCommandParameterChoice[] _comparisonModeCommandParameterChoices = { new ChoiceCommandParameterChoice(((ushort)Comparison.Greater), null, ">"),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.Less), null, "<"),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.Equal), null, "="),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.NotEqual), null, "<>"),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.GreaterOrEqual), null, ">="),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.LessOrEqual), null, "<="),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.LogicalAnd), null, "&&"),
                                                                                                         new ChoiceCommandParameterChoice(((ushort)Comparison.LogicalOr), null, "||"),
                                                                                                     };

        /// <summary>
        /// Prefix for every command UniqueId in this class; the appended property names keep the
        /// seven IDs distinct from each other.
        /// </summary>
        private const string ConditionalCommandPrefix = "NI.ConditionalViewModel:";
        /// <summary>
        /// These names build the command UniqueIds and are also compared in ModelPropertyChanged
        /// against the name the model reports. If a model property is renamed without updating its
        /// constant here, edits to it no longer trigger the node redraw.
        /// </summary>
        private const string IsYConstantPropertyName = "IsYConstant";
        private const string IsWConstantPropertyName = "IsWConstant";
        private const string IsZConstantPropertyName = "IsZConstant";
        /// <summary>
        /// The value names are checked in ModelPropertyChanged along with the flag names, so
        /// editing a constant also redraws the node, not only toggling whether it is used.
        /// </summary>
        private const string YConstantValuePropertyName = "YConstantValue";
        private const string WConstantValuePropertyName = "WConstantValue";
        private const string ZConstantValuePropertyName = "ZConstantValue";

        /// <summary>
        /// Command to specify whether to use constant y value for the conditional
        /// </summary>
        public static readonly ICommandEx IsYConstantCommand = new ShellSelectionRelayCommand(ExecuteIsYConstant,
                                                                                     CanExecuteIsYConstant)
        {
            LabelTitle = "Use constant Y value",
            UniqueId = ConditionalCommandPrefix + IsYConstantPropertyName
        };

        /// <summary>
        /// Command to specify conditional yconstantvalue
        /// </summary>
        public static readonly ICommandEx YConstantValueCommand = new ShellSelectionRelayCommand(ExecuteYConstantValue,
                                                                                                CanExecuteYConstantValue)
        {
            LabelTitle = "Y value",
            UniqueId = ConditionalCommandPrefix + YConstantValuePropertyName
        };

        /// <summary>
        /// Command to specify whether to use constant w value for the conditional
        /// </summary>
        public static readonly ICommandEx IsWConstantCommand = new ShellSelectionRelayCommand(ExecuteIsWConstant,
                                                                                              CanExecuteIsWConstant)
        {
            LabelTitle = "Use constant W value",
            UniqueId = ConditionalCommandPrefix + IsWConstantPropertyName
        };

        /// <summary>
        /// Command to specify conditional wconstantvalue
        /// </summary>
        public static readonly ICommandEx WConstantValueCommand = new ShellSelectionRelayCommand(ExecuteWConstantValue,
                                                                                                CanExecuteWConstantValue)
        {
            LabelTitle = "W value",
            UniqueId = ConditionalCommandPrefix + WConstantValuePropertyName
        };

        /// <summary>
        /// Command to specify whether to use constant z value for the conditional
        /// </summary>
        public static readonly ICommandEx IsZConstantCommand = new ShellSelectionRelayCommand(ExecuteIsZConstant,
                                                                                              CanExecuteIsZConstant)
        {
            LabelTitle = "Use constant Z value",
            UniqueId = ConditionalCommandPrefix + IsZConstantPropertyName
        };

        /// <summary>
        /// Command to specify conditional zconstantvalue
        /// </summary>
        public static readonly ICommandEx ZConstantValueCommand = new ShellSelectionRelayCommand(ExecuteZConstantValue,
                                                                                                  CanExecuteZConstantValue)
        {
            LabelTitle = "Z value",
            UniqueId = ConditionalCommandPrefix + ZConstantValuePropertyName
        };

        /// <summary>
        /// Command to specify the comparison mode of the conditional
        /// </summary>
        public static readonly ICommandEx ComparisonModeCommand = new ShellSelectionRelayCommand(ExecuteComparisonMode,
                                                                                                 CanExecuteComparisonMode)
        {
            LabelTitle = "Condition",
            UniqueId = ConditionalCommandPrefix + "ComparisonMode"
        };

        /// <summary>
        /// Conditional view model constructor
        /// </summary>
        /// <param name="node">The conditional model</param>
        public ConditionalViewModel(Conditional node)
            : base(node)
        {
        }

        /// <inheritdoc />
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // Base content is added first, and this class then appends its own pane content, so
            // the inherited commands still appear.
            base.CreateCommandContent(context);
            // Each using block closes its pane or group when disposed, so the seven Add calls
            // below all land inside the behavior group of the configuration pane.
            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    // One double-typed numeric factory is shared by the three value boxes,
                    // matching the double casts in ExecuteYConstantValue, ExecuteWConstantValue
                    // and ExecuteZConstantValue.
                    var doubleTextBoxFactory = new NumericTextBoxFactory(NITypes.Double);
                    // The comparison combo box comes first, then each checkbox is added directly
                    // before the value box it governs.
                    context.Add(ComparisonModeCommand, new ChoiceComboBoxFactory { Width = 75 });
                    context.Add(IsYConstantCommand, CheckBoxFactory.ForConfigurationPane);
                    context.Add(YConstantValueCommand, doubleTextBoxFactory);
                    context.Add(IsWConstantCommand, CheckBoxFactory.ForConfigurationPane);
                    context.Add(WConstantValueCommand, doubleTextBoxFactory);
                    context.Add(IsZConstantCommand, CheckBoxFactory.ForConfigurationPane);
                    context.Add(ZConstantValueCommand, doubleTextBoxFactory);
                }
            }
        }

        /// <summary>
        /// Reads a bool from the parameter and sets IsYConstant on every Conditional in the
        /// selection. Selected view models whose model is not a Conditional are skipped.
        /// </summary>
        private static void ExecuteIsYConstant(ICommandParameter parameter,
                                            IEnumerable<IViewModel> selection,
                                            ICompositionHost host,
                                            DocumentEditSite site)
        {
            // The description string labels the undo/redo entry for the edit.
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Is Y Constant",
                                                        model => model.IsYConstant = (bool)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// Loads the selection's common IsYConstant into the parameter so the checkbox shows the
        /// current state. The command is enabled only when every selected conditional is connected
        /// to the system definition and rooted.
        /// </summary>
        private static bool CanExecuteIsYConstant(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            return CanExecuteCore(parameter, selection, model => model.IsYConstant);
        }

        /// <summary>
        /// The parameter value is unboxed as double; a boxed value of any other type throws
        /// InvalidCastException.
        /// </summary>
        private static void ExecuteYConstantValue(ICommandParameter parameter,
                                            IEnumerable<IViewModel> selection,
                                            ICompositionHost host,
                                            DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Y Constant Value",
                                                        model => model.YConstantValue = (double)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// Enabled only when the base check passes and every selected conditional already uses a
        /// constant Y. For example, if two rooted, connected conditionals have IsYConstant true and
        /// false, All returns false and the box is disabled.
        /// </summary>
        private static bool CanExecuteYConstantValue(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            // The query is lazy, so it is enumerated separately by CanExecuteCore and by the All
            // check below.
            var models = selection.Select(v => v.Model).OfType<Conditional>();
            // CanExecuteCore is the left operand of &&, so it always runs and fills the parameter,
            // even when the IsYConstant check then disables the box. With no Conditional selected,
            // both checks pass, because All is true on an empty sequence.
            return CanExecuteCore(parameter, selection, model => model.YConstantValue)
                && models.All(model => model.IsYConstant);
        }

        /// <summary>
        /// Same pattern as ExecuteIsYConstant, but it writes the parameter's bool to IsWConstant on
        /// each selected Conditional.
        /// </summary>
        private static void ExecuteIsWConstant(ICommandParameter parameter,
                                           IEnumerable<IViewModel> selection,
                                           ICompositionHost host,
                                           DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Is W Constant",
                                                        model => model.IsWConstant = (bool)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// Loads the common IsWConstant into the parameter and enables the checkbox under the same
        /// connected-and-rooted rule.
        /// </summary>
        private static bool CanExecuteIsWConstant(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            return CanExecuteCore(parameter, selection, model => model.IsWConstant);
        }

        /// <summary>
        /// Writes the parameter's double to WConstantValue on each selected Conditional as one
        /// undoable edit.
        /// </summary>
        private static void ExecuteWConstantValue(ICommandParameter parameter,
                                           IEnumerable<IViewModel> selection,
                                           ICompositionHost host,
                                           DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit W Constant Value",
                                                        model => model.WConstantValue = (double)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// The W value box follows the same rule as the Y box: the common value is always loaded,
        /// and it is enabled only if every selected conditional has IsWConstant set.
        /// </summary>
        private static bool CanExecuteWConstantValue(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<Conditional>();
            return CanExecuteCore(parameter, selection, model => model.WConstantValue)
                && models.All(model => model.IsWConstant);
        }

        /// <summary>
        /// Same pattern again, for the Z-input checkbox; it writes the bool to IsZConstant.
        /// </summary>
        private static void ExecuteIsZConstant(ICommandParameter parameter,
                                           IEnumerable<IViewModel> selection,
                                           ICompositionHost host,
                                           DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Is Z Constant",
                                                        model => model.IsZConstant = (bool)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// Loads the common IsZConstant into the parameter and applies the connected-and-rooted
        /// enable rule.
        /// </summary>
        private static bool CanExecuteIsZConstant(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            return CanExecuteCore(parameter, selection, model => model.IsZConstant);
        }

        /// <summary>
        /// Writes the parameter's double to ZConstantValue on each selected Conditional.
        /// </summary>
        private static void ExecuteZConstantValue(ICommandParameter parameter,
                                           IEnumerable<IViewModel> selection,
                                           ICompositionHost host,
                                           DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Z Constant Value",
                                                        model => model.ZConstantValue = (double)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// The Z value box is enabled only when every selected conditional has IsZConstant set and
        /// passes the connected-and-rooted check.
        /// </summary>
        private static bool CanExecuteZConstantValue(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<Conditional>();
            return CanExecuteCore(parameter, selection, model => model.ZConstantValue)
                && models.All(model => model.IsZConstant);
        }

        /// <summary>
        /// Stores the chosen comparison as a ushort, the same type the choice array uses for its
        /// values. An unboxed value of another type throws InvalidCastException.
        /// </summary>
        private static void ExecuteComparisonMode(ICommandParameter parameter,
                                            IEnumerable<IViewModel> selection,
                                            ICompositionHost host,
                                            DocumentEditSite site)
        {
            TransactSetPropertyOnConditionalsInSelection(parameter,
                                                        selection,
                                                        "Edit Comparison Mode",
                                                        model => model.ComparisonMode = (ushort)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// Fills the combo box rather than a plain value. It sets the available choices and the
        /// currently chosen entry directly on the choice parameter instead of going through
        /// CanExecuteCore.
        /// </summary>
        private static bool CanExecuteComparisonMode(ICommandParameter parameter,
                                               IEnumerable<IViewModel> selection,
                                               ICompositionHost host,
                                               DocumentEditSite site)
        {
            // This cast assumes the command receives a choice parameter, which the
            // ChoiceComboBoxFactory in CreateCommandContent is used with. A parameter of any other
            // type throws InvalidCastException here.
            IChoiceCommandParameter compoarisonModeParameter = (IChoiceCommandParameter)parameter;
            // The choices are reassigned on every query, so the combo box always offers the eight
            // operators in the shared array.
            compoarisonModeParameter.Choices = _comparisonModeCommandParameterChoices;
            var models = selection.Select(v => v.Model).OfType<Conditional>();
            // Chosen receives the selection's common ComparisonMode, so the combo box reflects the
            // current setting of the selected conditionals.
            compoarisonModeParameter.Chosen = models.GetCommonValue(model => model.ComparisonMode);

            // Enabling depends only on connection and rooting, not on any constant flag, so the
            // condition stays editable whatever the Y, W and Z settings are.
            return CanConfigureCalculatedChannels(models);
        }

        /// <summary>
        /// Does a transacted property set on the model
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <param name="selection">A collection the viewmodels selected</param>
        /// <param name="description">The undo-redo description</param>
        /// <param name="propertySetter">A delegate that sets the correct model property</param>
        private static void TransactSetPropertyOnConditionalsInSelection(ICommandParameter parameter,
                                                                     IEnumerable<IViewModel> selection,
                                                                     string description,
                                                                     Action<Conditional> propertySetter)
        {
            // OfType filters out selected view models whose model is not a Conditional. The
            // remaining models are handed to SustainedTransactOnElements together with the
            // parameter, the undo description and the setter that applies the new value.
            selection.Select(v => v.Model)
                     .OfType<Conditional>()
                     .SustainedTransactOnElements(parameter, description, propertySetter);
        }

        /// <summary>
        /// Checks whether the executing command can be enabled.
        /// A command can only execute if all selected conditionals are connected to the system definition and rooted.
        /// </summary>
        /// <typeparam name="T">Type of property to retrieve</typeparam>
        /// <param name="parameter">The command parameter that receives the common property value</param>
        /// <param name="selection">A collection the viewmodels selected</param>
        /// <param name="propertyValueGetter">Delegate to retrieve property</param>
        /// <returns>Whether a command can execute</returns>
        private static bool CanExecuteCore<T>(ICommandParameter parameter,
                                        IEnumerable<IViewModel> selection,
                                        Func<Conditional, T> propertyValueGetter)
            where T : struct
        {
            // The same filtering as the Execute path, so the enable check covers exactly the
            // models that an edit would change.
            var models = selection.Select(v => v.Model).OfType<Conditional>();
            // The common value is written into the parameter before the enable check, so the
            // control shows the selection's state even when the command is disabled.
            ValueCommandParameter.SetValue(parameter, models.GetCommonValue(propertyValueGetter));

            // Enabling depends only on every selected conditional being connected and rooted; the
            // property value loaded above plays no part in it.
            return CanConfigureCalculatedChannels(models);
        }

        /// <inheritdoc />
        public override void ModelPropertyChanged(NationalInstruments.SourceModel.Element modelElement, string propertyName, NationalInstruments.SourceModel.TransactionItem transactionItem)
        {
            // Base handling runs first; the redraw below is an addition to it, not a replacement.
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);
            // Skips the redraw when no view is attached. Otherwise the view is cast to
            // MappingDiagramNodeControl, so this assumes a conditional's view is always that
            // control type.
            if (View != PlatformVisual.NullVisual)
            {
                // Only the three flag and three value properties invalidate the control here; a
                // ComparisonMode change is not in this list and triggers no explicit redraw from
                // this method.
                if (Equals(propertyName, IsYConstantPropertyName)
                    || Equals(propertyName, IsWConstantPropertyName)
                    || Equals(propertyName, IsZConstantPropertyName)
                    || Equals(propertyName, YConstantValuePropertyName)
                    || Equals(propertyName, WConstantValuePropertyName)
                    || Equals(propertyName, ZConstantValuePropertyName))
                {
                    ((MappingDiagramNodeControl)View).InvalidateVisual();
                }
            }
        }
    }
}
