/*
 * Helpers for SQL Server Compact. They build layered connection strings, open connections and
 * upgrade an older-format database file once if needed, and test whether a row exists by Id. They
 * can also reset a database by copying a template file over it and delete files by pattern. Each
 * connection-string overload calls the next simpler one and appends its own options, so the Data
 * Source part always comes first.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;

namespace FenriNor.Data
{
	public static class SqlDbHelper
	{
        /// <summary>
        /// Determine whether or not a specified record exists.
        /// </summary>
        /// <param name="connection">The connection to execute the command on</param>
        /// <param name="tableName">The table name to check</param>
        /// <param name="id">The GUID of the item to check</param>
        /// <returns>Returns True if the item was found, False otherwise</returns>
        public static bool CheckIfRecordExists(SqlCeConnection connection, string tableName, Guid id)
        {
            // The table name is bracket-quoted with any closing bracket doubled, so "a]b" becomes
            // [a]]b]. A null name becomes an empty name.
            string sql = string.Format("SELECT Id FROM [{0}] WHERE Id = @Id", (tableName ?? string.Empty).Replace("]", "]]"));
            using (SqlCeCommand command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;

                using (SqlCeDataReader dataReader = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    // True as soon as one row is returned; no row gives false.
                    return dataReader.Read();
                }
            }
        }

		public static string CreateConnectionString(string path, string name)
		{
			// With path "\Data" and name "Shop" this gives "Data Source = '\Data\Shop.sdf'; Temp
			// Path = '\Data'". Temporary files go beside the database.
			return string.Format("Data Source = '{0}\\{1}.sdf'; Temp Path = '{0}'", path, name);
		}

		public static string CreateConnectionString(string path, string name, string password, SqlDbAccessMode accessMode)
		{
			var sb = new StringBuilder();

			// A null or empty password adds nothing.
			if (!string.IsNullOrEmpty(password))
				sb.Append(@"; Password = '").Append(password).Append(@"'");

			sb.Append(@"; Mode = ");
			// Any value not listed, including ReadWrite, falls to 'Read Write'.
			switch (accessMode)
			{
				case SqlDbAccessMode.ReadOnly:
					sb.Append(@"'Read Only'");
					break;
				case SqlDbAccessMode.Exclusive:
					sb.Append(@"'Exclusive'");
					break;
				case SqlDbAccessMode.SharedRead:
					sb.Append(@"'Shared Read'");
					break;
				default:
					sb.Append(@"'Read Write'");
					break;
			}

			// The base string goes in front, so the password and mode follow the data source.
			sb.Insert(0, CreateConnectionString(path, name));
			return sb.ToString();
		}

		public static string CreateConnectionString(string path, string name, string password, SqlDbAccessMode accessMode, int maxSizeMb, int maxBufferSizeKb, int lockTimeoutMs)
		{
			var sb = new StringBuilder(CreateConnectionString(path, name, password, accessMode));

			// Zero or negative sizes leave the engine's defaults. A lock timeout of 0 is still
			// written; only a negative one is left out.
			if (maxSizeMb > 0)
				sb.Append(@"; Max Database Size = ").Append(maxSizeMb);

            if (maxBufferSizeKb > 0)
			    sb.Append(@"; Max Buffer Size = ").Append(maxBufferSizeKb);

            if (lockTimeoutMs >= 0)
			    sb.Append(@"; Default Lock Timeout = ").Append(lockTimeoutMs);

			return sb.ToString();
		}
        
		public static SqlCeConnection Open(string connectionString)
		{
			var connection = new SqlCeConnection(connectionString);

			try
			{
				// A file in an older format throws SqlCeInvalidDatabaseFormatException. The engine
				// then upgrades it in place with the same connection string and the open is
				// retried once; any other exception propagates.
				connection.Open();
			}
			catch (SqlCeInvalidDatabaseFormatException)
			{
				//upgrade the database to the current format
				using (var engine = new SqlCeEngine(connectionString))
				{
					engine.Upgrade();
				}

				connection.Open();
			}
			
			return connection;
		}

		public static bool Purge(SqlCeConnection connection, string templateFileName)
		{
			if(templateFileName == null || templateFileName.Length == 0)
				return false;

			// ConnectionState is a flags enum with Closed = 0, so any non-closed state counts as
			// open here.
			var wasOpen = connection.State >= ConnectionState.Open;

			// The connection must release the file before it can be overwritten.
			connection.Close();

			var dataPath = connection.DataSource;
			// Keeps the directory, so "\Data\Shop.sdf" gives "\Data". A DataSource without a
			// backslash makes Substring throw.
			dataPath = dataPath.Substring(0, dataPath.LastIndexOf(@"\"));

			//delete all temp files in the database directory
			DeleteFiles(dataPath, @"sql*.tmp", true);

			//overwrite existing database with file from template database directory
			File.Copy(templateFileName, connection.DataSource, true);

			if(wasOpen)
				connection.Open();

			return true;
		}

		public static void DeleteFiles(string path, string searchPattern, bool ignoreErrors)
		{
			foreach (var fileName in Directory.GetFiles(path, searchPattern))
			{
				try
				{
					File.Delete(fileName);
				}
				catch (Exception ex)
				{
					// Rethrows unless errors are ignored and the error is an access or I/O error.
					if (!ignoreErrors || !(ex is UnauthorizedAccessException || ex is IOException))
						throw;
				}
			}
		}

		public static string EscapeForSql(string text)
		{
			var sql = text;
			// Doubles single quotes for use inside a quoted SQL literal, so O'Hara becomes
			// O''Hara. UnescapeFromSql reverses this.
			sql = sql.Replace(@"'", @"''");

			return sql;
		}

		public static string UnescapeFromSql(string sql)
		{
			var text = sql;
			text = text.Replace(@"''", @"'");

			return text;
		}
	}
	
	public enum SqlDbAccessMode
	{
		/// <summary>
		/// ReadWrite is zero, so default(SqlDbAccessMode) opens read-write.
		/// </summary>
		ReadWrite = 0,
		ReadOnly = 1,
		SharedRead = 2,
		Exclusive = 3
	}
}
