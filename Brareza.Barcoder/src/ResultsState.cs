/*
 * Shows a search result set one page at a time. Enter takes the open result set and its row count
 * from the caller's Data object and loads the first page. UIInstantiated binds that page to the
 * grid, builds one tab per page and wires up row clicks. Choosing a tab reloads that page from the
 * same open result set, and leaving by going back or returning closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using FenriNor.Application;
using FenriNor.Forms;
using Brareza.Barcoder.Properties;
using System.Data.SqlServerCe;
using Label = FenriNor.Forms.Label;

namespace Brareza.Barcoder
{
    class ResultsState : BarcodeState
    {
        /// <summary>
        /// Carries the open result set together with a precomputed row count. Paging and tab labels
        /// rely on that count, so it must match the rows in the set.
        /// </summary>
        public class Data
        {
            public int RowCount;
            public SqlCeResultSet Results;
            public Data(SqlCeResultSet results, int count)
            {
                RowCount = count;
                Results = results;
            }
        }
        protected Data m_data;
        /// <summary>
        /// Starts at zero and is updated on every tab change. SetTabPages reselects this index when
        /// it rebuilds the tabs.
        /// </summary>
        int m_selectedTabIndex = 0;

        #region User Controls
        /// <summary>
        /// The result box(List Box/customized List Control)
        /// </summary>
        protected DataGridView m_dgResult;
        /// <summary>
        /// The Tab Control
        /// </summary>
        protected FenriNor.Forms.TabControl tabPages;

        protected BindingList<ResourceProxy> m_pageResult; // holds the current page of items
        /// <summary>
        /// Declared as a float so that RowCount / MAX_PAGE_ITEMS is not truncated before
        /// Math.Ceiling; callers cast it to int when they pass it as a page size.
        /// </summary>
        public const float MAX_PAGE_ITEMS = 50;

        protected override void Enter(StateEnterArgs args)
        {
            // Data is read only on a fresh entry; other transitions keep the earlier data and
            // page. An argument that is not a Data leaves m_data null and loads no page. The first
            // page is page index 0 with 50 rows, the same size as MAX_PAGE_ITEMS.
            if (args.Reason == StateTransitionReason.StateEnter)
            {
                m_data = args.Data as Data;

                if(m_data != null)
                    m_pageResult = Program.DataManager.GetPageResults(m_data.Results, 0, (int)MAX_PAGE_ITEMS); // Page 1
            }

            base.Enter(args);
        }

        /// <summary>
        /// Called when UI Instantiated
        /// </summary>
        protected override void UIInstantiated()
        {

            base.UIInstantiated();

            GetControls();

            m_dgResult.DataSource = m_pageResult;

            // If the resultset had data
            if(m_data != null)
                SetTabPages();

            // If the resultset had data
            if (m_pageResult != null && m_pageResult.Count > 0)
            {
                    // Attach an event handler so we can view
                    // the details of the selected row
                    m_eventManager.Attach(m_dgResult, "CellClick", new DataGridViewCellEventHandler(this.DataGridView_CellClick));
            }
            else
            {
                // With no rows, the grid shrinks to a 20-pixel borderless strip at the top, the
                // no-results label is shown, and no click handler is attached.
                Label lbl = ((Label)this["lblNoResourceFound"]);
                m_dgResult.Dock = DockStyle.Top;
                m_dgResult.BorderStyle = BorderStyle.None;
                m_dgResult.Height = 20;
                lbl.Visible = true;
            }
        }

        /// <summary>
        /// Called when Leave State
        /// </summary>
        protected override void Leave(StateLeaveArgs args)
        {
            // Only going back or returning closes the result set. Any other leave reason keeps it
            // open, so later tab changes can still read pages from it.
            if (args.Reason == StateTransitionReason.GoBack || args.Reason == StateTransitionReason.Return)
            {
                if (m_data != null && m_data.Results != null)
                {
                    if (!m_data.Results.IsClosed)
                    {
                        m_data.Results.Close();
                    }
                }
            }
            base.Leave(args);
        }

        /// <summary>
        /// Called when the selected page changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Tab_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The selected tab index is the page number passed to GetPageResults, with 50 rows per
            // page.
            m_pageResult = Program.DataManager.GetPageResults(m_data.Results, tabPages.SelectedIndex, (int)MAX_PAGE_ITEMS);
            m_selectedTabIndex = tabPages.SelectedIndex;
            m_dgResult.DataSource = m_pageResult;
        }

        /// <summary>
        /// Occurs when the user clicks a cell within the result DataGridView to view the resource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int row = e.RowIndex;
            int col = e.ColumnIndex;

            // Only clicks in the first column of a data row open a resource; header clicks have a
            // negative RowIndex. The row index counts within the current page, so it maps directly
            // into m_pageResult.
            if (col == 0 && row >= 0)
            {
                ViewResource(m_pageResult[row]);
            }
        }

        /// <summary>
        /// Init UI ControlS
        /// </summary>
        protected virtual void GetControls()
        {
            // Get a reference to all of the relevant controls here
            m_dgResult = (DataGridView)this["dgResult"];
            tabPages = (FenriNor.Forms.TabControl)this["tabPages"];
        }

        /// <summary>
        /// Sets the TabPages based on the results
        /// </summary>
        private void SetTabPages()
        {
            //Set the pages if more than 1.
            int tabCount = (int)Math.Ceiling(m_data.RowCount / MAX_PAGE_ITEMS);

            // For example, 120 rows gives 120 / 50 = 2.4, rounded up to 3 tabs labelled 1 - 50, 51
            // - 100 and 101 - 120. Fifty rows gives one tab and the control is hidden; zero rows
            // gives no tabs at all.
            if (tabCount <= 1)
                tabPages.Visible = false;  // If only one tab, no need to be visible.

            TabPage tabPage = null;
            for (int i = 0; i < tabCount; i++)
            {
                tabPage = new TabPage();

                // The last tab ends at RowCount, so a partial page reads 101 - 120 rather than 101
                // - 150.
                if (i == tabCount - 1) // Show the exact number if its the end of the list
                    tabPage.Text = string.Format("{0} - {1}", i * MAX_PAGE_ITEMS + 1, m_data.RowCount);
                else
                    tabPage.Text = string.Format("{0} - {1}", i * MAX_PAGE_ITEMS + 1, (i + 1) * MAX_PAGE_ITEMS);

                tabPages.TabPages.Add(tabPage);
            }

            //Select the index based on the previous page we were on, if we are revisiting this page, (e.g. after returning from an editstate
            tabPages.SelectedIndex = m_selectedTabIndex;
        }

        #endregion UI Controls
    }
}
