/*
 * A tool window type, exported through MEF, builds the alarm monitor view and its view model,
 * links the two, and hands the view model to the shell. The control gets its look from a default
 * style keyed on its own type. Once its template is applied, it attaches info tips to the
 * template's named toolbar parts. It refreshes its child data viewers at that point, again when it
 * loads, and whenever the tab selection changes.
 */
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// The metadata describes the window to importers of IToolWindowType: icon, creation at startup
    /// as a popup toolbar docked at the bottom, a standard height of 93, and the menu visibility
    /// flags.
    /// </summary>
    [System.ComponentModel.Composition.ExportMetadata("UniqueID", "{4743B92C-C843-491B-B73B-740BD4A91BD5}")]
    [NationalInstruments.Composition.Name( typeof(AlarmMonitorControl) )]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Alarms.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.Startup)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.PopupToolbar)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.Bottom)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [ExportMetadata("Weight", 0.6)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("StandardHeight", 93.0)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.LabVIEW | VisibilityOption.NotVeriLink)]
    [Export(typeof(IToolWindowType))]
    public class AlarmMonitorControlType : ToolWindowType
    {
        public override IToolWindowViewModel CreateToolWindow( ToolWindowEditSite editSite )
        {
            // The view model's constructor receives the view before DataContext is set, so it must
            // not rely on reading the view's ViewModel property.
            var view = new AlarmMonitorControl();
            var viewModel = new AlarmMonitorControlViewModel( Host, view, editSite );
            // DataContext is set before BindToView, so the view model is already reachable from
            // the view when binding starts.
            view.ViewModel = viewModel;
            viewModel.BindToView( view );
            return viewModel;
        }
    }

    public class AlarmMonitorControl : Control
    {
        public AlarmMonitorControl()
        {
            PlatformInitialize();
        }

        private void PlatformInitialize()
        {
            // Register the style key so that wpf will lookup the style in Generic.xaml
            this.DefaultStyleKey = typeof( AlarmMonitorControl );        
        }

        /// <summary>
        /// Gets or sets the ViewModel associated with this View.
        /// </summary>
        public AlarmMonitorControlViewModel ViewModel
        {
            // The direct cast returns null when DataContext is null and throws if it holds any
            // other type.
            get { return (AlarmMonitorControlViewModel)DataContext; }
            set { NationalInstruments.Core.DataContext.SetDataContext( this, value ); }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up by name and cast with as, so a missing part, or one that is
            // not a FrameworkElement, is passed on as null. The second argument is the tip text
            // and the third a command name string.
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_acknowledgeAlarm" ) as FrameworkElement,
                "Acknowledge Alarm", "TELRAVIK.AlarmCommands:AcknowledgeAlarmCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_unacknowledgeAlarm" ) as FrameworkElement,
                "Unacknowledge Alarm", "TELRAVIK.AlarmCommands:UnacknowledgeAlarmCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_exportAlarmHistory" ) as FrameworkElement,
                "Export Alarm History", "TELRAVIK.AlarmCommands:ExportAlarmHistoryCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_enableAlarm" ) as FrameworkElement,
                "Enable Alarm", "TELRAVIK.AlarmCommands:EnableAlarmCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_disableAlarm" ) as FrameworkElement,
                "Disable Alarm", "TELRAVIK.AlarmCommands:DisableAlarmCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_commitAlarmEdits" ) as FrameworkElement,
                "Apply Pending Changes", "TELRAVIK.AlarmCommands:ApplyPendingChangesCommand" );
            InfoTipProvider.SetupInfoTipForDialogElement( GetTemplateChild( "PART_undoAlarmEdits" ) as FrameworkElement,
                "Undo Pending Changes", "TELRAVIK.AlarmCommands:UndoPendingChangesCommand" );

            // A direct cast is used here, so a part with this name that is not a TabControl
            // throws; the null check only covers a template without the part.
            var tabControl = (TabControl)GetTemplateChild( "PART_TabControl" );
            if (tabControl != null)
            {
                // Changing the selected tab changes which tab content is shown, so the child
                // viewers are refreshed on each change.
                tabControl.SelectionChanged += TabControl_SelectionChanged;
            }

            // The refresh happens both now and on Loaded, so it also runs once the control is
            // actually in the visual tree.
            this.Loaded += AlarmMonitorControlLoading;
            VeriStandShellExtensions.RefreshChildDataViewers( this );
        }

        private void TabControl_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            VeriStandShellExtensions.RefreshChildDataViewers( this );
        }

        private void AlarmMonitorControlLoading( object sender, RoutedEventArgs e )
        {
            VeriStandShellExtensions.RefreshChildDataViewers( this );
        }
    }
}
