using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Used to handle envoy events from the VeriStand model for runtime instances.
    /// </summary>
    public class VeriStandEnvoyService : BaseEnvoyService
    {
        /// <inheritdoc />
        protected override async Task OnProjectCloseAsync(Envoy associatedEnvoy)
        {
            // Disconnects first, so the helper and the base class handle the close with no live
            // connection.
            if (Host.ActiveRunTimeServiceProvider().Status == RunTimeProviderStatus.Connected)
            {
                await Host.DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync();
            }

            // Notify the shared helper that the project was closed.
            await Host.GetSharedExportedValue<VeriStandHelper>().OnProjectClosedAsync();

            await base.OnProjectCloseAsync(associatedEnvoy);
        }

        protected override async Task OnProjectSaveAsync(Envoy associatedEnvoy)
        {
            // save the legacy project if the legacy project service is available
            if (VeriStandInterop.CanConnectToLegacyProjectService(Host))
            {
                await VeriStandInterop.GetLegacyProjectService(Host).SaveLegacyProjectAsync();
            }
            // The base save waits for the legacy save, and runs whether or not that save happened.
            await base.OnProjectSaveAsync(associatedEnvoy);
        }
    }
}
