/*
 * Adds a configuration-pane editor for bounded numeric calculated channels: a checkbox and a
 * double value box each for X and Y. Each option has a static command built from an
 * Execute/CanExecute pair. CanExecute loads the selection's current value into the command
 * parameter and decides whether the widget is enabled. Execute writes the edited value back to
 * every selected bounded numeric channel within one sustained transaction. When one of the four
 * properties later changes on the model, the node's diagram control is invalidated so it redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// ViewModel for the bounded numeric calculated channel.
    /// </summary>
    public class BoundedNumericCalculatedChannelViewModel : CalculatedChannelViewModel
    {
        /// <summary>
        /// These names serve twice: as the suffix of each command's UniqueId and as the
        /// propertyName strings compared in ModelPropertyChanged. A mismatch with the model's
        /// property names would stop the node from repainting when the value changes.
        /// </summary>
        private const string IsXConstantPropertyName = "IsXConstant";
        private const string IsYConstantPropertyName = "IsYConstant";
        private const string XConstantValuePropertyName = "XConstantValue";
        private const string YConstantValuePropertyName = "YConstantValue";
        /// <summary>
        /// The prefix keeps these UniqueIds apart from other view models' commands that share the
        /// same property names.
        /// </summary>
        private const string BoundedNumericCalculatedChannelCommandPrefix = "NI.BoundedNumericCalculatedChannelViewModel:";

        #region Commands

        /// <summary>
        /// Command for configuring the "IsXConstant" option. The first widget will be a checkbox.
        /// </summary>
        public static readonly ICommandEx IsXConstantCommand = new ShellSelectionRelayCommand(ExecuteIsXConstant, CanExecuteIsXConstant)
        {
            LabelTitle = "Use constant X value",
            UniqueId = BoundedNumericCalculatedChannelCommandPrefix + IsXConstantPropertyName
        };

        /// <summary>
        /// Command for configuring the "XConstantValue" option. Will only show up in the configuration
        /// pane if the "IsXConstant" option is enabled.
        /// </summary>
        public static readonly ICommandEx XConstantValueCommand = new ShellSelectionRelayCommand(ExecuteXConstantValue, CanExecuteXConstantValue)
        {
            LabelTitle = "X value",
            UniqueId = BoundedNumericCalculatedChannelCommandPrefix + XConstantValuePropertyName
        };

        /// <summary>
        /// Command for configuring the "IsYConstant" option. The first widget will be a checkbox.
        /// </summary>
        public static readonly ICommandEx IsYConstantCommand = new ShellSelectionRelayCommand(ExecuteIsYConstant, CanExecuteIsYConstant)
        {
            LabelTitle = "Use constant Y value",
            UniqueId = BoundedNumericCalculatedChannelCommandPrefix + IsYConstantPropertyName
        };

        /// <summary>
        /// Command for configuring the "YConstantValue" option. Will only show up in the configuration
        /// pane if the "IsYConstant" option is enabled.
        /// </summary>
        public static readonly ICommandEx YConstantValueCommand = new ShellSelectionRelayCommand(ExecuteYConstantValue, CanExecuteYConstantValue)
        {
            LabelTitle = "Y value",
            UniqueId = BoundedNumericCalculatedChannelCommandPrefix + YConstantValuePropertyName
        };

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundedNumericCalculatedChannelViewModel" /> class.
        /// </summary>
        public BoundedNumericCalculatedChannelViewModel(BoundedNumericCalculatedChannel node)
            : base(node)
        {
        }

        #endregion

        #region ViewModelBase Overrides

        /// <inheritdoc />
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // Adds the inherited calculated-channel content first, so these widgets are appended
            // after it.
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    // Each checkbox is added just before its value box, so every "use constant"
                    // toggle sits above the value it gates.
                    context.Add(IsXConstantCommand, CheckBoxFactory.ForConfigurationPane);
                    // The Double numeric type matches the (double) cast in ExecuteXConstantValue
                    // that reads this box's value.
                    context.Add(XConstantValueCommand, new NumericTextBoxFactory(NITypes.Double));
                    context.Add(IsYConstantCommand, CheckBoxFactory.ForConfigurationPane);
                    context.Add(YConstantValueCommand, new NumericTextBoxFactory(NITypes.Double));
                }
            }
        }

        #endregion

        #region Commands Execution/Checking

        private static void ExecuteIsXConstant(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // OfType drops any selected view model whose Model is not a
            // BoundedNumericCalculatedChannel. The new value is then set on all remaining channels
            // under the single undo label "Edit Is X Constant".
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>(),
                parameter,
                "Edit Is X Constant",
                node => node.IsXConstant = (bool)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteIsXConstant(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The query is lazy, so each later use re-runs Select and OfType over the current
            // selection.
            var modelElements = selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>();
            // Pushes the value the selected channels share into the parameter, so the checkbox
            // reflects the model before any edit.
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.IsXConstant));
            // The toggle itself is not gated on any other option; only the shared
            // calculated-channel check decides whether it is available.
            return CanConfigureCalculatedChannels(modelElements);
        }

        private static void ExecuteXConstantValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The cast assumes the parameter holds a double, which the Double text box supplies.
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>(),
                parameter,
                "Edit X Constant Value",
                node => node.XConstantValue = (double)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteXConstantValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var modelElements = selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>();
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.XConstantValue));
            // The value box is enabled only when every selected channel uses a constant X. With
            // two channels selected and one of them having IsXConstant false, All returns false
            // and the box is unavailable. With an empty selection All returns true, so only
            // CanConfigureCalculatedChannels decides.
            return modelElements.All(model => model.IsXConstant) && CanConfigureCalculatedChannels(modelElements);
        }

        private static void ExecuteIsYConstant(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Mirrors ExecuteIsXConstant for the Y toggle, under its own undo label.
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>(),
                parameter,
                "Edit Is Y Constant",
                node => node.IsYConstant = (bool)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteIsYConstant(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var modelElements = selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>();
            // Same pattern as for X: the checkbox shows the shared IsYConstant state.
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.IsYConstant));
            return CanConfigureCalculatedChannels(modelElements);
        }

        private static void ExecuteYConstantValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Writes the Y value to every selected channel. The (double) cast relies on the Double
            // text box.
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>(),
                parameter,
                "Edit Y Constant Value",
                node => node.YConstantValue = (double)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteYConstantValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var modelElements = selection.Select(v => v.Model).OfType<BoundedNumericCalculatedChannel>();
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.YConstantValue));
            // Gated like the X value: every selected channel must have IsYConstant set.
            return modelElements.All(model => model.IsYConstant) && CanConfigureCalculatedChannels(modelElements);
        }

        #endregion

        #region SourceModelElementViewModelBase Overrides

        /// <inheritdoc />
        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // The base handling runs before the repaint check.
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            // Skips the repaint when no real view is attached. The cast below assumes an attached
            // view is a MappingDiagramNodeControl.
            if (!ReferenceEquals(View, PlatformVisual.NullVisual))
            {
                // Only these four properties force a redraw. For example, changing XConstantValue
                // from 0 to 5 invalidates the control so the node shows the new bound, while other
                // property names fall through.
                if (Equals(propertyName, IsXConstantPropertyName) ||
                    Equals(propertyName, IsYConstantPropertyName) ||
                    Equals(propertyName, XConstantValuePropertyName) ||
                    Equals(propertyName, YConstantValuePropertyName))
                {
                    ((MappingDiagramNodeControl)View).InvalidateVisual();
                }
            }
        }

        #endregion
    }
}
