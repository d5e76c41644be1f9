/*
 * Two list controls that paint without erasing their background first. FlickerFreeListBox takes
 * over painting completely: OnPaint fills the invalid area with BackColor and calls OnDrawItem
 * itself for every item that intersects it. It chooses the selected or normal state from the
 * current selection mode. FlickerFreeListView keeps native painting, turns on double buffering and
 * filters background-erase notifications.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    /// <summary>
    /// A <see cref="ListBox">list box</see> that does not flicker.
    /// </summary>
    /// <remarks>
    /// This list box is better than the regular <see cref="ListBox"/> in
    /// certain, rather specific, scenarios: it doesn't flicker while
    /// scrolling (but does flicker while resizing). This is because it
    /// avoids erasing the background before drawing anything.
    /// </remarks>
    public partial class FlickerFreeListBox : ListBox
    {
        /// <summary>
        /// UserPaint is what makes Windows Forms route painting to the OnPaint below instead of to
        /// the native list box; ResizeRedraw repaints the whole control on every size change.
        /// </summary>
        public FlickerFreeListBox()
            : base()
        {
            // Now allow:
            //  - our own drawing of the control's background (UserPaint)
            //  - prevent erasing the background (AllPaintingInWmPaint)
            //  - enable double-buffering (DoubleBuffer)
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Needs to be set to fixed, or otherwise, the ListBox will work like a ComboBox.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// A list box that selects nothing (SelectionMode.None, as the Picker's) takes no selection
        /// when its data source or position changes, as on .NET; Mono's ListBox would throw.
        /// </summary>
        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { if (SelectionMode != SelectionMode.None) base.SelectedIndex = value; }
        }

        /// <summary>
        /// Called both by the framework and by OnPaint below. The Items.Count check avoids indexing
        /// with e.Index when the list is empty. Text is drawn at the item's top-left corner in
        /// e.ForeColor.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // No need to paint anything if there are no items
            if (Items.Count > 0)
            {
                // We only draw a background if the item is allowed to be selected
                if (AllowSelection)
                {
                    // Fills the item bounds with the event's background color for its state,
                    // erasing earlier text in that row; for items passed as Selected this is the
                    // system highlight color.
                    e.DrawBackground();
                }

                // Draw the item
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(Items[e.Index].ToString(),
                        e.Font, brush, new PointF((float)e.Bounds.X, (float)e.Bounds.Y));
                }
            }

            base.OnDrawItem(e);
        }

        /// <summary>
        /// The background is filled only within the clip rectangle and the items are drawn on top,
        /// all into the double buffer, so the blank fill never reaches the screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Create a region (piece of drawable surface) and fill it with the background color
            Region region = new Region(e.ClipRectangle);
            using (SolidBrush brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRegion(brush, region);
            }

            // No need to draw anything if the ListBox is empty
            if (Items.Count > 0)
            {
                // Walks every item but draws only those whose rectangle meets the clip area, so a
                // scroll that invalidates one row repaints just that row.
                for (int index = 0; index < Items.Count; index++)
                {
                    // Determine the size and location on the drawing surface of the item
                    Rectangle rectangle = GetItemRectangle(index);

                    // Check whether the item occurs inside the to-be-painted region
                    if (e.ClipRectangle.IntersectsWith(rectangle))
                    {
                        // Depending on the selection mode, selected rows are drawn with the 
                        // highlight color while all the others are draw with the regular colors
                        if ((SelectionMode == SelectionMode.One && SelectedIndex == index) ||
                            (SelectionMode == SelectionMode.MultiSimple && SelectedIndices.Contains(index)) ||
                            (SelectionMode == SelectionMode.MultiExtended && SelectedIndices.Contains(index) && AllowSelection))
                        {
                            // SelectionMode.None never highlights a row, and MultiExtended
                            // highlights only while AllowSelection is true. One and MultiSimple
                            // highlight regardless, though without AllowSelection OnDrawItem skips
                            // the highlighted background.
                            OnDrawItem(new DrawItemEventArgs(e.Graphics, this.Font,
                                rectangle, index, DrawItemState.Selected, SystemColors.HighlightText, BackColor
                                ));
                        }
                        else
                        {
                            OnDrawItem(new DrawItemEventArgs(e.Graphics, this.Font,
                                rectangle, index, DrawItemState.Default, this.ForeColor, this.BackColor
                                ));
                        }

                        // Remove the region just covered by the item
                        region.Complement(rectangle);
                    }
                }
            }

            region.Dispose();

            base.OnPaint(e);
        }
    }

    /// <summary>
    /// A <see cref="ListView">list view</see> that does not flicker.
    /// </summary>
    /// <remarks>
    /// This list view is better than the regular <see cref="ListView"/> in
    /// certain, rather specific, scenarios: it doesn't flicker while
    /// scrolling (but does flicker while resizing). This is because it
    /// avoids erasing the background before drawing anything.
    /// </remarks>
    public class FlickerFreeListView : ListView
    {
        /// <summary>
        /// Only the erase and buffering styles change here; unlike the list box, the drawing itself
        /// stays native.
        /// </summary>
        public FlickerFreeListView()
            : base()
        {
            // Now allow:
            //  - prevent erasing the background (AllPaintingInWmPaint)
            //  - enable double-buffering (DoubleBuffer)
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Enable notification of messages through OnNotifyMessage
            SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        /// <summary>
        /// Overrides the base's OnNotifyMessage to ignore certain messages that cause the ListView to flicker.
        /// </summary>
        protected override void OnNotifyMessage(Message m)
        {
            // We do not want to react on any Erase Background messages, because that causes the listview to flicker
            if (m.Msg != (int)FenriNor.Interop.WindowMessage.EraseBackground) // WM_ERASEBKGND
            {
                // Every message other than the background erase is passed on to the base handler
                // unchanged.
                base.OnNotifyMessage(m);
            }
        }
    }
}
