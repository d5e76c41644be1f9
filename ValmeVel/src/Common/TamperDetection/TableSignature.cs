using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static ValmeVel.Common.Utility;


namespace ValmeVel.Common.TamperDetection
{
	/// <summary>
	/// This class is a guard against database table manipulation.  It holds verified string values in order to determine if someone tried to sidestep
	/// business rules by editing the database directly.
	/// 
	/// If you wish to add an additional table for scrutiny by this class, you need to:
	/// 
	/// 1) Define a public static TableSignature member for the table, named YourTableNameTableSignature.
	/// 2) Alter the static constructor to instantiate the new TableSignature object.
	/// </summary>
	public class TableSignature
	{
		// These hold database objects that will be scrutinized

		public static TableSignature DeviceLicenseTableSignature { get; set; }
		public static TableSignature EventJournalTableSignature { get; set; }
		private object _syncLock = new object(); 
		static TableSignature()
		{
			// For each table you want to watch, create TableSignature objects thusly:
			DeviceLicenseTableSignature = new TableSignature("BCELSDeviceLicense", "BCELSDeviceLicenseId", new DigitalSignatureManager(new LicensingSolutionDigitalSignatureProvider()));
			EventJournalTableSignature = new TableSignature("BCELSEventJournal", "EventId", new DigitalSignatureManager(new LicensingSolutionDigitalSignatureProvider()));
		}

		private string tableName;
		private string getCurrentSignatureQuery;
		private string getReferenceSignatureQuery;
		private string updateReferenceSignatureTableQuery;
		private IDigitalSignatureManager digitalSignatureManager;

		public TableSignature(string tableName, string sortColumn, IDigitalSignatureManager digitalSignatureManager)
		{
			this.tableName = tableName;

			// The checksum covers the rows in a fixed order and the signature table's modify date,
			// so dropping or recreating that table also changes it; 'NADA' stands in for an empty
			// table.
			getCurrentSignatureQuery = string.Format(
				"SELECT CHECKSUM(ISNULL((select * from  {0} order by {1} for xml raw), 'NADA') + (SELECT CONVERT(nvarchar(30), (SELECT modify_date FROM sys.tables WHERE name='{0}Signature'), 126)))",
				tableName, sortColumn);

			getReferenceSignatureQuery = string.Format(
				"SELECT Fingerprint FROM {0}Signature WHERE SignatureId=1",
				tableName);

			updateReferenceSignatureTableQuery = string.Format(
				"INSERT INTO {0}Signature([Fingerprint])VALUES(@CurrentSignature)",
				tableName);

			this.digitalSignatureManager = digitalSignatureManager;
		}


		public string TableName
		{
			get { return tableName; }
		}

		/// <summary>
		/// Returns a signed value based on current table contents.
		/// </summary>
		public string CurrentSignature
		{
			get
			{
				object signature = CmdbDatabase.Instance.ExecuteScalar(getCurrentSignatureQuery);
				// Turns the checksum into text and signs it, so a matching value cannot be
				// produced by editing the stored fingerprint alone.
				var concattedValue = signature == DBNull.Value ? null : signature.ToString();
				var signedvalue = Convert.ToBase64String(digitalSignatureManager.SignatureData(Encoding.Unicode.GetBytes(concattedValue)));
				return signedvalue;
			}
		}

		/// <summary>
		/// Returns the stored signature value.
		/// </summary>
		public string ReferenceSignature
		{
			get
			{
				object signatureObj = CmdbDatabase.Instance.ExecuteScalar(getReferenceSignatureQuery);
				// Reads only row 1, the row written first after the table is recreated.
				if (signatureObj != DBNull.Value)
				{
					return signatureObj.ToString();
				}
				return null;
			}
		}

		/// <summary>
		/// Updates the reference signature with the current signature.  Used to indicate that the table has been altered through the application
		/// (as opposed to directly in the database).  Recreates the signature table first.
		/// </summary>
		public void UpdateReferenceSignature()
		{
			// Drops and recreates the signature table first so the single inserted row gets
			// SignatureId 1; the current signature is taken after that because it includes the new
			// table's modify date.
			lock(_syncLock)
			{ 
				CmdbDatabase.Instance.ExecuteSqlScript(GenerateSignatureTableCreationQuery());
				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@CurrentSignature", CurrentSignature));
				CmdbDatabase.Instance.ExecuteNonQuery(updateReferenceSignatureTableQuery, parameters);
			}
		}

		/// <summary>
		/// Returns true if the table has not been altered outside of the application (i.e. if the current signature and reference signature match).
		/// </summary>
		public bool Validate()
		{
			lock(_syncLock)
			{
				return CurrentSignature == ReferenceSignature;
			}
		}

		/// <summary>
		/// Static convenience method to determine if all registered tables haven't been tampered.
		/// </summary>
		public static bool ValidateAll()
		{
			// Short-circuits: the event journal is not checked once the device licence table
			// fails.
			return DeviceLicenseTableSignature.Validate() && EventJournalTableSignature.Validate();
		}

		private string GenerateSignatureTableCreationQuery()
		{
			StringBuilder sql = new StringBuilder();

			sql.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE name='{0}Signature' AND xtype='U')", tableName);
			sql.AppendLine("BEGIN");
			sql.AppendLine();
			sql.AppendFormat("DROP TABLE {0}Signature;", tableName);
			sql.AppendLine("END");
			sql.AppendLine();
			// The script is split on GO, so DROP and CREATE run as separate batches.
			sql.AppendLine("GO");

			sql.AppendFormat("CREATE TABLE {0}Signature(", tableName);
			sql.AppendLine();
			sql.AppendLine("SignatureId int IDENTITY(1,1) NOT NULL,");
			sql.AppendLine("Fingerprint nvarchar(1024) NULL,");
			sql.AppendLine(")");
			sql.AppendLine("GO");
			return sql.ToString();
		}
	}
}
