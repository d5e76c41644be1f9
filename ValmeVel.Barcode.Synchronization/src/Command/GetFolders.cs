/*
 * Returns to the client the folder hierarchy for the resource types named in the barcode hierarchy
 * XML. ExecuteCommand collects the distinct type guids and passes them, with the request language,
 * to a stored procedure inside a read-uncommitted context. Each returned row becomes an "f"
 * element under an "fs" root, and the result is chunk-encoded into ResponseXml. Any failure,
 * including ones the database helper has already wrapped, reaches the caller as an
 * ApplicationException carrying the inner message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.Common.Collections.Generic;
using System.Data.SqlClient;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads the list of folders to
	/// client
	/// </summary>
	public class GetFolders : DownloadSynchronization
	{
		#region overrides base

		protected override string CommandName
		{
			get { return "GetFolders"; }
		}

		protected override string CommandDescription
		{
			get { return "Get folder list"; }
		}

		/// <summary>
		/// Get folder list
		/// </summary>
		protected override void ExecuteCommand()
		{
			try
			{
			    using (var dbContext = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
                {
                    Set<Guid> resourceTypeGuids = GetResourceTypeGuidsFromBarcodeHierarchyXML();

                    DataTable dtFolders = GetFoldersFromDB(resourceTypeGuids, dbContext);

                    //Build up the XML
                    var foldersDoc = new XmlDocument();
                    var xFolders = foldersDoc.CreateElement("fs");
                    foldersDoc.AppendChild(xFolders);

                    // With no folders the method sends an empty "fs" element and returns.
                    if (dtFolders.Rows.Count == 0)
                    {
                        ResponseXml = Chunk.Encode(foldersDoc.OuterXml);
                        return;
                    }

                    foreach (DataRow drFolder in dtFolders.Rows)
                    {
                        AddFolderXml(foldersDoc, xFolders, drFolder);
                    }

                    ResponseXml = Chunk.Encode(foldersDoc.OuterXml);
                }
			}
			//Any unhandled exception like SqlException will go as System.ApplicationException
			catch (Exception ex)
			{
				// GetFoldersFromDB already throws ApplicationException, so a database failure ends
				// up wrapped twice, and the outer message repeats "Failed to get a list of folders
				// from database for GetFolders".
				throw new ApplicationException(ex.Message, ex);
			}
		}
        
        private static void AddFolderXml(XmlDocument foldersDoc, XmlElement foldersXmlElement, DataRow drFolder)
		{
            var xFolder = foldersDoc.CreateElement("f");
			// The folder name is written twice: as CDATA text of the element and, below, as the
			// name attribute, where the XML writer escapes it.
			xFolder.AppendChild(foldersDoc.CreateCDataSection(drFolder["Name"].ToString()));
            foldersXmlElement.AppendChild(xFolder);

			var attName = foldersDoc.CreateAttribute("name");
			attName.Value = drFolder["Name"].ToString();
			xFolder.Attributes.Append(attName);

			var attGuid = foldersDoc.CreateAttribute("guid");
			attGuid.Value = drFolder["guid"].ToString();
			xFolder.Attributes.Append(attGuid);

            var attFolderGuid = foldersDoc.CreateAttribute("prnt");
            // A folder whose ParentFolderGuid is DBNull gets an empty prnt attribute, because
            // DBNull.ToString returns an empty string.
            attFolderGuid.Value = drFolder["ParentFolderGuid"].ToString();
            xFolder.Attributes.Append(attFolderGuid);
		}

        private Set<Guid> GetResourceTypeGuidsFromBarcodeHierarchyXML()
        {
            XmlNodeList barcodeHierNodes = BarcodeHierarchyXml.SelectNodes("rows/row/sguidtype");

            // The Set keeps each resource type once, so two hierarchy rows with the same sguidtype
            // put a single guid into the procedure parameter.
            var guidSet = new Set<Guid>();
            foreach (XmlNode barcodeHierNode in barcodeHierNodes)
            {
                // InnerText must parse as a Guid; if it doesn't, the constructor throws
                // FormatException, which ExecuteCommand rewraps as ApplicationException.
                guidSet.Add(new Guid(barcodeHierNode.InnerText));
            }

            return guidSet;
        }

        private DataTable GetFoldersFromDB(IEnumerable<Guid> resourceTypeGuids, Brareza.Database.IDatabaseContext context)
        {
            var ds = new DataSet();
            DataTable dtFolders;
            try
            {
                string resourceTypeGuidsString = CommonUtilities.SetGuidToString(resourceTypeGuids);
                using (var cmd = (SqlCommand) context.CreateCommand("spBCESGetResourceTypeFolderHierarchy"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Size -1 declares the parameter as nvarchar(max), so the joined guid list is
                    // not cut off however many resource types there are.
                    cmd.Parameters.Add("@ResourceTypeGuids", SqlDbType.NVarChar, -1).Value =
                        resourceTypeGuidsString;
                    cmd.Parameters.Add("@Culture", SqlDbType.NVarChar).Value = Language;

                    var da = new SqlDataAdapter(cmd);

                    da.Fill(ds);
                }

                // Only the first result set is used; if the procedure returns none, the index
                // throws and the catch below wraps the error.
                dtFolders = ds.Tables[0];
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get a list of folders from database for GetFolders", ex);
            }

            return dtFolders;
        }

		#endregion overrides base
	}
}
