/*
 * Lets the user pick one resource when a scan matched several. On first entry it takes the
 * ambiguous scan arguments, binds their result list to the grid and pauses the scanner if it was
 * running; leaving restarts it. The chosen resource, or a cancel, is written back into the same
 * arguments object before control returns to the previous state.
 */
using System;

using FenriNor.Application;
using FenriNor.Forms.Application;
using FenriNor.Forms;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brareza.Barcoder
{
    internal class DisambiguationState : BarcodeState
    {
        private AutoScanAmbiguousDataReceivedEventArgs m_ambiguousArgs;
        private bool isActive;

        private BindingList<ResourceProxy> m_results;
        private DataGridView m_dgResult;

        protected override void Enter(StateEnterArgs args)
        {
            // Only the first entry reads the data, so returning to this state keeps the earlier
            // results.
            if (args.Reason == StateTransitionReason.FirstTime)
            {
                m_ambiguousArgs = (AutoScanAmbiguousDataReceivedEventArgs)args.Data;
                m_results = m_ambiguousArgs.Resources;
            }
        }

        protected override void UIInstantiated()
        {
            base.UIInstantiated();

            GetControls();

            m_dgResult.DataSource = m_results;

            // Remembers whether scanning was on, so that Leave restarts it only in that case.
            // Stopping it keeps new scans from arriving while the user chooses.
            isActive = Program.ScanManager.IsActive;

            if (isActive)
                Program.ScanManager.Stop();
        }

        protected override void Leave(StateLeaveArgs args)
        {
            // An ObjectDisposedException while leaving or restarting the scanner is ignored, so
            // the transition still completes.
            try
            {
                base.Leave(args);

                if (isActive)
                    Program.ScanManager.Start();
            }
            catch (ObjectDisposedException )
            {
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            m_ambiguousArgs.Cancel = true;
            Manager.Return();
        }

        private void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int nRowIndex = e.RowIndex;
            int nColIndex = e.ColumnIndex;

            // Header clicks give an index of -1 and are ignored. A click on any cell of a data row
            // selects that row's resource.
            if (nRowIndex >= 0 && nColIndex >= 0)
            {
                m_ambiguousArgs.SelectedResource = this.m_results[e.RowIndex];
                Manager.Return();
            }
        }

        private void SetDataGridTableStyle(DataGrid dataGrid, string mappingName)
        {
            // The name column gets zero width and the type column gets the rest. A client width of
            // 240 gives 237 for dgtbTypeName.
            int dataWidth = dataGrid.ClientSize.Width - 3;
            int nameWidth = 0;
            int typeNameWidth = 0;

            nameWidth = 0;
            typeNameWidth = dataWidth - nameWidth;

            ((DataGridTableStyle)this["tsResult"]).MappingName = mappingName;
            ((DataGridTextBoxColumn)this["dgtbName"]).Width = nameWidth;
            ((DataGridTextBoxColumn)this["dgtbTypeName"]).Width = typeNameWidth;
        }

        private void GetControls()
        {
            m_dgResult    = (DataGridView)this["dgResult"];
        }
    }
}
