using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.CBSCommon.Controls;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;
using TraversalMode = NationalInstruments.VeriStand.SystemStorage.TraversalMode;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    ///     Base Class for the SDF Browser Popup. This class contains basic SDF browser popup functionality that's shared
    ///     between
    ///     Channel Selectors, Group Selectors, etc.
    /// </summary>
    public abstract class SdfBrowserPopup : PopupAdorner, INotifyPropertyChanged
    {
        private StorageChannelAndAliasBrowser _uiSdfBrowser;
        public StorageChannelAndAliasBrowser UiSdfBrowser
        {
            get { return _uiSdfBrowser; }
            set { _uiSdfBrowser = value; }
        }

        protected SdfBrowserPopup()
        {
        }

        public string Channel { get; set; }

        public SystemDefinitionChannelResource Value
        {
            get => (SystemDefinitionChannelResource) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof (SystemDefinitionChannelResource), typeof (SdfBrowserPopup),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SdfBrowserPopup popup = obj as SdfBrowserPopup;
            if (popup == null) return;
            SystemDefinitionChannelResource oldChannelResource = (SystemDefinitionChannelResource) e.OldValue;
            SystemDefinitionChannelResource newChannelResource = (SystemDefinitionChannelResource) e.NewValue;
            if (oldChannelResource != null)
                oldChannelResource.PropertyChanged -= popup.OnValuePropertyChanged;
            if (newChannelResource != null)
                newChannelResource.PropertyChanged += popup.OnValuePropertyChanged;
        }

        protected virtual void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public bool ShowWaveforms { get; set; }

        public bool ShowCheckBoxes { get; set; }

        public bool ShowAlarmsOnly { get; set; }

        public virtual void ShowSdfBrowser(ICompositionHost host, bool showWritableChannelsOnly, bool showParametersView)
        {
            if (ShowAlarmsOnly)
            {
                UiSdfBrowser = host.GetSharedExportedValue<VeriStandHelper>().AlarmsOnlySystemDefinitionBrowser;
                UiSdfBrowser.AliasView = false;
                UiSdfBrowser.ParametersView = showParametersView;
            }
            else if (showWritableChannelsOnly)
            {
                UiSdfBrowser = host.GetSharedExportedValue<VeriStandHelper>().WritableChannelsOnlySystemDefinitionBrowser;
                UiSdfBrowser.ParametersView = showParametersView;
            }
            else if (ShowWaveforms)
            {
                if (ShowCheckBoxes)
                {
                    UiSdfBrowser = host.GetSharedExportedValue<VeriStandHelper>()
                        .ActiveChannelsAndWaveformsCheckBoxSystemDefinitionBrowser;
                    UiSdfBrowser.ParametersView = showParametersView;
                }
                else
                {
                    UiSdfBrowser = host.GetSharedExportedValue<VeriStandHelper>()
                        .ActiveChannelsAndWaveformsSystemDefinitionBrowser;
                    UiSdfBrowser.ParametersView = showParametersView;
                }
            }
            else
            {
                UiSdfBrowser = host.GetSharedExportedValue<VeriStandHelper>().ActiveChannelsSystemDefinitionBrowser;
                UiSdfBrowser.ParametersView = showParametersView;
            }

            (UiSdfBrowser.Parent as Grid)?.Children.Remove(UiSdfBrowser);
            IsOpen = true;
        }

        /// <summary>
        ///     Event for the users selection change in the SDF Browser
        /// </summary>
        protected virtual void SdfSelectionChanged(BaseNodeType[] selectedItems)
        {
            if (selectedItems != null
                && selectedItems.Length != 0
                && UiSdfBrowser.IsNodeMeetFilterSelection(selectedItems[0]))
            {
                if (Value == null)
                {
                    Value = new SystemDefinitionChannelResource();
                }

                Value.Channel = selectedItems[0].NodePath;
            }
            else
            {
                Value = null;
            }
        }

        protected virtual void UiSdfBrowserOnDoubleClicked(BaseNodeType doubleClickedItem)
        {
            var childItems = doubleClickedItem.GetNodeChildren(false, TraversalMode.Flat);
            if (childItems.Length == 0)
            {
                IsOpen = false;
            }
        }

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        protected virtual void SdfBrowserPopupOnClosed(object sender, EventArgs e)
        {
            CleanUpEvents();
        }

        public virtual void CleanUpEvents()
        {
            if (UiSdfBrowser == null)
                return;
            UiSdfBrowser.OnItemsSelectionChange -= SdfSelectionChanged;
            UiSdfBrowser.OnDblClicked -= UiSdfBrowserOnDoubleClicked;
        }
    }

    /// <summary>
    ///     Helpers shared by the popups and tool windows that show the active System Definition in a browser.
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        ///     Shows the active System Definition in a browser, or the "no System Definition" content when there is none.
        /// </summary>
        /// <param name="browser">The browser to show the active System Definition in.</param>
        /// <param name="sdfContent">The content shown while a System Definition is active.</param>
        /// <param name="noSdfContent">The content shown while no System Definition is active.</param>
        /// <param name="host">The composition host.</param>
        public static void ShowSdfBrowser(StorageChannelAndAliasBrowser browser, UIElement sdfContent, UIElement noSdfContent, ICompositionHost host)
        {
            ShowSdfBrowser(sdfContent, noSdfContent, host, root =>
            {
                if (browser != null)
                {
                    browser.StartNode = root;
                }
            });
        }

        /// <summary>
        ///     Shows the content for the active System Definition and hands its root to <paramref name="showRoot" />, or shows the
        ///     "no System Definition" content when there is none.
        /// </summary>
        /// <param name="sdfContent">The content shown while a System Definition is active.</param>
        /// <param name="noSdfContent">The content shown while no System Definition is active.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="showRoot">Shows the root node of the active System Definition.</param>
        public static void ShowSdfBrowser(UIElement sdfContent, UIElement noSdfContent, ICompositionHost host, Action<BaseNodeType> showRoot)
        {
            var root = host?.GetSharedExportedValue<VeriStandHelper>()?.ActiveSystemDefinition?.Root?.BaseNodeType;
            if (noSdfContent is SystemDefinitionNotFoundControl notFoundControl && notFoundControl.Host == null)
            {
                notFoundControl.Host = host;
            }

            SetVisible(sdfContent, root != null);
            SetVisible(noSdfContent, root == null);
            if (root != null)
            {
                showRoot?.Invoke(root);
            }
        }

        /// <summary>
        ///     Draws attention to an input the user must fill in before continuing.
        /// </summary>
        /// <param name="element">The input to highlight.</param>
        public static void HighlightCell(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            if (element is Control control)
            {
                control.BorderBrush = System.Windows.Media.Brushes.Red;
                control.BorderThickness = new Thickness(Math.Max(1.0, control.BorderThickness.Left));
            }

            element.Focus();
        }

        private static void SetVisible(UIElement element, bool visible)
        {
            if (element != null)
            {
                element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
