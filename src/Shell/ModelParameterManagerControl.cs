using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Model Parameter Manager
    /// </summary>
    public class ModelParameterManagerControl : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelParameterManagerControl"/> class.
        /// </summary>
        public ModelParameterManagerControl()
        {
            PlatformInitialize();
        }

        /// <summary>
        /// Gets or sets the view model to use for the Model Parameter Manager control.
        /// </summary>
        public ModelParameterManagerControlViewModel ViewModel
        {
            get
            {
                return (ModelParameterManagerControlViewModel)DataContext;
            }

            set
            {
                NationalInstruments.Core.DataContext.SetDataContext(this, value);
            }
        }

        /// <summary>
        /// Gets the Model Parameter Manager control shown in the tool window of the given site.
        /// </summary>
        /// <param name="site">The document edit site that shows the tool window.</param>
        /// <returns>The Model Parameter Manager control.</returns>
        public static ModelParameterManagerControl GetModelParameterManager(DocumentEditSite site)
        {
            return (ModelParameterManagerControl)site.ShowToolWindow(VeriStandGlobalConstants.ModelParameterManagerWindowId, true).Visual;
        }

        /// <summary>
        /// Layout logic for the Model Parameter Manager view including InfoTip setup
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_importFile") as FrameworkElement, "Import Parameter File", "NI.ModelParameterManagerCommands:ImportParamterFileCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_exportFile") as FrameworkElement, "Export Parameter File", "NI.ModelParameterManagerCommands:ExportParamterFileCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_undoChanges") as FrameworkElement, "Undo Pending Changes", "NI.ModelParameterManagerCommands:UndoPendingChangesCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_applyChanges") as FrameworkElement, "Apply Pending Changes", "NI.ModelParameterManagerCommands:ApplyPendingChangesCommand");
    
            Loaded += ModelParameterManagerControlLoaded;

            this.RefreshChildDataViewers();
        }

        private void ModelParameterManagerControlLoaded(object sender, RoutedEventArgs e)
        {
            this.RefreshChildDataViewers();
        }

        private void PlatformInitialize()
        {
            DefaultStyleKey = typeof(ModelParameterManagerControl);
        }
    }

    /// <summary>
    /// Represents the ModelParamaterManagerControl and provides a factory method for creating a ModelParameterManagerControl control.
    /// </summary>
    [Export(typeof(IToolWindowType))]
    [ExportMetadata("UniqueID", "{34AB9942-6953-47ff-8416-CD3E4D6569FD}")]
    [Name(typeof(ModelParameterManagerControl))]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/ModelParameterManager_16.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.OnDocumentOpened)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.AsUnfocusedTab)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.Bottom)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("Weight", 0.61)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [ExportMetadata("StandardHeight", 93.0)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.WithDocument)]
    public class ModelParameterManagerControlType : ToolWindowType
    {
        /// <summary>
        /// Factory method for creating a ModelParameterManagerControl tool window.
        /// </summary>
        /// <param name="editSite">The edit site to associate the ModelParameterManagerControl view with.</param>
        /// <returns>An instance of the model parameter manager control tool window.</returns>
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            var control = new ModelParameterManagerControl();
            var viewModel = new ModelParameterManagerControlViewModel(Host, editSite);
            control.ViewModel = viewModel;
            viewModel.BindToView(control);
            
            return viewModel;
        }
    }
}
