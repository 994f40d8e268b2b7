using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SystemStorageUI;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Tools.SystemDefinitionPalette;
using NationalInstruments.Shell;
using NationalInstruments.Restricted.FeatureToggles;

namespace NationalInstruments.VeriStand.Tools
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Complex control that needs it")]
    [TemplatePart(Name = "PART_systemDefinitionBrowser", Type = typeof(StorageChannelAndAliasBrowser))]
    [TemplatePart(Name = "PART_systemDefinitionTree", Type = typeof(ShellTreeView))]
    [TemplatePart(Name = "PART_toolBar", Type = typeof(ShellToolBar))]
    [TemplatePart(Name = "PART_SearchBox", Type = typeof(SearchBox))]
    [TemplatePart(Name = " PART_SystemDefinitionNotFoundControl", Type = typeof(UIElement))]
    [TemplatePart(Name = " PART_contentGrid", Type = typeof(Grid))]
    public class SystemDefinitionPaletteControl : Control
    {
        private Grid _contentGrid;

        private UIElement _noSdfTextBlock;

        /// <summary>
        /// Host property
        /// </summary>
        [Import]
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Constructor for the SystemDefinitionPaletteControl class.
        /// Initializes the default style key of this control
        /// and subscribes to its Loaded event.
        /// </summary>
        public SystemDefinitionPaletteControl()
        {
            // Makes the control pick up the theme style registered for this type.
            this.DefaultStyleKey = typeof(SystemDefinitionPaletteControl);

            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// ViewModel property
        /// </summary>
        public SystemDefinitionPaletteControlViewModel ViewModel
        {
            // Returns null whenever DataContext is not this view model type.
            get { return this.DataContext as SystemDefinitionPaletteControlViewModel; }
            set { NationalInstruments.Core.DataContext.SetDataContext(this, value); }
        }

        internal StorageChannelAndAliasBrowser SystemDefinitionChannelBrowser { get; private set; }

        internal ShellTreeView SystemDefinitionTreeView { get; private set; }

        internal ShellToolBar ToolBar { get; private set; }

        internal SearchBox SearchBox { get; private set; }

        internal BaseNodeType Root
        {
            get
            {
                // note that we assume that the new style tree works with just the first item
                // for now this seems to be a reasonable assumption but it might not hold in the future
                return VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled
                    ? (SystemDefinitionTreeView?.Items[0] as SystemDefinitionTreeItem)?.BaseNode
                    : SystemDefinitionChannelBrowser?.StartNode;
            }
        }

        private SystemStorageWatcher StorageWatcher
        {
            get { return _storageWatcher; }
            set
            {
                // Swapping watchers unsubscribes the old one, so changes to a previous definition
                // no longer trigger a refresh. The equality check keeps the same watcher from
                // being subscribed twice.
                if (_storageWatcher != value)
                {
                    if (_storageWatcher != null)
                    {
                        _storageWatcher.onSystemModifiedEvent -= HandleSystemModified;
                    }
                    _storageWatcher = value;
                    if (_storageWatcher != null)
                    {
                        _storageWatcher.onSystemModifiedEvent += HandleSystemModified;
                    }
                }
            }
        }

        internal bool RefreshPending { get; private set; }

        private void HandleSystemModified()
        {
            // The flag stays true from the modification until OnBrowserRefreshed clears it after
            // the rebuild.
            RefreshPending = true;
            if (VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled)
            {
                // Expanded nodes are collected now, before the deferred refresh. ShowSdfBrowser
                // clears Items and adds a fresh root item, so the old items and their IsExpanded
                // values are gone afterwards.
                var root = (SystemDefinitionTreeItem)SystemDefinitionTreeView.Items[0];
                var expandedNodes = new List<BaseNodeType>();
                // retrieve all expanded nodes first so that we don't need to compare BaseNode for
                // all items with all expanded nodes
                root.Traverse(i => i.IsExpanded, i => expandedNodes.Add(i.BaseNode), null);
                Host.BeginInvoke(() =>
                {
                    ShowSdfBrowser();
                    // here we need to assume that the old root node remains the root node
                    // This may not be correct in the future
                    // if that happens we have to modify the restoring of the expanded state in
                    // some fashion
                    ((SystemDefinitionTreeItem)SystemDefinitionTreeView.Items[0]).Traverse(i => expandedNodes.Remove(i.BaseNode), i => i.IsExpanded = true, _ => expandedNodes.Count == 0);
                    SystemDefinitionTreeView.InvalidateVisual();
                }, nameof(HandleSystemModified));
            }
            else
            {
                Host.BeginInvoke(ShowSdfBrowser, nameof(HandleSystemModified));
            }
        }

        /// <summary>
        /// Overridden method that is executed after a style/template
        /// is applied to this UserControl.
        /// Here we assign the UserControl's content grid and the
        /// system definiton browser from the template.
        /// At the same time we setup the mouse events handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            InitializeSystemDefinitionBrowser();
            InitializeSystemDefinitionTree();

            ToolBar = (ShellToolBar)this.GetTemplateChild("PART_toolBar");
            var vm = new ShellToolBarViewModel<SystemDefinitionPaletteToolBarContent>();
            vm.Initialize(null, ToolBar);

            SearchBox = (SearchBox)this.GetTemplateChild("PART_SearchBox");
            // ViewModel must already be set when the template is applied; otherwise this
            // subscription dereferences null.
            SearchBox.KeyDown += ViewModel.SearchBoxKeyDown;

            if (SearchBox.ClearButton != null)
            {
                // The command is static and shared by all instances, so the control passes itself
                // as the parameter to say which search to clear.
                SearchBox.ClearButton.Command = _clearSearchStringCommand;
                SearchBox.ClearButton.CommandParameter = this;
            }

            _noSdfTextBlock = (SystemDefinitionNotFoundControl)this.GetTemplateChild("PART_SystemDefinitionNotFoundControl");
            _contentGrid = (Grid)this.GetTemplateChild("PART_contentGrid");
            Grid topLevelGrid = (Grid)this.GetTemplateChild("PART_TopLevelGrid");

            InfoTipProvider.SetupInfoTipForDialogElement(topLevelGrid, "System Definition Palette", "NI.VeriStand:SystemDefinitionPaletteCommand");
            InfoTipProvider.SetCustomPlacement(topLevelGrid, System.Windows.Controls.Primitives.PlacementMode.Right);

            // Both views are initialized above before the first fill.
            ShowSdfBrowser();

            // A weak handler keeps the shared VeriStandHelper from holding this control alive.
            // CleanUpEvents removes it.
            WeakEventManager<VeriStandHelper, PropertyChangedEventArgs>.AddHandler(Host.GetSharedExportedValue<VeriStandHelper>(), nameof(VeriStandHelper.PropertyChanged), VeriStandHelperPropertyChanged);
        }

        private void InitializeSystemDefinitionBrowser()
        {
            SystemDefinitionChannelBrowser = (StorageChannelAndAliasBrowser)GetTemplateChild("PART_systemDefinitionBrowser");
            SystemDefinitionChannelBrowser.MultipleSelection = true;
            // With the updated toolbar, parameters are shown inside the channel view. Without it,
            // a separate parameters view is used, kept in sync with the tree's display filter.
            SystemDefinitionChannelBrowser.AllowParametersInChannelView =
                VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled;
            SystemDefinitionChannelBrowser.ParametersView =
                !VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled;
            SystemDefinitionChannelBrowser.KeepTreeViewDisplayFilterInSync =
                !VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled;
            SystemDefinitionChannelBrowser.MouseRightButtonUp += SdfBrowserMouseRightButtonUp;
            SystemDefinitionChannelBrowser.MouseRightButtonDown += SdfBrowserMouseRightButtonDown;
            SystemDefinitionChannelBrowser.OnItemsSelectionChange += SystemDefinitionChannelBrowser_OnItemsSelectionChange;
            SystemDefinitionChannelBrowser.MouseLeave += SdfBrowserMouseLeave;
            // Exactly one of the two views is visible, depending on the toggle. Both are still
            // wired to the same mouse and selection handlers.
            SystemDefinitionChannelBrowser.Visibility = VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled
                ? Visibility.Collapsed
                : Visibility.Visible;
            SystemDefinitionChannelBrowser.MaintainExpandedOnRefresh = true;
            SystemDefinitionChannelBrowser.HideToolBar = VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled;
            SystemDefinitionChannelBrowser.AliasView = false;

            SystemDefinitionChannelBrowser.SetSystemDefinitionDisplayFilter(
                ISystemDefinitionBrowserFilterType.ReadableChannelsAndWaveforms,
                _allChannelsFilter,
                ISystemDefinitionBrowserFilterType.ReadableChannelsAndWaveforms,
                null,
                ISystemDefinitionBrowserFilterType.ReadableChannelsAndWaveforms,
                null);
        }

        /// <summary>
        /// Create an ITraverseNodeFilter that combines multiple filters by <see cref="TravNdCompoundFilter.CompoundEvaluation.Or" />
        /// </summary>
        private static ITraverseNodeFilter CreateUnionFilter(params ITraverseNodeFilter[] filters)
        {
            return new TravNdCompoundFilter(filters, TravNdCompoundFilter.CompoundEvaluation.Or);
        }

        private void InitializeSystemDefinitionTree()
        {
            SystemDefinitionTreeView = (ShellTreeView)GetTemplateChild("PART_systemDefinitionTree");
            ShellTreeViewMultiSelectionBehavior.SetIsMultiSelectionEnabled(SystemDefinitionTreeView, true);
            SystemDefinitionTreeView.MouseRightButtonUp += SdfBrowserMouseRightButtonUp;
            SystemDefinitionTreeView.MouseRightButtonDown += SdfBrowserMouseRightButtonDown;
            SystemDefinitionTreeView.MouseLeave += SdfBrowserMouseLeave;
            SystemDefinitionTreeView.SelectedItemChanged += SystemDefinitionTreeView_OnItemsSelectionChange;
            SystemDefinitionTreeView.Visibility = VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Clean up events
        /// </summary>
        internal void CleanUpEvents()
        {
            // The handler is removed only while the host can still provide the helper.
            if (!Host.IsDisposed)
            {
                WeakEventManager<VeriStandHelper, PropertyChangedEventArgs>.RemoveHandler(Host.GetSharedExportedValue<VeriStandHelper>(), nameof(VeriStandHelper.PropertyChanged), VeriStandHelperPropertyChanged);
            }
        }

        private void SystemDefinitionChannelBrowser_OnItemsSelectionChange(BaseNodeType[] selectedItems)
        {
            OnSelectionChanged(selectedItems);
        }

        private void SystemDefinitionTreeView_OnItemsSelectionChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selectedItems = GetSelectedItems();
            OnSelectionChanged(selectedItems);
        }

        public event EventHandler<SystemDefinitionTreeSelectionChangedEventArgs> SelectionChanged;

        protected virtual void OnSelectionChanged(BaseNodeType[] selectedItems)
        {
            SelectionChanged?.Invoke(this, new SystemDefinitionTreeSelectionChangedEventArgs(selectedItems));
        }

        private void SdfBrowserMouseLeave(object sender, MouseEventArgs e)
        {
            // There's an issue where the currently-selected node is reset when the user cancels their drag operation.
            // This is not ideal, because it also means that any other mouse details will be lost, like the mouse button state.
            // So to be safe, we'll just compare the left button state to what it currently is. If it's still being held down,
            // then we'll go ahead and start the drag.
            if (e.LeftButton is MouseButtonState.Pressed)
            {
                ViewModel.Dragging = true;
                StartPlacingDefaultElement();
            }
        }

        internal void StartPlacingDefaultElement()
        {
            if (ViewModel == null)
            {
                return;
            }
            var items = GetSelectedItems();
            if (items != null)
            {
                ViewModel.StartDropOperationWithDefaultControls(items);
            }
        }

        private void SelectTreeItem(MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            // Walks up from the clicked element to the enclosing TreeViewItem, so a right-click
            // selects the item under the pointer. The walk ends with null if there is none.
            while (element != null && element is not TreeViewItem)
            {
                element = (FrameworkElement)VisualTreeWalker.GetParent(element);
            }

            TreeViewItem treeViewItem = element as TreeViewItem;
            if (treeViewItem != null && !treeViewItem.IsSelected)
            {
                treeViewItem.IsSelected = true;
            }
        }

        private void SdfBrowserMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectTreeItem(e);
        }

        private void SdfBrowserMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectTreeItem(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ToolBar is null if Loaded fires before the template has been applied.
            if (ToolBar != null)
            {
                ((ShellToolBarViewModel<SystemDefinitionPaletteToolBarContent>)ToolBar.ViewModel).UpdateCommands(ViewModel.ToolBarContext);
            }
        }

        /// <summary>
        /// Refresh the control's visual contents to display the active system definition since it has
        /// changed.
        /// </summary>
        public void ShowSdfBrowser()
        {
            if (VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled)
            {
                PopupHelper.ShowSdfBrowser(_contentGrid, _noSdfTextBlock, Host, root =>
                {
                    SystemDefinitionTreeView.Items.Clear();
                    SystemDefinitionTreeView.Items.Add(new SystemDefinitionTreeItem(root));
                    OnBrowserRefreshed();
                });
            }
            else
            {
                PopupHelper.ShowSdfBrowser(SystemDefinitionChannelBrowser, _contentGrid, _noSdfTextBlock, Host);
                OnBrowserRefreshed();
            }
        }

        private void OnBrowserRefreshed()
        {
            var veristandHelper = Host.GetSharedExportedValue<VeriStandHelper>();
            // The watcher is null when there is no active definition, and assigning null also
            // drops the old subscription.
            StorageWatcher = veristandHelper.ActiveSystemDefinition?.DocumentType.StorageWatcher;
            // The modification flag is cleared after the browser shows the current definition, so
            // only later changes count as modifications.
            StorageWatcher?.ResetModificationFlag();
            ReapplyFilterIfNecessary();
            RefreshPending = false;
        }

        private void VeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var args = e.PropertyName;
            if (args == nameof(VeriStandHelper.SystemDefinitionPath))
            {
                ShowSdfBrowser();
            }
        }

        public void SelectNodes(IEnumerable<string> channelPaths)
        {
            if (ViewModel == null)
            {
                return;
            }
            VeriStandHelper veristandHelper = Host.GetSharedExportedValue<VeriStandHelper>();
            if (!veristandHelper.IsSystemDefinitionValid)
            {
                return;
            }
            Root root = veristandHelper.ActiveSystemDefinition.Root;

            if (VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled)
            {
                if (SystemDefinitionTreeView == null)
                {
                    return;
                }
                // channelPaths let's us specify a set of wanted paths and we want to find those paths
                // by walking from each base node in the path to the end.
                // Since this new style tree only uses one root node we can be sure that it is traversed every
                // time. Note that this isn't the most efficient way to do since every traversal basically
                // searches for the entire path again. This is ok right now since this is basically
                // a rare operation and it can be optimized if we need it later.
                List<SystemDefinitionTreeItem> segments = new();
                var root2 = (SystemDefinitionTreeItem)SystemDefinitionTreeView.Items[0];
                // Null paths and paths not found in the definition are skipped.
                foreach (var seg in channelPaths.Where(p => p != null))
                {
                    if (root.FindNodeByPath(seg, out var foundNode))
                    {
                        SystemDefinitionTreeItem container = null;
                        // A container is added only when Traverse reports success. The stop test
                        // ends the walk at the first match.
                        if (root2.Traverse(
                            i => i.BaseNode == foundNode.BaseNodeType,
                            i => container = i,
                            _ => container != null
                            ))
                        {
                            segments.Add(container);
                        }
                    }
                }

                // If no path resolved, the existing selection is left unchanged.
                if (segments.Count > 0)
                {
                    ShellTreeViewMultiSelectionBehavior.SetSelectedItems(SystemDefinitionTreeView, segments);
                    SystemDefinitionTreeView.InvalidateVisual();
                }
            }
            else
            {
                List<BaseNodeType> baseNodesForChannels = new List<BaseNodeType>();
                foreach (var segName in channelPaths.Where(p => p != null))
                {
                    if (root.FindNodeByPath(segName, out BaseNode foundNode))
                    {
                        baseNodesForChannels.Add(foundNode.BaseNodeType);
                    }
                }
                // As in the tree branch, the selection changes only when at least one path
                // resolved.
                if (SystemDefinitionChannelBrowser != null && baseNodesForChannels.Count > 0)
                {
                    SystemDefinitionChannelBrowser.SetCurrentSelections(baseNodesForChannels.ToArray());
                }
            }
        }

        /// <summary>
        /// Get the selected items being displayed in the SystemDefinitionBrowser.
        /// </summary>
        /// <returns>
        /// Returns an array of BaseNodeType
        /// </returns>
        public BaseNodeType[] GetSelectedItems()
        {
            var selectedItems = new BaseNodeType[] { };
            if (VeriStandFeatureToggles.IsNextGenStyledSystemDefinitionTreeEnabled)
            {
                selectedItems = SystemDefinitionTreeView != null
                    ? ShellTreeViewMultiSelectionBehavior.GetSelectedItems(SystemDefinitionTreeView)?.Cast<SystemDefinitionTreeItem>().Select(i => i.BaseNode).ToArray()
                    : null;
            }
            else if (SystemDefinitionChannelBrowser != null)
            {
                selectedItems = SystemDefinitionChannelBrowser.GetCurrentSelections(false);
            }
            // Never returns null. With no view or no selection, the result is an empty array.
            return selectedItems ?? new BaseNodeType[] { };
        }

        /// <summary>
        /// Determines whether the given visual element represents a currently visible and selected item.
        /// </summary>
        /// <param name="visual">A PlatformVisual to check</param>
        /// <returns>True if visual is the visual version of a visible, selected item; otherwise, false.</returns>
        public bool IsVisualForSelectedItem(PlatformVisual visual)
        {
            // If the visual is part of a TreeViewItem, see if that item is selected
            var baseNode = VisualTreeWalker.FindSelfOrAncestorOfType<TreeViewItem>(visual)?.Tag as BaseNodeType;
            if (baseNode != null)
            {
                return GetSelectedItems().Contains(baseNode);
            }

            var listItem = VisualTreeWalker.FindSelfOrAncestorOfType<ListBoxItem>(visual);
            if (listItem?.IsSelected == true)
            {
                // In the List view, the "Tags" in our array are WaveformCharts or SetValueReferenceControls, not the BaseNodeTypes we want. However, we set the BaseNodeName on the Tag of the parent ListBoxItem, so we can use that to determine if the visual's corresponding data item is selected.
                var baseNodeName = (visual.AsUIElement as TextBlock)?.Text;
                // In the list view, nodes are matched by Name, so any selected node with the same
                // name as the text counts.
                return GetSelectedItems().Any(i => i.Name == baseNodeName);
            }

            return false;
        }

        /// <summary>
        /// Activate the palette control that was passed in, so that it comes to the fore and has the keyboard focus if possible.
        /// </summary>
        /// <param name="site">The DocumentEditSite pointing to the current project.</param>
        /// <returns>The current SystemDefinitionPaletteControl, if present.</returns>
        public static SystemDefinitionPaletteControl Activate(DocumentEditSite site)
        {
            return ShowPaletteControl(site, true);
        }

        public static SystemDefinitionPaletteControl ShowPaletteControl(DocumentEditSite site, bool activate)
        {
            return site.ShowToolWindow(VeriStandGlobalConstants.VeriStandSystemDefinitionWindowId, activate).AsType<SystemDefinitionPaletteControl>();
        }

        /// <summary>
        /// Find the palette control in the tool windows of the given site.
        /// </summary>
        /// <param name="site">The DocumentEditSite pointing to the current project.</param>
        /// <returns>The current SystemDefinitionPaletteControl, if present.</returns>
        public static SystemDefinitionPaletteControl FindPaletteControl(DocumentEditSite site)
        {
            if (site == null)
            {
                return null;
            }
            return site.FindToolWindow(VeriStandGlobalConstants.VeriStandSystemDefinitionWindowId).AsType<SystemDefinitionPaletteControl>();
        }

        private static void OnClearSearchString(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Parameters that are not a palette control with a view model are ignored.
            if (parameter.Parameter is SystemDefinitionPaletteControl control && control.ViewModel != null)
            {
                control.ViewModel.ClearSearch();
            }
        }

        public enum PaletteFilter
        {
            None,
            AllItems,
            Aliases,
            UserChannels,
            SystemChannels,
            CalculatedChannels,
            ModelChannels,
            ModelParameters
        }

        /// <summary>
        /// _allChannelsFilter must stay above _allChannelsWithParametersFilter. Static initializers
        /// run in textual order, and swapping them would pass null into the second union.
        /// </summary>
        private static readonly ITraverseNodeFilter _allChannelsFilter = CreateUnionFilter(VeriStandHelper.ReadableChannelsAndWaveformsFilter, new TravNdMatchGUIDFilter(new string[]
        {
            "03D3B6B7-1485-13A6-567BE1E1E0DF999A",
            "7f9b2ef4-f3fc-4448-975a7018fe511e0d",
            "e11f4519-09e6-4fb0-99df-2967c4313d67",
            "2c11e122-dad9-44da-989c-a66ff203fa31",
            "A579F6FF-5680-1F22-249C-2C499E16CDB8",
            "03D3B791-1485-13A6-56D2B019287A4256"
        }));

        private static readonly ITraverseNodeFilter _allChannelsWithParametersFilter =
            CreateUnionFilter(_allChannelsFilter, new NonImportedParameterFilter());

        private class NodeSetFilter : ITraverseNodeFilter
        {
            private ISet<BaseNodeType> _set;

            public NodeSetFilter(ISet<BaseNodeType> set, Func<bool> shouldCancel = null)
            {
                _set = set;
                // The set is copied with ToArray because the loop adds to it; enumerating the live
                // set while it grows would throw.
                foreach (var node in set.ToArray())
                {
                    // Cancellation is checked once per node, so stopping leaves the set partly
                    // filled.
                    if (shouldCancel != null && shouldCancel())
                    {
                        break;
                    }
                    var parents = node.TravParentEnumerator;
                    // Climbs the ancestors only until one is already in the set. That ancestor is
                    // either an original member, which gets its own climb, or was added by an
                    // earlier climb that went on past it.
                    while (parents.MoveNext() && _set.Add(parents.Current))
                    {
                    }
                    AddChildrenIfNecessary(node, shouldCancel);
                }
            }

            private void AddChildrenIfNecessary(BaseNodeType node, Func<bool> shouldCancel)
            {
                foreach (var child in node.GetNodeChildren())
                {
                    if (shouldCancel != null && shouldCancel())
                    {
                        break;
                    }
                    // Recursion happens only into children that were newly added, so each subtree
                    // is walked at most once. An original member that is also a child still gets
                    // its subtree added when its own turn comes in the constructor loop.
                    if (_set.Add(child))
                    {
                        AddChildrenIfNecessary(child, shouldCancel);
                    }
                }
            }

            public bool CheckWithFilter(BaseNodeType node)
            {
                return _set.Contains(node);
            }
        }

        private class SpecificChannelTypeFilter : ITraverseNodeFilter
        {
            private IEnumerable<BaseNode> _validAncestors;

            private bool _channelsOnly;

            public SpecificChannelTypeFilter(PaletteFilter filter, Root root)
            {
                // This default GUID applies to any filter without its own case.
                string guid = "03D3BA22-1485-13A6-56BD17DA950CCD00";
                switch (filter)
                {
                    case PaletteFilter.UserChannels:
                        guid = "03D3B6B7-1485-13A6-567BE1E1E0DF999A";
                        break;
                    case PaletteFilter.SystemChannels:
                        guid = "03D3B753-1485-13A6-56B10ED0820CF410";
                        break;
                    case PaletteFilter.CalculatedChannels:
                        guid = "03D3B714-1485-13A6-56031C5F1CCB78A9";
                        break;
                    case PaletteFilter.ModelChannels:
                        guid = "03D3B976-1485-13A6-5604255F981010CE";
                        _channelsOnly = true;
                        break;
                    case PaletteFilter.ModelParameters:
                        guid = "03D3BB0C-1485-13A6-56E10CEFF755E7D3";
                        break;
                    default:
                        break;
                }
                // With no root, the valid ancestors are an empty array and CheckWithFilter rejects
                // every node.
                _validAncestors = root?.FindChildrenByGUID(guid) ?? new BaseNode[] { };
            }

            public bool CheckWithFilter(BaseNodeType node)
            {
                // The model-channel view excludes parameters. That covers ParameterType nodes and
                // channel nodes whose converted BaseNode is a ModelParameter.
                if (_channelsOnly && IsParameter(node))
                {
                    return false;
                }
                // A node passes when IsNodeRelative holds against any node found under the
                // selected GUID.
                return _validAncestors.Any(ancestor => node.IsNodeRelative(ancestor.BaseNodeType));
            }

            private bool IsParameter(BaseNodeType node)
            {
                if (node is ParameterType)
                {
                    return true;
                }
                else if (node is ChannelType)
                {
                    return Utilities.CreateBaseNodeFromSystemStorageNode(node) is ModelParameter;
                }
                return false;
            }
        }

        private class NonImportedParameterFilter : ITraverseNodeFilter
        {
            public bool CheckWithFilter(BaseNodeType node)
            {
                return node is ParameterType;
            }
        }

        private static ICommandEx _clearSearchStringCommand = new ShellRelayCommand(OnClearSearchString);

        /// <summary>
        /// Determine which types of nodes to show in the palette tree.
        /// </summary>
        public PaletteFilter SelectedPaletteFilter { get; private set; }

        /// <summary>
        /// Enable the filter. If false, SelectedPaletteFilter will be ignored and no filter
        /// will be applied to the tree.
        /// </summary>
        public bool EnablePaletteFilter
        {
            get
            {
                return _enablePaletteFilter;
            }
            set
            {
                // Refiltering runs only on an actual change; setting the same value does nothing.
                if (_enablePaletteFilter != value)
                {
                    _enablePaletteFilter = value;
                    AsyncHelpers.IgnoreAwait(ApplyFilterAsync());
                }
            }
        }

        public void SetPaletteFilter(PaletteFilter filter)
        {
            if (SelectedPaletteFilter != filter)
            {
                SelectedPaletteFilter = filter;
                bool filterWasEnabled = EnablePaletteFilter;
                EnablePaletteFilter = filter != PaletteFilter.None;
                // If the filter was already on, then we won't set the EnablePaletteFilter
                // property which will cause the filter to be applied. So we explicitly do that.
                if (filterWasEnabled && EnablePaletteFilter)
                {
                    AsyncHelpers.IgnoreAwait(ApplyFilterAsync());
                }
            }
        }


        private void ReapplyFilterIfNecessary()
        {
            // With the palette filter off and no committed search, the display filter set at
            // initialization is left as is.
            if (EnablePaletteFilter || !string.IsNullOrEmpty(ViewModel.CommittedSearchWord))
            {
                AsyncHelpers.IgnoreAwait(ApplyFilterAsync());
            }
        }

        /// <summary>
        /// Apply the current filter (or none if EnablePaletteFilter is false) to the SDF browser.
        /// The browser will return all of the node types specified in SelectedPaletteFilter.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Style", "CC0031:Check for null before calling a delegate", Justification = "Unclear")]
        public async Task ApplyFilterAsync()
        {
            // Every call takes a new session number, and the later checks compare it with
            // _filterSessions. Once a newer call has started, this call stops before touching the
            // tree, so only the latest filter request is applied. The counter is a uint and wraps
            // to zero on overflow; the comparison still works unless exactly 2^32 calls start in
            // between.
            uint sessionID = ++_filterSessions;
            bool expandingChildren = false;

            // Filter selection. With the palette filter off, the base channel filter is used and
            // SelectedPaletteFilter is ignored. AllItems widens it with parameters. Any other
            // non-None choice narrows it by And with the extra filter and expands the results.
            var filter = _allChannelsFilter;
            if (_enablePaletteFilter && SelectedPaletteFilter == PaletteFilter.AllItems)
            {
                filter = _allChannelsWithParametersFilter;
            }
            else if (_enablePaletteFilter && SelectedPaletteFilter != PaletteFilter.None)
            {
                filter = new TravNdCompoundFilter(new[] { filter, GetExtraFilter() }, TravNdCompoundFilter.CompoundEvaluation.And);
                expandingChildren = true;
            }

            // The host stays busy for the whole filter pass, including the background wait for the
            // search.
            using (Host.SetBusy())
            {
                SystemDefinitionChannelBrowser.SetSystemDefinitionDisplayFilter(
                    ISystemDefinitionBrowserFilterType.ReadableChannelsAndWaveforms,
                    filter,
                    ISystemDefinitionBrowserFilterType.ReadableChannelsAndWaveforms,
                    null);

                if (!string.IsNullOrEmpty(ViewModel.CommittedSearchWord))
                {
                    SystemDefinitionChannelBrowser.SetSearchStringAndBeginSearch(ViewModel.CommittedSearchWord);
                    // The search result set is turned into a NodeSetFilter off the UI thread.
                    // IsSearching is polled with Task.Yield until the browser's search is done, so
                    // the result set is complete before it is read.
                    await Host.ContinueOnBackground();
                    while (SystemDefinitionChannelBrowser.IsSearching)
                    {
                        await Task.Yield();
                    }
                    if (sessionID == _filterSessions)
                    {
                        // The shouldCancel delegate lets a newer session stop the node-set walk
                        // early. A cancelled set is partial, but it is never used, because the
                        // session check below fails.
                        filter = new TravNdCompoundFilter(new[] {
                            new NodeSetFilter(SystemDefinitionChannelBrowser.GetSearchResultsAsNodeSet(), () => sessionID != _filterSessions),
                            filter
                        }, TravNdCompoundFilter.CompoundEvaluation.And);
                    }
                    // The calls below touch the browser's tree, so execution must be back on the
                    // UI thread first.
                    await Host.ContinueOnUI();
                    expandingChildren = true;
                }

                if (sessionID == _filterSessions)
                {
                    if (expandingChildren)
                    {
                        // Keeping expanded state is switched off only around the filter change and
                        // ExpandAll, so the tree ends up fully expanded. The saved value is then
                        // restored so later refreshes behave as before.
                        var maintainExpanded = SystemDefinitionChannelBrowser.MaintainExpandedOnRefresh;
                        SystemDefinitionChannelBrowser.MaintainExpandedOnRefresh = false;
                        SystemDefinitionChannelBrowser.SetTreeViewDisplayFilter(filter);
                        SystemDefinitionChannelBrowser.ExpandAll();
                        SystemDefinitionChannelBrowser.MaintainExpandedOnRefresh = maintainExpanded;
                    }
                    else
                    {
                        SystemDefinitionChannelBrowser.SetTreeViewDisplayFilter(filter);
                    }
                }
            }
        }

        private ITraverseNodeFilter GetExtraFilter()
        {
            switch (SelectedPaletteFilter)
            {
                case PaletteFilter.Aliases:
                    return new TravNdMatchNodeTypeFilter(NodeType.Alias);
                case PaletteFilter.UserChannels:
                case PaletteFilter.SystemChannels:
                case PaletteFilter.CalculatedChannels:
                case PaletteFilter.ModelChannels:
                case PaletteFilter.ModelParameters:
                    return new SpecificChannelTypeFilter(SelectedPaletteFilter, Host.GetActiveSystemDefinition()?.Root);
                default:
                    Log.ReportErrorInternal(0x2AE25375, $"No filter exists for {SelectedPaletteFilter}");
                    return null;
            }
        }

        private SystemStorageWatcher _storageWatcher;

        private bool _enablePaletteFilter;

        private uint _filterSessions;
    }
}
