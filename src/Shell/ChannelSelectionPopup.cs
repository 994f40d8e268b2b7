using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Base of the popups that let the user pick channels from the active system definition
    /// (<c>BasicChannelSelectionPopup</c>, <c>ChannelFaultSelectionPopup</c>, <c>LoggingChannelSelectionPopup</c>).
    /// A subclass supplies the browser, the grid that holds it and the "no system definition" text from its XAML,
    /// and reports the chosen channels through <see cref="AddChannels"/>.
    /// </summary>
    public class ChannelSelectionPopup : Popup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSelectionPopup"/> class.
        /// </summary>
        public ChannelSelectionPopup()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
        }

        /// <summary>
        /// Gets or sets the command run by the OK button.
        /// </summary>
        public ICommand OkClickedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command run by the Cancel button.
        /// </summary>
        public ICommand CancelClickedCommand { get; set; }

        /// <summary>
        /// Gets or sets the system definition browser the user picks channels in.
        /// </summary>
        public StorageChannelAndAliasBrowser UiSdfBrowser { get; set; }

        /// <summary>
        /// Gets or sets the grid that holds the browser; shown when a system definition is active.
        /// </summary>
        public Grid SdfGrid { get; set; }

        /// <summary>
        /// Gets or sets the element shown instead of the browser when no system definition is active.
        /// </summary>
        public FrameworkElement UiNoSdfText { get; set; }

        /// <summary>
        /// Gets the callback that receives the channels the user chose.
        /// </summary>
        protected AddChannelCallback AddChannels { get; private set; } = channels => { };

        /// <summary>
        /// Sets the callback that receives the channels the user chose.
        /// </summary>
        /// <param name="callback">The callback; null ignores the chosen channels.</param>
        public void SetAddChannelsCallback(AddChannelCallback callback)
        {
            AddChannels = callback ?? (channels => { });
        }

        /// <summary>
        /// Shows the browser on the active system definition of the host and opens the popup, with the given channels
        /// already checked.
        /// </summary>
        /// <param name="channels">The channels already chosen.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="showParametersView">Whether the browser shows model parameters.</param>
        public void ShowSdfBrowser(IEnumerable<IChannelModel> channels, ICompositionHost host, bool showParametersView)
        {
            ShowSdfBrowser(host, showParametersView);
            BaseNodeType start = UiSdfBrowser?.StartNode;
            if (start == null || channels == null)
            {
                return;
            }

            var paths = new HashSet<string>(channels.Where(channel => channel != null).Select(channel => channel.ChannelPath));
            UiSdfBrowser.SetCheckBoxSelections(start.GetNodeChildren(true).Where(node => paths.Contains(node.NodePath)).ToArray());
        }

        /// <summary>
        /// Shows the browser on the active system definition of the host (or the "no system definition" text when there
        /// is none) and opens the popup.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="showParametersView">Whether the browser shows model parameters.</param>
        public virtual void ShowSdfBrowser(ICompositionHost host, bool showParametersView)
        {
            if (FindName("PART_SystemDefinitionNotFoundControl") is SystemDefinitionNotFoundControl notFoundControl)
            {
                notFoundControl.Host = host;
            }

            SystemDefinition systemDefinition = host?.GetSharedExportedValue<VeriStandHelper>()?.ActiveSystemDefinition;
            bool hasSystemDefinition = systemDefinition?.Root != null;
            if (UiSdfBrowser != null)
            {
                UiSdfBrowser.ParametersView = showParametersView;
                UiSdfBrowser.SetCheckBoxSelections(new BaseNodeType[0]);
                UiSdfBrowser.StartNode = hasSystemDefinition ? systemDefinition.Root.BaseNodeType : null;
            }

            if (SdfGrid != null)
            {
                SdfGrid.Visibility = hasSystemDefinition ? Visibility.Visible : Visibility.Collapsed;
            }

            if (UiNoSdfText != null)
            {
                UiNoSdfText.Visibility = hasSystemDefinition ? Visibility.Collapsed : Visibility.Visible;
            }

            IsOpen = true;
        }
    }
}
