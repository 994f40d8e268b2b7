using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Code behind portion of the ChannelFaultManagerControl. Sets up the template parts, their info tips
    /// and the refresh of the child data viewers when loaded. Derives from Control.
    /// </summary>
    public class ChannelFaultManagerControl : global::System.Windows.Controls.Control
    {
        static ChannelFaultManagerControl()
        {
            // Makes the theme style keyed to this type, not the base Control style, supply the
            // template that holds the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelFaultManagerControl), new FrameworkPropertyMetadata(typeof(ChannelFaultManagerControl)));
        }

        /// <summary>
        /// ViewModel context for View-ViewModel communication.
        /// </summary>
        public ChannelFaultManagerControlViewModel ViewModel
        {
            // Returns null before a DataContext is set; throws if the DataContext is some other
            // type.
            get { return (ChannelFaultManagerControlViewModel)this.DataContext; }
            set { this.SetDataContext(value); }
        }

        private ChannelSelectionPopup _selectionPopup;

        /// <summary>
        /// Returns a ChannelSelectionPopup instance for setting up the data called from the ViewModel.
        /// </summary>
        public ChannelSelectionPopup ChannelSelectionPopup
        {
            get
            {
                return _selectionPopup;
            }
        }

        /// <summary>
        /// Called to set up template and data context logic.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a ChannelSelectionPopup named PART_ChannelSelectionPopup,
            // otherwise the cast or the next line throws.
            _selectionPopup = (ChannelSelectionPopup)GetTemplateChild("PART_ChannelSelectionPopup");
            // ViewModel must already be set when the template is applied; CreateToolWindow assigns
            // it right after construction.
            _selectionPopup.SetAddChannelsCallback(new AddChannelCallback(ViewModel.SetNewChannelsCallback));

            // Set InfoTips
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_addFaults"), "Add Fault", "NI.ChannelFaultManagerCommands:AddFaultCommand");
            // Each PART_ name must exist in the template as a FrameworkElement for its cast to
            // succeed.
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_clearFault"), "Clear Fault", "NI.ChannelFaultManagerCommands:ClearFaultCommand");
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_clearAllFaults"), "Clear All Faults", "NI.ChannelFaultManagerCommands:ClearAllFaultsCommand");
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_importFile"), "Imprt Faults", "NI.ChannelFaultManagerCommands:ImportFaultsCommand");
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_exportFile"), "Export Faults", "NI.ChannelFaultManagerCommands:ExportFaultsCommand");
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_undoChanges"), "Undo Pending Changes", "NI.ChannelFaultManagerCommands:UndoPendingChangesCommand");
            InfoTipProvider.SetupInfoTipForDialogElement((global::System.Windows.FrameworkElement)GetTemplateChild("PART_applyChanges"), "Apply Pending Changes", "NI.ChannelFaultManagerCommands:ApplyPendingChangesCommand");

            // Child viewers are refreshed again once the control is loaded, in addition to the
            // refresh right after the template is applied.
            this.Loaded += new RoutedEventHandler(ChannelFaultManagerControlLoaded);

            this.RefreshChildDataViewers();
        }

        private void ChannelFaultManagerControlLoaded(object sender, RoutedEventArgs e)
        {
            this.RefreshChildDataViewers();
        }
    }

    /// <summary>
    /// Tool Window Type object for channel fault manager, defined with versioning data.
    /// </summary>
    [Export(typeof(IToolWindowType))]
    [ExportMetadata("UniqueID", "{716D04C3-8052-40A6-B825-56F21DDB798B}")]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/ChannelFaultManager_16.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.OnShellLoaded)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.CreateOnHostInitializationComplete)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.DockedBottom)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("Weight", 0.63d)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [ExportMetadata("StandardHeight", (double)93)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.DeveloperMode)]
    [Name(typeof(ChannelFaultManagerControl))]
    public class ChannelFaultManagerControlType : ToolWindowType
    {
        /// <summary>
        /// Method to create ToolWindow object for Fault Manager. Code-behind that constructs windows and links to
        /// ViewModel.
        /// </summary>
        /// <param name="editSite">ToolWindowEditSite to provide reference to.</param>
        /// <returns>The view model of the created tool window.</returns>
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            var control = new ChannelFaultManagerControl();
            var viewModel = new ChannelFaultManagerControlViewModel(Host, control, editSite);
            // Set the DataContext before binding, and before the template is applied, because
            // OnApplyTemplate reads ViewModel.
            control.ViewModel = viewModel;
            // BindToView receives the same control the view model was constructed with.
            control.ViewModel.BindToView(control);

            return viewModel;
        }
    }
}
