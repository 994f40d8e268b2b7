/*
 * Registers the Model Signal Viewer with the shell as an exported tool window type. Its metadata
 * gives a unique ID, an icon, creation at startup, in-place docking on the left, a standard height
 * of 93, and a hidden entry in the application menu. When the shell asks for a window, it pairs a
 * new control with a new view model and returns the view model.
 */
using NationalInstruments.Composition;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Describes the model signal viewer tool window type.
    /// </summary>
    [Export(typeof(IToolWindowType))]
    [ExportMetadata("UniqueID", "{93CE3D06-3F02-4F49-BFA6-59001062D616}")]
    [Name("Model Signal Viewer")]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Signals_16x16.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.AtStartup)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.DockInPlace)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.Left)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("Weight", 0.62)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [ExportMetadata("StandardHeight", 93d)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.Hidden)]
    public class ModelSignalViewerToolWindowType : ToolWindowType
    {
        /// <inheritdoc/>
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            // A new control and view model are built on each call, so separate windows share no
            // view state.
            var control = new ModelSignalViewerControl();
            var viewModel = new ModelSignalViewerViewModel(Host, editSite);
            // Making the view model the DataContext lets the control template's bindings resolve
            // against it before it is bound to the control and returned to the shell.
            control.DataContext = viewModel;
            viewModel.BindToView(control);
            return viewModel;
        }
    }
}
