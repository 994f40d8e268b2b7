/*
 * Holds the behaviour that action-button view models share. It fills the configuration pane with
 * path, arguments, target, parameter and description commands, and offers the three action-type
 * choices. It keeps a FileSystemWatcher pointed at the sequence file and forwards change and
 * rename events to the button model. It also exposes the button's SequenceParameterViewModel
 * collection through a component collection manager. The owning view model forwards its Loaded
 * event, Action/ActionType property changes, component additions and removals, and rebinds to the
 * methods here.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.PanelCommon;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class that contains the base functionality for all Action views regardless of front panel button type.  Any changes to model, saving and loading changes, and window boilerplate is contained here.
    /// </summary>
    /// <typeparam name="TOwner">The type of the panel control view model.</typeparam>
    public abstract class VeriStandActionControlViewModelImplementation<TOwner> : ActionControlViewModelImplementation<TOwner>, IParameterProvider 
        where TOwner : VisualViewModel
    {
        /// <summary>
        /// The cast assumes the owner's model is a VeriStandActionBooleanButtonModel; any other
        /// model type throws when this is read.
        /// </summary>
        protected VeriStandActionBooleanButtonModel VeriStandActionBooleanButtonModel => (VeriStandActionBooleanButtonModel)OwningViewModel.Model;
        private ViewModelComponentCollectionManager<SequenceParameterModel, SequenceParameterViewModel> _parameterManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandActionControlViewModelImplementation{TOwner}" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        protected VeriStandActionControlViewModelImplementation(TOwner viewModel)
            : base(viewModel)
        {
            // When a model exists and its panel control has a label, this object registers as an
            // observer of that label.
            if (OwningViewModel.Model != null)
            {
                var panelControl = ((UIModel)OwningViewModel.Model).ToPanelControl();
                if (panelControl?.Label != null)
                {
                    ((UIModel)panelControl.Label).AddObserver(this);
                }
            }

            // The cast goes through object because TOwner is only constrained to VisualViewModel;
            // it fails at run time unless the owner is a ViewElementViewModel.
            _parameterManager = new ViewModelComponentCollectionManager<SequenceParameterModel, SequenceParameterViewModel>((ViewElementViewModel)(object)viewModel);
        }

        /// <summary>
        ///     Allows for modifying the available commands.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pathSelector"></param>
        protected override void AddTextInputCommands(ICommandPresentationContext context, PathSelectorFactory pathSelector)
        {
            // Commands appear in the pane in the order they are added here.
            context.Add(ActionCommands.ActionPathCommand, pathSelector);

            context.Add(ActionCommands.ArgumentsCommand, TextBoxFactory.ForConfigurationPane);

            // Target entries must be added inside this using scope so that they become items of
            // the Target combo box.
            using (context.AddGroup(VeriStandActionCommands.TargetCommand, ComboBoxLayoutFactory.ForConfigurationPane))
            {
                // Target entries are rebuilt from the current system definition each time the pane
                // asks for commands.
                foreach (var command in VeriStandActionCommands.GetTargetCommands(OwningViewModel.Host))
                {
                    context.Add(command, ComboBoxItemFactory.ForConfigurationPane);
                }
            }

            context.Add(SequenceCommands.LaunchConfigureParametersCommand);

            context.Add(ActionCommands.DescriptionCommand, TextBoxFactory.ForConfigurationPane);
        }

        /// <inheritdoc/>
        protected override void AddActionTypeCommands(ICommandPresentationContext context)
        {
            
            // Sequence is offered alongside the Exe and Bat types in a single action-type combo
            // box.
            using (context.AddGroup(ActionCommands.SetActionTypeCommand, ComboBoxLayoutFactory.ForConfigurationPane))
            {
                context.Add(ActionCommands.SetActionTypeExeCommand, ComboBoxItemFactory.ForConfigurationPane);
                context.Add(ActionCommands.SetActionTypeBatCommand, ComboBoxItemFactory.ForConfigurationPane);
                context.Add(VeriStandActionCommands.SetActionTypeSequenceCommand, ComboBoxItemFactory.ForConfigurationPane);
            }
        }

        /// <summary>
        /// The watcher is created lazily by the Watcher property and then reused.
        /// </summary>
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Runs when the button view loads; it first arms or disarms the watcher, then checks
        /// parameters.
        /// </summary>
        internal void ViewLoadedActions(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateFileWatcher();
            
            // Parameters are checked only when a file path is set and the run type is Sequence.
            if (!string.IsNullOrEmpty(ActionControlModel.FilePath) && (ActionControlModel.ActionRunType == (int)NationalInstruments.VeriStand.SourceModel.Screen.ActionTypes.Sequence))
            {
                VeriStandActionBooleanButtonModel.CheckParameters(false);
            }
        }

        private FileSystemWatcher Watcher
        {
            get
            {
                // Without a document editor there is no document to supply a watcher, so callers
                // receive null and do nothing.
                if (OwningViewModel?.DocumentEditor == null)
                {
                    return null;
                }

                // The document creates the watcher on first access. Its change and rename
                // callbacks forward to the button model's OnChanged and OnRenamed.
                return _watcher ?? (_watcher = ((ScreenDocument)OwningViewModel.DocumentEditor.Document).GetFileSystemWatcher(
                                   this,
                                   (sender, e) => VeriStandActionBooleanButtonModel.OnChanged(sender, e),
                                   (sender, e) => VeriStandActionBooleanButtonModel.OnRenamed(sender, e)));
            }
        }

        /// <summary>
        /// Called on view load and whenever the Action or ActionType property changes.
        /// </summary>
        internal void UpdateFileWatcher()
        {
            if (Watcher == null)
            {
                return;
            }
            string filePath = ActionControlModel.FilePath;
            // The watcher watches a single file: Path is the directory and Filter is the file
            // name. For example, D:\seq\main.seq gives Path D:\seq and Filter main.seq.
            if (LongPathFile.Exists(filePath) && ActionControlModel.ActionRunType == (int)NationalInstruments.VeriStand.SourceModel.Screen.ActionTypes.Sequence)
            {
                Watcher.Path = LongPath.GetDirectoryName(filePath);
                Watcher.Filter = LongPath.GetFileName(filePath);
                Watcher.EnableRaisingEvents = true;
            }
            else
            {
                // For a missing file or a non-Sequence type, events are switched off but the
                // watcher is kept for later reuse.
                Watcher.EnableRaisingEvents = false;
            }
        }

        /// <summary>
        /// Returns the list of view models representing the sequence parameters.
        /// </summary>
        public ObservableCollection<SequenceParameterViewModel> SequenceParameters
        {
            // The manager owns this collection and keeps it in step with the button's parameter
            // components.
            get { return _parameterManager.ComponentViewModels; }
        }

        /// <inheritdoc/>
        public void AddNewComponentViewModel(Element newComponent)
        {
            _parameterManager.AddNewComponentViewModel(newComponent);
        }

        internal ObservableCollection<SequenceParameterViewModel> SequenceParametersForTesting
        {
            get { return _parameterManager.ComponentViewModelsForTesting; }
        }

        /// <summary>
        /// Clears the parameter collection
        /// </summary>
        public void ClearParameters()
        {
            _parameterManager.ClearParameters();
        }

        /// <summary>
        /// Resets the parameters to the defaults or checks to see if the model is misconfigured requiring extra parameters.
        /// </summary>
        public void ResetSequenceParameters()
        {
            // A transaction is opened only if none is already active, so the commit is
            // null-conditional; models that are not parameter owners are left unchanged.
            using (var transaction = ITransactionManagerExtensions.BeginTransactionIfNecessary(OwningViewModel.TransactionManager, LocalizedStrings.TransactionHistory_ResetParameters, TransactionPurpose.UserInitiatedModelChange))
            {
                if (ActionControlModel is ISequenceParameterOwnerModel screenModel)
                {
                    screenModel.ResetSequenceParameters();
                }

                transaction?.Commit();
            }
        }

        /// <summary>
        /// Checks to see that model and its parameters are configured properly for its file path, action path and optional dependencies.  Will remove parameters and add new ones to match.
        /// </summary>
        public void RefreshSequenceParameters()
        {
            using (var transaction = ITransactionManagerExtensions.BeginTransactionIfNecessary(OwningViewModel.TransactionManager, LocalizedStrings.TransactionHistory_ResetParameters, TransactionPurpose.UserInitiatedModelChange))
            {
                if (ActionControlModel is ISequenceParameterOwnerModel screenModel)
                {
                    // Unlike the load-time check, which passes false, this refresh passes true.
                    screenModel.CheckParameters(true);
                }

                transaction?.Commit();
            }
        }

        /// <inheritdoc/>
        public void ComponentRemoved(Element oldComponent)
        {
            // Removes the view model of a removed parameter component from the managed collection.
            _parameterManager.ComponentRemoved(oldComponent);
        }
    }
}
