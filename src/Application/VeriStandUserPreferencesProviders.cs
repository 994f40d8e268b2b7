using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Adds the "General" preferences under the root VeriStand Preferences Tree
    /// This is a child of the VeriStand Preferences tree.
    /// </summary>
    [ExportUserPreferences(Weight = -0.1)]
    public class VeriStandGeneralPreferencePageProvider : UserPreferencesProvider
    {
        /// <summary>
        /// The name of the preferences tree element for this page
        /// </summary>
        public override string PreferencesPageName => "General";

        /// <summary>
        /// Creates the VeriStand General Preferences Page
        /// </summary>
        /// <returns></returns>
        public override UserPreferencesPage CreatePage()
        {
            // The two providers differ only in Weight, -0.1 here and -0.05 for Ports, which sets
            // their relative place in the preferences tree.
            return new VeriStandGeneralPreferencesPage(Host);
        }
    }

    /// <summary>
    /// Adds the "Ports" preferences under the root VeriStand Preferences Tree
    /// This is a child of the VeriStand Preferences tree.
    /// </summary>
    [ExportUserPreferences(Weight = -0.05)]
    public class VeriStandPortsPreferencePageProvider : UserPreferencesProvider
    {
        /// <summary>
        /// The name of the preferences tree element for this page
        /// </summary>
        public override string PreferencesPageName => "Ports";

        /// <summary>
        /// Creates the VeriStand Ports Preferences Page
        /// </summary>
        /// <returns></returns>
        public override UserPreferencesPage CreatePage()
        {
            // Each call builds a new page, and with it new controls. The page reads its
            // configuration when it is first initialized.
            return new VeriStandPortsPreferencesPage(Host);
        }
    }
}
