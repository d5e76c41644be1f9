/*
 * Records one barcode scan in an audit table: a typed dataset row is filled from the arguments,
 * then a table adapter bound to the caller's connection writes it to the database.
 */
using System;
using System.Data.SqlClient;
using Brareza.Database;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public class AuditUploadDAL
    {
        public static bool AddAuditDetailRow(IDatabaseContext context, Guid resourceGuid, Guid locationGuid, DateTime scanDate, string username, string barcode)
        {
            AuditUploadDataSet auditData = new AuditUploadDataSet();
            AuditUploadDataSet.Inv_Barcode_AuditRow rowData = auditData.Inv_Barcode_Audit.NewInv_Barcode_AuditRow();

            // An empty location guid leaves LocationGuid unassigned rather than storing
            // Guid.Empty.
            if(locationGuid != Guid.Empty)
                rowData.LocationGuid = locationGuid;

            rowData._ResourceGuid = resourceGuid;
            rowData.Scan_Date = scanDate;
            rowData.Username = username;
            rowData.Barcode = barcode;

            auditData.Inv_Barcode_Audit.Rows.Add(rowData);
            AuditUploadDataSetTableAdapters.Inv_Barcode_AuditTableAdapter adapter = new AuditUploadDataSetTableAdapters.Inv_Barcode_AuditTableAdapter();
            adapter.Connection = (SqlConnection)context.Connection;
            // Update inserts the one added row, so any count other than 1 returns false.
            int updatedRowCount = adapter.Update(auditData.Inv_Barcode_Audit);
            return updatedRowCount == 1;
        }
    }
}
