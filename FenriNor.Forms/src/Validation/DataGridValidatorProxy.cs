/*
 * Validates one column of a DataGridView. Cells whose column Name equals ColumnName are checked
 * when their value changes, when an edit ends, and before an edited value is accepted. Values go
 * through the inherited Validate(string), which calls this class's UpdateIndicator to put the
 * error icon at the right end of the current cell. The grid is also stored as m_control, so
 * inherited members work on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace FenriNor.Forms.Validation
{
    public class DataGridValidatorProxy : ValidatorProxy
    {
        private DataGridView m_grid;
        public string ColumnName { get; set; }
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets the control to validate as well as visually mark.
        /// </summary>
        /// <returns>The control to validate as well as visually mark.</returns>
        new public Control ControlToValidate
        {
            get { return m_grid; }
            set
            {
                // Inside this class, ControlToDisplay means the grid version below, which adds no
                // Layout handler.
                if (m_displayControl == null || (m_control != null && (object)m_control == (object)m_displayControl))
                    ControlToDisplay = value;

                if (m_grid != null)
                {
                    m_grid.CellValidating -= Grid_CellValidating;
                    m_grid.CellValueChanged -= Grid_CellValueChanged;
                    m_grid.CellEndEdit -= Grid_CellEndEdit;
                }

                // A control that is not a DataGridView leaves both m_grid and m_control null.
                m_grid = value as DataGridView;

                if (m_grid != null)
                {
                    m_grid.CellValidating += Grid_CellValidating;
                    m_grid.CellValueChanged += Grid_CellValueChanged;
                    m_grid.CellEndEdit += Grid_CellEndEdit;
                }

                m_control = m_grid;
            }
        }

        /// <summary>
        /// Gets or sets the control where the DataGridValidatorProxy should display its icon.
        /// </summary>
        /// <value>The control where the DataGridValidatorProxy should display its icon.</value>
        public new Control ControlToDisplay
        {
            get { return m_displayControl; }
            set
            {
                if (m_displayControl != null)
                {
                    if (m_indicator.Parent != null)
                        m_indicator.Parent.Controls.Remove(m_indicator);
                }

                m_displayControl = value;

                // There is no Layout handler here, because the icon's position depends on the
                // current cell and is computed in UpdateIndicator.
                if (m_displayControl != null)
                {
                    m_displayControl.Parent.Controls.Add(m_indicator);
                    m_indicator.BringToFront();
                }
            }
        }

        void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (m_grid.Columns[e.ColumnIndex].Name.Equals(ColumnName, StringComparison.Ordinal))
                Validate(m_grid[e.ColumnIndex, e.RowIndex].FormattedValue.ToString());
            // The grid's Text becomes the column and row index run together; for example, column
            // 2, row 13 gives "213".
            m_grid.Text = e.ColumnIndex.ToString() + e.RowIndex.ToString();
        }

        protected void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_grid.Columns[e.ColumnIndex].Name.Equals(ColumnName, StringComparison.Ordinal))
                Validate(m_grid[e.ColumnIndex, e.RowIndex].FormattedValue.ToString());
            m_grid.Text = e.ColumnIndex.ToString() + e.RowIndex.ToString();
        }

        protected void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (m_grid.Columns[e.ColumnIndex].Name.Equals(ColumnName, StringComparison.Ordinal))
            {
                // FormattedValue here is the value about to be committed, so the check runs before
                // the cell keeps it, and cancelling keeps the user in the cell.
                m_grid.Text = e.FormattedValue.ToString();
                var isValid = Validate(e.FormattedValue.ToString());
                e.Cancel = !isValid;
            }
        }

        /// <summary>
        /// Adds the row header width, when shown, to the widths of the visible columns displayed
        /// before the column at columnIndex: with no row headers and widths 50, 60 and 70 in
        /// order, getLeft(2) is 110.
        /// </summary>
        private int getLeft(int columnIndex)
        {
            int left = m_grid.RowHeadersVisible ? m_grid.RowHeadersWidth : 0;
            int displayIndex = m_grid.Columns[columnIndex].DisplayIndex;
            foreach (DataGridViewColumn col in m_grid.Columns)
            {
                if (col.Visible && col.DisplayIndex < displayIndex)
                    left += col.Width;
            }
            return left;
        }

        /// <summary>
        /// Starts at the grid's Top plus the header height and adds the heights of the rows above:
        /// Top 20, header 25 and rows of 22 make getTop(3) 20 + 25 + 66 = 111.
        /// </summary>
        private int getTop(int rowIndex)
        {
            int top = m_grid.Top + m_grid.TopLeftHeaderCell.Size.Height;
            foreach (DataGridViewRow row in m_grid.Rows)
            {
                if (row.Index < rowIndex)
                    top += row.Height;
            }
            return top;
        }

        /// <summary>
        /// Updates the indicator icon on the UI.
        /// </summary>
        /// <param name="visible">Whether the indicator is valid.</param>
        public override void UpdateIndicator(bool visible)
        {
            // Without a current cell there is nothing to point at, so the icon is hidden.
            if (visible && m_grid.CurrentCell != null)
            {
                m_indicator.Visible = true;

                // Adding the current column's width to its left edge gives its right edge; past
                // the grid's width that edge is held 10 pixels inside.
                int iLeft = getLeft(m_grid.CurrentCell.ColumnIndex) + m_grid.CurrentCell.OwningColumn.Width;
                if (iLeft > m_grid.Width)
                    iLeft = m_grid.Width - 10;

                iLeft -= SystemInformation.VerticalScrollBarWidth;
                iLeft += m_grid.Left;

                int iTop = getTop(m_grid.CurrentCell.RowIndex);
                // Subtracting the scroll offset keeps the icon on the cell's row after the grid
                // scrolls.
                iTop -= m_grid.VerticalScrollingOffset;

                // Example: a grid at Left 0, a right edge of 110, a scrollbar 13 wide and an icon 16 wide give Left
                // 110 - 13 - 16 = 81.
                m_indicator.Left = iLeft - m_indicator.Width;
                m_indicator.Top = iTop + 2;
            }
            else
            {
                m_indicator.Visible = false;
            }
        }
    }
}
