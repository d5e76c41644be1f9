/*
 * Uploads a list of record ids to the sync server in batches and then deletes the uploaded ids
 * from a local table. Run reads the rows for up to m_ItemsInBatch ids, starting at the start
 * offset, ten ids per prepared query. Each row is handed to the subclass's WriteData between its
 * WriteHeader and WriteFooter calls. The finished XML is compressed, Base64-encoded and written to
 * the process stream between StartCommand and EndCommand. If UploadData succeeds,
 * UpdateLocalDataAfterUpload deletes every id in m_uploadedIdList, ten per DELETE.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Collections.Generic;

namespace Brareza.Barcoder.Synchronization {
	/// <summary>
	/// Common code for upload tasks that implement the batching approach.
	/// </summary>
	internal abstract class BatchedUploadTask : UploadTask {
		/// <summary>
		/// The number of records (ids) sent to the servers in one request.
		/// </summary>
		protected const int QUERY_SIZE = 10;
		protected string sqlGetResources;
		protected readonly string sqlDeleteResources;
		
		protected readonly string sqlParameters;

		/// <summary>
		/// List of things to upload.  Typically a GUID list of resources.
		/// </summary>
		protected List<Guid> m_itemsToUpload;
		
		/// <summary>
		/// The starting offset relative to the m_itemsToUpload list.
		/// </summary>
		protected int m_iItemsToUploadStartOffset;

		/// <summary>
		/// Constructor.
		/// Builds the SQL statement used to query/delete resources based on provided parameters.
		/// </summary>
		public BatchedUploadTask(ISyncServer server, Dictionary<string, object> parameters,
								  string tableName, List<Guid> items, int startOffset) 
			: base(server, parameters) {
			m_itemsToUpload = items;
			m_iItemsToUploadStartOffset = startOffset;
			
			StringBuilder sql = new StringBuilder();
			for (int i = 1; i <= QUERY_SIZE; i++) {
				sql.Append(",@P").Append(i);
			}
			// The loop writes a leading comma before every name, so removing the first character
			// leaves ten comma-separated names with no leading comma.
			sqlParameters = sql.Remove(0, 1).ToString();
			
			sqlDeleteResources = String.Format(
				"DELETE {0} \r\nWHERE Id IN ({1})",
				tableName,
				sqlParameters);
			// UpdateLocalDataAfterUpload deletes whatever ids this list holds and then clears it,
			// so a later upload starts with an empty list.
			m_uploadedIdList = new List<Guid>();
		}

		/// <summary>
		/// Run the all tasks to upload to the server and read data
		/// </summary>
		/// <returns>True if successful, false otherwise</returns>
		public override bool Run() {        

			// Only do work if we have something to upload.
			if (m_itemsToUpload != null && m_itemsToUpload.Count > 0) {

				// Perform any pre batching setup work.
				BeforeBatch();

				// The process stream receives the request body and is disposed when the batch
				// ends, including when an exception is thrown.
				using (m_processStream = new MemoryStream()) {
					// Start the upload process

					m_server.StartCommand(m_sAction, m_processStream);

					byte[] bData = null;
					using (MemoryStream outputStream = new MemoryStream()) {
						// Create XML writer
						XmlWriterSettings writerSetting = new XmlWriterSettings();
						writerSetting.Encoding = m_server.Encoding;
						writerSetting.OmitXmlDeclaration = true;
						using (XmlWriter writer = XmlWriter.Create(outputStream, writerSetting)) {
							// Write xml header
							WriteHeader(writer);
								
							// Upload
							using (SqlCeCommand command = Program.DataManager.CreateCommand(sqlGetResources)) {
								for (int i = 1; i <= QUERY_SIZE; i++) {
									command.Parameters.Add("@P" + i.ToString(), SqlDbType.UniqueIdentifier);
								}
								
								command.Prepare();

								// Counts only the ids at or after the offset. For example, 30 ids
								// with offset 7 leave 23 ids to upload.
								int totalItemsToUpload = m_itemsToUpload.Count - m_iItemsToUploadStartOffset;
								
								// Stops at whichever comes first, the batch size or the remaining
								// ids. With a batch size of 25 and 23 remaining, i runs from 0 to
								// 22. Ids fill parameter slots 0 to 9 in turn and wrap round to
								// slot 0 every ten items.
								for (int i = 0; (i < m_ItemsInBatch && i < totalItemsToUpload); i++) {
									command.Parameters[i % QUERY_SIZE].Value = m_itemsToUpload[i + m_iItemsToUploadStartOffset];
									
									// A query runs when slot 9 (the last slot) is filled, at the
									// last item of the batch, or at the last remaining id. In the
									// 23-id example, queries run at i = 9, 19 and 22.
									if (i % QUERY_SIZE == 9 ||
										i == m_ItemsInBatch - 1 ||
										i == (totalItemsToUpload - 1)) {
										// Set the remaining sql parameters to an empty guid. They are not used by the query.
										for (int k = i % QUERY_SIZE + 1; k < QUERY_SIZE; k++) {
											command.Parameters[k % QUERY_SIZE].Value = Guid.Empty;
										}
										
										// Every row the query returns is handed to the subclass's
										// WriteData while the reader is open, so WriteData reads
										// its values through m_reader.
										using (m_reader = command.ExecuteReader()) {
											while (m_reader.Read()) {
												WriteData(writer);
											}
										}
									}
								}
							}
							// Write xml footer
							WriteFooter(writer);
							writer.Flush();
						}
						outputStream.Position = 0;
						bData = outputStream.ToArray();
					}
					// Can we do compression and conversion?
					byte[] bCompress = DataManager.Compress(bData);
					// The compressed XML goes onto the wire as Base64 text, encoded with the
					// server's encoding.
					string sData = Convert.ToBase64String(bCompress, 0, bCompress.Length);
					bData = m_server.Encoding.GetBytes(sData);
					m_processStream.Write(bData, 0, bData.Length);
						
					m_server.EndCommand(m_processStream);
						
					// Cancellation is checked only after the request has been ended. Returning
					// here skips UploadData, so no local rows are deleted.
					if (isCancelled) {
						return false;
					}

					// Local deletion happens only after UploadData succeeds. A failed upload
					// throws instead, so it leaves the local rows in place.
					if (UploadData()) {
						UpdateLocalDataAfterUpload();
					} else {
						throw new SynchronizationException(Properties.Resources.Sync_Message_NoDataReceivedException);
					}
				}
				// Perform any post batching cleanup tasks.
				AfterBatch();
			}
			return true;
		}

		/// <summary>
		/// Removes resources uploaded from local database.
		/// </summary>
		protected override void UpdateLocalDataAfterUpload()
		{
			if (m_uploadedIdList.Count > 0) {
				using (SqlCeCommand command = Program.DataManager.CreateCommand(sqlDeleteResources)) {
					for (int i = 1; i <= QUERY_SIZE; i++) {
						command.Parameters.Add("@P" + i.ToString(), SqlDbType.UniqueIdentifier);
					}
					command.Prepare();
					
					// Uses the same ten-slot cycle as the upload loop. For 13 ids, a DELETE runs
					// at i = 9, and another at i = 12 with slots 3 to 9 set to Guid.Empty.
					for (int i = 0; (i < m_uploadedIdList.Count); i++) {
						command.Parameters[i % QUERY_SIZE].Value = m_uploadedIdList[i];
						
						if (i % QUERY_SIZE == 9 ||
							i == (m_uploadedIdList.Count - 1)) {
							// Set the remaining sql parameters to an empty guid. They are not used by the query.
							for (int k = i % QUERY_SIZE + 1; k < QUERY_SIZE; k++) {
								command.Parameters[k % QUERY_SIZE].Value = Guid.Empty;
							}
							command.ExecuteNonQuery();
						}
					}
				}
				m_uploadedIdList.Clear();
			}
		}
		
		/// <summary>
		/// Performs any additional setup work required before uploading
		/// a batch. 
		/// </summary>
		/// <remarks>
		/// Not guaranteed to be called before writing headers.
		/// </remarks>
		protected override void BeforeBatch() { }

		/// <summary>
		/// Performs any additional work required after a batch has been uploaded.
		/// </summary>
		protected override void AfterBatch() {
			// Reports progress once per batch, after the upload and the local deletion have
			// finished.
			OnProgressChanged(m_iLength);
		}
	}
}
