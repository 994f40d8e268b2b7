using System.ComponentModel.Composition;

using NationalInstruments.Composition;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// The UniqueID is the same Guid as ManageTargetsViewModel.WindowIdValue, which lets
	/// ManageTargetsViewModel.ShowToolWindow open this window by its WindowId.
	/// </summary>
	[Export(typeof(IToolWindowType))]
	[ExportMetadata("UniqueID", "{86940733-2EA5-44B6-8BC8-400285416A0A}")]
    	[Name("Manage Targets")]
    	[ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/ManageTargets.png")]
	[ExportMetadata("LargeImagePath", "")]
	[ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.AfterOtherToolWindowsLoaded)]
	[ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.UserWhenMenuClicked)]
	[ExportMetadata("DefaultLocation", ToolWindowLocation.Bottom)]
	[ExportMetadata("AssociatedDocumentType", "")]
	[ExportMetadata("Weight", 0.72)]
	[ExportMetadata("ForceOpenPinned", false)]
	[ExportMetadata("CanMaximizeRestoreAndClose", true)]
	[ExportMetadata("StandardHeight", 93.0)]
	[ExportMetadata("VisibleInApplicationMenu", VisibilityOption.VisibleWhenDocumentOpen)]
	public class ManageTargetsToolWindowType : ToolWindowType
    {
        /// <summary>
        /// Builds a new control and view model on each call; the shell keeps the returned view
        /// model.
        /// </summary>
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            var control = new ManageTargetsControl();
            var vm = new ManageTargetsViewModel(this.Host, editSite);
            // Setting DataContext is what lets ShowToolWindow get the view model back from the
            // control it finds.
            control.DataContext = vm;
            vm.BindToView(control);
            return vm;
        }
    }
}
