using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DragDrop = NationalInstruments.Core.DragDrop;
using NationalInstruments.Annotations;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// A data source for allowing to display list of channels in data viewer
    /// </summary>
    public sealed class ChannelDataModelDataSource : ContentDataSource
    {
        /// <summary>
        /// Contains a collection columns that the datasource exposes<see cref="ColumnDescriptor" />.s
        /// </summary>
        private readonly ColumnDescriptorCollection _allColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelDataModelDataSource"/> class.
        /// </summary>
        public ChannelDataModelDataSource()
        {
            // Columns are added in the order of ChannelDataModel.AllColumns, so the index passed
            // to AvailableValues follows that same order.
            _allColumns = new ColumnDescriptorCollection();
            foreach (ChannelDataColumn column in ChannelDataModel.AllColumns)
            {
                var propertyDescriptor = new ColumnDescriptor(column);
                _allColumns.Add(propertyDescriptor);
            }
            // The blank descriptor is added after every channel column, so it is always the last
            // column.
            _allColumns.Add(DataColumn.BlankDataColumnDescriptor);
        }

        /// <summary>
        /// Gets all columns
        /// </summary>
        public override ColumnDescriptorCollection AllColumns
        {
            get { return _allColumns; }
        }

        /// <summary>
        /// Return all values for a particular column that exposed by the data source
        /// </summary>
        /// <param name="column">column for which available values will be queried</param>
        /// <param name="index">index for the column, corresponds to the column index in the <see cref="ColumnDescriptorCollection"/></param>
        /// <returns>the list of available values</returns>
        public override IEnumerable<object> AvailableValues(IDataColumn column, int index)
        {
            // No column offers a list of choices; the result is empty for every column and index.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Are data source rows identifiable or positional ?
        /// </summary>
        public override bool RowsHaveIds
        {
            get { return true; }
        }

        /// <summary>
        /// Retrieves the row id from the row index.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>Id of the row</returns>
        public override object RowId(int rowIndex)
        {
            // Rows are identified by their channel path, so each path must appear on only one row.
            // AddChannels in the view model skips paths that are already present to keep this
            // true.
            return GetValue(ChannelDataModel.PathColumn, rowIndex);
        }

        /// <summary>
        /// Return true if the underlying data source object is actually filtered
        /// </summary>
        public override bool IsFiltered
        {
            // Text filtering is applied by the table view model (see FilterText in the view
            // model); this source always reports itself as unfiltered.
            get { return false; }
        }
    }

    /// <summary>
    /// Wrapper control to wrap a shell data viewer control for setting up channel specific global edit commands
    /// </summary>
    [System.Windows.TemplatePart(Name = " PART_controlTypeComboBox", Type = typeof(ChannelSelectionPopup))]
    public class ChannelDataViewerControl : System.Windows.Controls.Control
    {
        private ChannelSelectionPopup _selectionPopup;

        /// <summary>
        /// Constructor for channel data viewer edit wrapper control
        /// </summary>
        public ChannelDataViewerControl()
        {
            // The default style key must be set before a template is applied, because
            // OnApplyTemplate reads PART_ elements from the template that this key selects.
            PlatformInitialize();

            // Add handlers for drag and drop
            DragDrop.AddDragEnterHandler(this, OnDragEnter);
            // Drag over repeats the enter check, so the Copy effect is set again on every move and
            // not only on entry.
            DragDrop.AddDragOverHandler(this, OnDragOver);
            DragDrop.AddDropHandler(this, OnDrop);
            // Without AllowDrop none of the drag handlers above are called.
            DragDrop.SetAllowDrop(this, true);
        }

        /// <summary>
        /// Handles Load event of the ChannelDataViewerControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ChannelDataViewerControlLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The child viewers are refreshed again on load, as well as when the template is
            // applied.
            this.RefreshChildDataViewers();
        }

        /// <summary>
        /// Get the channel selection popup
        /// </summary>
        public ChannelSelectionPopup ChannelSelectionPopup { get { return _selectionPopup; } }

        
        /// <summary>
        /// Host for command router
        /// </summary>
        public ICompositionHost Host { get; [UsedImplicitly]set; }

        /// <summary>
        /// Template method to initialize visual elements created via template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The direct cast throws if the template has no PART_ChannelSelectionPopup or if that
            // part has another type. DataContext must already hold the view model here, because
            // the next line reads ViewModel.
            _selectionPopup = (ChannelSelectionPopup)GetTemplateChild("PART_ChannelSelectionPopup");
            _selectionPopup.SetAddChannelsCallback(ViewModel.SetNewChannelsCallback);

            // Each call links a template part to a tip title and a command id string. Parts looked
            // up with "as" come back as null when the template lacks them.
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_FilterComboBox") as System.Windows.FrameworkElement, "Channel Filter", "NI.ChannelDataViewerCommands:ChannelFilterCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_AddChannel") as System.Windows.FrameworkElement, "Select Channels", "NI.ChannelDataViewerCommands:SelectChannelsCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_holdData") as System.Windows.FrameworkElement, "Hold Data", "NI.ChannelDataViewerCommands:HoldDataCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_unHoldData") as System.Windows.FrameworkElement, "Unhold Data", "NI.ChannelDataViewerCommands:UnholdDataCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_exportValues") as System.Windows.FrameworkElement, "Export Values", "NI.ChannelDataViewerCommands:ExportValuesCommand");

            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_FilterComboBox") as System.Windows.FrameworkElement, "Channel Filter", "NI.ChannelDataViewerCommands:ChannelFilterCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_undoChanges") as System.Windows.FrameworkElement, "Undo Pending Changes", "NI.ChannelDataViewerCommands:UndoPendingChangesCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_applyChanges") as System.Windows.FrameworkElement, "Apply Pending Changes", "NI.ChannelDataViewerCommands:ApplyPendingChangesCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_startLogging") as System.Windows.FrameworkElement, "Start Logging", "NI.ChannelDataViewerCommands:StartLoggingCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_stopLogging") as System.Windows.FrameworkElement, "Stop Logging", "NI.ChannelDataViewerCommands:StopLoggingCommand");
            InfoTipProvider.SetupInfoTipForDialogElement(GetTemplateChild("PART_exportLog") as System.Windows.FrameworkElement, "Export Logging Specification", "NI.ChannelDataViewerCommands:ExportLoggingSpecificationCommand");
           
            // The refresh runs now and again on Loaded, so the child viewers are set up whether or
            // not the control is already loaded when the template is applied.
            Loaded += ChannelDataViewerControlLoaded;
            this.RefreshChildDataViewers();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // A drop is taken only in Custom filter mode and only while channels can be added,
            // which means neither holding nor logging. In other modes the list comes from the
            // system definition.
            if (ViewModel.ChannelFilterType == ChannelFilterType.Custom && ViewModel.CanAddChannels)
            {
                // These are the same two formats for which OnDragEnter offers Copy.
                if (e.Data.GetDataPresent(typeof(DragInformation)) ||
                e.Data.GetDataPresent(ScreenEditControl.ClipboardDataFormat))
                {
                    // Only the first XML element string is read. Elements that do not resolve to a
                    // channel control model are removed by the null check.
                    var dragInformation = DragInformation.ExtractDragInformation(ScreenEditControl.ClipboardDataFormat, e.Data);
                    if (dragInformation.XmlElements.Any())
                    {
                        List<string> channels =
                            MergeScript.ElementsFromString(dragInformation.XmlElements.First(), Host)
                                .Select(i => ChannelUtilities.GetChannelControlModel(i))
                                .Where(i => i != null)
                                .Select(channelModel => channelModel.Channel).ToList();
                            // AddChannels looks each path up in the active system definition.
                            // Paths it cannot find, and paths already shown, are not added.
                            ViewModel.AddChannels(channels);
                    }
                }
            }
        }
        
        private void OnDragOver(object sender, DragEventArgs e)
        {
            OnDragEnter(sender, e);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DragInformation)) ||
                e.Data.GetDataPresent(ScreenEditControl.ClipboardDataFormat))
            {
                // Copy is offered whenever the format matches, even when OnDrop would then ignore
                // the data because of the filter mode or the hold and log state.
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets/sets view model
        /// </summary>
        public ChannelDataViewerControlViewModel ViewModel
        {
            // Returns null when DataContext is unset, and throws InvalidCastException when
            // DataContext holds any other type.
            get { return (ChannelDataViewerControlViewModel)DataContext; }
            // The value is written through the Core.DataContext helper, but the getter reads the
            // plain DataContext property.
            set { Core.DataContext.SetDataContext(this, value); }
        }

        private void PlatformInitialize()
        {
            DefaultStyleKey = typeof(ChannelDataViewerControl);
        }
    }
}
