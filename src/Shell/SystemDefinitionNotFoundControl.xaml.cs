using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// The control for the empty system definition state.
    /// </summary>
    public partial class SystemDefinitionNotFoundControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDefinitionNotFoundControl"/> class.
        /// </summary>
        public SystemDefinitionNotFoundControl()
        {
            InitializeComponent();
            _sdNotSpecified.Text = LocalizedStrings.SystemDefinitionNotSpecified;
            SetSystemDefinitionButton.Command = new RelayCommandEx(OnSetSystemDefinition, CanSetSystemDefinition);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDefinitionNotFoundControl"/> class.
        /// </summary>
        /// <param name="host">The composition host for this control.</param>
        public SystemDefinitionNotFoundControl(ICompositionHost host) : this()
        {
            Host = host;
        }

        /// <summary>
        /// The composition host.
        /// </summary>
        public ICompositionHost Host { get; set; }

        private bool CanSetSystemDefinition(ICommandParameter parameter)
        {
            return true;
        }

        private void OnSetSystemDefinition(ICommandParameter parameter)
        {
            ProjectCommands.ShowFileDialogAndUpdateSystemDefinitionOnProjectAsync((Host ?? this.GetHost()).GetActiveProject(), LocalizedStrings.SelectSystemDefinition_Title).IgnoreAwait();
        }
    }
}
