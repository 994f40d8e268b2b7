using System;
using System.Collections.ObjectModel;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Manages the view model collection for each model component collection
    /// </summary>
    public class ViewModelComponentCollectionManager<TModel, TViewModel>
        where TModel : UIModel
        where TViewModel : ElementViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelComponentCollectionManager{TModel, TViewModel}"/> class.
        /// </summary>
        public ViewModelComponentCollectionManager(ViewElementViewModel viewModel)
        {
            // The cast throws if the view model's Model is not a UIModel.
            _model = (UIModel)viewModel.Model;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Collection of view models for the testing parameters.
        /// <remarks>This property is only meant for testing usage to avoid clearing or writing to the ObservableCollection</remarks>
        /// </summary>
        public ObservableCollection<TViewModel> ComponentViewModelsForTesting { get { return _componentViewModels; } }

        /// <summary>
        /// Collection of view models for the testing parameters.
        /// </summary>
        public ObservableCollection<TViewModel> ComponentViewModels
        {
            get
            {
                // Filled lazily on first read. Because an empty collection counts as unfilled, a
                // model with no components is rescanned on every read, and a read after
                // ClearParameters rebuilds from the model.
                if (_componentViewModels.Count == 0)
                {
                    foreach (var component in _model.Components)
                    {
                        AddNewComponentViewModel(component);
                    }
                }
                return _componentViewModels;
            }
        }

        /// <summary>
        /// Handles the removed new component tasks.
        /// </summary>
        /// <param name="oldComponent">The component which was removed.</param>
        public void ComponentRemoved(Element oldComponent)
        {
            if (oldComponent is TModel)
            {
                // Goes through the property rather than the field, so an empty collection is
                // filled from the model before the removal.
                ComponentViewModels.RemoveWhere(p => p.Model.Equals(oldComponent));
            }
        }

        /// <summary>
        /// Handles the added new component tasks.
        /// </summary>
        /// <param name="newComponent">The new component which was added.</param>
        public void AddNewComponentViewModel(Element newComponent)
        {
            if (newComponent is TModel)
            {
                // Elements that are not TModel are ignored. A child view model that is not a
                // TViewModel is dropped by the as-cast.
                var newComponentViewModel = _viewModel.FindOrCreateChildViewModelForElement(newComponent) as TViewModel;
                if (newComponentViewModel != null)
                {
                    // Adds without checking whether the view model is already present.
                    _componentViewModels.Add(newComponentViewModel);
                }
            }
        }

        /// <summary>
        /// Clears the tasks collections.
        /// </summary>
        public void ClearParameters()
        {
            _componentViewModels.Clear();
        }

        private UIModel _model;
        private ViewElementViewModel _viewModel;
        private readonly ObservableCollection<TViewModel> _componentViewModels = new ObservableCollection<TViewModel>();
    }
}
