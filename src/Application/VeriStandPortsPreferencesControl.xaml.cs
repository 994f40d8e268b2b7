using System.Windows.Controls;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Interaction logic for VeriStandPortsPreferencesControl.xaml
    /// </summary>
    public partial class VeriStandPortsPreferencesControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public VeriStandPortsPreferencesControl()
        {
            // Must run before anything else here, because the named editors used below are created
            // by it.
            InitializeComponent();

            // Add Infotip tags
            _gatewayServicesPort.SetupInfoTip(string.Empty, "NI.VeriStand:GatewayServicesPort");
            // Each editor gets an empty first argument and a help key of the form
            // NI.VeriStand:<name>. The key is what the contextual help lookup uses, so renaming a
            // control does not change its tip.
            _projectPort.SetupInfoTip(string.Empty, "NI.VeriStand:ProjectPort");
            _gatewayTransferServicesPort.SetupInfoTip(string.Empty, "NI.VeriStand:GatewayTransferServicesPort");
            _multicastAddress.SetupInfoTip(string.Empty, "NI.VeriStand:MulticastAddress");
            _multicastPort.SetupInfoTip(string.Empty, "NI.VeriStand:MulticastPort");
            _multicastLocalPort.SetupInfoTip(string.Empty, "NI.VeriStand:MulticastLocalPort");
            _multicastTTL.SetupInfoTip(string.Empty, "NI.VeriStand:MulticastTTL");
            _directLocalPort.SetupInfoTip(string.Empty, "NI.VeriStand:DirectLocalPort");
            _useDynamicPortNumbers.SetupInfoTip(string.Empty, "NI.VeriStand:UseDynamicPortNumbers");
            // The key ends in StaticPorts, not StaticPortNumbers like the control, and must stay
            // as the help content names it.
            _useServiceLocatorForStaticPortNumbers.SetupInfoTip(string.Empty, "NI.VeriStand:UseServiceLocatorForStaticPorts");
        }

        /// <summary>
        /// The direct local port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 DirectLocalPort
        {
            // The properties expose the editors themselves, so the preferences page reads and
            // writes their values directly instead of going through bindings.
            get { return _directLocalPort; }
        }

        /// <summary>
        /// The gateway services port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 GatewayServicesPort
        {
            get { return _gatewayServicesPort; }
        }

        /// <summary>
        /// The gateway transfer services port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 GatewayTransferServicesPort
        {
            get { return _gatewayTransferServicesPort; }
        }

        /// <summary>
        /// The multicast address editor.
        /// </summary>
        public ShellTextBox MulticastAddress
        {
            // The address is free text. No format check happens here, and the page saves the text
            // exactly as entered.
            get { return _multicastAddress; }
        }

        /// <summary>
        /// The multicast local port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 MulticastLocalPort
        {
            get { return _multicastLocalPort; }
        }

        /// <summary>
        /// The multicast port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 MulticastPort
        {
            get { return _multicastPort; }
        }

        /// <summary>
        /// The multicast TTL editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 MulticastTTL
        {
            get { return _multicastTTL; }
        }

        /// <summary>
        /// The project port editor.
        /// </summary>
        public DialogNumericTextBoxUInt16 ProjectPort
        {
            get { return _projectPort; }
        }

        /// <summary>
        /// The check box to use dynamic port numbers.
        /// </summary>
        public CheckBox UseDynamicPortNumbers
        {
            // IsChecked is a nullable bool. The page treats anything but true, including an
            // indeterminate state, as false.
            get { return _useDynamicPortNumbers; }
        }

        /// <summary>
        /// The check box to use the service locator for static port numbers.
        /// </summary>
        public CheckBox UseServiceLocatorForStaticPortNumbers
        {
            get { return _useServiceLocatorForStaticPortNumbers; }
        }
    }
}
