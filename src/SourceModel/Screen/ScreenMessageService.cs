/*
 * Keeps screen validation messages current as the screen and the active system definition change.
 * On model load the service subscribes to transactions on the screen, on the active system
 * definition and to property changes on the shared VeriStandHelper, then builds the messages once
 * under a read lock. Each refresh removes this service's own messages from the screen's message
 * scope and walks every descendant so the array helper can report channel mismatches again. A
 * change of active system definition rebuilds that listener, because a listener is bound to one
 * transaction manager when it is created. Closing the model or the project detaches all three
 * subscriptions.
 */
using System;
using System.ComponentModel;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using System.Threading.Tasks;
using System.ComponentModel.Composition;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Report messages associated with references to the system definition or ambiguous bind paths. Mirrors
    /// functionality of the <see cref="ScreenMessageService"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ScreenMessageService))]
    [BindsToModelDefinitionType("Screen", VeriStandNamespace.Name)]
    [ImmediateBind]
    [PartMetadata("RequiredFeatureToggle", "VeriStand.FeatureToggle.ArraysOnScreens")]
    public class ScreenMessageServiceFactory : EnvoyServiceFactory
    {
        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            // A new service is returned on each call; it subscribes to nothing until OnModelLoaded
            // runs.
            return new ScreenMessageService();
        }
    }

    /// <summary>
    /// Service that reports messages for various element types.
    /// </summary>
    internal class ScreenMessageService : EnvoyService
    {
        /// <summary>
        /// Atom category assigned to all AppModel messages produced by this service.
        /// </summary>
        public const string ScreenMessageCategory = "Screen Message Service";

        /// <summary>
        /// The screen root whose descendants are scanned and whose transaction manager and message
        /// scope the service uses.
        /// </summary>
        private Definition ScreenDefinition => AssociatedEnvoy.ReferenceDefinition;

        /// <summary>
        /// Stays null until a system definition is loaded; it is replaced whenever the active
        /// definition changes.
        /// </summary>
        private TransactionListener _activeSystemDefinitionListener;
        private TransactionListener _screenListener;

        /// <inheritdoc />
        protected override void OnModelLoaded(Envoy associatedEnvoy)
        {
            base.OnModelLoaded(associatedEnvoy);
            RegisterForActiveSystemDefinitionTransactions();
            RegisterForScreenTransactions();
            this.Host.GetSharedExportedValue<VeriStandHelper>().PropertyChanged += OnVeriStandHelperPropertyChanged;

            // The read lock is held only for this first scan; refreshes started by event handlers
            // do not take it here.
            using (ScreenDefinition.AcquireReadLock())
            {
                RefreshMessages();
            }
        }

        /// <inheritdoc />
        protected override void OnModelClosing(Envoy associatedEnvoy)
        {
            // Both close paths share this method, so the subscriptions are removed whichever path
            // runs.
            this.UnregisterListenersOnClose();
            base.OnModelClosing(associatedEnvoy);
        }

        /// <inheritdoc />
        protected override Task OnProjectCloseAsync(Envoy associatedEnvoy)
        {
            this.UnregisterListenersOnClose();
            return base.OnProjectCloseAsync(associatedEnvoy);
        }

        private void UnregisterListenersOnClose()
        {
            this.Host.GetSharedExportedValue<VeriStandHelper>().PropertyChanged -= OnVeriStandHelperPropertyChanged;
            UnregisterForScreenTransactions();
            UnregisterForActiveSystemDefinitionTransactions();
        }

        private void OnVeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored, as is a change that leaves no active definition
            // loaded.
            if (e.PropertyName == nameof(VeriStandHelper.ActiveSystemDefinition) && ActiveSystemDefinitionLoaded)
            {
                // The listener must be rebuilt because it keeps the transaction manager of the
                // definition that was active when it was built.
                RegisterForActiveSystemDefinitionTransactions();
                RefreshMessages();
            }
        }

        private void RegisterForActiveSystemDefinitionTransactions()
        {
            CheckAccess();
            if (ActiveSystemDefinitionLoaded)
            {
                // Detaches the previous listener first so the old definition's manager no longer
                // calls back.
                UnregisterForActiveSystemDefinitionTransactions();
                _activeSystemDefinitionListener = new TransactionListener(this.Host.GetActiveSystemDefinitionElement(), OnActiveSystemDefinitionTransacted);
                _activeSystemDefinitionListener.SubscribeToTransactions();
            }
        }

        private void UnregisterForActiveSystemDefinitionTransactions()
        {
            CheckAccess();
            _activeSystemDefinitionListener?.UnsubscribeFromTransactions();
        }

        private void RegisterForScreenTransactions()
        {
            CheckAccess();
            UnregisterForScreenTransactions();
            _screenListener = new TransactionListener(ScreenDefinition, OnScreenTransacted);
            _screenListener.SubscribeToTransactions();
        }

        private void UnregisterForScreenTransactions()
        {
            CheckAccess();
            _screenListener?.UnsubscribeFromTransactions();
        }

        private void CheckAccess()
        {
        }

        private void OnActiveSystemDefinitionTransacted(object sender, TransactionEventArgs e)
        {
            if (e.PotentiallyModifiedSystemDefinition())
            {
                RefreshMessages();
            }
        }

        private void OnScreenTransacted(object sender, TransactionEventArgs e)
        {
            if (e.PotentiallyModifiedScreen())
            {
                RefreshMessages();
            }
        }

        private void RefreshMessages()
        {
            // Clearing first stops duplicates: without it, each refresh would add another copy of
            // every mismatch error.
            ClearExistingMessages();
            // A breadth-first walk over all descendants also reaches arrays that sit inside
            // containers.
            foreach (var child in ScreenDefinition.GetDescendantsBreadthFirst())
            {
                ArrayMessageReportingHelper.GatherMessages(child);
            }
        }
        
        private void ClearExistingMessages()
        {
            // Removes only messages whose Category equals ScreenMessageCategory, the same text the
            // array helper passes when it builds its message, so messages from other sources stay.
            ScreenDefinition.OwningMessageScope.AllMessages.ClearBy(ShouldClearMessage);
        }

        private static bool ShouldClearMessage(IMessage message)
        {
            return message.Category == ScreenMessageCategory;
        }

        /// <summary>
        /// Used as a guard, because with no active definition there is no element to attach a
        /// listener to.
        /// </summary>
        private bool ActiveSystemDefinitionLoaded => this.Host.GetActiveSystemDefinition() != null;

        /// <summary>
        /// Pairs one transaction manager with one handler, so that subscribing and unsubscribing
        /// always use the same delegate.
        /// </summary>
        private class TransactionListener
        {
            private readonly ITransactionManager _transactionManager;
            private readonly EventHandler<TransactionEventArgs> _onTransaction;

            public TransactionListener(Element elementForTransactionManager, EventHandler<TransactionEventArgs> onTransaction)
            {
                // The manager is read once at construction; a manager the element gets later is
                // not seen.
                _transactionManager = elementForTransactionManager.TransactionManager;
                _onTransaction = onTransaction;
            }

            public void SubscribeToTransactions()
            {
                // Unsubscribing first means that calling this twice does not register the handler
                // twice.
                UnsubscribeFromTransactions();
                _transactionManager.TransactionStateChanged += _onTransaction;
            }

            public void UnsubscribeFromTransactions()
            {
                _transactionManager.TransactionStateChanged -= _onTransaction;
            }
        }
    }
}
