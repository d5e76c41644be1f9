/*
 * Keeps an ordered, bindable list of item proxies that point at instances of one type, with an
 * optional cap on how many items it holds. Any list change marks it modified, and Copy produces a
 * fresh, unmodified list with the same limit, strictness, type id and items. MaxItems drives both
 * IsMultiItem and CanAddNew, and AddNewCore enforces the cap for additions made through binding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Collections;
using Brareza.Barcoder;

namespace Brareza.Barcoder
{
    /// <summary>
    /// A reference to an instance of a certain type.
    /// </summary>
    [CLSCompliant(true)]
    public class Reference : BindingList<ItemProxy>
    {
        private Guid m_typeId = Guid.Empty;
        protected string m_caption = "";
        /// <summary>
        /// Zero or a negative value means no limit; see MaxItems.
        /// </summary>
        private Int32 m_maxItems;
        private bool m_modified;

        #region ctors
        public Reference() : base() { }

        public Reference(IList<ItemProxy> list) : base(list) { }

        #endregion

        #region public properties
        /// <summary>
        /// Gets the ID of the type this Reference references.
        /// </summary>
        public Guid TypeId
        {
            get { return m_typeId; }
            set { m_typeId = value; }
        }

        /// <summary>
        /// Gets or sets if the reference is a strict reference.
        /// </summary>
        public bool Strict { get; set; }

        /// <summary>
        /// Gets or sets the maximum concurrent items one instance of this Reference allows.
        /// </summary>
        public int MaxItems
        {
            // For example, a stored 0 or -1 reads back as int.MaxValue, so IsMultiItem is true and
            // CanAddNew stays true; a stored 1 makes a single-item reference.
            get { return m_maxItems <= 0 ? int.MaxValue : m_maxItems; }
            set { m_maxItems = value; }
        }
        

        /// <summary>
        /// Gets if the Reference has been modified since create or last load.
        /// </summary>
        public bool Modified
        {
            get { return m_modified; }
            set { m_modified = value; }
        }

        /// <summary>
        /// Returns if this instance can hold multiple items in a single instance.
        /// </summary>
        public bool IsMultiItem
        {
            get { return this.MaxItems > 1; }
        }

        /// <summary>
        /// Returns if this instance can add new items.
        /// </summary>
        public bool CanAddNew
        {
            get { return this.Count < this.MaxItems; }
        }

        /// <summary>
        /// Returns the GUID of the first item in this reference.
        /// </summary>
        public Nullable<Guid> Value
        {
            get
            {
                Nullable<Guid> guid = null;
                if (this.Count > 0)
                    guid = this[0].Id;
                return guid;
            }
        }

        /// <summary>
        /// Returns the caption for this Reference.
        /// </summary>
        public string Caption
        {
            get
            {
                return m_caption;
            }
            set
            {
                m_caption = value;
            }
        }
        #endregion

        /// <summary>
        /// Creates a copy of the Reference.
        /// </summary>
        /// <returns></returns>
        public Reference Copy()
        {
            Reference copy = new Reference();
            // Reading through the getter means an unlimited source is stored in the copy as
            // int.MaxValue, which reads back the same.
            copy.MaxItems = this.MaxItems;
            copy.Strict = this.Strict;
            copy.TypeId = this.TypeId;
            foreach (ItemProxy item in this)
                copy.Add(item);
            // Each Add above raised ListChanged and set Modified, so the flag is cleared last to
            // present the copy as untouched.
            copy.Modified = false;
            return copy;
        }

        #region obvious
        /// <summary>
        /// Returns the Guid's of the current Reference.
        /// </summary>
        /// <returns></returns>
        public Guid[] ToGuidArray()
        {
            Guid[] guids = new Guid[this.Count];
            // The array is filled from the end, but index i always maps to item i, so it keeps
            // list order; an empty list gives an empty array.
            for (int i = guids.Length - 1; i > -1; i--)
                guids[i] = this[i].Id;
            return guids;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            foreach (ItemProxy item in this)
                str.Append(item.Name).Append(", ");
            // This drops the trailing separator: items A and B build "A, B, " and return "A, B";
            // an empty list returns an empty string.
            if (str.Length > 0)
                str.Length -= 2;
            return str.ToString();
        }
        #endregion

        #region overrides
        protected override object AddNewCore() {
            // Only the AddNew path used by binding goes through this check; once Count reaches
            // MaxItems it throws instead of creating an item.
            if (CanAddNew)
                return base.AddNewCore();
            else
                throw new InvalidOperationException("Cannot add more items to this Reference.");
        }

        protected override void ClearItems() {
            // Skipping an empty list avoids the reset notification, so clearing an already empty
            // Reference does not set Modified.
            if (this.Count > 0)
                base.ClearItems();
        }

        protected override void OnListChanged(ListChangedEventArgs e) {
            // The flag is set before the base call, so ListChanged handlers already see Modified
            // as true.
            m_modified = true;
            base.OnListChanged(e);
        }
        #endregion

    }
}
