/*
 * Options page that maps a VeriStandGeneralPreferencesControl to two stores, the environment
 * settings and VeriStandPreferences. The constructor assigns Host, which loads the controls
 * through the base class, then wires the legacy options button. Committing writes the controls
 * back, lets the base class save and notify, and restarts the legacy project only when the
 * show-window choice changed.
 */
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// VeriStand General Settings/Preferences page
    /// </summary>
    /// <remarks>
    /// This class is used by the Shell to create the VeriStand Options config page
    /// </remarks>
    public class VeriStandGeneralPreferencesPage : VeriStandEnvironmentSettingsPreferencesPage
    {
        private readonly VeriStandGeneralPreferencesControl _visual = new VeriStandGeneralPreferencesControl();

        public VeriStandGeneralPreferencesPage(Composition.ICompositionHost host)
        {
            // Assigning Host runs InitializeFromSettings immediately. _visual already exists
            // because field initializers run before any constructor body.
            Host = host;

            _visual.LaunchLegacyOptions.Click += (o, e) =>
            {
                // The launch is started without awaiting, so the click handler returns at once.
                VeriStandInterop.GetLegacyProjectService(Host).LaunchLabVIEWOptionsAsync(DocumentEditSite.GuessEditSite(Host)).IgnoreAwait(nameof(VeriStandGeneralPreferencesPage));
            };
        }

        protected override void InitializeFromSettings()
        {
            // The selected index is the enum's integer value, so the list items must stay in enum
            // order; CommitChanges casts the index back.
            _visual.UnmappedConfigurations.SelectedIndex = (int)EnvironmentSettings.UnmappedCalibrationHandling;
            _visual.ShowPropertiesOnDrop.IsChecked = EnvironmentSettings.ShowControlPropertiesOnDrop;
            _visual.EnableEscapeExit.IsChecked = EnvironmentSettings.ExitWithEscapeKey;
            _visual.ShowInvalidSdfWarning.IsChecked = VeriStandPreferences.ShowSystemDefinitionDoesNotMatchGatewayWarning;
            _visual.DefaultLoggingRate.Value = VeriStandPreferences.DefaultLoggingRate;
            bool canConnectToLegacyProjectService = VeriStandInterop.CanConnectToLegacyProjectService(Host);
            _visual.LaunchLegacyOptions.IsEnabled = canConnectToLegacyProjectService;
            _visual.ShowLegacyProject.IsChecked = VeriStandPreferences.ShowLegacyProjectWindow;
            // The checkbox can be changed only when the legacy service can be reached and the
            // gateway is not running.
            _visual.ShowLegacyProject.IsEnabled = canConnectToLegacyProjectService && !Host.IsGatewayRunning();
        }

        public override UserPreferencesChangeResults CommitChanges()
        {
            VeriStandPreferences.ShowSystemDefinitionDoesNotMatchGatewayWarning = _visual.ShowInvalidSdfWarning.IsChecked.Value;
            VeriStandPreferences.DefaultLoggingRate = _visual.DefaultLoggingRate.Value;
            EnvironmentSettings.UnmappedCalibrationHandling = (UnmappedCalibrationHandling)_visual.UnmappedConfigurations.SelectedIndex;
            EnvironmentSettings.ShowControlPropertiesOnDrop = _visual.ShowPropertiesOnDrop.IsChecked.Value;
            EnvironmentSettings.ExitWithEscapeKey = _visual.EnableEscapeExit.IsChecked.Value;
            // Environment settings are assigned above, before the base class saves them.
            var result = base.CommitChanges();

            // Compares the stored bool with the nullable checkbox state. A change restarts the
            // legacy project, and the restart is not awaited.
            if (VeriStandPreferences.ShowLegacyProjectWindow != _visual.ShowLegacyProject.IsChecked)
            {
                VeriStandPreferences.ShowLegacyProjectWindow = _visual.ShowLegacyProject.IsChecked.Value;
                RestartLegacyProjectAsync().IgnoreAwait(nameof(CommitChanges));
            }

            return result;
        }

        /// <inheritdoc/>
        public override PlatformVisual Visual => _visual;
    }
}
