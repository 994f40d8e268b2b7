/*
 * Puts a simulation model node on the mapping diagram and connects it to the shell's configuration
 * pane and context menu. Static command handlers resolve the selection to SimulationModel
 * instances. CanExecute handlers publish the selection's common values into their command
 * parameters. Execute handlers write edits back, either through transactions or through
 * asynchronous model operations. Most edits are enabled only while every selected model is
 * connected to the system definition. Loading a model from a path and changing vector port
 * segmentation both run inside an indeterminate busy dialog. When a single model is placed, a file
 * dialog is queued, and cancelling that dialog rolls the placement back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Represents simulation model elements in the mapping diagram.
    /// </summary>
    public class SimulationViewModel : MappingDiagramNodeViewModel
    {
        /// <summary>
        /// Prefix for every command's UniqueId in this class; it is joined with a suffix such as
        /// ":Path" or ":Decimation". It also prefixes the ids of the per-entry rows built for the
        /// model details group.
        /// </summary>
        private const string SimulationNamespace = "http://www.vendor.example/VeriStand.Simulation";

        /// <summary>
        /// Sentinel value stored in ModelProcessor to mean that the processor is chosen
        /// automatically. Valid manual processor numbers start at 0. The processor value editor's
        /// range also starts here, so -2 can be displayed.
        /// </summary>
        private const int AutomaticProcessor = -2;

        /// <summary>
        /// Keys for the two entries of the model processor combo box. The handlers translate
        /// between these keys and the integer ModelProcessor value instead of storing the enum on
        /// the model.
        /// </summary>
        private enum ModelProcessorChoices
        {
            /// <summary>
            /// Corresponds to ModelProcessor == AutomaticProcessor (-2).
            /// </summary>
            Automatic = 0,

            /// <summary>
            /// Corresponds to any ModelProcessor other than -2; the number itself is edited through
            /// ModelProcessorValue.
            /// </summary>
            Manual = 1
        }

        #region Commands

        /// <summary>
        /// Specifies the path property shown in the configuration pane.
        /// </summary>
        public static readonly ICommandEx PathCommand = new ShellSelectionRelayCommand(HandleExecutePathCommand, HandleCanExecutePathCommand)
        {
            LabelTitle = "Path",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":Path"
        };

        /// <summary>
        /// Specifies the replace model command
        /// </summary>
        public static readonly ICommandEx ReplaceModelCommand = new ShellSelectionRelayCommand(HandleExecuteReplaceModelCommand, HandleCanExecuteReplaceModelCommand)
        {
            LabelTitle = "Replace model...",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":ReplaceModel"
        };

        /// <summary>
        /// Specifies the reload model command
        /// </summary>
        public static readonly ICommandEx ReloadModelCommand = new ShellSelectionRelayCommand(HandleExecuteReloadModelCommand, HandleCanExecuteReloadModelCommand)
        {
            LabelTitle = "Reload model",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":ReloadModel"
        };

        /// <summary>
        /// Specifies the initial state command
        /// </summary>
        public static readonly ICommandEx SelectInitialStateCommand = new ShellSelectionRelayCommand(null, HandleCanExecuteSelectInitialStateCommand)
        {
            UIType = "radioGroup",
            LabelTitle = "Initial state",
            UniqueId = SimulationNamespace + ":InitialState"
        };

        /// <summary>
        /// Specifies the running state command
        /// </summary>
        public static readonly ICommandEx InitialStateRunningCommand = new ShellSelectionRelayCommand(HandleExecuteRunningStateCommand, HandleCanExecuteRunningStateCommand)
        {
            LabelTitle = "Running",
            UIType = "radioButton",
            UniqueId = SimulationNamespace + ":InitialStateRunning"
        };

        /// <summary>
        /// Specifies the paused state command
        /// </summary>
        public static readonly ICommandEx InitialStatePausedCommand = new ShellSelectionRelayCommand(HandleExecutePausedStateCommand, HandleCanExecutePausedStateCommand)
        {
            LabelTitle = "Paused",
            UIType = "radioButton",
            UniqueId = SimulationNamespace + ":InitialStatePaused"
        };

        /// <summary>
        /// Specifies the decimation command
        /// </summary>
        public static readonly ICommandEx DecimationCommand = new ShellSelectionRelayCommand(HandleExecuteDecimationCommand, HandleCanExecuteDecimationCommand)
        {
            LabelTitle = "Decimation",
            UniqueId = SimulationNamespace + ":Decimation"
        };

        /// <summary>
        /// Specifies the rate command
        /// </summary>
        public static readonly ICommandEx RateCommand = new ShellSelectionRelayCommand(ShellDocumentCommandHelpers.HandleNoop, HandleCanExecuteRateCommand)
        {
            LabelTitle = "Rate [Hz]",
            UniqueId = SimulationNamespace + ":Rate"
        };

        /// <summary>
        /// Specifies the auto select command
        /// </summary>
        public static readonly ICommandEx AutoSelectDecimation = new ShellSelectionRelayCommand(HandleExecuteAutoSelectDecimation, HandleCanExecuteAutoSelectDecimation)
        {
            LabelTitle = "Auto select decimation",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":AutoSelectDecimation"
        };

        /// <summary>
        /// Specifies the model processor mode (automatic, manual)
        /// </summary>
        public static readonly ICommandEx ModelProcessorOption = new ShellSelectionRelayCommand(HandleExecuteModelProcessorCommand, HandleCanExecuteModelProcessorCommand)
        {
            LabelTitle = "Model processor",
            UIType = "choice",
            UniqueId = SimulationNamespace + ":ModelProcessor"
        };

        /// <summary>
        /// Specifies the model processor numeric value
        /// </summary>
        public static readonly ICommandEx ModelProcessorValue = new ShellSelectionRelayCommand(HandleExecuteModelProcessorValueCommand, HandleCanExecuteModelProcessorValueCommand)
        {
            UniqueId = SimulationNamespace + ":ModelProcessorValue"
        };

        /// <summary>
        /// Specifies the Import command
        /// </summary>
        public static readonly ICommandEx ImportParameters = new ShellSelectionRelayCommand(HandleExecuteImportParameters, HandleCanExecuteImportParameters)
        {
            LabelTitle = "Import parameters...",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":ImportParameters"
        };

        /// <summary>
        /// Specifies the Import command
        /// </summary>
        public static readonly ICommandEx ImportSignals = new ShellSelectionRelayCommand(HandleExecuteImportSignals, HandleCanExecuteImportSignals)
        {
            LabelTitle = "Import signals...",
            MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
            UniqueId = SimulationNamespace + ":ImportSignals"
        };

        /// <summary>
        /// Specifies the array port specification selection.
        /// </summary>
        public static readonly ICommandEx VectorPortSpecification = new ShellSelectionRelayCommand(null, HandleCanExecuteVectorPortSpecification)
        {
            UIType = "radioGroup",
            LabelTitle = "Array ports",
            UniqueId = SimulationNamespace + ":VectorPortSpecification"
        };

        /// <summary>
        /// Specifies the segment into scalar channels command
        /// </summary>
        public static readonly ICommandEx SegmentIntoScalarChannelsCommand = new ShellSelectionRelayCommand(HandleExecuteSegmentIntoScalarChannels, HandleCanExecuteSegmentIntoScalarChannels)
        {
            LabelTitle = "Segment into scalars",
            UIType = "radioButton",
            UniqueId = SimulationNamespace + ":SegmentIntoScalar"
        };

        /// <summary>
        /// Specifies the maintain as vector command
        /// </summary>
        public static readonly ICommandEx MaintainAsVectorChannelCommand = new ShellSelectionRelayCommand(HandleExecuteMaintainAsVectorChannel, HandleCanExecuteMaintainAsVectorChannel)
        {
            LabelTitle = "Maintain as array",
            UIType = "radioButton",
            UniqueId = SimulationNamespace + ":MaintainAsVector"
        };

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationViewModel"/> class
        /// </summary>
        /// <param name="node">The model</param>
        public SimulationViewModel(SimulationModel node)
            : base(node)
        {
        }

        /// <summary>
        /// Gets the node model.
        /// </summary>
        public new SimulationModel Model
        {
            // Narrows the base model to SimulationModel. The cast throws InvalidCastException if
            // the base model is some other type.
            get { return (SimulationModel)base.Model; }
        }

        /// <summary>
        /// Gets the brush for the ListView background.
        /// </summary>
        public override PlatformBrush ListViewBackgroundBrush
        {
            // The list view reuses the node's alternate background brush rather than defining its
            // own.
            get { return AlternateBackgroundBrush; }
        }

        /// <summary>
        /// Returns true if the ViewModel can be removed from a diagram.
        /// </summary>
        /// <remarks>
        /// In general, this should always return true for MappingDiagramNodeViewModels.
        /// </remarks>
        public override bool CanDelete
        {
            // Simulation nodes can always be removed from the diagram, whatever their connection
            // or load state.
            get { return true; }
        }

        #region Command Handlers

        /// <summary>
        /// Reloads the model from the path it already stores. This goes through the same load
        /// routine that the Path editor uses, so reloading gets the same busy dialog and output
        /// window behavior.
        /// </summary>
        private static void HandleExecuteReloadModelCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The context menu can be opened on a terminal as well as on the node, so the helper
            // walks up to the owning node.
            var model = GetSimulationViewModelFromContextMenuSelection(selection);
            // An empty stored path makes LoadModelFromPath return without loading anything. In
            // practice CanExecute already disables the command in that case.
            LoadModelFromPath(model.Model, model.Model.Path, site);
        }

        /// <summary>
        /// Enabled only when the node is connected to the system definition and already has a path
        /// to reload from.
        /// </summary>
        private static bool HandleCanExecuteReloadModelCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = GetSimulationViewModelFromContextMenuSelection(selection);
            return model.Model.IsConnectedToSystemDefinition && !string.IsNullOrEmpty(model.Model.Path);
        }

        /// <summary>
        /// Opens the file dialog and, if the user confirms, loads the chosen file into the selected
        /// node.
        /// </summary>
        private static void HandleExecuteReplaceModelCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = GetSimulationViewModelFromContextMenuSelection(selection);
            // The null-conditional makes the command do nothing when the selection does not
            // resolve to a simulation node.
            model?.SetModelPathFromDialog();
        }

        /// <summary>
        /// Replace is allowed whenever the resolved node is connected, even if no path has been set
        /// yet.
        /// </summary>
        private static bool HandleCanExecuteReplaceModelCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = GetSimulationViewModelFromContextMenuSelection(selection);
            // Reports false when the selection resolves to no node; an unresolved selection never
            // enables the command.
            return model?.Model.IsConnectedToSystemDefinition ?? false;
        }

        /// <summary>
        /// Returns the selected SimulationViewModel
        /// In case a terminal is selected returns the parent SimulationViewModel
        /// </summary>
        private static SimulationViewModel GetSimulationViewModelFromContextMenuSelection(IEnumerable<IViewModel> selection)
        {
            // SingleOrDefault returns null for zero matches and throws InvalidOperationException
            // for more than one. The commands declare SingleOrNoSelection, so at most one node is
            // expected here.
            var simulationViewModel = selection.OfType<SimulationViewModel>().SingleOrDefault();

            // No node was selected directly, so the helper falls back to a selected terminal and
            // uses its parent node.
            if (simulationViewModel == null)
            {
                // This also uses SingleOrDefault, so selecting several terminals throws instead of
                // picking one.
                var terminalViewModel = selection.OfType<MappingDiagramNodeTerminalViewModel>().SingleOrDefault();
                if (terminalViewModel == null)
                {
                    // The unsupported selection is only logged; execution continues and the method
                    // returns null.
                    Log.ReportErrorInternal(2863628480U, string.Format("Replace model command applied to unsupported view model"));
                }

                // Gives null both when there is no terminal and when the terminal's parent is not
                // a simulation node. Callers must handle that null.
                simulationViewModel = terminalViewModel?.ParentViewModel as SimulationViewModel;
            }

            return simulationViewModel;
        }

        /// <summary>
        /// Runs when the user commits a path in the configuration pane's path selector.
        /// </summary>
        private static void HandleExecutePathCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Single throws unless exactly one simulation node is selected, which matches the
            // command's SingleOrNoSelection behavior.
            var model = selection.OfType<SimulationViewModel>().Single().Model;
            // The path text comes from the selector's text parameter. An empty text is ignored by
            // LoadModelFromPath.
            var path = TextCommandParameter.GetText(parameter);
            LoadModelFromPath(model, path, site);
        }

        /// <summary>
        /// Enables the "Initial state" radio group header. Its execute delegate is null because the
        /// Running and Paused buttons inside the group do the work.
        /// </summary>
        private static bool HandleCanExecuteSelectInitialStateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Drives the Running radio button's checked state. It always returns true, so whether the
        /// group is enabled is decided only by the group header.
        /// </summary>
        private static bool HandleCanExecuteRunningStateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // The cast to a nullable type lets GetCommonValue report "no single value" as null
            // when the selected models disagree.
            var initialState = models.GetCommonValue(node => (ModelCommandState?)node.InitialState);
            // Checked is true when all models are Running, false when all are Paused, and null
            // when the selection is mixed. For example, one Running model plus one Paused model
            // shows both buttons as indeterminate.
            CheckableCommandParameter.SetChecked(parameter, initialState.HasValue ? initialState.Value == ModelCommandState.Running : (bool?)null);
            return true;
        }

        /// <summary>
        /// Mirror of the Running handler, with Paused as the state that yields checked = true.
        /// </summary>
        private static bool HandleCanExecutePausedStateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            var initialState = models.GetCommonValue(node => (ModelCommandState?)node.InitialState);
            CheckableCommandParameter.SetChecked(parameter, initialState.HasValue ? initialState.Value == ModelCommandState.Paused : (bool?)null);
            return true;
        }

        /// <summary>
        /// Sets every selected model's initial state to Running.
        /// </summary>
        private static void HandleExecuteRunningStateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // The assignment is applied to each selected model through
            // SustainedTransactOnElements, labeled "Edit value".
            models.SustainedTransactOnElements(parameter, "Edit value", node =>
            {
                node.InitialState = ModelCommandState.Running;
            });
        }

        /// <summary>
        /// Mirror of the Running execute handler, setting Paused on every selected model.
        /// </summary>
        private static void HandleExecutePausedStateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            models.SustainedTransactOnElements(parameter, "Edit value", node =>
            {
                node.InitialState = ModelCommandState.Paused;
            });
        }

        /// <summary>
        /// Shows the decimation the selected models share and enables the editor only if all of
        /// them are connected.
        /// </summary>
        private static bool HandleCanExecuteDecimationCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // The shared value goes into the numeric text box parameter; when the models differ,
            // whatever GetCommonValue returns is shown.
            parameter.SetValue(models.GetCommonValue(node => node.Decimation));
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Writes the value typed in the decimation box to every selected model.
        /// </summary>
        private static void HandleExecuteDecimationCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            models.SustainedTransactOnElements(parameter, "Edit value", node =>
            {
                // The cast relies on the editor having been built as an Int32
                // NumericTextBoxFactory in CreateCommandContent. That range of 1 to int.MaxValue
                // keeps zero and negative decimations out.
                node.Decimation = (int)parameter.GetValue();
            });
        }

        /// <summary>
        /// The rate is display-only: the execute delegate is HandleNoop and the text box is
        /// read-only.
        /// </summary>
        private static bool HandleCanExecuteRateCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // The nullable cast lets a mixed selection produce null rather than one model's rate.
            var rate = models.GetCommonValue(node => (double?)node.Rate);
            // Formats with four decimals and invariant group separators, so a rate of 1000 is
            // shown as "1,000.0000". A null rate shows an empty box.
            TextCommandParameter.SetText(parameter, rate == null ? string.Empty : rate.Value.ToString("N4", CultureInfo.InvariantCulture));
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// The button works on exactly one node; Single throws otherwise.
        /// </summary>
        private static bool HandleCanExecuteAutoSelectDecimation(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = selection.OfType<SimulationViewModel>().Single().Model;
            // The out value is discarded; only the success result of
            // TryGetAutoSelectDecimationValue matters here.
            int _;
            // Enabled only when the node is connected and the model can currently compute an
            // automatic decimation.
            return CanEditSimulationModels(model.ToEnumerable()) && model.TryGetAutoSelectDecimationValue(out _);
        }

        /// <summary>
        /// Applies the automatically computed decimation to the single selected node.
        /// </summary>
        private static void HandleExecuteAutoSelectDecimation(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = selection.OfType<SimulationViewModel>().Single().Model;
            // The transaction groups the assignment into one named change. If anything inside
            // throws, Commit is not reached.
            using (var transaction = model.TransactionManager.BeginTransaction("Auto select decimation"))
            {
                // The success flag is not checked here; the value is assigned as returned.
                model.TryGetAutoSelectDecimationValue(out int value);
                model.Decimation = value;
                transaction.Commit();
            }
        }

        /// <summary>
        /// Translates the stored processor number into the combo box choice: -2 becomes Automatic
        /// and any other value becomes Manual.
        /// </summary>
        private static bool HandleCanExecuteModelProcessorCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            var modelProcessor = models.GetCommonValue(node => node.ModelProcessor);
            // Stays null when the selected models have no common processor, so the combo box shows
            // no choice for a mixed selection.
            object chosen = null;
            if (modelProcessor != null)
            {
                // Equals is used because modelProcessor is nullable. A common value of 3, for
                // example, selects Manual.
                chosen = modelProcessor.Equals(AutomaticProcessor)
                    ? ModelProcessorChoices.Automatic
                    : ModelProcessorChoices.Manual;
            }

            // This overwrites the Chosen default of Automatic set in CreateCommandContent, so the
            // combo box always reflects the models.
            ChoiceCommandParameter.SetChosen(parameter, chosen);
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Applies a combo box choice by rewriting ModelProcessor, but only when the choice
        /// actually changes the mode.
        /// </summary>
        private static void HandleExecuteModelProcessorCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            var chosen = ((IChoiceCommandParameter)parameter).Chosen;
            // The current common value decides whether any write is needed. A mixed selection
            // yields null.
            var currentProcessor = models.GetCommonValue(node => node.ModelProcessor);
            // Chosen is compared with Equals because it arrives as an object holding the enum
            // value.
            if (chosen.Equals(ModelProcessorChoices.Automatic))
            {
                // Switching to Automatic writes -2 unless every model already holds -2. A null
                // (mixed) common value compares unequal, so the write happens.
                if (currentProcessor != AutomaticProcessor)
                {
                    models.SustainedTransactOnElements(parameter, "Edit value", node =>
                    {
                        node.ModelProcessor = AutomaticProcessor;
                    });
                }
            }
            else if (currentProcessor == AutomaticProcessor)
            {
                // Use valid model processor number instead of -2 for automatic.
                models.SustainedTransactOnElements(parameter, "Edit value", node =>
                {
                    // 0 is the first valid manual processor number, so choosing Manual starts from
                    // processor 0.
                    node.ModelProcessor = 0;
                });
            }
        }

        /// <summary>
        /// Shows the processor number and enables the editor only while the mode is manual.
        /// </summary>
        private static bool HandleCanExecuteModelProcessorValueCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            var currentProcessor = models.GetCommonValue(node => node.ModelProcessor);
            // The raw value, including -2 when automatic, is pushed into the numeric box; this is
            // why its range starts at AutomaticProcessor.
            parameter.SetValue(currentProcessor);
            // When the models share -2 the editor is disabled. A mixed selection has a null common
            // value, which is not equal to -2, so the editor stays enabled if the models are
            // connected.
            return CanEditSimulationModels(models) && !currentProcessor.Equals(AutomaticProcessor);
        }

        /// <summary>
        /// Writes a manually typed processor number to every selected model.
        /// </summary>
        private static void HandleExecuteModelProcessorValueCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // Negative entries such as -2 or -1 are ignored, so automatic mode can be entered only
            // through the combo box.
            if ((int)parameter.GetValue() >= 0)
            {
                models.SustainedTransactOnElements(parameter, "Edit value", node =>
                {
                    node.ModelProcessor = (int)parameter.GetValue();
                });
            }
        }

        /// <summary>
        /// Enables the "Array ports" group header. Its execute delegate is null because the two
        /// radio buttons inside it perform the change.
        /// </summary>
        private static bool HandleCanExecuteVectorPortSpecification(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Marks "Segment into scalars" as checked when all selected models segment vectors.
        /// </summary>
        private static bool HandleCanExecuteSegmentIntoScalarChannels(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            // The common SegmentVectors value is passed straight through as the checked state.
            CheckableCommandParameter.SetChecked(parameter, models.GetCommonValue(node => node.SegmentVectors));
            return true;
        }

        /// <summary>
        /// Converts the selected models' array ports into scalar channels inside a busy dialog.
        /// </summary>
        private static void HandleExecuteSegmentIntoScalarChannels(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            RunActionInBusyDialog(site, "Segment vectors into scalars", async () =>
            {
                // Passing true requests segmentation. The returned true is the activity's result
                // and does not report whether anything changed.
                await ChangeVectorSegmentationAsync(models, true, host);
                return true;
            });
        }

        /// <summary>
        /// The inverse of the segment handler: checked when all selected models keep arrays as
        /// vectors.
        /// </summary>
        private static bool HandleCanExecuteMaintainAsVectorChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            CheckableCommandParameter.SetChecked(parameter, !models.GetCommonValue(node => node.SegmentVectors));
            return true;
        }

        /// <summary>
        /// Converts the selected models back to array (vector) ports inside a busy dialog.
        /// </summary>
        private static void HandleExecuteMaintainAsVectorChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>();
            RunActionInBusyDialog(site, "Maintain as vector", async () =>
            {
                await ChangeVectorSegmentationAsync(models, false, host);
                return true;
            });
        }

        /// <summary>
        /// Applies a port specification change to several models after a single confirmation.
        /// </summary>
        private static async Task ChangeVectorSegmentationAsync(IEnumerable<SimulationModel> models, bool segment, ICompositionHost host)
        {
            // The user is asked once for the whole selection. If they decline, no model is
            // changed.
            if (CheckIfConnectedTerminalsCanBeRemoved(models))
            {
                // Models are converted one after another; each conversion is awaited before the
                // next one starts.
                foreach (var model in models)
                {
                    await model.TransactChangeVectorPortSpecificationAsync(segment);
                }
            }
        }

        /// <summary>
        /// Single throws unless exactly one simulation model is selected. The model is wrapped in a
        /// one-element sequence so the shared connectivity check can be reused.
        /// </summary>
        private static bool HandleCanExecuteImportParameters(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>().Single().ToEnumerable();
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Opens the tree dialog listing the model's parameters for import.
        /// </summary>
        private static void HandleExecuteImportParameters(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = selection.Select(v => v.Model).OfType<SimulationModel>().Single();
            // IgnoreAwait discards the returned task, so the handler returns right away while the
            // dialog and the model update continue asynchronously.
            new SignalsAndParametersTreeViewDialogViewModel(site, model, ModelItemHierarchy.Parameters)
                .ShowDialogAndUpdateItemsInModelAsync().IgnoreAwait();
        }

        /// <summary>
        /// Same single-model requirement as the parameter import check.
        /// </summary>
        private static bool HandleCanExecuteImportSignals(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var models = selection.Select(v => v.Model).OfType<SimulationModel>().Single().ToEnumerable();
            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Opens the same tree dialog, this time listing the model's signals.
        /// </summary>
        private static void HandleExecuteImportSignals(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var model = selection.Select(v => v.Model).OfType<SimulationModel>().Single();
            new SignalsAndParametersTreeViewDialogViewModel(site, model, ModelItemHierarchy.Signals)
                .ShowDialogAndUpdateItemsInModelAsync().IgnoreAwait();
        }
        #endregion Command Handlers

        #region Helper Methods

        /// <summary>
        /// Shared entry point for loading a model file: used by the Path editor, by Reload and by
        /// the file dialog.
        /// </summary>
        private static void LoadModelFromPath(SimulationModel selectedNode, string path, DocumentEditSite site)
        {
            // Returns quietly when there is no node or no path; no busy dialog is shown and the
            // model is untouched.
            if ((selectedNode == null) || string.IsNullOrEmpty(path))
            {
                return;
            }

            // The load runs as an asynchronous activity inside the busy dialog. The output window
            // is opened only after the load task finishes without throwing.
            RunActionInBusyDialog(site, "Load model", async () =>
            {
                await LoadModelFromPathCoreAsync(selectedNode, path);
                VeriStandCommands.ShowOutputWindow(site);
                return true;
            });
        }

        /// <summary>
        /// Wraps an asynchronous action in an activity and shows it under an indeterminate busy
        /// dialog.
        /// </summary>
        private static void RunActionInBusyDialog(DocumentEditSite site, string description, Func<Task<bool>> action)
        {
            // The activity is tagged with file input resource affinity and UI priority. Its
            // description is the caller's text.
            var activity = new BasicAsyncActivity<bool>(
                ActivityResourceAffinities.FileInput,
                AsyncTaskPriority.UI, description, action);

            // The dialog's message and title are fixed, so the segmentation commands also show
            // "Loading model...".
            BusyDialog.ShowIndeterminateBusyDialog(site, activity, "Loading model...",
                "Loading Model");
        }

        /// <summary>
        /// Needed for testing
        /// </summary>
        internal static async Task LoadModelFromPathCoreAsync(SimulationModel model, string path)
        {
            // Loading is delegated entirely to the model's own transacted load routine.
            await model.TransactLoadModelAsync(path);
        }

        /// <summary>
        /// Fills the path selector with the selection's path and enables it only for connected
        /// models.
        /// </summary>
        private static bool HandleCanExecutePathCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Unlike most handlers, this one collects models through GetSelectedModels rather than
            // Select plus OfType.
            var models = selection.GetSelectedModels<SimulationModel>();

            // GetSelectedValueClass reduces the selected models' Path values to the single text
            // the selector displays.
            TextCommandParameter.SetText(parameter, models.GetSelectedValueClass(m => m.Path));

            return CanEditSimulationModels(models);
        }

        /// <summary>
        /// Shared enabling rule for the edit commands.
        /// </summary>
        private static bool CanEditSimulationModels(IEnumerable<SimulationModel> models)
        {
            // All returns true for an empty sequence, so a selection containing no simulation
            // models passes this check.
            return models.All(m => m.IsConnectedToSystemDefinition);
        }

        #endregion Helper Methods

        /// <summary>
        /// Creates command content for the configuration pane.
        /// </summary>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // Lets the base node add its own configuration pane content before the
            // simulation-specific groups.
            base.CreateCommandContent(context);
            // Everything added inside this scope goes to the configuration pane.
            using (context.AddConfigurationPaneContent())
            {
                // The behavior group holds all the editable settings; its content is added in the
                // order below.
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    // The path selector comes first, configured with the model file filters and an
                    // initial directory.
                    CreateAndAddModelPathSelector(context);

                    context.Add(ReloadModelCommand, new ButtonFactory());

                    // The radio group uses the header command's CanExecute for enabling and the
                    // two child commands for the buttons.
                    using (context.AddGroup(SelectInitialStateCommand, RadioGroupLayoutFactory.ForConfigurationPane))
                    {
                        context.Add(InitialStateRunningCommand);
                        context.Add(InitialStatePausedCommand);
                    }

                    // Range 1 to int.MaxValue keeps zero and negative decimations out of the
                    // editor.
                    context.Add(DecimationCommand, new NumericTextBoxFactory(NITypes.Int32, new Range<int>(1, int.MaxValue)));

                    // Read-only text box; its text comes from HandleCanExecuteRateCommand.
                    context.Add(RateCommand, new TextBoxFactory { IsReadOnly = true });

                    context.Add(AutoSelectDecimation, new ButtonFactory());

                    // Builds the model processor combo box with both choices enabled. The
                    // Automatic default is replaced by the CanExecute handler with the models'
                    // actual mode.
                    context.Add(
                        ModelProcessorOption.SetParameter(new ChoiceCommandParameter
                        {
                            Choices = new List<ChoiceCommandParameterChoice>
                            {
                                new ChoiceCommandParameterChoice(
                                    ModelProcessorChoices.Automatic,
                                    PlatformImage.NullImage,
                                    "Automatic",
                                    true),
                                new ChoiceCommandParameterChoice(
                                    ModelProcessorChoices.Manual,
                                    PlatformImage.NullImage,
                                    "Manual",
                                    true)
                            },
                            Chosen = ModelProcessorChoices.Automatic,
                            Visible = true
                        }), ChoiceComboBoxFactory.ForConfigurationPane);

                    // The lower bound of -2 allows the automatic sentinel to be displayed; the
                    // execute handler ignores negatives.
                    context.Add(ModelProcessorValue, new NumericTextBoxFactory(NITypes.Int32, new Range<int>(AutomaticProcessor, int.MaxValue)));

                    // Second radio group, for choosing between segmenting array ports and keeping
                    // them as arrays.
                    using (context.AddGroup(VectorPortSpecification, RadioGroupLayoutFactory.ForConfigurationPane))
                    {
                        context.Add(SegmentIntoScalarChannelsCommand);
                        context.Add(MaintainAsVectorChannelCommand);
                    }

                    // Both import buttons use the configuration pane button factory and require
                    // exactly one selected model.
                    context.Add(ImportParameters, ButtonFactory.ForConfigurationPane);

                    context.Add(ImportSignals, ButtonFactory.ForConfigurationPane);
                }

                // A separate collapsible category for read-only model details, built next to the
                // behavior group.
                var modelDetailsGroupCommand = ConfigurationPaneCommands.CreateGenericGroupCommand();
                modelDetailsGroupCommand.Weight = 0.7;
                modelDetailsGroupCommand.LabelTitle = "Model details";

                // Details text wraps so that long values stay inside the pane.
                var detailsFactory = new StaticTextFactory { TextWrapping = TextWrapping.Wrap };
                SimulationModel node = null;
                SimulationViewModel viewModel = null;

                // Details are shown only when exactly one simulation node is selected.
                if (context.IsSingleSelect<SimulationViewModel>())
                {
                    viewModel = context.Selection.ElementAt(0) as SimulationViewModel;
                }

                if (viewModel != null)
                {
                    // Element is cast to SimulationModel; a failed cast leaves node null and
                    // suppresses the details group.
                    node = viewModel.Element as SimulationModel;
                }

                // With no node, the details group is not added at all.
                if (node != null)
                {
                    using (context.AddGroup(modelDetailsGroupCommand, CategoryLayoutFactory.ForConfigurationPaneCollapsed))
                    {
                        // A node without a loaded model contributes an empty dictionary, so the
                        // category appears with no rows.
                        foreach (var entry in (node.Model?.GetModelDetails() ?? new Dictionary<string, string>()))
                        {
                            // One read-only row per detail entry. The lambda captures the loop's
                            // own entry, because foreach gives each iteration a fresh variable, so
                            // each row shows its own value.
                            context.Add(
                                new ShellSelectionRelayCommand(ShellDocumentCommandHelpers.HandleNoop, (parameter, selection, host, site) =>
                                    {
                                        TextCommandParameter.SetText(parameter, entry.Value);
                                        return true;
                                    })
                                {
                                    // The key becomes both the label and the UniqueId suffix, so
                                    // each key maps to a single row id.
                                    LabelTitle = entry.Key + ":",
                                    MultipleSelectionBehavior = MultipleSelectionSupport.SingleOrNoSelection,
                                    UniqueId = SimulationNamespace + ":" + entry.Key
                                },
                                detailsFactory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the CreateContextMenu event by populating a context menu with the command content as defined in the CommandPresentation context.
        /// </summary>
        /// <param name="args">Provides the context menu event data</param>
        /// <remarks>
        /// Most commands will be simple editing commands such as 'Cut', 'Copy', and 'Delete'. Other elements may require commands such as 'Locate' or 
        /// 'Locate All Definitions'. If a DocumentViewModelController which derives from IContextMenuProvider is being used to create a ViewModel, the
        /// ContextMenu should be created by that ViewModel so behaviors are consistent. Except for rare cases, a ViewModel should not define its own
        /// ContextMenu.
        /// </remarks>
        protected override void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
            // The base items come first; Reload and Replace are appended after them.
            base.OnCreateContextMenu(args);

            args.Add(ReloadModelCommand);
            args.Add(ReplaceModelCommand);
        }

        /// <summary>
        /// Called when the ViewModel is placed on the diagram.
        /// </summary>
        public override void Placed(PlacementReleaseEventArgs args)
        {
            // The base placement handling runs before the file dialog is considered.
            base.Placed(args);

            // This prevents the file dialog from showing up when bulk placing simulation models
            if (args.NewItems.Where((x => x.GetType() != typeof(DiagramLabelViewModel))).Count() == 1)
            {
                // It is necessary to invoke this dialog, otherwise it will invoke navigation in the software which prevents you from difining the path!
                Host.Dispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, (Action)(() =>
                {
                    // This is checked again when the dispatched callback runs, because the node
                    // may have gained a path or left the Placed state since it was queued.
                    if (string.IsNullOrEmpty(Model.Path) && Model.State == ElementState.Placed)
                    {
                        // SetModelPathFromDialog returns false when the user cancels the file
                        // dialog.
                        if (!SetModelPathFromDialog())
                        {
                            // In this case the simulation model cannot be added to the system definiton, we roll back the Transaction
                            var transactionMgr = Model.TransactionManager;
                            // Undoes the user transaction that placed the node, removing the node
                            // that has no model.
                            transactionMgr.RollbackLastCommittedUserTransaction();
                            // Clearing the redo stack stops the rolled-back placement from being
                            // redone without a model.
                            transactionMgr.ClearRedoStack();
                        }
                    }
                }), "Placed");
            }
        }

        /// <summary>
        /// Shows a file dialog and starts loading the chosen file. It returns true as soon as a
        /// file is chosen, before the asynchronous load completes.
        /// </summary>
        private bool SetModelPathFromDialog()
        {
            // The filter lists the same extensions as the configuration pane path selector.
            var dialog = new LongPathOpenFileDialog
            {
                Filter = "Simulation Models|*.dll;*.lvmodel;*.lvmodelso;*.fmu;*.so"
            };
            // Starts browsing from the model's current path when there is one, otherwise from the
            // active project's root directory.
            if (!string.IsNullOrEmpty(Model?.Path))
            {
                dialog.InitialDirectory = Model.Path;
            }
            else
            {
                dialog.InitialDirectory = Host.GetActiveProject().RootDirectoryPath;
            }

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
            // cancel and null both return false.
            var result = dialog.ShowDialog();
            if (result == true)
            {
                // The load uses the node's own edit site, so the busy dialog and the output window
                // belong to its document.
                LoadModelFromPath(Model, dialog.FileName, base.EditSite);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks for confirmation only when a change of port specification would drop existing
        /// mappings.
        /// </summary>
        private static bool CheckIfConnectedTerminalsCanBeRemoved(IEnumerable<SimulationModel> models)
        {
            // The question is raised if any terminal of any selected model is connected. With no
            // connected terminals the method returns true without asking.
            if (models.Any((model => model.MappingTerminals.ToList().Any((terminal) => terminal.Connected))))
            {
                var message = "There are terminals mapped that will be removed. Proceed?";
                // The warning has only Yes and No buttons and no close button, so the user must
                // choose one.
                var result = new NIMessageBox()
                {
                    MessageBoxText = message,
                    Button = NIMessageBoxButton.YesNo,
                    Icon = NIMessageBoxImage.Warning,
                    HideCloseButton = true
                }.Show();
                // Only Yes allows the change; any other result cancels the segmentation.
                return result == MessageBoxResult.Yes;
            }
            return true;
        }

        /// <summary>
        /// Builds the path selector from the configuration pane's factory with the model file
        /// filter.
        /// </summary>
        private void CreateAndAddModelPathSelector(ICommandPresentationContext context)
        {
            // One filter entry covering every supported model extension, labeled "Simulation
            // Model".
            var fileDialogFilters = new FileDialogFilterCollection();
            fileDialogFilters.Add(new FileDialogFilter
            {
                Extensions = new[] { "dll", "lvmodel", "lvmodelso", "fmu", "so" },
                Label = "Simulation Model",
            });
            var pathFactory = PathSelectorFactory.ForConfigurationPane;
            pathFactory.Filters = fileDialogFilters;
            // The clear button is hidden, so the path can be replaced but not cleared from the
            // pane.
            pathFactory.ShowClearSelectionButton = false;
            pathFactory.LabelOrientation = System.Windows.Controls.Orientation.Vertical;
            // Browsing starts in the active project's root directory when the model has no path,
            // otherwise at the model's path.
            if (string.IsNullOrEmpty(Model?.Path))
            {
                pathFactory.InitialDirectory = Host.GetActiveProject().RootDirectoryPath;
            }
            else
            {
                pathFactory.InitialDirectory = Model.Path;
            }

            // Binds the selector to PathCommand. Its CanExecute fills in the text, and its Execute
            // loads the chosen file.
            context.Add(PathCommand, pathFactory);
        }
    }
}
