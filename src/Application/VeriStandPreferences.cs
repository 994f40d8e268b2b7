using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Provides a central location to access and handle VeriStand specific preferences
    /// </summary>
    public static class VeriStandPreferences
    {
        #region Fields

        /// <summary>
        /// These keys are the persisted names. Changing one orphans any value already stored under
        /// the old key.
        /// </summary>
        private const string ShowLegacyProjectWindowPreferenceName = "NationalInstruments.VeriStand.ServiceModel.GatewayBindingManagerShowLegacyProjectWindow";
        private const string DoNotShowSystemDefinitionWarningPreferenceName = "NationalInstruments.VeriStand.ServiceModel.GatewayBindingManagerDoNotShowSDFWarning"; 
        private const string DefaultLoggingRatePreferenceName = "NationalInstruments.VeriStand.ServiceModel.GatewayBindingManagerDefaultLoggingRate"; 
        #endregion

        /// <summary>
        /// Gets or sets if the project (from System Definition provided by 'Open System Definition' action) should be shown when the gateway binds.
        /// </summary>
        public static bool ShowLegacyProjectWindow
        {
            // Defaults to false, so the legacy project window stays hidden until the preference is
            // set.
            get { return PreferencesHelper.GetPreference(null, ShowLegacyProjectWindowPreferenceName, false); }
            set { PreferencesHelper.SetPreference(null, ShowLegacyProjectWindowPreferenceName, value); }
        }

        /// <summary>
        /// Gets or sets if the warning 'The currently open System Definition file does not match the System Definition file used by the running VeriStand Gateway.' should be displayed.
        /// </summary>
        public static bool ShowSystemDefinitionDoesNotMatchGatewayWarning
        {
            // Stored inverted as a "do not show" flag. Because that flag defaults to false when
            // absent, the warning is shown by default. The setter negates the value to keep the
            // same storage.
            get { return !PreferencesHelper.GetPreference(null, DoNotShowSystemDefinitionWarningPreferenceName, false); }
            set { PreferencesHelper.SetPreference(null, DoNotShowSystemDefinitionWarningPreferenceName, !value); }
        }
        
        /// <summary>
        /// Gets or sets the the default rate the gateway transmits data.
        /// </summary>
        public static double DefaultLoggingRate
        {
            // Falls back to 50 when nothing is stored. There is no range check, so zero or
            // negative values set here are stored as given.
            get { return PreferencesHelper.GetPreference(null, DefaultLoggingRatePreferenceName, DefaultForDefaultLoggingRate); }
            set { PreferencesHelper.SetPreference(null, DefaultLoggingRatePreferenceName, value); }
        }

        /// <summary>
        /// The default for DefaultLoggingRate
        /// </summary>
        public static readonly double DefaultForDefaultLoggingRate = 50;
    }
}
