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
}
