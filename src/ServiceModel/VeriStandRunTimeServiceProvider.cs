/*
 * Manages the connection lifecycle between the HMI host and the VeriStand gateway. On connect it
 * creates the per-connection runtime services and adds them to ServicesToModify, connects the
 * gateway binding manager, notifies observers, fetches the gateway interfaces on a worker activity
 * and subscribes to workspace events. On disconnect it notifies observers, flushes pending data
 * changes, unsubscribes and releases interfaces, and removes those services again. Both operations
 * first hop to the UI thread and publish their in-flight task in a field so overlapping callers
 * wait on it. Each plugin callback is wrapped so a failing service is logged rather than aborting
 * the sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using Error = NationalInstruments.VeriStand.ClientAPI.Error;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// A VeriStand extension of <see cref="BaseVeriStandRunTimeServiceProvider"/>.
    /// </summary>
    [Export(typeof(IRunTimeServiceProvider))]
    [PartMetadata("ExportIdentifier", Identifier)]
    public class VeriStandRunTimeServiceProvider : BaseVeriStandRunTimeServiceProvider
    {
        /// <summary>
        /// Unique identifier for this provider.
        /// </summary>
        public const string Identifier = "d59a07bd-c63b-472c-a0e4-649404d09603";

        /// <summary>
        /// Services created by each connect, kept apart so that only they are removed from
        /// ServicesToModify on failure or disconnect, leaving the two added in OnImportsSatisfied
        /// in place.
        /// </summary>
        private readonly List<IRunTimeService> _runTimeServices = new List<IRunTimeService>();
        /// <summary>
        /// Task of the connect in progress, or Task.CompletedTask when none is running; the finally
        /// block in ConnectAsync resets it on success or failure.
        /// </summary>
        private Task _connectingTask = Task.CompletedTask;
        /// <summary>
        /// Task of the disconnect in progress, or Task.CompletedTask when none; awaited at the
        /// start of DisconnectAsync.
        /// </summary>
        private Task _disconnectingTask = Task.CompletedTask;

        /// <inheritdoc />
        public override Guid UniqueId => 
            new Guid(Identifier);

        /// <inheritdoc />
        public override string Name => "VeriStand Run Time Service";

        /// <inheritdoc />
        public override void OnImportsSatisfied()
        {
            base.OnImportsSatisfied();
            // Services added here stay for the provider's lifetime and are disposed only in
            // Dispose.
            ServicesToModify.Add(new VeriStandLegacyProjectService(Host));
            ServicesToModify.Add(new VeriStandInteropService(Host));
        }

        private IList<IDataEngineStateChangeObserver> StatusUpdateSubscribers
        {
            get
            {
                var list = new List<IDataEngineStateChangeObserver>(RegisteredDataEngineStateChangeObservers);
                list.AddRange(ServiceStatusSubscribers);
                return list;
            }
        }

        private IList<IDataEngineStateChangeObserver> ServiceStatusSubscribers => 
            ServicesToModify.OfType<IDataEngineStateChangeObserver>().ToList();

        /// <inheritdoc />
        public override async Task ConnectAsync()
        {
            await Host.ContinueOnUI(); //synchronize the connect request to the UI thread so that all of our UI business is done on that thread

            // When already Connecting, this waits on the running connect instead of starting
            // another. When Connected, the field has been reset to a completed task, so this
            // returns at once.
            if (Status != RunTimeProviderStatus.Disconnected)
            {
                await _connectingTask;
                return;
            }

            var connectionTaskSource = new NITaskCompletionSource<bool>();

            try
            {
                _connectingTask = connectionTaskSource.Task;
                Status = RunTimeProviderStatus.Connecting;
                await base.ConnectAsync();

                _runTimeServices.Clear();
                _runTimeServices.Add(new VeriStandTagService(Host));
                _runTimeServices.Add(new VeriStandModelService(Host));
                _runTimeServices.Add(new VeriStandFaultService(Host));
                _runTimeServices.Add(new VeriStandWorkspaceService(Host));
                _runTimeServices.Add(new VeriStandCalibrationService(Host));
                _runTimeServices.Add(new VeriStandSequenceService(Host, Gateway));
                _runTimeServices.Add(new VeriStandLoggingService(Host));
                _runTimeServices.Add(new VeriStandAlarmService(Host, Gateway));
                _runTimeServices.Add(new VeriStandStreamService(Host));
                // Once added, these services appear in StatusUpdateSubscribers and in the
                // IGatewayService lookup below.
                ServicesToModify.AddRange(_runTimeServices);

                await GatewayBindingManager.ConnectToGatewayAsync();

                foreach (var service in StatusUpdateSubscribers)
                {
                    await CallPluginAsync(() => service.OnConnectingAsync(), CreateErrorMessage("OnConnectingAsync", service));
                }

                // Gateway interfaces must be in place before services are told the gateway
                // connection has completed.
                await ConnectToGatewayAsync();

                foreach (var gatewayService in ServicesToModify.OfType<IGatewayService>().ToList())
                {
                    await CallPluginAsync(() => gatewayService.GatewayConnectionCompletedAsync(),
                        CreateErrorMessage("GatewayConnectionCompletedAsync", gatewayService));
                }

                // Status becomes Connected before OnConnectedAsync, so a service can request a
                // disconnect from inside its callback. The check below then stops notifying the
                // remaining services.
                Status = RunTimeProviderStatus.Connected;
                foreach (var service in StatusUpdateSubscribers)
                {
                    await CallPluginAsync(() => service.OnConnectedAsync(), CreateErrorMessage("OnConnectedAsync", service));

                    if (Status != RunTimeProviderStatus.Connected) //catchall if the service requested a disconnect
                    {
                        break;
                    }
                }
                connectionTaskSource.SetResult(true);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // Rolls back this attempt by resetting status and removing its services. The same
                // exception is set on the source so that waiting callers see it, then rethrown.
                Status = RunTimeProviderStatus.Disconnected;
                _runTimeServices.ForEach(s => ServicesToModify.Remove(s));
                HideDisconnectDialog = false;
                connectionTaskSource.SetException(ex);
                throw;
            }
            finally
            {
                // Runs whether the connect succeeded or failed, so command enablement and
                // GatewayState bindings are refreshed in both cases.
                CommandExtensions.InvalidateRequerySuggested();
                OnPropertyChanged(nameof(GatewayState));
                _connectingTask = Task.CompletedTask;
            }
        }

        /// <summary>
        /// Handler for onSystemStateChange event.
        /// </summary>
        /// <param name="state">A byte representing the new system state as an enumeration.</param>
        private void HandleSystemStateChange(byte state)
        {
            // Converts the raw byte to SystemState; a byte with no defined member still converts
            // but fails the Idle comparison.
            var currentState = (SystemState)Enum.ToObject(typeof(SystemState), state);
            if (currentState == SystemState.Idle && Status == RunTimeProviderStatus.Connected)
            {
                // Unsubscribes before acting, so that repeated Idle notifications cannot start
                // more than one disconnect.
                WorkspaceInterface.OnSystemStateChange -= HandleSystemStateChange;
                if (!HideDisconnectDialog)
                {
                    // The notice is queued through Host.BeginInvoke, so the handler does not block
                    // waiting for the user.
                    Host.BeginInvoke(Hmi.Core.Screen.PriorityGroups.SingleScreenUpdatePriority, (Action)(() => NIMessageBox.Show(
                        "The deployed system has gone idle. VeriStand is disconnecting from the gateway.",
                        "Disconnecting from gateway")));
                }
                // The disconnect is started but not awaited; the handler returns before it
                // finishes.
                Host.DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync().IgnoreAwait();
            }
        }

        public override async Task DisconnectAsync()
        {
            await Host.ContinueOnUI(); //synchronize the disconnect request to the UI thread so that all of our UI business is done on that thread

            // Waits for any running disconnect, then returns if that one already left the provider
            // Disconnected. A connect in progress is not awaited here.
            await _disconnectingTask;
            if (Status == RunTimeProviderStatus.Disconnected)
            {
                return;
            }

            var disconnectionTaskSource = new NITaskCompletionSource<bool>();

            try //CAR 584426: add a try/catch/finally block to make sure the disconnect happens
            {
                _disconnectingTask = disconnectionTaskSource.Task;
                await base.DisconnectAsync();

                // OnDisconnecting goes to every observer first. Pending data changes are then
                // flushed, and only afterwards is OnDisconnected sent, so queued updates are
                // processed while services are still attached.
                foreach (var service in StatusUpdateSubscribers)
                {
                    await CallPluginAsync(() => service.OnDisconnectingAsync(), CreateErrorMessage("OnDisconnectingAsync", service));
                }

                await Host.GetSharedExportedValue<CondensingActionCollator>().ProcessPeriodicPendingDataChangesAsync(); //Flush process update batches
                foreach (var service in StatusUpdateSubscribers)
                {
                    await CallPluginAsync(() => service.OnDisconnectedAsync(), CreateErrorMessage("OnDisconnectedAsync", service));
                }

                // Status is set to Disconnected before the gateway interfaces are released and the
                // connection's services are removed.
                Status = RunTimeProviderStatus.Disconnected;
                await DisconnectFromGatewayAsync();
                _runTimeServices.ForEach(s => ServicesToModify.Remove(s));
                _runTimeServices.Clear();
                HideDisconnectDialog = false;
                disconnectionTaskSource.SetResult(true);
            }
            catch (Exception ex)
            {
                // Unlike the connect path, this catch has no filter, so every exception is passed
                // to waiters and rethrown. The finally block still runs.
                disconnectionTaskSource.SetException(ex);
                throw;
            }
            finally
            {
                // The system state is refreshed even when the disconnect threw.
                await GatewayBindingManager.UpdateSystemStateAsync();
                OnPropertyChanged(nameof(GatewayState));
                CommandExtensions.InvalidateRequerySuggested();
                _disconnectingTask = Task.CompletedTask;
            }
        }

        internal static string CreateErrorMessage(string function, object service)
        {
            // For example, CreateErrorMessage("OnConnectedAsync", service) gives "Error in
            // OnConnectedAsync for " followed by the service's full runtime type name.
            return $"Error in {function} for {service.GetType()}";
        }

        private async Task CallPluginAsync(Func<Task> task, string errorMessage)
        {
            // Exceptions that ExceptionHelper.ShouldExceptionBeCaught accepts are logged with the
            // given message only and swallowed, so the remaining services are still notified.
            // Others propagate and fail the whole connect or disconnect.
            try
            {
                await task();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(errorMessage);
            }
        }

        private async Task ConnectToGatewayAsync()
        {
            // The interfaces are fetched inside a BasicActivity run by the shared
            // ScheduledActivityManager at worker priority. The event subscriptions below run after
            // that activity completes.
            var activity = new BasicActivity(ActivityResourceAffinities.None, AsyncTaskPriorityToken.WorkerNormal, "GetGatewayInterfaces", () => !Host.IsDisposed, () =>
            {
                WorkspaceInterface = InterfaceUtilities.TheInstance.GetIWorkspace2(Gateway);
                WaveformStreaming = InterfaceUtilities.TheInstance.GetIWaveformStreaming(Gateway);
                ModelInterface = InterfaceUtilities.TheInstance.GetIModelManager2(Gateway);
                ChannelStreamMonitor = InterfaceUtilities.TheInstance.GetIChannelStreamMonitor(Gateway, Host);
                DataLogging = InterfaceUtilities.TheInstance.GetIDataLogging(Gateway);
                Calibration2 = InterfaceUtilities.TheInstance.GetICalibration2(Gateway);
                AlarmManager2 = InterfaceUtilities.TheInstance.GetIAlarmManager2(Gateway);
                ChannelFaultInterface = InterfaceUtilities.TheInstance.GetIChannelFault(Gateway);
                ChannelMonitor = InterfaceUtilities.TheInstance.GetChannelMonitor(Gateway);
            });
            await Host.GetSharedExportedValue<ScheduledActivityManager>().RunActivityAsync(activity);
            // Subscribing here pairs with the unsubscription in DisconnectFromGatewayAsync and in
            // HandleSystemStateChange.
            WorkspaceInterface.OnGatewayErrorNotification += PublishGatewayErrorNotification;
            WorkspaceInterface.OnSystemStateChange += HandleSystemStateChange;
        }

        private async Task DisconnectFromGatewayAsync()
        {
            var activity = new BasicActivity(ActivityResourceAffinities.None, AsyncTaskPriorityToken.WorkerNormal, "GetGatewayInterfaces", () => !Host.IsDisposed, () =>
            {
                // WorkspaceInterface may be null if the interfaces were never fetched, so events
                // are unsubscribed only when it exists.
                if (WorkspaceInterface != null)
                {
                    WorkspaceInterface.OnSystemStateChange -= HandleSystemStateChange;
                    WorkspaceInterface.OnGatewayErrorNotification -= PublishGatewayErrorNotification;
                }
                WaveformStreaming = null;
                ModelInterface = null;
                // ChannelStreamMonitor is disposed before being dropped; the other interfaces are
                // only set to null.
                ChannelStreamMonitor?.Dispose();
                ChannelStreamMonitor = null;
                DataLogging = null;
                Calibration2 = null;
                AlarmManager2 = null;
                ChannelFaultInterface = null;
            });
            await Host.GetSharedExportedValue<ScheduledActivityManager>().RunActivityAsync(activity);
        }

        /// <summary>
        /// Send a command to restart the VeriStand Engine on a target. Be aware that this is not an instantaneous event, this function will return fairly promptly but the engine restart may take some time to fully complete.
        /// </summary>
        /// <param name="ipAddress">IP address of the target.</param>
        /// <param name="operatingSystem">Operating system of the target. Supported options are NiLinuxRt and VxWorks.</param>
        /// <returns>Result of the restart attempt.</returns>
        public async Task<string> RestartVeriStandEngineOnTargetAsync(string ipAddress, string operatingSystem)
        {
            // Uses the current workspace interface if there is one, otherwise asks the gateway for
            // one. A null at either step yields the fallback message. The method contains no
            // await, so it completes synchronously.
            var result = (WorkspaceInterface ?? InterfaceUtilities.TheInstance.GetIWorkspace2(Gateway))?.RestartEngine(ipAddress, operatingSystem);
            return result?.Message ?? "Could not connect to gateway.";
        }

        protected override void Dispose(bool disposing)
        {
            // When disposing, every entry in ServicesToModify that implements IDisposable is
            // disposed, including the services added in OnImportsSatisfied, and the list is then
            // emptied.
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var service in ServicesToModify.OfType<IDisposable>())
                {
                    service.Dispose();
                }
                ServicesToModify.Clear();
            }
        }
    }
}
