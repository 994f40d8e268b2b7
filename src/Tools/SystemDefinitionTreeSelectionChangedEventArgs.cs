using System;
using System.Collections.Generic;
using NationalInstruments;
using NationalInstruments.VeriStand.SystemStorage;
using VeriStandBaseNodeType = NationalInstruments.VeriStand.SystemStorage.BaseNodeType;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Provides strongly typed arguments for the SelectedItemsChanged event on the SystemDefinitionTreeView
    /// </summary>
    public class SystemDefinitionTreeSelectionChangedEventArgs : EventArgs
    {
        private readonly BaseNodeType[] _selection;

        /// <summary>
        /// Initializes a new instance of the SystemDefinitionTreeSelectionChangedEventArgs class.
        /// </summary>
        /// <param name="selection">The selected items.  This will be cloned by the constructor.</param>
        public SystemDefinitionTreeSelectionChangedEventArgs(BaseNodeType[] selection)
        {
            // The array is cloned so that later changes to the caller's array do not alter what
            // handlers see. The nodes themselves are still shared, and a null selection fails
            // here.
            _selection = (BaseNodeType[])selection.Clone();
        }

        /// <summary>
        /// All nodes selected.
        /// </summary>
        public IEnumerable<BaseNodeType> SelectedItems => _selection;
    }
}
