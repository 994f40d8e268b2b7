using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.ComponentModel.Composition;
using NationalInstruments.Composition;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Implements the the ToolWindowType represents the Channel Data Viewer Control tool window type
    /// </summary>
    [Export(typeof(IToolWindowType))]
    [ExportMetadata("UniqueID", "{BA014F3B-254F-4468-AF46-A05C7EC94FBD}")]
    [Name(typeof(ChannelDataViewerControl))]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/ChannelDataViewer_16.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.ApplicationStart)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.Singleton)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.RightBottom)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("Weight", 0.5)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [ExportMetadata("StandardHeight", 93.0)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.Visible)]
    public class ChannelDataViewerControlType : ToolWindowType
    {
        /// <summary>
        /// Overrides ToolWindowType.CreateToolWindow. This method instantiates and configures the appropriate
        /// view and view-model for the tool window type.
        /// </summary>
        /// <param name="editSite">The edit site the new view-model will be passed</param>
        /// <returns>The newly created view-model</returns>
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            // The control gets this type's Host when it is created, before the view-model that
            // receives the same Host exists.
            ChannelDataViewerControl toolWindow = new ChannelDataViewerControl { Host = Host };
            // Each call builds a new control and view-model pair, tied to the edit site passed in.
            ChannelDataViewerControlViewModel viewModel = new ChannelDataViewerControlViewModel(Host, toolWindow, editSite);
            // The control's ViewModel is set before BindToView is called, so the control and
            // view-model already reference each other when binding starts.
            toolWindow.ViewModel = viewModel;
            viewModel.BindToView(toolWindow);
            return viewModel;
        }
    }
}
