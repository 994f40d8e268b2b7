/*
 * Dialog view model for picking a simulation model's signals or parameters to import.
 * GetDialogItemsAsync builds the tree and records the nodes the helper puts in the passed list as
 * initially selected. UpdateModel compares the user's final leaf selection with that set: it
 * imports the selected nodes and removes the ones that were selected before but no longer are.
 * ShouldShowDialog first probes the model; on a VeriStandException it stores the message as
 * LastLoadError and hides the dialog.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseNode = NationalInstruments.VeriStand.SystemDefinitionAPI.BaseNode;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    internal class SignalsAndParametersTreeViewDialogViewModel : FilteredTreeViewDialogViewModel<BaseNode>
    {
        private readonly SimulationModel _model;
        private readonly ModelItemHierarchy _type;

        /// <summary>
        /// Filled by GetDialogItemsAsync, so it must run before UpdateModel.
        /// </summary>
        private HashSet<BaseNode> _initiallySelected;

        public override string DialogTitle
        {
            get
            {
                // Only Parameters gets the parameters title; any other hierarchy value falls
                // through to the signals title.
                switch (_type)
                {
                    case ModelItemHierarchy.Parameters:
                        return LocalizedStrings.ImportParametersTitle;
                }

                return LocalizedStrings.ImportSignalsTitle;
            }
        }

        public SignalsAndParametersTreeViewDialogViewModel(
            DocumentEditSite site,
            SimulationModel model,
            ModelItemHierarchy type) : base(site)
        {
            this._model = model;
            this._type = type;
        }

        protected override async Task<IEnumerable<IFilteredTreeViewDataItem<BaseNode>>> GetDialogItemsAsync()
        {
            var items = new List<IFilteredTreeViewDataItem<BaseNode>>();
            // The helper returns the tree items and also fills the items list, whose contents
            // become the initial selection.
            var itemsIEnum = SignalsAndParametersTreeViewUtilities.GetParametersOrSignals(this._model.Model, _type, items);
            this._initiallySelected = new HashSet<BaseNode>(items.Select(i => i.Content));
            // There is no await, so this completes synchronously and returns a materialized list.
            return itemsIEnum.ToList();
        }

        protected override void UpdateModel()
        {
            base.UpdateModel();
            List<BaseNode> list = this.SelectedLeafItems.ToList<BaseNode>();
            // Leaves only nodes that were selected before but not now. For example, initially
            // {A,B} and now {B,C} imports {B,C} and removes {A}. The set is changed in place.
            this._initiallySelected.ExceptWith((IEnumerable<BaseNode>)list);
            NationalInstruments.VeriStand.Shell.SignalsAndParametersTreeViewUtilities.ImportAndRemoveParametersOrSignals(this._model, this._type, (IEnumerable<BaseNode>)list, (IEnumerable<BaseNode>)this._initiallySelected.ToList<BaseNode>());
        }

        protected override void Initialize(FilteredTreeViewDialog dialog)
        {
            base.Initialize(dialog);
            // Capping the maximum size at the current size stops the dialog from growing.
            dialog.MaxHeight = dialog.Height;
            dialog.MaxWidth = dialog.Width;
            dialog.FilteredTreeView.AllNodesExpandedAtStartup = false;
            dialog.FilteredTreeView.DisplayInitiallySelectedItems = false;
            dialog.FilteredTreeView.LayoutMode = FilteredTreeView.FilteredTreeViewLayoutMode.TreeViewOnly;
        }

        /// <summary>
        /// The check should be whether the constructed model has any signals/parameters
        /// </summary>
        protected override bool ShouldShowDialog()
        {
            try
            {
                // The lookups only test whether the sections can be built; their results are
                // discarded.
                switch (_type)
                {
                    case ModelItemHierarchy.Parameters:
                        _model.Model.GetSectionWithAllParameters();
                        break;
                    default:
                        _model.Model.GetSectionWithAllSignals();
                        break;
                }
                
                return true;
            }
            catch (NationalInstruments.VeriStand.DataTypes.VeriStandException ex)
            {
                // The error is written inside a committed transaction on the model's
                // TransactionManager.
                using (var transaction = _model.TransactionManager.BeginTransaction("Set load error"))
                {
                    _model.LastLoadError = ex.Message;
                    transaction.Commit();
                }
            }

            // Only reached after the exception, so the dialog is not shown.
            return false;
        }
    }
}
