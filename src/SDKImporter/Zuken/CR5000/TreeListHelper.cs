using System.Linq;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Altium.Controls.Tree;
using System;
using System.Collections.Generic;

namespace SDKImporter.Zuken.CR5000
{
    static class TreeListHelper
    {

        /// <summary>
        /// Finds the node. Note that this is a single column search
        /// </summary>
        /// <returns>if we found a node that matches</returns>
        public static TreeListNode FindNode(this ExTreeList treeList, TreeListColumn column, string str)
        {
            // Only the top-level nodes are scanned; child nodes are never searched, and the first
            // match wins, so duplicates after it are not reached.
            foreach (TreeListNode node in treeList.Nodes)
            {
                // A node whose value in this column is null is skipped.
                if (node.GetValue(column) != null && StrUtils.SameText(node.GetValue(column).ToString(), str))
                {
                    return node;
                }
            }

            // Null means no top-level node matched; callers must check for it.
            return null;
        }

        /// <summary>
        /// Finds the nodes.
        /// </summary>
        public static IEnumerable<TreeListNode> FindNodes(this ExTreeList treeList, Func<TreeListNode, bool> predicate)
        {
            // The result is lazy: the predicate runs when it is enumerated, so it sees the nodes
            // present at that time.
            return treeList.Nodes.Where(predicate);
        }


    }
}
