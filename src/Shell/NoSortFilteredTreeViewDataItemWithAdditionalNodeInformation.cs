/*
 * Extends the unsorted tree item with one extra read-only text, set only in the constructor, which
 * passes the display name, search group, node and leaf flag (false by default) to the base.
 */
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation class</summary>
    public class NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation : NoSortFilteredTreeViewDataItem
    {
        /// <summary>NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation</summary>
        public NoSortFilteredTreeViewDataItemWithAdditionalNodeInformation(string displayName, string additionalNodeInformation, string groupNameForSearch, BaseNode content, bool isLeafDataItem = false)
            : base(displayName, groupNameForSearch, content, isLeafDataItem)
        {
            // Null or empty input gives an empty string, not "()"; "COM1" gives "(COM1)".
            AdditionalNodeInformation = string.IsNullOrEmpty(additionalNodeInformation) ? string.Empty : $"({additionalNodeInformation})";
        }

        /// <summary>AdditionalNodeInformation</summary>
        public string AdditionalNodeInformation { get; }
    }
}
