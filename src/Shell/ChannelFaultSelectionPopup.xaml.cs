/*
 * Popup that lets the user tick channels and aliases in a system definition browser and adds each
 * one as a ChannelDataModel for a fault pane. ShowSdfBrowser must run first: it stores the
 * composition host that OK later uses to build each model, applies the channels-and-aliases filter
 * and opens the popup. OK and Cancel are relay commands that both close the popup, but only OK
 * adds anything.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Implementation;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Allows user to select a channel for a Channel Fault Manager fault pane
    /// </summary>
    public partial class ChannelFaultSelectionPopup : ChannelSelectionPopup
    {
        public ICompositionHost Host { get; set; }

        public ChannelFaultSelectionPopup()
        {
            OkClickedCommand = new RelayCommand(OkClickedAction);
            CancelClickedCommand = new RelayCommand(CancelClickedAction);
            InitializeComponent();
            // The named PART_ elements exist only after InitializeComponent, so the base-class
            // references are assigned here.
            UiSdfBrowser = PART_UI_SDFBrowser;
            SdfGrid = PART_SDFGrid;
            UiNoSdfText = PART_UI_NoSDFText;
            UiSdfBrowser.ShowCheckBox = true;
        }

        private void OkClickedAction(object obj)
        {
            // Ticked nodes that are neither ChannelType nor AliasType are dropped, and the cast to
            // object produces a List<object>.
            var selectedChannels = UiSdfBrowser.GetCheckBoxSelections(true)
                    .Where(selection => selection is ChannelType || selection is AliasType)
                    .Select(selection => CreateChannelDataModel(selection))
                    .Cast<object>()
                    .ToList();
            AddChannels(selectedChannels);
            IsOpen = false;
        }

        private ChannelDataModel CreateChannelDataModel(BaseNodeType selection)
        {
            var channelDataModel = ChannelFaultManagerControlViewModel.CreateChannelDataModelForFaultPane(selection.NodePath, Host);
            // Every selected channel gets the same pending value from PART_value, with each tag
            // stamped at its own creation time.
            channelDataModel.PendingValue = TagFactory.CreateTag(PrecisionDateTime.Now, PART_value.Value);
            return channelDataModel;
        }

        private void CancelClickedAction(object obj)
        {
            IsOpen = false;
        }

        public override void ShowSdfBrowser(ICompositionHost host, bool showParametersView)
        {
            Host = host;
            base.ShowSdfBrowser(host, showParametersView);
            // The filter is set after the base call so that it applies to the browser the base
            // method has just set up.
            UiSdfBrowser.DisplayFilter = ISystemDefinitionBrowserFilterType.ChannelsAndAliases;
            IsOpen = true;
        }
    }
}
