/*
 * Edits the port and multicast preferences through a control backed by two stores: a
 * ServiceConfiguration for gateway ports and the dynamic-port and service-locator flags, and
 * EnvironmentSettings for the multicast and direct local values. InitializeFromSettings fills the
 * control from both stores, and CommitChanges writes the control back into them. CommitChanges and
 * NotifyResetDefaults use the configuration object, so InitializeFromSettings must run first. A
 * gateway change is written to disk and reported as needing a restart, while other changes only
 * ask the legacy project service to reload preferences.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Contracts;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// The VeriStand Ports Preferences Page.
    /// </summary>
    public class VeriStandPortsPreferencesPage : VeriStandEnvironmentSettingsPreferencesPage
    {
        /// <summary>
        /// Created and read from disk on the first InitializeFromSettings only; later calls reuse
        /// this in-memory copy.
        /// </summary>
        private ServiceConfiguration _configuration;
        private VeriStandPortsPreferencesControl _visual = new VeriStandPortsPreferencesControl();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host"></param>
        public VeriStandPortsPreferencesPage(ICompositionHost host)
        {
            Host = host;
        }

        /// <summary>
        /// Initialize the page from settings stored under the user page.
        /// </summary>
        protected override void InitializeFromSettings()
        {
            if (_configuration == null)
            {
                _configuration = new ServiceConfiguration();
                _configuration.ReadConfiguration();
            }

            _visual.UseDynamicPortNumbers.IsChecked = _configuration.UseDynamicPortNumbers;

            _visual.UseServiceLocatorForStaticPortNumbers.IsChecked = _configuration.UseServiceLocatorForStaticPortNumbers;

            // The port editors hold UInt16 values, so the configuration's port numbers are
            // narrowed with a cast.
            _visual.GatewayServicesPort.Value = (ushort)_configuration.ServerPortNumber;

            _visual.ProjectPort.Value = (ushort)_configuration.ProjectPortNumber;

            _visual.GatewayTransferServicesPort.Value = (ushort)_configuration.ServerStreamingPortNumber;

            _visual.MulticastAddress.Text = EnvironmentSettings.MulticastAddress;

            _visual.MulticastPort.Value = EnvironmentSettings.MulticastPort;

            _visual.MulticastLocalPort.Value = EnvironmentSettings.MulticastLocalPort;

            _visual.MulticastTTL.Value = EnvironmentSettings.MulticastTTL;

            _visual.DirectLocalPort.Value = EnvironmentSettings.DirectLocalPort;
        }

        /// <summary>
        /// Commits pending changes and returns results.
        /// </summary>
        /// <returns>A UserPreferencesChangeResults which describes the outcome of committing changes.</returns>
        public override UserPreferencesChangeResults CommitChanges()
        {
            EnvironmentSettings.MulticastAddress = _visual.MulticastAddress.Text;
            EnvironmentSettings.MulticastPort = _visual.MulticastPort.Value;
            EnvironmentSettings.MulticastLocalPort = _visual.MulticastLocalPort.Value;
            EnvironmentSettings.MulticastTTL = _visual.MulticastTTL.Value;
            EnvironmentSettings.DirectLocalPort = _visual.DirectLocalPort.Value;
            // The result only decides, further down, whether the legacy project service is asked
            // to reload preferences.
            bool changesCommitted = EnvironmentSettings.Save();

            // Must run before the assignments below, because it compares the old configuration
            // values with the control; after them every comparison would be equal and a gateway
            // change would go unnoticed.
            bool gatewayPortPreferenceChanged = AreGatewayPortsDirty();

            _configuration.ServerPortNumber = _visual.GatewayServicesPort.Value;
            _configuration.ProjectPortNumber = _visual.ProjectPort.Value;
            _configuration.ServerStreamingPortNumber = _visual.GatewayTransferServicesPort.Value;
            // IsChecked is a nullable bool, so "== true" turns both false and null into false.
            _configuration.UseDynamicPortNumbers = _visual.UseDynamicPortNumbers.IsChecked == true;
            _configuration.UseServiceLocatorForStaticPortNumbers = _visual.UseServiceLocatorForStaticPortNumbers.IsChecked == true;

            // Only this branch writes the configuration to disk; in the other branch the values
            // just assigned equal the old ones, so nothing new needs writing.
            if (gatewayPortPreferenceChanged)
            {
                _configuration.WriteConfiguration();
                return UserPreferencesChangeResults.RestartNeeded;
            }
            else
            {
                // Reload is requested only when Save reported success and a legacy project service
                // can be reached; the task is started without being awaited, so its outcome does
                // not affect the returned result.
                if (changesCommitted && VeriStandInterop.CanConnectToLegacyProjectService(Host))
                {
                    AsyncHelpers.IgnoreAwait(VeriStandInterop.GetLegacyProjectService(Host).ForceLabVIEWtoReloadPreferencesAsync());
                }
                return UserPreferencesChangeResults.RestartNotNeeded;
            }            
        }

        /// <summary>
        /// Uses the same nullable-to-false rule for the check boxes as CommitChanges, so an unset
        /// box matches a false flag.
        /// </summary>
        private bool AreGatewayPortsDirty()
        {
            return _configuration.ServerPortNumber != _visual.GatewayServicesPort.Value
                || _configuration.ProjectPortNumber != _visual.ProjectPort.Value
                || _configuration.ServerStreamingPortNumber != _visual.GatewayTransferServicesPort.Value
                || (_configuration.UseDynamicPortNumbers != (_visual.UseDynamicPortNumbers.IsChecked == true))
                || (_configuration.UseServiceLocatorForStaticPortNumbers != (_visual.UseServiceLocatorForStaticPortNumbers.IsChecked == true));
        }

        /// <summary>
        /// Called when the user requests a reset of the setting to a default state. 
        /// </summary>
        public override void NotifyResetDefaults()
        {
            // The stored gateway configuration is reset before the base class performs its own
            // reset.
            _configuration.WriteDefaultConfiguration();

            AreGatewayPortsDirty();

            base.NotifyResetDefaults();
        }

        /// <summary>
        /// Returns the visual for the container to place within the options dialog user interface.
        /// </summary>
        public override PlatformVisual Visual
        {
            get { return _visual; }
        }
    }
}
