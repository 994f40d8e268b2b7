/*
 * Builds filtered tree view items from a node hierarchy, turning section nodes into folder items
 * and other nodes into leaf items. RecurseSectionNode walks the children depth first and hands
 * each item to its parent item, or returns it in a list when there is no parent. Leaf display
 * names come from CreateDisplayNameForNode, and GetModelPathFromBaseNode gives the key that is
 * matched against the caller's set of paths to preselect leaves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.Shell
{
    public static class TreeViewUtilities
    {
        public static readonly PlatformImage FolderImage = ResourceHelpers.LoadImage(typeof (PlatformFrameworkResourceKey), "ProjectExplorer/Images/Folder_16x16.png");
        public const string NoNameProperty = "NoName?";
        public const string NoNameFormat = "<Unnamed: {0}>";

        /// <summary>
        /// Returns "&lt;Unnamed: X&gt;" for a node named X when its node type has a true NoName?
        /// boolean property, and the plain name otherwise.
        /// </summary>
        public static string CreateDisplayNameForNode(BaseNode node)
        {
            bool noNameBooleanValue;
            return node.BaseNodeType.GetBooleanProperty(NoNameProperty, out noNameBooleanValue) && noNameBooleanValue ? 
                string.Format(CultureInfo.InvariantCulture, NoNameFormat, node.Name) : node.Name;
        }

        /// <summary>
        /// Only parameters and signals carry a model path; a parameter whose path is null falls
        /// through to the signal check, and every other node yields an empty string.
        /// </summary>
        public static string GetModelPathFromBaseNode(BaseNode node)
        {
            var param = node as ModelParameter;
            if (param?.ModelPath != null)
            {
                return param.ModelPath;
            }

            var signal = node as ModelSignal;
            if (signal != null)
            {
                return signal.ModelPath ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// The recursive calls pass the new folder item as parent, so their children attach to it
        /// and their returned lists stay empty; only a top-level call with a null parent fills the
        /// returned list.
        /// </summary>
        public static IList<IFilteredTreeViewDataItem<BaseNode>> RecurseSectionNode(FilteredTreeViewDataItem<BaseNode> parent, 
            BaseNode baseNode, HashSet<string> alreadyAdded, List<IFilteredTreeViewDataItem<BaseNode>> selectedItems, string group = "", bool showScalarOnly = false)
        {
            var validBaseNodes = new List<IFilteredTreeViewDataItem<BaseNode>>();
            foreach (var child in baseNode.GetChildren())
            {
                FilteredTreeViewDataItem<BaseNode> treeViewDataItem;
                if (child.BaseNodeType is SectionType)
                {
                    var name = child.Name;
                    treeViewDataItem = new NoSortFilteredTreeViewDataItem(name, group, child, false);
                    treeViewDataItem.Icon = FolderImage;
                    ((NoSortFilteredTreeViewDataItem)treeViewDataItem).ExpandedFolderIcon = FolderImage;
                    // The group is a dotted section path: under group "A" a section "B" passes
                    // "A.B" to its children, and at the top level "B" alone.
                    RecurseSectionNode(treeViewDataItem, child, alreadyAdded, selectedItems, string.IsNullOrEmpty(group) ? name : group + "." + name, showScalarOnly);
                    // A section left with no children after filtering is dropped, so folders that
                    // end up empty do not appear.
                    if (treeViewDataItem.ChildItems.Count == 0)
                        continue;
                }
                else
                {
                    if (showScalarOnly && !IsScalar(child))
                        continue;
                    treeViewDataItem = new NoSortFilteredTreeViewDataItem(CreateDisplayNameForNode(child), group, child, true);
                    if (!string.IsNullOrEmpty(group))
                        treeViewDataItem.AddSearchContent(group);
                    var modelPath = GetModelPathFromBaseNode(child);
                    // Removing the matched path means a second leaf with the same model path is
                    // not also preselected.
                    if (alreadyAdded.Contains(modelPath))
                    {
                        treeViewDataItem.IsSelectedByDefault = true;
                        selectedItems.Add(treeViewDataItem);
                        alreadyAdded.Remove(modelPath);
                    }
                }
                if (parent != null)
                    parent.AddChild(treeViewDataItem); 
                else 
                    validBaseNodes.Add(treeViewDataItem);
            }
            return validBaseNodes;
        }

        /// <summary>
        /// Treats a node as scalar when it has fewer than two rows and fewer than two columns, read
        /// through a Channel cast.
        /// </summary>
        private static bool IsScalar(BaseNode baseNode)
        {
            var channel = (Channel)baseNode;
            return channel.RowDimensions < 2 && channel.ColumnDimensions < 2;
        }
    }
}
