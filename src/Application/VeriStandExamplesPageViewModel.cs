using System.Collections.Specialized;
using System.Windows;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// A view model for the examples page in the learning welcome window.
    /// </summary>
    public class VeriStandExamplesPageViewModel : LearningSubpageViewModel
    {
        private ILauncherLeavesComponentViewModel _leavesComponentViewModel;

        /// <summary>
        /// Called when imports are satisfied.
        /// </summary>
        public override void OnImportsSatisfied()
        {
            base.OnImportsSatisfied();

            // retrieve exported examples page
            Model = Host.GetSharedExportedValue<ExamplesPage>();
            // A weak listener keeps the shared examples page from holding this view model alive.
            // The cast throws if Leaves does not implement INotifyCollectionChanged.
            CollectionChangedEventManager.AddListener((INotifyCollectionChanged)((ILauncherItemContainer)Model).Leaves, this);

            // set leaf factory
            LeafFactory = new LeafFactory((entry, host) => new ExampleLeafViewModel(entry, host));

            _leavesComponentViewModel = new BaseLeavesComponentViewModel(GenerateLeavesFromModel());
            PageComponents.Add(_leavesComponentViewModel);
        }

        /// <summary>
        /// Receive a weak event.
        /// </summary>
        /// <param name="managerType">The type of the <see cref="WeakEventManager"/> calling this method.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event data.</param>
        public override bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            // Only collection changes are handled here. Events from other managers go to the base
            // class.
            if (managerType == typeof(CollectionChangedEventManager))
            {
                ModelProjectsCollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
                return true;
            }
            return base.ReceiveWeakEvent(managerType, sender, e);
        }

        private void ModelProjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Every change, whatever its action, rebuilds the whole leaf list from the model
            // instead of applying the delta.
            _leavesComponentViewModel.Leaves.Clear();
            _leavesComponentViewModel.Leaves.AddRange(GenerateLeavesFromModel());
        }
    }
}
