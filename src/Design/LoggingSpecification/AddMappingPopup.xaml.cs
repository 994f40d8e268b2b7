using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.CBSCommon.Controls;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Callback used to add mappings to the model from the filter
    /// </summary>
    public delegate void AddMappingCallback(Collection<VariableMappingModel> mappings);

    /// <summary>
    /// Interaction logic for AddMappingPopup.xaml
    /// </summary>
    public partial class AddMappingPopup : PopupAdorner
    {
        /// <summary>
        /// Invoked directly when OK succeeds, so SetAddMappingCallback has to be called before the
        /// user can press OK.
        /// </summary>
        private AddMappingCallback _addMapping;

        /// <summary>
        /// Constructor
        /// </summary>
        public AddMappingPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the callback that will get invoked when new mapping(s) get added so that the main UI can add
        /// these mappings to the model.
        /// </summary>
        /// <param name="callback">Callback interface to call the main UI to add mappings</param>
        public void SetAddMappingCallback(AddMappingCallback callback)
        {
            _addMapping = callback;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty name creates no mapping; the field is highlighted and the popup stays open
            // so the user can correct it.
            if (NameTextBox.Text.Length == 0)
            {
                // Clear out the style so we don't interfere with shell styles when we apply local styles.
                NameTextBox.Style = null;
                PopupHelper.HighlightCell(NameTextBox);
            }
            else
            {
                BaseNodeType channel = UI_SDFBrowser.GetCurrentSelection(false);
                // Only channels and aliases can be mapped. Any other node type, or no selection (a
                // null fails both checks), highlights the browser and keeps the popup open.
                if (channel is ChannelType || channel is AliasType)
                {
                    var mappings = new Collection<VariableMappingModel>();
                    // Each OK produces exactly one mapping, pairing the typed name with the
                    // selected node's path.
                    mappings.Add(new VariableMappingModel(NameTextBox.Text, channel.NodePath));

                    _addMapping(mappings);
                    // The popup closes only after the callback has received the mapping.
                    IsOpen = false;
                }
                else
                {
                    PopupHelper.HighlightCell(UI_SDFBrowser);
                }
            }
        }

        /// <summary>
        /// Shows the popup
        /// </summary>
        /// <param name="host">The host the popup is being shown on</param>
        public void ShowPopup(NationalInstruments.Composition.ICompositionHost host)
        {
            PopupHelper.ShowSdfBrowser(UI_SDFBrowser, SdfGrid, UI_NoSDFText, host);

            UI_SDFBrowser.DisplayFilter = ISystemDefinitionBrowserFilterType.Variable;

            IsOpen = true;

            // Set our themed TextBox Style since the shell seems to have overwritten the style within the base Popup style.
            NameTextBox.Style = Resources["ThemedTextBox"] as Style;

            // Adjust the SDFBrowser so that it is sized and bordered acceptably
            UI_SDFBrowser.BorderBrush = new SolidColorBrush(Colors.Black);
            UI_SDFBrowser.BorderThickness = new Thickness(1, 1, 1, 1);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
