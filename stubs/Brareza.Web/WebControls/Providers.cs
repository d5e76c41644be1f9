/*
 * Stands in for the data provider contracts of the platform's console controls
 * (Brareza.WebControls): what a page hands a grid, a tree, a selector, a page title or a
 * breadcrumb so that the control can fetch what it shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Brareza.WebControls
{
    public interface IMenuProvider
    {
    }

    public interface IHelpProvider
    {
        string GetHelpUrl(string productId, string pageId);
    }

    public interface IBreadCrumbProvider
    {
        IList<string> GetPath();
    }

    public interface IPageTitleProvider
    {
        bool CanEditDescription { get; }
        bool CanEditTitle { get; }
        IMenuProvider ContextMenuDataProvider { get; }
        string Description { get; }
        string IconUrl { get; }
        bool IsHierarchyManaged { get; }
        string Title { get; }
        void UpdateDescription(string newDescription);
        void UpdateTitle(string newTitle);
    }

    public interface IGridProvider
    {
        IMenuProvider ContextMenuDataProvider { get; }
        XmlDocument FilterXml { get; set; }
        DataSet GetGridData(string id);
        DataSet GetGridData();
        bool IsGridDataComplete { get; }
        string SelectedId { get; set; }
    }

    public interface ITreeViewNode
    {
        string Id { get; set; }
        string Text { get; set; }
        IList<ITreeViewNode> ChildNodes { get; }
    }

    public interface ITreeViewProvider
    {
        string CanMoveTreeNode(string nodeId, string newName);
        string CanRenameTreeNode(string nodeId, string targetId);
        ITreeViewNode GetTreeNode(string nodeId, int depth);
        IList<ITreeViewNode> GetTreeNodes();
        IList<ITreeViewNode> GetTreeNodes(int depth);
        void MoveTreeNode(string nodeId, string targetId);
        void RenameTreeNode(string nodeId, string newName);
    }

    public interface IFilterBuilderProvider
    {
    }

    public interface IOpenSaveProvider
    {
    }

    public interface ISelectorProvider
    {
        IFilterBuilderProvider FilterBuilderProvider { get; }
        IGridProvider GridDataProvider { get; }
        IOpenSaveProvider OpenSaveDataProvider { get; }
        ITreeViewProvider TreeDataProvider { get; }
    }

    public interface IResourceTargetViewProvider
    {
    }

    public interface ISearchSelectItem
    {
        string Text { get; set; }
        string Value { get; set; }
    }

    public class TreeViewNodeClass : ITreeViewNode
    {
        private readonly List<ITreeViewNode> childNodes = new List<ITreeViewNode>();

        public string Id { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public bool Expanded { get; set; }
        public bool Selected { get; set; }

        public IList<ITreeViewNode> ChildNodes
        {
            get { return childNodes; }
        }
    }

    public class SelectorEventArgs : EventArgs
    {
        public IEnumerable<string> selectedGuids;
    }
}
