using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>NoSortFilteredTreeViewDataItem class</summary>
    public class NoSortFilteredTreeViewDataItem : FilteredTreeViewDataItem<BaseNode>
    {
        /// <summary>NoSortFilteredTreeViewDataItem</summary>
        public NoSortFilteredTreeViewDataItem(string displayName, string groupNameForSearch, BaseNode content, bool isLeafDataItem)
            : base(displayName, groupNameForSearch, content, isLeafDataItem)
        {
        }

        /// <summary>Comparer</summary>
        protected override IComparer<FilteredTreeViewDataItem<BaseNode>> Comparer => null;

        /// <summary>ExpandedFolderIcon</summary>
        public PlatformImage ExpandedFolderIcon { get; set; }
    }
}
