using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// A <see cref="FilteredTreeViewDialogViewModel{T}"/> for the Model Signal Viewer tool.
    /// </summary>
    internal class ModelSignalTreeViewDialogViewModel : FilteredTreeViewDialogViewModel<BaseNode>
    {
        private ICompositionHost _host;
        private SelectedSignalsInformation _selectedSignalPaths;
        private IList<BaseNode> _currentlySelectedSignals;
        private TreeSignalsInformation _signalInformation;

        /// <summary>
        /// Constructor for <see cref="ModelSignalTreeViewDialogViewModel"/>.
        /// </summary>
        /// <param name="site">The site of the dialog.</param>
        /// <param name="host">The Composition Host.</param>
        /// <param name="selectedSignalPaths">The signals that were selected before opening the dialog.</param>
        public ModelSignalTreeViewDialogViewModel(DocumentEditSite site, ICompositionHost host, SelectedSignalsInformation selectedSignalPaths) : base(site)
        {
            _host = host;
            _selectedSignalPaths = selectedSignalPaths;
        }

        /// <summary>
        /// Gets the dialog title of the <see cref="FilteredTreeViewDialogViewModel{T}"/> object.
        /// </summary>
        public override string DialogTitle
        {
            get
            {
                return "Select Signals";
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="IFilteredTreeViewDataItem{T}"/> objects for display in the <see cref="FilteredTreeViewDialog"/>.
        /// </summary>
        /// <returns>Returns a collection of <see cref="IFilteredTreeViewDataItem{T}"/> objects for display in the <see cref="FilteredTreeViewDialog"/>.</returns>
        protected async override Task<IEnumerable<IFilteredTreeViewDataItem<BaseNode>>> GetDialogItemsAsync()
        {
            // Recreated on each load so the target and model lookups in GetSctSignals match the
            // hierarchy last built.
            _signalInformation = new TreeSignalsInformation();
            var modelBrowserDataItems = new List<IFilteredTreeViewDataItem<BaseNode>>();
            return SignalTreeViewUtilities.GetTargetModelSignalHierarchy(_host, _selectedSignalPaths, modelBrowserDataItems, _signalInformation).ToList();
        }

        /// <summary>
        /// Initialize the view.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        protected override void Initialize(FilteredTreeViewDialog dialog)
        {
            base.Initialize(dialog);
            // Caps the size at the initial height and width, so the dialog cannot be enlarged.
            dialog.MaxHeight = dialog.Height;
            dialog.MaxWidth = dialog.Width;
            // Shows one tree level at a time, collapsed, without jumping to the preselected
            // signals.
            dialog.FilteredTreeView.AllNodesExpandedAtStartup = false;
            dialog.FilteredTreeView.DisplayInitiallySelectedItems = false;
            dialog.FilteredTreeView.LayoutMode = NationalInstruments.Controls.Shell.FilteredTreeView.FilteredTreeViewLayoutMode.SingleTreeLevel;
            dialog.FilteredTreeView.TreeViewItemTemplate = dialog.FilteredTreeView.FindResource(HmiCoreResourceKeys.FilteredTreeViewDataTemplateKey) as HierarchicalDataTemplate;
        }

        /// <summary>
        /// Gets all selected items from an enumeration of selected items.
        /// </summary>
        /// <param name="selectedLeafItems">The selected items.</param>
        /// <returns>The selected items.</returns>
        protected override IEnumerable<BaseNode> GetAllSelectedItems(IEnumerable<BaseNode> selectedLeafItems)
        {
            // Ignores the argument and returns the snapshot taken in UpdateModel. It is null until
            // UpdateModel has run.
            return _currentlySelectedSignals;
        }

        /// <inheritdoc/>
        protected override void UpdateModel()
        {
            base.UpdateModel();
            // Copied to a list, so it keeps this selection even if SelectedLeafItems changes
            // later.
            _currentlySelectedSignals = SelectedLeafItems.ToList();
        }

        /// <summary>
        /// Gets the model signals that have been selected from the tree view dialog, the signal name, and the containing target name and model name.
        /// </summary>
        /// <returns>The signals that have been selected from the tree view dialog.</returns>
        internal IList<ModelSignalRowModel> GetSctSignals()
        {
            var selectedItems = _currentlySelectedSignals.ToList();
            var signals = new List<ModelSignalRowModel>();
            foreach (var item in selectedItems)
            {
                // Every selected leaf must be a ModelSignal; any other node type fails the cast.
                var modelSignal = (ModelSignal)item;
                int signalIndex = modelSignal.Index;

                var targetName = _signalInformation.TryGetTargetNameForSignalWithId(item.NodeID);
                var modelName = _signalInformation.TryGetModelNameForSignalWithId(item.NodeID);

                // Signals whose target or model name cannot be resolved are left out, so the
                // result can be shorter than the selection.
                if (!string.IsNullOrEmpty(targetName) && !string.IsNullOrEmpty(modelName))
                {
                    signals.Add(new ModelSignalRowModel(targetName, modelName, TreeViewUtilities.GetModelPathFromBaseNode(item), signalIndex, _host));
                }
            }

            return signals;
        }
    }
}
