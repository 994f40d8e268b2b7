/*
 * Shows a popup where the user checks channels and aliases in a system definition browser and
 * enters a group name. On OK, the checked nodes become channel models that all carry that group
 * name, and they are passed to AddChannels before the popup closes.
 */
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;
using TraversalMode = NationalInstruments.VeriStand.SystemStorage.TraversalMode;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Interaction logic for LoggingChannelSelectionPopup.xaml
    /// </summary>
    public partial class LoggingChannelSelectionPopup
    {
        public LoggingChannelSelectionPopup()
        {
            OkClickedCommand = new RelayCommand(OkClickedAction);
            CancelClickedCommand = new RelayCommand(CancelClickedAction);
            InitializeComponent();
            // The PART_ elements exist only after InitializeComponent, so the browser and grid can
            // be taken only from this point on.
            UiSdfBrowser = PART_UI_SDFBrowser;
            SdfGrid = PART_SDFGrid;
            UiNoSdfText = PART_UI_NoSDFText;
            UiSdfBrowser.ShowCheckBox = true;
            GroupNameLabel.Content = LocalizedStrings.LoggingGroupName;
        }

        private void OkClickedAction(object obj)
        {
            if (PART_GroupNameTextBox.Text.Length == 0)
            {
                // The style is cleared before highlighting; ShowSdfBrowser puts the themed style
                // back and resets the border brush.
                PART_GroupNameTextBox.Style = null;
                PopupHelper.HighlightCell(PART_GroupNameTextBox);
                return;
            }

            BaseNodeType[] selections = UiSdfBrowser.GetCheckBoxSelections(true);

            List<object> channelsSelected = new List<object>();

            foreach (BaseNodeType selection in selections)
            {
                AddSelectionToList(selection, channelsSelected);
            }

            // The list can be empty when no checked node is a channel or alias; it is passed on
            // anyway.
            AddChannels.Invoke(channelsSelected);
            IsOpen = false;
        }

        private void AddSelectionToList(BaseNodeType selection, ICollection<object> channelsSelected)
        {
            // Only channels and aliases become entries; any other checked node is skipped.
            if (!(selection is ChannelType || selection is AliasType))
            {
                return;
            }

            // The group name is read when OK is clicked, so every entry from one click shares it.
            SerializableChannelModel channelModel = new SerializableChannelModel
            {
                ChannelName = selection.Name,
                ChannelPath = selection.NodePath,
                GroupName = PART_GroupNameTextBox.Text
            };
            channelsSelected.Add(channelModel);
        }

        private void CancelClickedAction(object obj)
        {
            IsOpen = false;
        }

        public override void ShowSdfBrowser(ICompositionHost host, bool showParametersView)
        {
            base.ShowSdfBrowser(host, showParametersView);
            // Clearing the local brush removes the red border left by an earlier OK with no group
            // name.
            PART_GroupNameTextBox.BorderBrush = null;
            PART_GroupNameTextBox.Style = Resources["ThemedTextBox"] as System.Windows.Style;
        }
    }
}
