/*
 * Builds an XML record of the competing uploaded versions of one resource and hands it to
 * Logger.WriteConflictResolution under a timestamped file name. GetResourceVersions runs a stored
 * procedure, requires at least six result sets and names the first six. WriteResolution walks
 * them: each Batch row becomes a batch element, and each Resource row of that batch becomes a
 * resource element. WriteDataClasses and WriteAssociations nest the details by filtering child
 * tables with DataTable.Select expressions built from the parent row's guids. A database failure
 * is logged and produces no file. A failure while writing XML still hands over whatever text had
 * been built.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.SyncConflicts
{
    public static class ConflictedResourcesLogWriter
    {
        /// <summary>
        /// Returns null on any failure, including fewer than six result sets. The bare exception
        /// thrown for that case is caught below and logged with the procedure name and the
        /// resource.
        /// </summary>
        static DataSet GetResourceVersions(Guid resource)
        {
            try
            {
                var dataSet = new DataSet();

                using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
                {
                    SqlCommand command = (SqlCommand)context.CreateCommand();
                    command.CommandText = "spGARRERIXGetConflictingResourceVersions";
                    command.CommandType = CommandType.StoredProcedure;
                    SqlParameter resourceGuidParameter = new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier);
                    resourceGuidParameter.Value = resource;
                    command.Parameters.Add(resourceGuidParameter);

                    var dataAdapter = new SqlDataAdapter();
                    dataAdapter.SelectCommand = command;
                    dataAdapter.Fill(dataSet);

                    if (dataSet.Tables.Count < 6)
                    {
                        throw new Exception();
                    }

                    // Tables are named by position, so the procedure's result-set order must
                    // match; the writers below look tables up only by these names.
                    dataSet.Tables[0].TableName = "Batch";
                    dataSet.Tables[1].TableName = "Resource";
                    dataSet.Tables[2].TableName = "DataClass";
                    dataSet.Tables[3].TableName = "DataClassColumnValue";
                    dataSet.Tables[4].TableName = "Association";
                    dataSet.Tables[5].TableName = "AssociationValue";

                    return dataSet;
                }

            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog(string.Format("{0}\r\nFailed to get resource details from database for GetResourceVersions\r\nStore Procedure: spGARRERIXGetConflictingResourceVersions\r\nResource: {1}", ex.Message, resource), ex);
                return null;
            }
        }

        public static void WriteResolution(Guid resourceGuid)
        {
            // Passing Guid.Empty makes the acceptedBatchGuid attribute an empty string.
            WriteResolution(resourceGuid, Guid.Empty);
        }

        public static void WriteResolution(Guid resourceGuid, Guid acceptedBatchGuid)
        {
            var conflicts = GetResourceVersions(resourceGuid);
            if (conflicts == null)
                return;

            // Read in the finally block, so it holds only the part written before any failure.
            var writer = new StringBuilder();
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = Environment.NewLine;
            
            try
            {
                using (XmlWriter xml = XmlWriter.Create(writer, settings))
                {
                    xml.WriteStartElement("conflictResolution");
                    xml.WriteAttributeString("acceptedBatchGuid", acceptedBatchGuid != Guid.Empty ? acceptedBatchGuid.ToString() : "");
                    // The "s" pattern writes local time as yyyy-MM-ddTHH:mm:ss with no offset.
                    xml.WriteAttributeString("dateResolved", DateTime.Now.ToString("s"));

                    foreach (DataRow batch in conflicts.Tables["Batch"].Rows)
                    {
                        xml.WriteStartElement("batch");
                        xml.WriteAttributeString("guid", batch["BatchGuid"].ToString());
                        xml.WriteAttributeString("deviceId", batch["DeviceId"].ToString());
                        xml.WriteAttributeString("deviceName", batch["DeviceName"].ToString());
                        xml.WriteAttributeString("userName", batch["UserId"].ToString());
                        // The cast assumes DateUploaded is never DBNull. An InvalidCastException
                        // would be caught below, leaving a truncated document to be written.
                        xml.WriteAttributeString("dateUploaded", ((DateTime)batch["DateUploaded"]).ToString("s"));

                        // The filter takes the form BatchGuid = '<guid>'. The resource filter
                        // appends " and ResourceGuid = '<guid>'", so child rows must match both.
                        var batchFilter = string.Format("BatchGuid = '{0}'", batch["BatchGuid"]);
                        foreach (var resource in conflicts.Tables["Resource"].Select(batchFilter))
                        {
                            xml.WriteStartElement("resource");
                            xml.WriteAttributeString("typeGuid", resource["ResourceTypeGuid"].ToString());
                            xml.WriteAttributeString("guid", resource["ResourceGuid"].ToString());
                            xml.WriteAttributeString("name", resource["Name"].ToString());
                            // A null owner becomes an empty attribute rather than being left out.
                            xml.WriteAttributeString("ownerNSGuid", resource["OwnerNS"] != DBNull.Value ? resource["OwnerNS"].ToString() : "");

                            var resourceFilter = string.Format("{0} and ResourceGuid = '{1}'", batchFilter, resource["ResourceGuid"]);
                            WriteDataClasses(conflicts, resourceFilter, xml);
                            WriteAssociations(conflicts, resourceFilter, xml);

                            xml.WriteEndElement(); //resource
                        }

                        xml.WriteEndElement(); //batch
                    }
                    xml.WriteEndElement(); //conflictResolution
                }
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog(string.Format("{0}\r\nFailed to write conflict resolution log\r\nResource: {1}", ex.Message, resourceGuid), ex);
            }
            finally
            {
                // Runs after success or a caught failure. The name uses a second DateTime.Now
                // call, to the second, in the form
                // ConflictResolution_<resourceGuid>_yyyyMMddHHmmss.xml.
                var logFileName = string.Format("ConflictResolution_{0}_{1:yyyyMMddHHmmss}.xml", resourceGuid, DateTime.Now);
                Logger.WriteConflictResolution(logFileName, writer.ToString(), false);
            }
        }

        /// <summary>
        /// Groups consecutive rows by DataClassGuid. For rows with guids A, A, B it opens dataclass
        /// A, writes two rows, closes A, opens B, writes one row, then closes B on the last index.
        /// </summary>
        static void WriteDataClasses(DataSet conflicts, string resourceFilter, XmlWriter writer)
        {
            writer.WriteStartElement("dataclasses");

            var currentDataClass = Guid.Empty;
            DataRow[] rows = conflicts.Tables["DataClass"].Select(resourceFilter);
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // Same-guid rows are assumed to be adjacent. If they are not, the guid opens a
                // second dataclass element.
                if ((Guid)row["DataClassGuid"] != currentDataClass)
                {
                    if (i > 0)
                        writer.WriteFullEndElement();

                    currentDataClass = (Guid)row["DataClassGuid"];
                    writer.WriteStartElement("dataclass");
                    writer.WriteAttributeString("guid", currentDataClass.ToString());                
                }

                writer.WriteStartElement("row");

                var dataFilter = string.Format("{0} and DataClassGuid = '{1}' and RowId = '{2}'", resourceFilter, row["DataClassGuid"], row["RowId"]);
                foreach (var value in conflicts.Tables["DataClassColumnValue"].Select(dataFilter))
                {
                    // Each column value becomes an attribute named by ShortName. A name that
                    // repeats within the row, or is not a valid XML name, makes the writer throw.
                    writer.WriteAttributeString(value["ShortName"].ToString(), value["Value"].ToString());
                }

                writer.WriteEndElement(); //row

                // Closes the final group, because there is no following row to trigger the close.
                if (i == rows.Length - 1)
                    writer.WriteFullEndElement(); //dataclass
            }

            // WriteFullEndElement writes an explicit closing tag even when no rows matched.
            writer.WriteFullEndElement(); //dataclasses
        }
        
        /// <summary>
        /// Reads the AssociationValue table and groups consecutive rows by AssociationGuid, in the
        /// same way as WriteDataClasses. A row whose ChildResourceGuid is DBNull still opens its
        /// association, but adds no child.
        /// </summary>
        static void WriteAssociations(DataSet conflicts, string resourceFilter, XmlWriter writer)
        {
            writer.WriteStartElement("associations");

            var currentAssociation = Guid.Empty;
            DataRow[] rows = conflicts.Tables["AssociationValue"].Select(resourceFilter);
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                if ((Guid)row["AssociationGuid"] != currentAssociation)
                {
                    if (i > 0)
                        writer.WriteFullEndElement();

                    currentAssociation = (Guid)row["AssociationGuid"];
                    writer.WriteStartElement("association");
                    writer.WriteAttributeString("guid", currentAssociation.ToString());
                }

                if (row["ChildResourceGuid"] != DBNull.Value)
                {
                    writer.WriteStartElement("childResource");
                    writer.WriteAttributeString("guid", row["ChildResourceGuid"].ToString());
                    writer.WriteEndElement(); //childResource
                }

                if (i == rows.Length - 1)
                    writer.WriteFullEndElement(); //association
            }

            writer.WriteFullEndElement(); // associations
        }
    }
}
