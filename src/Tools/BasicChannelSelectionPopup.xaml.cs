/*
 * Shows a system definition browser with check boxes and, on OK, hands the checked channel and
 * alias nodes to the inherited AddChannels before closing. Cancel only closes the popup.
 */
using System;
using System.Linq;
using NationalInstruments.ConfigurationUI.RuntimeSerialization;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Tools
{
	public partial class BasicChannelSelectionPopup : ChannelSelectionPopup
	{
		public BasicChannelSelectionPopup()
		{
			// The commands are assigned before InitializeComponent, so they already exist when the
			// XAML is loaded.
			OkClickedCommand = new RelayCommand(OkClickedAction);
			CancelClickedCommand = new RelayCommand(CancelClickedAction);

			InitializeComponent();
			// The generated PART_ fields are copied into the base class properties. This has to
			// follow InitializeComponent, which creates those elements.
			UiSdfBrowser = PART_UI_SDFBrowser;
			SdfGrid = PART_SDFGrid;
			UiNoSdfText = PART_UI_NoSDFText;
			UiSdfBrowser.ShowCheckBox = true;
		}

		private void CancelClickedAction(Object obj)
		{
			IsOpen = false;
		}

		private void OkClickedAction(Object obj)
		{
            // Only ChannelType and AliasType selections are kept. Any other checked node is
            // dropped before AddChannels.
            var channels = UiSdfBrowser.GetCheckBoxSelections(true).Where(selection => (selection is ChannelType || selection is AliasType)).Cast<Object>().ToList();
            AddChannels(channels);
			IsOpen = false;
		}
	}
}
