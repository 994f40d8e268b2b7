using System.Collections.ObjectModel;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.Controls;
using System.Windows;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class that implements the ViewModel for all Actions Button controls.
    /// </summary>
    public class VeriStandActionBooleanButtonViewModel : ActionBooleanButtonViewModel, IParameterProvider, ICreateChildViewModels
    {
        private VeriStandBooleanActionControlViewModelImplementation<VeriStandActionBooleanButtonViewModel> _actionControlViewModelImplementation;

        /// <inheritdoc/>
        public override IBooleanActionControlViewModelImplementation<ActionBooleanBaseButtonViewModel>
            ActionControlViewModelImplementation
        {
            get
            {
                return _actionControlViewModelImplementation;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandActionBooleanButtonViewModel" /> class.
        /// </summary>
        /// <param name="model">the source action model that this will serve as a view model for</param>
        public VeriStandActionBooleanButtonViewModel(VeriStandActionBooleanButtonModel model)
            : base((ActionBooleanBaseButtonModel)model)
        {
            // The base constructor has already run at this point. The implementation's constructor
            // reads OwningViewModel.Model, so it needs the model to be set.
            _actionControlViewModelImplementation = new VeriStandBooleanActionControlViewModelImplementation<VeriStandActionBooleanButtonViewModel>(this);
        }

        /// <inheritdoc/>
        public override object CreateView()
        {
            BooleanButton button = base.CreateView() as BooleanButton;
            // The handler is registered through WeakEventManager so the button does not hold a
            // strong reference to the implementation. On Loaded, the implementation sets up the
            // file watcher and checks the sequence parameters.
            WeakEventManager<BooleanButton, RoutedEventArgs>.AddHandler(button, "Loaded", _actionControlViewModelImplementation.ViewLoadedActions);
            return button;
        }

        /// <summary>
        /// Called when back end model is placed on a panel
        /// </summary>
        /// <param name="args"></param>
        public override void Placed(PlacementReleaseEventArgs args)
        {
            // The base placement runs first, and then the model is told it has been placed.
            base.Placed(args);
            ((VeriStandActionBooleanButtonModel)Model).Placed();
        }

        /// <summary>
        /// Returns the list of view models representing the sequence parameters.
        /// </summary>
        public ObservableCollection<SequenceParameterViewModel> SequenceParameters
        {
            get { return _actionControlViewModelImplementation.SequenceParameters; }
        }

        /// <inheritdoc />
        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);
            
            // update the file watcher only for the properties that can set or change the file path
            if (propertyName == nameof(ISequenceModel.Action) || propertyName == nameof(ISequenceModel.ActionType))
            {
                // Only Action and ActionType changes can alter the file path or whether the action
                // is a sequence, so other properties leave the watcher unchanged.
                _actionControlViewModelImplementation.UpdateFileWatcher();
            }
        }

        /// <summary>
        /// Resets the parameters to the defaults or checks to see if the model is misconfigured requiring extra parameters.
        /// </summary>
        public void ResetSequenceParameters()
        {
            _actionControlViewModelImplementation.ResetSequenceParameters();
        }

        /// <summary>
        /// Checks to see that model and its parameters are configured properly for its file path, action path and optional dependencies.  Will remove parameters and add new ones to match.
        /// </summary>
        public void RefreshSequenceParameters()
        {
            _actionControlViewModelImplementation.RefreshSequenceParameters();
        }

        /// <inheritdoc/>
        protected override void Rebind(Element oldElement, Element newElement)
        {
            base.Rebind(oldElement, newElement);
            // Parameter view models built for the old element are dropped once the base has
            // rebound to the new one.
            _actionControlViewModelImplementation.ClearParameters();
        }

        /// <inheritdoc />
        public override void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
            base.ComponentRemoved(owner, oldComponent, transactionItem);
            _actionControlViewModelImplementation.ComponentRemoved(oldComponent);
        }

        /// <inheritdoc/>
        public override void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex,
            TransactionItem transactionItem)
        {
            // The parameter view model is created before the base handler runs, so
            // SequenceParameters already contains it during base processing.
            _actionControlViewModelImplementation.AddNewComponentViewModel(newComponent);
            base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);
        }
    }
}
