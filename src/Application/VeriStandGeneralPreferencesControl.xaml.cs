/*
 * Provides the WPF panel for general preferences. The constructor builds the XAML-defined
 * controls, then attaches a contextual help info tip to seven of them, each by its own help key.
 * Read-only properties hand those controls and a header text block to outside code, which reads
 * and sets the preference values through them.
 */
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Application
{
	/// <summary>
	/// Interaction logic for VeriStandGeneralPreferencesControl.xaml
	/// </summary>
	public partial class VeriStandGeneralPreferencesControl : UserControl
	{
		public VeriStandGeneralPreferencesControl()
		{
			// This must run first because it creates the named controls that the info-tip calls
			// and the properties use.
			InitializeComponent();
            InfoTipHelper.SetupInfoTip(UnmappedConfigurations, string.Empty, "NI.VeriStand:UnmappedCalibrations");
            InfoTipHelper.SetupInfoTip(ShowPropertiesOnDrop, string.Empty, "NI.VeriStand:ShowPropertiesOnDrop");
            InfoTipHelper.SetupInfoTip(EnableEscapeExit, string.Empty, "NI.VeriStand:EnableEscapeExit");
            InfoTipHelper.SetupInfoTip(ShowInvalidSdfWarning, string.Empty, "NI.VeriStand:ShowInvalidSdfWarning");
            InfoTipHelper.SetupInfoTip(DefaultLoggingRate, string.Empty, "NI.VeriStand:DefaultLoggingRate");
            InfoTipHelper.SetupInfoTip(LaunchLegacyOptions, string.Empty, "NI.VeriStand:LegacyOptions");
            InfoTipHelper.SetupInfoTip(ShowLegacyProject, string.Empty, "NI.VeriStand:LegacyProjectWindow");
        }

        /// <summary>
        /// Each property returns the control created by InitializeComponent, so it holds no value
        /// before the constructor has run.
        /// </summary>
        public ShellComboBox UnmappedConfigurations => _unmappedConfigurations;

        public CheckBox ShowPropertiesOnDrop => _showPropertiesOnDrop;

        public CheckBox EnableEscapeExit => _enableEscapeExit;

        public CheckBox ShowInvalidSdfWarning => _showInvalidSdfWarning;

        public DialogNumericTextBoxDouble DefaultLoggingRate => _defaultLoggingRate;

        public ShellButton LaunchLegacyOptions => _launchLegacyOptions;

        public CheckBox ShowLegacyProject => _showLegacyProject;

        /// <summary>
        /// The project header gets no info tip in the constructor.
        /// </summary>
        public TextBlock ProjectHeader => _projectHeader;
	}
}
