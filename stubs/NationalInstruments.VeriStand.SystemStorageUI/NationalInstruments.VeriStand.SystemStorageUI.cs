// Stand-in for VeriStand's system storage browser (namespace NationalInstruments.VeriStand.SystemStorageUI): a WPF tree of
// the nodes of a system definition with display filters, selections and search; written from the plug-in's callers;
// not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.SystemStorageUI
{
    /// <summary>How a display filter is applied.</summary>
    public enum ISystemDefinitionBrowserFilterType
    {
        System,
        And,
        ShowMatchingNodes,
        ChannelsAndAliases,
        ChannelsWithoutAliases,
        ReadableChannelsAndWaveforms,
        Variable,
    }

    /// <summary>Browses a system definition from <see cref="StartNode"/>: shows the nodes the display filters accept
    /// (a section is shown when something below it is), reports selections and double clicks.</summary>
    public partial class StorageChannelAndAliasBrowser : UserControl
    {
        private readonly TreeView _tree = new TreeView();
        private readonly List<BaseNodeType> _checked = new List<BaseNodeType>();
        private readonly List<BaseNodeType> _selected = new List<BaseNodeType>();
        private BaseNodeType _startNode;
        private ITraverseNodeFilter _channelFilter;
        private ITraverseNodeFilter _aliasFilter;
        private ITraverseNodeFilter _parameterFilter;
        private ITraverseNodeFilter _treeViewFilter;
        private HashSet<BaseNodeType> _searchResults = new HashSet<BaseNodeType>();

        public StorageChannelAndAliasBrowser()
        {
            Content = _tree;
            _tree.SelectedItemChanged += (sender, args) =>
            {
                _selected.Clear();
                if ((args.NewValue as TreeViewItem)?.Tag is BaseNodeType node)
                {
                    _selected.Add(node);
                }

                OnItemsSelectionChange?.Invoke(_selected.ToArray());
            };
            _tree.MouseDoubleClick += (sender, args) =>
            {
                if ((_tree.SelectedItem as TreeViewItem)?.Tag is BaseNodeType node)
                {
                    OnDblClicked?.Invoke(node);
                }
            };
        }

        public event Action<BaseNodeType[]> OnItemsSelectionChange;

        public event Action<BaseNodeType[]> OnCheckBoxSelectionsChange;

        public event Action<BaseNodeType> OnDblClicked;

        public BaseNodeType StartNode
        {
            get => _startNode;
            set
            {
                _startNode = value;
                Refresh();
            }
        }

        public ISystemDefinitionBrowserFilterType DisplayFilter { get; set; } = ISystemDefinitionBrowserFilterType.System;

        public bool AliasView { get; set; } = true;

        public bool ParametersView { get; set; }

        public bool AllowParametersInChannelView { get; set; }

        public bool KeepTreeViewDisplayFilterInSync { get; set; }

        public bool MaintainExpandedOnRefresh { get; set; }

        public bool MultipleSelection { get; set; }

        public bool HideToolBar { get; set; }

        public bool HideDisabledTargets { get; set; }

        public bool ShowCheckBox { get; set; }

        public bool IsSearching { get; private set; }

        /// <summary>Sets the filters for channels, aliases and model parameters (a null filter accepts everything).</summary>
        public void SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType channelFilterType, ITraverseNodeFilter channelFilter,
            ISystemDefinitionBrowserFilterType aliasFilterType = ISystemDefinitionBrowserFilterType.System, ITraverseNodeFilter aliasFilter = null,
            ISystemDefinitionBrowserFilterType parameterFilterType = ISystemDefinitionBrowserFilterType.System, ITraverseNodeFilter parameterFilter = null)
        {
            DisplayFilter = channelFilterType;
            _channelFilter = channelFilter;
            _aliasFilter = aliasFilter;
            _parameterFilter = parameterFilter;
            Refresh();
        }

        /// <summary>An additional filter on the nodes shown in the tree.</summary>
        public void SetTreeViewDisplayFilter(ITraverseNodeFilter filter)
        {
            _treeViewFilter = filter;
            Refresh();
        }

        /// <summary>True when the node passes the display filter for its kind (alias, parameter or other node).</summary>
        public bool IsNodeMeetFilterSelection(BaseNodeType node)
        {
            if (node == null)
            {
                return false;
            }

            if (HideDisabledTargets && node.TravParentEnumerator.AsEnumerable().Append(node).Any(n => n.GetBooleanProperty("Disable Target", out var disabled) && disabled))
            {
                return false;
            }

            if (node is AliasType)
            {
                return AliasView && (_aliasFilter?.CheckWithFilter(node) ?? true);
            }

            if (node is ParameterType)
            {
                return (ParametersView || AllowParametersInChannelView) && (_parameterFilter?.CheckWithFilter(node) ?? true);
            }

            return _channelFilter?.CheckWithFilter(node) ?? true;
        }

        public BaseNodeType[] GetCurrentSelections(bool leafNodesOnly) =>
            _selected.Where(n => !leafNodesOnly || !n.GetNodeChildren().Any()).ToArray();

        public BaseNodeType GetCurrentSelection(bool leafNodesOnly) => GetCurrentSelections(leafNodesOnly).FirstOrDefault();

        public void SetCurrentSelection(BaseNodeType node) => SetCurrentSelections(node == null ? new BaseNodeType[0] : new[] { node });

        public void SetCurrentSelections(BaseNodeType[] nodes)
        {
            _selected.Clear();
            _selected.AddRange((nodes ?? new BaseNodeType[0]).Where(n => n != null).Take(MultipleSelection ? int.MaxValue : 1));
            OnItemsSelectionChange?.Invoke(_selected.ToArray());
        }

        public BaseNodeType[] GetCheckBoxSelections(bool leafNodesOnly) =>
            _checked.Where(n => !leafNodesOnly || !n.GetNodeChildren().Any()).ToArray();

        public void SetCheckBoxSelections(BaseNodeType[] nodes)
        {
            _checked.Clear();
            _checked.AddRange((nodes ?? new BaseNodeType[0]).Where(n => n != null));
            OnCheckBoxSelectionsChange?.Invoke(_checked.ToArray());
        }

        /// <summary>Finds the shown nodes whose name contains the text (case-insensitive).</summary>
        public void SetSearchStringAndBeginSearch(string searchText)
        {
            IsSearching = true;
            _searchResults = new HashSet<BaseNodeType>(string.IsNullOrEmpty(searchText) || _startNode == null
                ? Enumerable.Empty<BaseNodeType>()
                : _startNode.GetNodeChildren(true).Where(n => n.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 && IsNodeMeetFilterSelection(n)));
            IsSearching = false;
        }

        public ISet<BaseNodeType> GetSearchResultsAsNodeSet() => new HashSet<BaseNodeType>(_searchResults);

        public void ExpandAll() => SetExpanded(_tree.Items, true);

        public void CollapseAll() => SetExpanded(_tree.Items, false);

        public void FocusSearchBox() => _tree.Focus();

        private static void SetExpanded(ItemCollection items, bool expanded)
        {
            foreach (var item in items.OfType<TreeViewItem>())
            {
                item.IsExpanded = expanded;
                SetExpanded(item.Items, expanded);
            }
        }

        private void Refresh()
        {
            _tree.Items.Clear();
            if (_startNode == null)
            {
                return;
            }

            foreach (var child in _startNode.GetNodeChildren())
            {
                var item = CreateItem(child);
                if (item != null)
                {
                    _tree.Items.Add(item);
                }
            }
        }

        private TreeViewItem CreateItem(BaseNodeType node)
        {
            var childItems = node.GetNodeChildren().Select(CreateItem).Where(i => i != null).ToList();
            var shown = (_treeViewFilter?.CheckWithFilter(node) ?? true) && IsNodeMeetFilterSelection(node);
            if (!shown && childItems.Count == 0)
            {
                return null;
            }

            var item = new TreeViewItem { Header = node.Name, Tag = node, IsExpanded = MaintainExpandedOnRefresh };
            if (ShowCheckBox)
            {
                var checkBox = new CheckBox { Content = node.Name, IsChecked = _checked.Contains(node) };
                checkBox.Checked += (s, e) => ToggleChecked(node, true);
                checkBox.Unchecked += (s, e) => ToggleChecked(node, false);
                item.Header = checkBox;
            }

            foreach (var childItem in childItems)
            {
                item.Items.Add(childItem);
            }

            return item;
        }

        private void ToggleChecked(BaseNodeType node, bool isChecked)
        {
            _checked.Remove(node);
            if (isChecked)
            {
                _checked.Add(node);
            }

            OnCheckBoxSelectionsChange?.Invoke(_checked.ToArray());
        }
    }

    internal static partial class EnumeratorExtensions
    {
        internal static IEnumerable<T> AsEnumerable<T>(this IEnumerator<T> enumerator)
        {
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }
    }
}
