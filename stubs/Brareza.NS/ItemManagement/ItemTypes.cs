/*
 * Stands in for the smaller item types of the platform (Brareza.NS.ItemManagement): the item
 * contract, load flags, the console's management item and its presentation contract, item lists
 * and an item's references to other items.
 */
using System;
using System.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
    public interface IItem
    {
        Guid Guid { get; }

        string Name { get; set; }

        void Save();
    }

    public interface IItemPresentation
    {
        string GetTreeNodeImage(TreeNodeImage treeNodeImage);
    }

    /// <summary>
    /// Default and None use the cached copy; NoCache and Writeable load a new one.
    /// </summary>
    [Flags]
    public enum ItemLoadFlags
    {
        Default = 0,
        None = 0,
        Writeable = 1,
        NoCache = 2,
        WriteableIgnoreAll = 5,
        Cached = 0,
        CachedWithAttachments = 0,
        Full = 0
    }

    public partial class ManagementItem : Item
    {
    }

    public partial class ItemCollection : List<Item>
    {
    }

    /// <summary>
    /// The items an item refers to, by reference type.
    /// </summary>
    public class ItemReferences
    {
        private readonly Dictionary<string, List<Guid>> references = new Dictionary<string, List<Guid>>();

        /// <summary>
        /// An empty reference type clears every reference.
        /// </summary>
        public void ClearReferences(string referenceType)
        {
            if (string.IsNullOrEmpty(referenceType))
                references.Clear();
            else
                references.Remove(referenceType);
        }
    }
}
