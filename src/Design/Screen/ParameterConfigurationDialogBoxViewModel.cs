using System.Windows;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Restricted;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class to interact with the view model for the parameter configuration dialog for changing the parameters of a sequence task control
    /// </summary>
    public class ParameterConfigurationDialogBoxViewModel : ViewModelBase
    {
        private IParameterProvider _parameterProvider;
        private ContentDataSource _contentDataSource;
        private BaseWindow _view;
        private SctViewModel _dataViewModel;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterConfigurationDialogBoxViewModel"/> class.
        /// </summary>
        /// <param name="parameterProvider"> The object that contains all of the parameters for a sequence task control </param>
        /// <param name="view"> The view that is associated with this view model </param>
        public ParameterConfigurationDialogBoxViewModel(IParameterProvider parameterProvider, BaseWindow view)
        {   
            _parameterProvider = parameterProvider;
            _view = view;

            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(view, nameof(FrameworkElement.Loaded), ViewLoaded);

            InitializeDataSource();
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            if (_view != null)
            {
                _view.RefreshChildDataViewers();
            }
        }

        /// <summary>
        /// Method to save all edits made to the parameters for a given sequence task control
        /// </summary>
        public void Commit()
        {
            foreach (var item in _contentDataSource)
            {
                if (item is SequenceParameterViewModel sequenceParam)
                {
                    sequenceParam.Commit();
                }
            }
        }

        /// <summary>
        /// Method to discard all edits made to the parameters for a given sequence task control
        /// </summary>
        public void Cancel()
        {
            foreach (var item in _contentDataSource)
            {
                if (item is SequenceParameterViewModel sequenceParam)
                {
                    sequenceParam.Cancel();
                }
            }
        }

        private void InitializeDataSource()
        {
            _contentDataSource = new ContentDataSource();
            _contentDataSource.AddColumn(new ColumnDescriptor(SequenceParameterViewModel.ParameterNameColumn));
            _contentDataSource.AddColumn(new ColumnDescriptor(SequenceParameterViewModel.ParameterTypeColumn));
            _contentDataSource.AddColumn(new ColumnDescriptor(SequenceParameterViewModel.ParameterModeColumn));
            _contentDataSource.AddColumn(new ColumnDescriptor(SequenceParameterViewModel.ParameterValueColumn));
            _contentDataSource.AddColumn(DataColumn.BlankDataColumnDescriptor);

            foreach (var param in _parameterProvider.SequenceParameters)
            {
                param.DelayedCommit = true;
                _contentDataSource.Add(param);
            }

            _dataViewModel = new VeriStandTableViewModel(_contentDataSource);
        }

        /// <summary>
        /// Gets the view model that will be bound to the grid portion of the view
        /// </summary>
        public SctViewModel DataViewModel => _dataViewModel;

        /// <summary>
        /// Gets the command to commit the parameter edits and close the dialog box
        /// </summary>
        public RelayCommand CommitEditsAndCloseCommand => new RelayCommand(CloseViewAndCommit);

        /// <summary>
        /// Gets the command to refresh the parameter values in the dialog
        /// </summary>
        public RelayCommand RefreshCommand => new RelayCommand(RefreshParameters);

        private void RefreshParameters(object obj)
        {
            _parameterProvider.RefreshSequenceParameters();

            _contentDataSource.Clear();
            foreach (var param in _parameterProvider.SequenceParameters)
            {
                param.DelayedCommit = true;
                _contentDataSource.Add(param);
            }
        }

        /// <summary>
        /// Gets the command to reset the parameter values to their default
        /// </summary>
        public RelayCommand ResetToDefaultCommand => new RelayCommand(ResetParametersToDefault);

        private void ResetParametersToDefault(object obj)
        {
            _parameterProvider.ResetSequenceParameters();

            _contentDataSource.Clear();
            foreach (var param in _parameterProvider.SequenceParameters)
            {
                param.DelayedCommit = true;
                _contentDataSource.Add(param);
            }
        }

        /// <summary>
        /// Gets the command to cancel the any parameter edits and close the dialog box
        /// </summary>
        public RelayCommand CancelAndCloseCommand => new RelayCommand(CloseViewAndCancel);

        private void CloseViewAndCommit(object obj)
        {
            _view.DialogResult = true;
            _view.Close();
        }

        private void CloseViewAndCancel(object obj)
        {
            _view.DialogResult = false;
            _view.Close();
        }
    }
}
