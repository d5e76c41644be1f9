/*
 * Builds a read-only tree of resource types rooted at the Asset type from one hierarchy table that
 * is fetched when the provider is constructed. GenerateTree makes the root node from the Asset
 * row, then GenerateTreeHelper recursively adds each node's direct children by filtering that same
 * table on Depth 1 and the parent's Guid. Every node is expanded, named from Item with the table's
 * Name as fallback, and marked Selected when its Guid equals the guid given to the constructor.
 * GetTreeNodes returns that single root in a list, while the lookup and editing members throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.Base.CodeQuality;
using Guids_Solution = ValmeVel.Barcode.Base.SharedData.Guids;

namespace ValmeVel.SelectorProviders
{
    public sealed class AssetTypeHierarchyTreeViewProvider : ITreeViewProvider
    {
        /// <summary>
        /// The guid of the node to mark as selected; Guid.Empty skips the comparison, so no node is
        /// selected.
        /// </summary>
        private readonly Guid _selectedNode; 

        public AssetTypeHierarchyTreeViewProvider(Guid selectedNode)
        {
            // Tree stays null until GenerateTree assigns the finished root at its end, so the tree
            // is complete when the constructor returns, and an exception while building propagates
            // out of the constructor.
            Tree = null;
            _selectedNode = selectedNode;
            GenerateTree();
        }

        public string CanMoveTreeNode(string nodeId, string newName)
        {
            throw new InvalidOperationException("this feature has not been implemented");
        }

        public string CanRenameTreeNode(string nodeId, string targetId)
        {
            throw new InvalidOperationException("this feature has not been implemented");
        }
        
        private void GenerateTree()
        {
            // The hierarchy procedure is called once per provider; the root lookup and every child
            // lookup below filter this one in-memory table.
            DataTable dt = DataAccessLayer<ResourceManagementDataAccessLayer>.Instance.spGetResourceTypeHierarchy();
            // Select can return several rows, but only the first one, assetRow[0], is read below.
            DataRow[] assetRow = dt.Select("Guid = '" + Guids_Solution.ResourceType.Asset + "'");
            TreeViewNodeClass treeViewNodeClass = new TreeViewNodeClass();
            // This assumes the hierarchy has exactly the Asset type row. If it is missing,
            // assetRow[0] throws IndexOutOfRangeException.
            treeViewNodeClass.Id = assetRow[0]["Guid"].ToString();
            // The name from Item is tried first; the hierarchy's Name column is used only when
            // that returns null or empty.
            string name = Item.GetName((Guid)assetRow[0]["Guid"]);
            if (string.IsNullOrEmpty(name))
                name = assetRow[0]["Name"].ToString();
            if (_selectedNode != System.Guid.Empty)
            {
                try
                {
                    // Id was set from the row's Guid text, so parsing it back gives the row's
                    // Guid; if parsing fails, the message is logged and the node stays unselected.
                    Guid selectedGuid = new Guid(treeViewNodeClass.Id);
                    if (selectedGuid == _selectedNode)
                        treeViewNodeClass.Selected = true;
                }
                catch(Exception ex)
                {
                    Logger.LogInfoToBrarezaLog(string.Format("SUPPRESSED: Cannot select Guid. {0}", ex.Message));
                }
            }
            treeViewNodeClass.Text = name;
            treeViewNodeClass.ImageUrl = assetRow[0]["ImageUrl"].ToString();
            treeViewNodeClass.Expanded = true;
            // GenerateTreeHelper adds children to the node it is given and returns that same node,
            // so Tree is the Asset root with its full subtree.
            Tree = GenerateTreeHelper(treeViewNodeClass, dt);
        }

        private ITreeViewNode GenerateTreeHelper(ITreeViewNode parentNode, DataTable dt)
        {
            // Only direct children, with Depth 1, are taken under each parent, and each child is
            // walked in turn. A cycle in the data would recurse without end.
            DataRow[] rows = dt.Select("Depth = 1 and BaseResourceTypeGuid = '" + parentNode.Id + "'");
            foreach (DataRow row in rows)
            {
                TreeViewNodeClass treeViewNodeClass = new TreeViewNodeClass();
                treeViewNodeClass.Id = row["Guid"].ToString();
                string name = Item.GetName((Guid)row["Guid"]);
                if (string.IsNullOrEmpty(name))
                    name = row["Name"].ToString();
                treeViewNodeClass.Text = name;
                treeViewNodeClass.ImageUrl = row["ImageUrl"].ToString();
                treeViewNodeClass.Expanded = true;
                if (_selectedNode != System.Guid.Empty)
                {
                    try
                    {
                        Guid selectedGuid = new Guid(treeViewNodeClass.Id);
                        if (selectedGuid == _selectedNode)
                            treeViewNodeClass.Selected = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInfoToBrarezaLog(string.Format("SUPPRESSED: Cannot select Guid. {0}", ex.Message));
                    }
                }
                // This fills the child's subtree before the child is attached to its parent.
                GenerateTreeHelper(treeViewNodeClass, dt);
                // Children are attached in the order in which Select returned their rows.
                parentNode.ChildNodes.Add(treeViewNodeClass);
            }
            return parentNode;
        }

        public ITreeViewNode GetTreeNode(string nodeId, int depth)
        {
            throw new InvalidOperationException("this feature has not been implemented");
        }

        public IList<ITreeViewNode> GetTreeNodes()
        {
            // The whole tree is built in the constructor, so the depth argument has no effect.
            return GetTreeNodes(int.MaxValue);
        }
        public IList<ITreeViewNode> GetTreeNodes(int depth)
        {
            // Each call builds a new list, but every list holds the same root object, so a change
            // made to a node through one result is seen by every later caller.
            return new List<ITreeViewNode> { Tree };
        }

        public void MoveTreeNode(string nodeId, string targetId)
        {
            throw new InvalidOperationException("this feature has not been implemented");
        }

        public void RenameTreeNode(string nodeId, string newName)
        {
            throw new InvalidOperationException("this feature has not been implemented");
        }

        public ITreeViewNode Tree { get; private set; }
    }
}
