/*
 * Hosts the channel mapping table as an edit control of a target definition document and keeps it
 * in step with the editor's selection. The info class registers the control under its unique id
 * against the definition's root diagram. Once a host is set, the control binds its view model as
 * DataContext. While the control is active, it listens to the edit site's selection changes and
 * passes the selected items to the view model, which filters the table. Clicks from named toggle
 * buttons in the template are turned into view model flag changes.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    public class ChannelMappingTableEditorInfo : DocumentEditControlViewModelInfo<ChannelMappingTableViewModel, ChannelMappingTable>
    {
        /// <summary>
        /// The ChannelMappingTableEditorInfo constructor.
        /// </summary>
        /// <param name="document">The owner document.</param>
        public ChannelMappingTableEditorInfo(TargetDefinitionDocument document) :
            base(ChannelMappingTable.UniqueId, document, document.Definition.RootDiagram, (string)"Mapping Table")
        {
            // Uses the control's unique id as the clipboard format, so copied data is tagged with
            // this editor's id.
            ClipboardDataFormat = UniqueId;
        }
    }

    /// <summary>
    /// Edit control that shows the channel mapping table.
    /// </summary>
    public class ChannelMappingTable : DocumentEditControl
    {
        #region private members

        /// <summary>
        /// Records whether EditSite_SelectedChanged is subscribed, so repeated activations add the
        /// handler only once.
        /// </summary>
        bool _hookedSelectionChanged;

        #endregion

        #region statics

        public const string UniqueId = "NI.VeriStand:ChannelMappingTable";

        /// <summary>
        /// Initializes the ChannelMappingTable class.
        /// </summary>
        static ChannelMappingTable()
        {
            // Points the default style key at this type, so WPF looks up this control's own style
            // and template instead of the base class's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ChannelMappingTable),
                new FrameworkPropertyMetadata(typeof(ChannelMappingTable)));
        }
        #endregion

        #region ctor
        /// <summary>
        /// Initializes an instance of the ChannelMappingTable class.
        /// </summary>
        public ChannelMappingTable()
        {
            // Listens for Click at the control level, which catches clicks bubbling up from any
            // button inside the template.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandleClick));
        }

        /// <summary>
        /// Called when the edit site has been set.
        /// </summary>
        protected override void OnHostSet()
        {
            // Template bindings resolve against the view model, which is assigned here once a host
            // exists rather than in the constructor.
            DataContext = ViewModel;
        }

        #endregion

        #region Property

        public ChannelMappingTableViewModel ViewModel
        {
            get { return (ChannelMappingTableViewModel)base.ViewModel; }
        }

        #endregion

        #region override methods
        /// <summary>
        /// Called when the control (document) is activated
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            // Without this flag, a second activation would add the handler again, and each
            // selection change would then filter twice.
            if (!_hookedSelectionChanged)
            {
                EditSite.SelectedChanged += EditSite_SelectedChanged;
                _hookedSelectionChanged = true;
            }
        }

        /// <summary>
        /// Called when the control (document) is deactivated.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Unsubscribes and clears the flag, so an inactive table stops following selection and
            // the next activation hooks it again.
            EditSite.SelectedChanged -= EditSite_SelectedChanged;
            _hookedSelectionChanged = false;
        }

        private void EditSite_SelectedChanged(object sender, SelectedChangedEventArgs e)
        {
            ViewModel.FilterBySelection(e.SelectedItems);
        }

        #endregion

        #region private methods
        void HandleClick(object sender, RoutedEventArgs e)
        {
            // Only ToggleButtons are matched by name; any other source yields null, falls to
            // default, and leaves the event unhandled for other listeners.
            string toggleElementName = (e.OriginalSource as ToggleButton)?.Name;
            switch (toggleElementName)
            {
                case "PART_PinButton":
                    // The pin button flips the collapsed state on each click, whereas the two
                    // showing buttons only ever set their flag to true here.
                    ViewModel.IsChannelTableCollapsed = !ViewModel.IsChannelTableCollapsed;
                    // Marking the event handled stops it bubbling further once a known button has
                    // been acted on.
                    e.Handled = true;
                    break;
                case "PART_ShowingMappingSummary":
                    ViewModel.ShowingMappingSummary = true;
                    e.Handled = true;
                    break;
                case "PART_ShowingUnmappedChannels":
                    ViewModel.ShowingUnmappedChannels = true;
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
