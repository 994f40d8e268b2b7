using System.Collections.Specialized;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public class ScreenSurfaceViewModel : BaseScreenSurfaceViewModel
    {
        public ScreenSurfaceViewModel(Element model)
            : base(model)
        {
        }

        // Override to swallow messages that all come from the screen message service.
        protected override void OnReportedMessage(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add notifications are filtered. A batch is dropped only when every new message
            // has the "Screen Message Service" category, so a mixed batch reaches the base whole.
            // All returns true on an empty sequence, so an Add with no MessageInfo items is also
            // dropped.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems.OfType<MessageInfo>().Select(m => m.Message).All(m => m.Category == "Screen Message Service"))
                {
                    return;
                }
            }

            base.OnReportedMessage(sender, e);
        }

        public override void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
            base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);

            // When not connected to a running gateway, only the base handling runs.
            if (!Host.IsConnectedToRunningGateway())
            {
                return;
            }

            // Only components added directly to the surface are handled. The new component and all
            // its descendants with the observer service are notified, from a list taken before any
            // call.
            if (owner == Model)
            {
                foreach (var observer in newComponent.GetSelfAndDescendantsWithService<IDataEngineStateChangeObserver>().ToList())
                {
                    // It is still safe to call this async here knowing the reason we need it sync elsewhere:
                    // BatchUpgrade from pre2016 or 3.0 configs (where the Channel property was not properly versioned)
                    // We don't need to await since the mapping has already been set at this point, and this just
                    // queries for the mapped channels and binds them
                    observer.OnConnectedAsync().IgnoreAwait();
                }
            }
        }

        public override void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
            base.ComponentRemoved(owner, oldComponent, transactionItem);

            if (!Host.IsConnectedToRunningGateway())
            {
                return;
            }

            if (owner == Model)
            {
                foreach (var observer in oldComponent.GetSelfAndDescendantsWithService<IDataEngineStateChangeObserver>().ToList())
                {
                    // Disconnect is not awaited, so removal continues while observers unbind.
                    observer.OnDisconnectedAsync().IgnoreAwait();
                }
            }
        }
    }
}
