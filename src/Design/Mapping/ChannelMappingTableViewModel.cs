using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Restricted;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.Utilities;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Provides a view model for <see cref="ChannelMappingTable"/>.
    /// </summary>
    public class ChannelMappingTableViewModel : DocumentEditControlViewModel
    {
        /// <summary>
        /// The collection of all mappings in the definition.
        /// </summary>
        private ChannelMappingCollection _mappings;

        /// <summary>
        /// The transaction manager currently watched for changes.
        /// </summary>
        private ITransactionManager _watchedTransactionManager;

        /// <summary>
        /// Backing field for "MappingSummary".
        /// </summary>
        private string _mappingSummary;

        /// <summary>
        /// Backing field for "UnmappedSummary".
        /// </summary>
        private string _unmappedSummary;

        /// <summary>
        /// Backing field for "SelectionHeader".
        /// </summary>
        private string _selectionHeader;

        /// <summary>
        /// Backing field for "ShowingMappingSummary".
        /// </summary>
        private bool _showingMappingSummary;

        /// <summary>
        /// Backing field for "ShowingUnmappedChannels".
        /// </summary>
        private bool _showingUnmappedChannels;

        /// <summary>
        /// Specifies the items to show in the mapping summary. The "data context" of the visualization.
        /// </summary>
        private List<IViewModel> _filter = new List<IViewModel>();

        /// <summary>
        /// A backing list that tracks all unmapped channels in the definition.
        /// </summary>
        private List<string> _allUnmappedChannels = new List<string>();

        /// <summary>
        /// Backing field for "Mappings". Used when nothing is selected so there's more to show.
        /// </summary>
        private IReadOnlyList<ChannelMapping> _filteredMappings = new List<ChannelMapping>();

        /// <summary>
        /// Backing field for "UnmappedChannels".
        /// </summary>
        private IReadOnlyList<string> _filteredUnmappedChannels = new List<string>();

        /// <summary>
        /// Tracks the caching of the current tab state so that it can be restored once collapsed ends.
        /// </summary>
        private bool _cachedShowingMappingSummary = true;

        /// <summary>
        /// Gets the enumeration of mappings that are displayed.
        /// </summary>
        public IEnumerable<ChannelMapping> Mappings => _filteredMappings;

        /// <summary>
        /// Gets the enumeration of unmapped channels that are displayed.
        /// </summary>
        public IEnumerable<string> UnmappedChannels => _filteredUnmappedChannels;

        /// <summary>
        /// Gets or sets a value indicating whether or not the mapping summary is being displayed.
        /// </summary>
        public bool ShowingMappingSummary
        {
            get
            {
                // Re-syncs the tab flags with the collapsed state before reading, so a binding
                // never sees a tab marked shown while the table is collapsed.
                EnsureValidTabShown();
                return _showingMappingSummary;
            }

            set
            {
                if (_showingMappingSummary != value)
                {
                    _showingMappingSummary = value;
                }

                // Raised even when the value did not change, so a binding that pushed the same
                // value still gets a refresh.
                NotifyPropertyChanged("ShowingMappingSummary");

                // if they're trying to display the mapping summary, ensure we're not collapsed and we're not showing the unmapped channels.
                if (value)
                {
                    // Setting true clears the other tab through its setter. That setter only
                    // cascades when given true, so passing false there ends the mutual calls after
                    // one step.
                    IsChannelTableCollapsed = false;
                    ShowingUnmappedChannels = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the list of unmapped channels is being displayed.
        /// </summary>
        public bool ShowingUnmappedChannels
        {
            get
            {
                EnsureValidTabShown();
                return _showingUnmappedChannels;
            }

            set
            {
                if (_showingUnmappedChannels != value)
                {
                    _showingUnmappedChannels = value;
                }

                // Raised unconditionally, as in ShowingMappingSummary.
                NotifyPropertyChanged("ShowingUnmappedChannels");

                // if they're trying to display the unmapped channel list, ensure we're not collapsed and we're not showing the mapping summary.
                if (value)
                {
                    IsChannelTableCollapsed = false;
                    // Passing false ends the cascade, because ShowingMappingSummary only reaches
                    // back here when set to true.
                    ShowingMappingSummary = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the string that indicates how many items are in the mapping summary.
        /// </summary>
        public string MappingSummary
        {
            get
            {
                return _mappingSummary;
            }

            set
            {
                if (_mappingSummary != value)
                {
                    _mappingSummary = value;
                    NotifyPropertyChanged("MappingSummary");
                }
            }
        }

        /// <summary>
        /// Gets or sets the string that indicates how many items are in the unmapped summary.
        /// </summary>
        public string UnmappedSummary
        {
            get
            {
                return _unmappedSummary;
            }

            set
            {
                if (_unmappedSummary != value)
                {
                    _unmappedSummary = value;
                    NotifyPropertyChanged("UnmappedSummary");
                }
            }
        }

        /// <summary>
        /// Gets or sets the string that is displayed in the header of the <see cref="ChannelMappingTable"/>.
        /// </summary>
        public string SelectionHeader
        {
            get
            {
                return _selectionHeader;
            }

            set
            {
                if (_selectionHeader != value)
                {
                    _selectionHeader = value;
                    NotifyPropertyChanged("SelectionHeader");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is channel table collapsed].
        /// </summary>
        public bool IsChannelTableCollapsed
        {
            // The collapsed state lives on the document rather than here. Changes made elsewhere
            // arrive through HandleDocumentPropertyChanged.
            get => Document.IsChannelTableCollapsed;
            set => Document.IsChannelTableCollapsed = value;
        }

        /// <summary>
        /// Keeps the rule that exactly one tab is shown when expanded and none when collapsed.
        /// Example: with the mapping summary shown, collapsing caches true and clears both flags.
        /// Expanding then restores summary = true and unmapped = false. If the unmapped list was
        /// shown, the cache is false and that list comes back instead.
        /// </summary>
        private void EnsureValidTabShown()
        {
            bool neitherShowing = !(_showingMappingSummary || _showingUnmappedChannels);
            if (IsChannelTableCollapsed && !neitherShowing)
            {
                _cachedShowingMappingSummary = _showingMappingSummary;
                _showingMappingSummary = false;
                _showingUnmappedChannels = false;
            }
            else if (!IsChannelTableCollapsed && neitherShowing)
            {
                _showingMappingSummary = _cachedShowingMappingSummary;
                _showingUnmappedChannels = !_cachedShowingMappingSummary;
            }
        }

        /// <summary>
        /// Gets the <see cref="TargetDefinitionDocument"/> that is being edited in the <see cref="ChannelMappingTable"/>.
        /// </summary>
        public TargetDefinitionDocument Document
        {
            get
            {
                return (TargetDefinitionDocument)base.Document;
            }
        }

        /// <inheritdoc/>
        protected override void Initialize(IDocumentEditControlInfo info)
        {
            base.Initialize(info);

            // Load the mapping list.
            RefreshMappings();

            // Listen to modifications
            WatchedTransactionManager = Document.Definition.TransactionManager;

            // Collapse changes made on the document must re-sync the tab flags, so this view model
            // listens to it.
            Document.PropertyChanged += HandleDocumentPropertyChanged;
        }

        private void HandleDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsChannelTableCollapsed))
            {
                // Re-syncs first so the tab notifications that follow report the adjusted flags.
                EnsureValidTabShown();
                NotifyPropertyChanged(nameof(IsChannelTableCollapsed));
                NotifyPropertyChanged(nameof(ShowingMappingSummary));
                NotifyPropertyChanged(nameof(ShowingUnmappedChannels));
            }
        }

        /// <summary>
        /// Sets the source model transaction manager we are currently watching for changes.
        /// </summary>
        private ITransactionManager WatchedTransactionManager
        {
            set
            {
                // Detaches from the previous manager before switching, so refreshes only follow
                // transactions on the current definition.
                if (_watchedTransactionManager != null)
                {
                    TransactionStateChangedEventManager.RemoveListener(_watchedTransactionManager, this);
                }

                _watchedTransactionManager = value;

                if (_watchedTransactionManager != null)
                {
                    // Weak-event subscription. Changes are delivered to ReceiveWeakEvent, and the
                    // manager does not keep this view model alive.
                    TransactionStateChangedEventManager.AddListener(_watchedTransactionManager, this);
                }
            }
        }

        /// <summary>
        /// Gets or sets filter which specifies the subset of values to display in the mapping summary label.
        /// </summary>
        public List<IViewModel> Filter
        {
            get
            {
                return _filter;
            }

            private set
            {
                // The comparison is order-sensitive. The same items in the same order skip the
                // recalculation, while a reordered selection recalculates.
                if (!_filter.SequenceEqual(value))
                {
                    _filter = value;
                    UpdateFilteredResults();
                }
            }
        }

        /// <summary>
        /// This function is responsible for partitioning a set of channel mappings, and determining what is selected versus what isn't.
        /// </summary>
        internal void RefreshMappings()
        {
            Target target = Document.Definition.Target;
            SystemDefinition definition = Document.Definition.GetSystemDefinition();
            // Without a target or system definition, the previous mappings and summaries are left
            // as they are.
            if (definition == null || target == null)
            {
                return;
            }

            // Compute a mapping list from the definition, anchored at the target node path.
            _mappings = new ChannelMappingCollection(definition, target.NodePath);

            // build a list of channels without mappings from the target node and the alias node.
            _allUnmappedChannels = target.BaseNodeType.GetDescendantChannels().Select(n => n.NodePath).Where(path => !_mappings.IsMapped(path)).ToList();
            // Alias channels are added only if they resolve to a channel owned by this target and
            // are unmapped. Aliases pointing at other targets are left out.
            _allUnmappedChannels.AddRange(definition.Root.GetAliases().BaseNodeType.GetDescendantChannels(baseNodeType => IsUnmappedOnSameTarget(baseNodeType, target)).Select(baseNodeType => baseNodeType.NodePath));
            UpdateFilteredResults();
        }

        /// <summary>
        /// Recalculates the number of mappings and unmapped channels associated with the current filter settings, and then
        /// raises property changed events for those values so they can update in the UI.
        /// </summary>
        private void UpdateFilteredResults()
        {
            string oneItemResult = LocalizedStrings.ChannelTableHeader_OneItemSelected_FormatString;
            string multipleItemsResult = LocalizedStrings.ChannelTableHeader_MultipleItemsSelected_FormatString;

            string selectionHeader = string.Empty;

            // Before the first successful refresh there is nothing to count. The summaries and
            // header keep their current values.
            if (_mappings == null)
            {
                return;
            }

            // Starts from the whole definition. This is replaced only when the filter holds nodes
            // or wires; any other view models in the filter are ignored.
            _filteredMappings = _mappings;
            _filteredUnmappedChannels = _allUnmappedChannels;

            List<MappingDiagramNodeViewModel> nodes = _filter.OfType<MappingDiagramNodeViewModel>().ToList();
            List<MappingDiagramWireViewModel> wires = _filter.OfType<MappingDiagramWireViewModel>().ToList();

            // If the editor contains selected items, reflect the filtered state.
            if (nodes.Any() || wires.Any())
            {
                // convert to a hash set so LINQ doesn't need to do so multiple times.
                var nodePaths = nodes.SelectMany(n => n.Model.GetDescendantChannels()).Select(n => n.NodePath).ToHashSet();
                // A wire contributes the base nodes behind the terminal its source end connects
                // to. Wires with no source or connected terminal, or whose terminal is not a
                // MappingDiagramNodeTerminal, contribute nothing.
                nodePaths.AddRange(wires
                                  .Select(w => w.Wire.SourceTerminal?.ConnectedTerminal)
                                  .WhereNotNull()
                                  .OfType<MappingDiagramNodeTerminal>()
                                  .SelectMany(t => t.BaseNodes)
                                  .Select(b => b.NodePath));

                // If any mapping contains a selected item, we show it
                _filteredMappings = _mappings.Where(m => nodePaths.Contains(m.Source) || nodePaths.Contains(m.Destination)).ToList();

                // If the selection is only of one item the text will be different
                selectionHeader = GetFormatStringForCount(nodes.Count + wires.Count, oneItemResult, multipleItemsResult);

                _filteredUnmappedChannels = GetUnmappedChannelListForSelection(nodes, wires);
            }

            int unmappedCount = _filteredUnmappedChannels.Count();
            // Example: 1 gives "1 mapping" and 0 gives "0 mappings".
            MappingSummary = GetFormatStringForCount(_filteredMappings.Count, "{0} mapping", "{0} mappings");
            UnmappedSummary = GetFormatStringForCount(unmappedCount, "{0} unmapped channel", "{0} unmapped channels");
            SelectionHeader = selectionHeader;
            // Always raised, because both displayed lists were reassigned above even when their
            // contents are equal.
            NotifyPropertyChanged("Mappings");
            NotifyPropertyChanged("UnmappedChannels");
        }

        /// <summary>
        /// Merges three sources. The first is unmapped descendants of nodes connected to the system
        /// definition. The second is terminal entries whose base node is gone, shown in the removed
        /// format. The third is the wires' unmapped channels, with removed ones in the removed
        /// format. The result is duplicate-free and keeps first-seen order.
        /// </summary>
        private IReadOnlyList<string> GetUnmappedChannelListForSelection(
            List<MappingDiagramNodeViewModel> nodes,
            List<MappingDiagramWireViewModel> wires)
        {
            var unmappedDescendantsFromNodes = nodes
                .Where(n => n.Model.IsConnectedToSystemDefinition)
                .SelectMany(n => n.Model.GetDescendantChannels().Where(NotMapped))
                .Select(n => n.NodePath);

            var unmappedChannelsFromNodes = nodes
                .SelectMany(n => n.Model.MappingTerminals.SelectMany(t => t.BaseNodeWrappers))
                .Where(w => w.BaseNode == null)
                .Select(w => GetRemovedChannelString(w.NodePath));

            var unmappedChannelsFromWires = wires
                .SelectMany(viewModel => viewModel.Wire.GetUnmappedAndRemovedChannels())
                .Select(wrapper => wrapper.BaseNode != null ? wrapper.NodePath : GetRemovedChannelString(wrapper.NodePath));

            return unmappedDescendantsFromNodes
                .Union(unmappedChannelsFromNodes)
                .Union(unmappedChannelsFromWires)
                .Distinct()
                .ToList();
        }

        internal static string GetRemovedChannelString(string nodePath)
        {
            // Wraps a path in the localized removed-content format. This lets removed channels be
            // told apart from live ones in the unmapped list.
            return string.Format(CultureInfo.InvariantCulture, LocalizedStrings.ChannelTable_RemovedContent_Format, nodePath);
        }

        internal static string GetFormatStringForCount(int selectionCount, string oneItemResult, string multipleItemsResult)
        {
            // Only exactly one uses the singular format. Zero and negative counts use the plural
            // one.
            string format = selectionCount == 1 ? oneItemResult : multipleItemsResult;
            return string.Format(CultureInfo.InvariantCulture, format, selectionCount);
        }

        private bool IsUnmappedOnSameTarget(BaseNodeType baseNodeType, Target target)
        {
            var channel = baseNodeType.ResolveToAChannel();
            // Anything that does not resolve to a channel is excluded, as is a channel owned by
            // another target.
            return channel != null
                   && NotMapped(baseNodeType)
                   && channel.GetOwningTarget() == target.BaseNodeType;
        }

        /// <inheritdoc/>
        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only transactions that may have touched the system definition trigger the full
            // refresh. The cast relies on this manager delivering TransactionEventArgs.
            if (managerType == typeof(TransactionStateChangedEventManager)
                && ((TransactionEventArgs)e).PotentiallyModifiedSystemDefinition())
            {
                RefreshMappings();
            }

            // The base handler runs for every event, whether or not a refresh happened.
            return base.ReceiveWeakEvent(managerType, sender, e);
        }

        internal void FilterBySelection(IEnumerable<IViewModel> selectedItems)
        {
            Filter = selectedItems.ToList();
        }

        /// <summary>
        /// Reads _mappings without a null check. Every caller runs only after RefreshMappings has
        /// assigned it.
        /// </summary>
        private bool NotMapped(BaseNodeType node) => !_mappings.IsMapped(node.NodePath);
    }
}
