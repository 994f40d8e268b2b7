using NationalInstruments.ContextualHelp;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.SourceModel;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.Services.SharedHostImplementation;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Viewmodel for VeriStand screens. Simply derived from ClusterViewModel at this point.
    /// </summary>
    public class ScreenClusterViewModel : ClusterViewModel
    {
        /// <summary>
        /// Default Constructor for <see cref="ScreenClusterViewModel"/>.
        /// </summary>
        /// <param name="model">The model</param>
        public ScreenClusterViewModel(Element model)
            : base(model)
        {
        }

        /// <summary>
        /// Creates context help services using the url found at ScreenType document.
        /// </summary>
        public override void CreateContextHelpServices()
        {
            // Base services are created first so the help info service set below replaces any
            // registered by the base.
            base.CreateContextHelpServices();

            SetService<IContextHelpInfoService>(new ElementContextHelpInfoService(this, true));
        }

        /// <summary>
        /// Handles a component being added to a screen
        /// </summary>
        /// <param name="owner">This element's model</param>
        /// <param name="newComponent">The new model being added to the owner</param>
        /// <param name="insertedAtIndex">The position where the new model is being added</param>
        /// <param name="transactionItem">The transaction item</param>
        public override void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
            base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);

            // Observers are notified only while the runtime provider is active; added components
            // in other states are not connected here.
            if(Host.ActiveRunTimeServiceProvider().Status != RunTimeProviderStatus.Active)
            {
                return;
            }

            // ToList takes a snapshot of the element and its observing descendants before any
            // callback runs, so the loop is not affected if a callback changes the tree.
            foreach (var child in newComponent.GetSelfAndDescendantsWithService<IDataEngineStateChangeObserver>().ToList())
            {
                // Not awaited, so the add completes without waiting for the connection.
                child.OnConnectedAsync().IgnoreAwait();
            }
        }

        /// <summary>
        /// Handles a component being removed from a screen
        /// </summary>
        /// <param name="owner">This element's model</param>
        /// <param name="oldComponent">The model being removed from the owner</param>
        /// <param name="transactionItem">The transaction item</param>
        public override void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
            base.ComponentRemoved(owner, oldComponent, transactionItem);

            // Same rule as for additions: disconnection is only signalled while the runtime
            // provider is active.
            if (Host.ActiveRunTimeServiceProvider().Status != RunTimeProviderStatus.Active)
            {
                return;
            }

            foreach (var child in oldComponent.GetSelfAndDescendantsWithService<IDataEngineStateChangeObserver>().ToList())
            {
                // Not awaited, so the removal is not held up by the disconnect.
                child.OnDisconnectingAsync().IgnoreAwait();
            }
        }
    }
}
