/*
 * Wraps one SQL Server Compact connection and moves data between app objects, synchronisation XML
 * and rows in the device store. Nearly every query method first calls the private Connect, which
 * reopens the connection when it is Closed or Broken, and then runs one of the SQL constants
 * declared above it with typed parameters. Resource, type and template XML is kept in image
 * columns compressed by ZLibCompressionProvider, so reads go through Decompress and writes go
 * through Compress, with UTF-8 text in between. A local edit to a resource is written in one
 * transaction together with its ChangeLog entry. The bulk Store methods used during
 * synchronisation insert rows directly through updatable result sets, under static per-table
 * locks. Connect(name, path, ...) must run before any other member, because it creates the
 * connection all of them share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Brareza.Barcoder.Synchronization;
namespace Brareza.Barcoder
{
	/// <summary>
	/// Instances share only the static locks and constants; each one owns its own connection, which
	/// Dispose releases.
	/// </summary>
	public class DataManager : IDisposable
	{
		#region Class Constants
        /// <summary>
        /// Character count that GetReferencedStream uses to limit how much of a stored template it
        /// decodes while looking for a '#' or '@' reference; 512 + 1 characters come to 1542 UTF-8
        /// bytes.
        /// </summary>
        private const int MAX_PATH = 512;
        /// <summary>
        /// Separator between owner ids in the "own" attribute that StoreResources reads.
        /// </summary>
        public const char COMMA_SEPARATOR = ',';
		public const string UNAVAILABLE_RESOURCE_NAME = "~";
		public const string RESOURCE_TABLE = "Resource";
		public const string RESOURCE_OWNER_TABLE = "ResourceOwner";
		public const string RESOURCE_TYPE_TABLE = "ResourceType";
		public const string FOLDER_TABLE = "Folder";
		public const string UNKNOWN_SCANID_TABLE = "AuditUnknown";
		public const string LOCATION_AUDIT_TABLE = "AuditLocation";
        public const string RFID_AUDIT_TABLE = "AuditRFID";
		public const string PROFILE_TABLE = "Profile";
		public const string PERMISSIONS_TABLE = "ProfilePermission";
		public const string TEMPLATE_TABLE = "Template";
		public const string TEMPLATE_GROUP_TABLE = "TemplateGroup";
		public const string CHANGE_LOG_TABLE = "ChangeLog";
        public const string PROCUREMENT_TABLE = "Procurement";
        /// <summary>
        /// Extra Int32 column that both FillDataTableWithSortIndexColumn overloads add; it numbers
        /// rows 0, 1, 2... in the order the query returned them.
        /// </summary>
        private const string SORT_INDEX_COLUMN_NAME = "_SortIndex";
		#endregion

		#region Class Readonly Fields
		/// <summary>
		/// Text form of Guid.Empty; StoreResources compares owner entries against it so that such
		/// entries are not stored as owners.
		/// </summary>
		public static readonly string EMPTY_GUID = Guid.Empty.ToString();
		#endregion

		#region Class Fields
		/// <summary>
		/// UTF-8 without a byte order mark, used for all XML text written to and read from the
		/// compressed columns, so the stored bytes begin directly with the XML.
		/// </summary>
		private static readonly Encoding m_encoding = new UTF8Encoding(false);
		/// <summary>
		/// The only template GetMenuItems asks for when the profile is not authorised or has no
		/// Device.
		/// </summary>
		private static readonly Guid SYNCHRONIZATION_MENU_ITEM = new Guid("c75dad28-cc78-47bb-87b7-6c7ffaef0db6");
		#endregion

		#region Sql Strings
        /// <summary>
        /// One row per purchase order and supplier for resources of the given type that still have
        /// quantity left to receive. Items sums TotalQty - ReceivedQty over the matching lines. For
        /// example, lines of 5/2 and 3/3 (total/received) give Items = 3, because the WHERE drops
        /// the fully received line.
        /// </summary>
        public const string SQL_SELECT_PROCUREMENT_ITEMS =
            @"SELECT P.Id, R.Name, P.Date, P.SupplierId, P.SupplierName AS Supplier, Sum(P.TotalQty - P.ReceivedQty) AS Items
FROM Procurement P
    INNER JOIN Resource R ON (R.Id = P.Id)
WHERE (P.TotalQty - P.ReceivedQty) > 0 AND R.TypeId = @TypeId
GROUP BY P.Id, R.Name, P.Date, P.SupplierId, P.SupplierName
ORDER BY R.Name";

        /// <summary>
        /// Open lines of one purchase order from one supplier, with Quantity as the amount still to
        /// receive. The inner joins drop any line whose ResourceTypeId or Id has no matching
        /// ResourceType or Resource row.
        /// </summary>
        public const string SQL_SELECT_LINE_ITEMS_BY_RECEIVINGITEM = 
@"SELECT P.Id as POId, LineItemId, LineItemName, ResourceTypeId, RT.Name as ResourceTypeName,
	(TotalQty - ReceivedQty) AS Quantity, CatalogItemId, LineItemDesc, 
	UnitCost, TaxAmount, OwnerId, CurrencyId, ExchangeRate, RefPOId, 
	R.Name as POName, SupplierName, StockRoomId, Manufacturer, Model
FROM Procurement P 
    INNER JOIN ResourceType RT on (RT.ID = P.ResourceTypeId)
	INNER JOIN Resource R on (P.Id = R.Id)
WHERE P.Id = @Id 
    AND SupplierId = @SupplierId
    AND (TotalQty - ReceivedQty) > 0";

        /// <summary>
        /// Each execution counts one more received unit. Once ReceivedQty reaches TotalQty, the
        /// line no longer passes the "&gt; 0" filters of the two queries above.
        /// </summary>
        public const string SQL_UPDATE_PROCUREMENT_RECEIVEDQTY =
@"UPDATE Procurement
SET ReceivedQty = ReceivedQty + 1
WHERE Id = @Id 
    AND LineItemId = @LineItemId";

        public const string SQL_SELECT_MENU_ITEMS =
@"SELECT T.Id, T.Name, T.GroupId, TG.Name as GroupName, T.XML, T.XPD, 
    CAST(TG.DisplayOrder as FLOAT) - 1.0 / CAST(T.DisplayOrder as FLOAT) as SortOrder
FROM Template as T
    INNER JOIN TemplateGroup as TG ON (T.GroupId = TG.Id)
WHERE T.Id = COALESCE(@Id, T.Id) 
AND T.GroupId = COALESCE(@GroupId, T.GroupId)
ORDER BY SortOrder";

        /// <summary>
        /// The inner join keeps only groups with at least one template; DISTINCT collapses the
        /// extra rows that multiple templates per group would produce.
        /// </summary>
        public const string SQL_SELECT_GROUPMENU_ITEMS =
@"Select distinct TemplateGroup.Id, TemplateGroup.Name, TemplateGroup.DisplayOrder 
FROM TemplateGroup
INNER JOIN Template ON TemplateGroup.Id = Template.GroupId
ORDER BY DisplayOrder";

        /// <summary>
        /// Column order of the prepared command in StoreResourceTypes. Left and Right are the
        /// nested-set bounds that the hierarchy joins below compare.
        /// </summary>
        public const string SQL_INSERT_RESOURCE_TYPE =
@"INSERT INTO [ResourceType] ([Id], [Name], [FolderId], [ParentId], [Left], [Right], [CanCreate], [XML], [XPD], [BaseId])
VALUES (@Id, @Name, @FolderId, @ParentId, @Left, @Right, @CanCreate, @XML, @XPD, @BaseId)";

		public const string SQL_DELETE_RESOURCE = "DELETE FROM [Resource] WHERE Id = @Id";

        public const string SQL_INSERT_RESOURCE =
@"INSERT INTO [Resource] ([Id], [Name], [TypeId], [Barcode], [System], [Serial], [LocationId], [MD5], [XML])
VALUES (@Id, @Name, @TypeId, @Barcode, @System, @Serial, @LocationId, @MD5, @XML)";

        /// <summary>
        /// Overwrites every stored column of an existing resource; WriteResource replaces the owner
        /// rows separately.
        /// </summary>
        public const string SQL_UPDATE_RESOURCE =
@"UPDATE [Resource] 
SET [Name] = @Name, [TypeId] = @TypeId, [Barcode] = @Barcode, [System] = @System, [Serial] = @Serial, [LocationId] = @LocationId, [MD5] = @MD5, [XML] = @XML
WHERE [Id] = @Id";

        /// <summary>
        /// Rewrites only MD5 and the compressed XML; the scan date itself sits inside that XML and
        /// is edited by UpdateLastScanDate.
        /// </summary>
        public const string SQL_UPDATE_RESOURCE_LAST_SCANNED_DATE =
@"UPDATE [Resource] 
SET [MD5] = @MD5, [XML] = @XML
WHERE [Id] = @Id";		

		public const string SQL_DELETE_RESOURCE_OWNERS = "DELETE FROM [ResourceOwner] WHERE [Id] = @Id";

		public const string SQL_INSERT_RESOURCE_OWNER =
@"INSERT INTO [ResourceOwner] ([Id], [OwnerId]) 
VALUES (@Id, @OwnerId)";

		public const string SQL_DELETE_CHANGE_LOG_ENTRY = "DELETE FROM [ChangeLog] WHERE Id = @Id";

		/// <summary>
		/// Declared static readonly rather than const because the Asset id is turned into text at
		/// run time. A type is in Asset's subtree when its Left lies between Asset's Left and
		/// Right. With Asset at 1..10, a child at 2..3 matches, and so does Asset itself. CanCreate
		/// = 1 then keeps only the creatable types.
		/// </summary>
		public static readonly string SQL_SELECT_CREATEABLE_RESOURCE_TYPES =
@"SELECT RT.Id, RT.Name
FROM [ResourceType] as RT
    INNER JOIN [ResourceType] as [Ancestor] ON (RT.[Left] BETWEEN Ancestor.[Left] AND Ancestor.[Right])
WHERE [Ancestor].Id = '" + ResourceType.Asset.ToString() + @"' AND RT.CanCreate = 1
ORDER BY RT.Name";

		private const string SQL_SELECT_RESOURCE_SCHEMA =
@"SELECT RT.XML as [Schema], RT.Name as TypeName, coalesce(RT.BaseId,0x0) as BaseTypeId
FROM [ResourceType] as RT
WHERE RT.Id = @Id";

		/// <summary>
		/// Because of R.XML IS NOT NULL, a resource without stored data yields no row, and
		/// LoadResource returns null. BaseTypeId falls back to the 0x0 literal, so that column is
		/// never NULL.
		/// </summary>
		private const string SQL_SELECT_RESOURCE_SCHEMA_AND_DATA =
@"SELECT RT.XML as [Schema], R.XML as [Data], R.TypeId, RT.Name as TypeName, coalesce(RT.BaseId,0x0) as BaseTypeId
FROM [Resource] as R INNER JOIN [ResourceType] as RT on (R.TypeId = RT.Id)
WHERE R.Id = @Id AND R.XML IS NOT NULL";

		private const string SQL_SELECT_RESOURCE_DATA_XML =
@"SELECT R.XML as [Data] 
FROM [Resource] as R 
WHERE Id = @Id";

		/// <summary>
		/// Used by GetResource; an id with no resource row, or whose TypeId has no type row, yields
		/// no row.
		/// </summary>
		private const string SQL_SELECT_RESOURCE_DATA =
 @"SELECT R.Id, R.Name, RT.Id as TypeId, RT.Name as TypeName, coalesce(RT.BaseId,0x0) as BaseTypeId
FROM [Resource] as R 
    INNER JOIN [ResourceType] as RT ON (R.TypeId = RT.Id)
WHERE R.Id = @Id";

		private const string SQL_SELECT_RESOURCE_TYPE_XPD =
@"SELECT XPD
FROM [ResourceType]
WHERE Id = @Id AND XPD IS NOT NULL";

		private const string SQL_SELECT_RESOURCE_TYPE_DATA =
@"SELECT Id, Name
FROM [ResourceType]
WHERE Id = @Id";

		private const string SQL_SELECT_ALL_RESOURCE_TYPES =
@"SELECT Id, Name
FROM [ResourceType]
ORDER BY Name";

		/// <summary>
		/// Exact-type join for strict searches: only resources whose TypeId is Ancestor itself.
		/// </summary>
		private const string JOIN_RESOURCE_EXACT =
@"[ResourceType] as Ancestor 
INNER JOIN [Resource] ON ([Resource].TypeId = Ancestor.Id)";

		/// <summary>
		/// Descendant covers Ancestor and every type nested inside it by Left/Right. Filtering on
		/// Ancestor.Id therefore returns resources of that type and of all its subtypes.
		/// </summary>
		private const string JOIN_RESOURCE_HIERARCHY =
@"[ResourceType] as Ancestor 
INNER JOIN [ResourceType] as Descendant ON (Descendant.[Left] BETWEEN Ancestor.[Left] AND Ancestor.[Right])
INNER JOIN [Resource] ON ([Resource].TypeId = Descendant.Id)";

		private const string SQL_SELECT_PROFILE =
@"SELECT [Id], [UserName], [ServerName], [Secure], [Language], [ProfileId], [ProfileName], [Device], [Platform]
FROM [Profile]";

		private const string SQL_SELECT_PROFILE_PERMISSIONS =
@"SELECT [Id] 
FROM [ProfilePermission]";

		/// <summary>
		/// There is no WHERE clause, so every row of Profile is rewritten; if the table has no row,
		/// nothing is stored.
		/// </summary>
		private const string SQL_UPDATE_PROFILE =
@"UPDATE [Profile]
SET [ProfileId] = @Id, [ProfileName] = @Name, [UserName] = @UserName, [ServerName] = @ServerName, [Secure] = @Secure, [Language] = @Language, [Device] = @Device, [Platform]=@Platform";

		private const string SQL_DELETE_PROFILE_PERMISSIONS = "DELETE FROM [ProfilePermission]";

		private const string SQL_INSERT_PROFILE_PERMISSION =
@"INSERT INTO [ProfilePermission] ([Id]) 
VALUES (@Id)";

		private const string SQL_INSERT_FOLDER =
@"INSERT INTO [Folder] ([Id], [Name], [ParentId], [Left], [Right])
VALUES (@Id, @Name, @Parent, @Left, @Right)";

        /// <summary>
        /// Returns at most one root folder. ResourceCount is a constant 0, while ChildCount comes
        /// from the LEFT JOIN, so a root without children still appears with ChildCount 0.
        /// </summary>
        private const string SQL_SELECT_ROOT_FOLDER =
@"SELECT TOP(1) Folder.Id, Folder.Name, Folder.ParentId, COUNT(Child.Id) as ChildCount, 0 as ResourceCount
FROM [Folder] as Folder 
    LEFT JOIN [Folder] as Child ON Folder.Id = Child.ParentId
WHERE Folder.ParentId = 0x0
GROUP BY Folder.ParentId, Folder.Name, Folder.Id";

        private const string SQL_SELECT_CHILD_FOLDERS =
@"SELECT Folder.Id, Folder.Name, Folder.ParentId, coalesce(Child.ChildCount, 0) as ChildCount, coalesce(Res.ResourceCount, 0) as ResourceCount
FROM [Folder] as Folder 
    LEFT JOIN (SELECT ParentId, COUNT(Id) as ChildCount FROM [Folder] GROUP BY ParentId) as Child on Folder.Id = Child.ParentId
    LEFT JOIN (SELECT ResourceType.FolderId, COUNT(Resource.Id) as ResourceCount FROM [ResourceType] as ResourceType
        INNER JOIN [Resource] as Resource ON Resource.TypeId = ResourceType.Id GROUP BY ResourceType.FolderId) as Res ON Folder.Id = Res.FolderId
WHERE Folder.ParentId = @ParentId
ORDER BY Folder.ParentId, Folder.Name";




        private const string SQL_SELECT_CHILD_FOLDERS_JOINED =
@"
SELECT     Folder.Id, Folder.Name, Folder.ParentId, COUNT(Resource.Id) AS ResourceCount, COUNT(Child.Id) AS ChildCount
FROM         Folder AS Folder LEFT OUTER JOIN
                      Folder AS Child ON Folder.Id = Child.ParentId LEFT OUTER JOIN
                      ResourceType AS ResourceType ON Folder.Id = ResourceType.FolderId LEFT OUTER JOIN
                      Resource AS Resource ON Resource.TypeId = ResourceType.Id
WHERE     (Folder.ParentId = @ParentId)
GROUP BY Folder.ParentId, Folder.Name, Folder.Id";

        private const string SQL_SELECT_CHILD_FOLDERS_UNION =
@"select * from (SELECT     Folder.Id, Folder.Name, Folder.ParentId, COUNT(Child.ParentId) AS ResourceCount, COUNT(Folder.Id) AS childcount
FROM         Folder INNER JOIN
                      Folder AS Child ON Folder.Id = Child.ParentId LEFT OUTER JOIN
                      Resource AS Resource INNER JOIN
                      ResourceType AS ResourceType ON Resource.TypeId = ResourceType.Id ON Child.Id = ResourceType.FolderId
WHERE     (Child.ParentId = @ParentId)
GROUP BY Child.ParentId, Folder.Name, Folder.ParentId, Folder.Id
UNION
SELECT     Folder.Id, Folder.Name, Folder.ParentId, COUNT(Resource.Id) AS ResourceCount, COUNT(Child.Id) AS ChildCount
FROM         Folder AS Folder LEFT OUTER JOIN
                      Folder AS Child ON Folder.Id = Child.ParentId LEFT OUTER JOIN
                      ResourceType AS ResourceType ON Folder.Id = ResourceType.FolderId LEFT OUTER JOIN
                      Resource AS Resource ON Resource.TypeId = ResourceType.Id
WHERE    (Folder.Id <> @ParentId and Folder.ParentId <> @ParentId) 
GROUP BY Folder.ParentId, Folder.Name, Folder.Id) as a";

        /// <summary>
        /// Only resources whose type sits directly in the folder; types in subfolders are not
        /// followed.
        /// </summary>
        private const string SQL_SELECT_FOLDER_RESOURCES =
@"SELECT Resource.Id, Resource.Name, Resource.TypeId, ResourceType.Name as TypeName, coalesce(ResourceType.BaseId,0x0) as BaseTypeId
FROM [Folder] as Folder
    INNER JOIN [ResourceType] as ResourceType ON Folder.Id = ResourceType.FolderId 
    INNER JOIN [Resource] as Resource ON ResourceType.Id = Resource.TypeId
WHERE Folder.Id = @FolderId";

		/// <summary>
		/// GETDATE() stamps LastScanned with the store's clock at write time, here and in the audit
		/// statements below.
		/// </summary>
		private const string SQL_INSERT_UNKNOWN_SCANID =
@"INSERT INTO [AuditUnknown] ([ScanId], [Type], [LastScanned]) 
VALUES (@ScanId, @ScanType, GETDATE())";

		private const string SQL_UPDATE_UNKNOWN_SCANID =
@"UPDATE [AuditUnknown] 
SET [Type] = @ScanType, [LastScanned] = GETDATE() 
WHERE [ScanId] = @ScanId";

		private const string SQL_INSERT_RFID_AUDIT =
@"INSERT INTO [AuditRFID] ([ScanId], [Type], [ResourceId], [LocationId], [LastScanned]) 
VALUES (@ScanId, @ScanType, @ResourceId, @LocationId, GETDATE())";

		private const string SQL_UPDATE_RFID_AUDIT =
@"UPDATE [AuditRFID] 
SET [Type] = @ScanType, ResourceId = @ResourceId, LocationId = @LocationId, [LastScanned] = GETDATE() 
WHERE [ScanId] = @ScanId";

		private const string SQL_INSERT_LOCATION_AUDIT =
@"INSERT INTO [AuditLocation] ([ScanId], [Type], [ResourceId], [LocationId], [LastScanned]) 
VALUES (@ScanId, @ScanType, @ResourceId, @LocationId, GETDATE())";

		private const string SQL_UPDATE_LOCATION_AUDIT =
@"UPDATE [AuditLocation] 
SET [Type] = @ScanType, ResourceId = @ResourceId, LocationId = @LocationId, [LastScanned] = GETDATE()
WHERE [ScanId] = @ScanId";

		private const string SQL_SELECT_ALL_RESOURCES_ON_DEVICE =
@"SELECT Id, TypeId 
FROM [Resource] 
ORDER BY TypeId";

		/// <summary>
		/// One row per resource that has a ChangeLog entry with Source 'Resource'.
		/// GetModifiedResourcesOnDevice relies on the ORDER BY TypeId to group the ids by type.
		/// </summary>
		private const string SQL_SELECT_MODIFIED_RESOURCES_ON_DEVICE =
@"SELECT R.TypeId, R.Id
FROM [Resource] as R
    INNER JOIN [ChangeLog] as CL ON (R.Id = CL.Id)
WHERE CL.Source = 'Resource'
ORDER BY R.TypeId, R.Id";

		private const string SQL_SELECT_TEMPLATE_SCHEMA =
@"SELECT T.XML as [Schema]
FROM [Template] as T
WHERE T.Id = @Id";
				
		/// <summary>
		/// An unknown type id gives no row, and GetBaseTypeId then returns Guid.Empty.
		/// </summary>
		private const string SQL_SELECT_BASEID =
@"SELECT coalesce(BaseId,0x0) as BaseId FROM [ResourceType] WHERE Id = @TypeId";

		/// <summary>
		/// ClearDataFromTable appends the table name to this text.
		/// </summary>
		private const string SQL_DELETE_TABLE = "DELETE FROM ";
        #endregion

        #region object.sync
        /// <summary>
        /// Static lock objects, so the bulk Store methods are serialized per table across every
        /// DataManager instance in the process.
        /// </summary>
        private static readonly object m_resourceTypeTableSyncLock = new object();
		private static readonly object m_resourceTableSyncLock = new object();
        /// <summary>
        /// When StoreTemplateItems refreshes registered application state, it skips templates whose
        /// ids are in this list.
        /// </summary>
        private static readonly List<Guid> SystemTemplates = new List<Guid>( new Guid[] {
			new Guid("B40EE27D-7B25-4960-BC9E-4E44AC0965BB"),
			new Guid("28CA6324-31A0-4a23-AF32-FAA24D6E0B19"),
			new Guid("BA67814F-DF24-405c-999A-BE1462D46F78"),
			new Guid("B3F49764-2477-47a2-9EF6-4309FEEDC361"),
			new Guid("39F6E6FD-DA3F-4fec-BF45-B745E303C176"),
			new Guid("497861CA-3255-4e2d-97FF-C7A415827459"),
			new Guid("756FFFFE-127F-4440-B9A3-427923618209"),
			new Guid("B424AC82-8EC6-40d9-895E-375A8F72CD87"),
			new Guid("FDE6CB04-63C2-4018-B16C-E8A759ACCAF0"),
            new Guid("fc366b24-35f5-4726-94da-be6180613bb3"),
            new Guid("8dea3db2-ca92-4371-8dff-f0f3cef3f1c2"),
            new Guid("c23d3745-2be5-4a62-8076-75ecdf4aeb52"),
            new Guid("efcdc10d-71c9-4405-b307-6265978f3ed5")
        } );

		private static readonly object m_templateTableSyncLock = new object();
        private static readonly object m_procurementTableSyncLock = new object();
		#endregion

		#region Properties
        /// <summary>
        /// Exposes m_encoding so that other classes encode and decode stored XML the same way.
        /// </summary>
        public static Encoding DataEncoding
		{
			get { return DataManager.m_encoding; }
		}

        /// <summary>
        /// Connect(name, path, ...) sets this to the path combined with name + ".sdf"; it stays
        /// empty until then.
        /// </summary>
        public string DataStoreFullName
        {
            get { return m_DataStoreFullName; }
        }
        #endregion

        #region Fields
        private SqlCeConnection m_dbConnection = null;
        private string m_DataStoreFullName = "";
        #endregion

        #region Constructors
        internal DataManager() { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Must be called before any other member. It builds the connection string through
        /// SqlDbHelper from the size, buffer and lock-timeout arguments, then opens the connection
        /// every other method reuses. DataStoreFullName is set first, so it holds the file path
        /// even if opening fails.
        /// </summary>
        internal void Connect(string name, string path, int maxSize, int maxBufferSize, int lockTimeout)
        {
            m_DataStoreFullName = Path.Combine(path, name + ".sdf");              

            string connectionString = FenriNor.Data.SqlDbHelper.CreateConnectionString(path, name, null,
                FenriNor.Data.SqlDbAccessMode.ReadWrite, maxSize, maxBufferSize, lockTimeout);

            this.m_dbConnection = FenriNor.Data.SqlDbHelper.Open(connectionString);
        }

        /// <summary>
        /// Lazy reopen run at the start of most methods. An open connection is left as it is, so
        /// repeated calls cost only a state check.
        /// </summary>
        private void Connect()
        {
            if (this.m_dbConnection.State == ConnectionState.Closed || this.m_dbConnection.State == ConnectionState.Broken)
            {
                this.m_dbConnection.Open();
            }
        }

        /// <summary>
        /// Skips closing when the connection was never created or is already closed. The object
        /// itself is kept, so the private Connect can reopen it later.
        /// </summary>
        internal void Disconnect()
        {
            if (this.m_dbConnection != null && this.m_dbConnection.State != ConnectionState.Closed)
            {
                this.m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Opens the connection if needed and returns a command bound to it; the caller owns the
        /// command and must dispose it.
        /// </summary>
        internal SqlCeCommand CreateCommand(string text)
        {
            this.Connect();
            return new SqlCeCommand(text, this.m_dbConnection);
        }

        /// <summary>
        /// Passes the open connection and the clean data file path to SqlDbHelper.Purge, then calls
        /// Connect so that later calls find an open connection even if Purge left it Closed or
        /// Broken.
        /// </summary>
        internal void DeleteAllFromDataStore()
        {
            FenriNor.Data.SqlDbHelper.Purge(this.m_dbConnection, Program.GetPathToCleanDataFile());
            this.Connect();
        }

		/// <summary>
		/// Never returns null. A missing id yields an UnavailableResource, which
		/// ContainsUnavailableResources and RemoveUnavailableResourcesItems later look for.
		/// </summary>
		internal ResourceProxy GetResource(Guid id)
		{
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_DATA, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						return new ResourceProxy(id, (string)reader["Name"], (Guid)reader["TypeId"],
																			(string)reader["TypeName"], (Guid)reader["BaseTypeId"]);
					}
					return new UnavailableResource(id);
				}
			}
		}

		/// <summary>
		/// Non-strict shortcut: resources of the type and all its subtypes, with none excluded.
		/// </summary>
		internal DataTable GetResourcesByType(Guid id)
		{
			return this.GetResourcesByType(id, false, Guid.Empty);
		}

		internal DataTable GetResourcesByType(Guid id, bool strict, Guid excludeId)
		{
			this.Connect();
			DataTable data = new DataTable();
			StringBuilder sql = new StringBuilder();
			using (SqlCeCommand cmd = new SqlCeCommand())
			{
				cmd.Connection = this.m_dbConnection;
				String ancestor;
				String joinTable;
				if (strict)
				{
					ancestor = "Ancestor";
					joinTable = JOIN_RESOURCE_EXACT;
				}
				else
				{
					ancestor = "Descendant";
					joinTable = JOIN_RESOURCE_HIERARCHY;
				}
				sql.AppendFormat(CultureInfo.InvariantCulture, "SELECT DISTINCT {0}.Id, {0}.Name, {0}.TypeId, {1}.Name as TypeName, coalesce({1}.BaseId, 0x0) as BaseTypeId",
					RESOURCE_TABLE, ancestor);
				sql.Append(" FROM ").Append(joinTable);
				sql.Append(" WHERE Ancestor.Id = @TypeId");
				cmd.Parameters.Add("TypeId", id);
				if (excludeId != Guid.Empty)
				{
					sql.Append(" AND ").Append(RESOURCE_TABLE).Append(".Id != @ResourceId");
					cmd.Parameters.Add("ResourceId", excludeId);
				}
				sql.Append(" ORDER BY ").Append(RESOURCE_TABLE).Append(".Name");
				cmd.CommandText = sql.ToString();
				data = this.FillDataTableWithSortIndexColumn(cmd);
			}
			return data;
		}

		/// <summary>
		/// Adds the auto-increment column (seed 0, step 1) before filling. The query returns no
		/// column of that name, so each filled row gets the next number in the query's own order. A
		/// later re-sort of the table can recover that order through this column.
		/// </summary>
		private DataTable FillDataTableWithSortIndexColumn(SqlCeCommand command)
		{
			DataTable table = new DataTable();
			DataColumn sortIndexColumn = table.Columns.Add(SORT_INDEX_COLUMN_NAME, typeof(Int32));
			sortIndexColumn.AutoIncrement = true;
			sortIndexColumn.AutoIncrementSeed = 0;
			sortIndexColumn.AutoIncrementStep = 1L;
			using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(command))
			{
				adapter.Fill(table);
			}
			return table;
		}

		/// <summary>
		/// Reader-based variant that copies only the listed columns. Those columns are added
		/// without a type, which a DataTable treats as String; _SortIndex is then appended and
		/// filled from a counter. Listing _SortIndex itself throws, since the column would
		/// otherwise be added twice. The command runs here, so its connection must already be open.
		/// </summary>
		private DataTable FillDataTableWithSortIndexColumn(SqlCeCommand command, List<String> columnNames)
		{
			if (columnNames.Contains(SORT_INDEX_COLUMN_NAME))
			{
				throw new InvalidOperationException("SortIndex column has already been included.");
			}
			DataTable table = new DataTable();
			using (SqlCeDataReader reader = command.ExecuteReader())
			{
				// Create Columns
				foreach (String columnName in columnNames)
				{
					table.Columns.Add(columnName);
				}
				table.Columns.Add(SORT_INDEX_COLUMN_NAME, typeof(Int32));
				int sortIndex = 0;
				while (reader.Read())
				{
					DataRow row = table.NewRow();
					foreach (String columnName in columnNames)
					{
						row[columnName] = reader[columnName];
					}
					row[SORT_INDEX_COLUMN_NAME] = sortIndex++;
					table.Rows.Add(row);
				}
			}
			return table;
		}

		/// <summary>
		/// Every type, ordered by name, in a table named ResourceType.
		/// </summary>
		internal DataTable GetResourceTypes()
		{
			this.Connect();
			DataTable types = new DataTable(RESOURCE_TYPE_TABLE);
			using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(SQL_SELECT_ALL_RESOURCE_TYPES, this.m_dbConnection))
			{
				adapter.Fill(types);
			}
			return types;
		}

		/// <summary>
		/// Returns null when the type is missing or its XPD is NULL, since the query filters out
		/// both. Otherwise the column is decompressed and decoded as UTF-8.
		/// </summary>
		internal String LoadXPDsForResourceType(Guid typeId)
		{
			this.Connect();
			String xpd = null;
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_TYPE_XPD, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = typeId;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						byte[] data = Decompress(reader, 0);
						xpd = DataEncoding.GetString(data, 0, data.Length);
					}
				}
			}
			return xpd;
		}

        /// <summary>
        /// Per purchase order, what remains to receive for one resource type, with _SortIndex
        /// following the R.Name order.
        /// </summary>
        internal DataTable GetProcurementList(Guid typeId)
        {
            this.Connect();
            DataTable items;
            using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_PROCUREMENT_ITEMS, this.m_dbConnection))
            {
                command.Parameters.Add("@TypeId", SqlDbType.UniqueIdentifier).Value = typeId;
                items = FillDataTableWithSortIndexColumn(command);
                items.TableName = "ProcurementList";
            }
            return items;
        }

        /// <summary>
        /// Marks one unit of a line item as received. Returns true only when exactly one row was
        /// updated. A missing line and any exception both return false, so callers cannot tell the
        /// two apart.
        /// </summary>
        internal bool UpdateProcurementItem(Guid POInvId, Guid lineItemId)
        {
            this.Connect();
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand(DataManager.SQL_UPDATE_PROCUREMENT_RECEIVEDQTY, this.m_dbConnection);
                cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = POInvId;
                cmd.Parameters.Add("@LineItemId", SqlDbType.UniqueIdentifier).Value = lineItemId;
                return cmd.ExecuteNonQuery() == 1;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Open lines of one purchase order from one supplier, filled through an adapter and
        /// without a _SortIndex column.
        /// </summary>
        internal DataTable GetLineItemsByReceivingItem(Guid receivingItemId, Guid supplierId)
        {
            this.Connect();
            DataTable items = new DataTable("LineItemList");
            using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_LINE_ITEMS_BY_RECEIVINGITEM, this.m_dbConnection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = receivingItemId;
                command.Parameters.Add("@SupplierId", SqlDbType.UniqueIdentifier).Value = supplierId;
                
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(command))
                {
                    adapter.Fill(items);
                }
            }
            return items;
        }

		/// <summary>
		/// Builds an empty Resource from the type's schema alone; returns null when the type id has
		/// no row.
		/// </summary>
		internal Resource CreateResource(Guid typeId)
		{
			Resource resource = null;
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_SCHEMA, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = typeId;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						byte[] data = Decompress(reader, 0);
						using (MemoryStream schemaStream = new MemoryStream(data))
						{
							resource = new Resource(schemaStream);
							resource.TypeName = (string)reader["TypeName"];
							resource.BaseTypeId = (Guid)reader["BaseTypeId"];
						}
					}
				}
			}
			return resource;
		}

		/// <summary>
		/// Needs both the type schema and the resource data; a missing resource, or one whose XML
		/// is NULL, gives null. The reader row stays open until TypeName and BaseTypeId have been
		/// copied from it.
		/// </summary>
		internal Resource LoadResource(Guid id)
		{
			Resource resource = null;
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_SCHEMA_AND_DATA, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						byte[] schemaxml = Decompress(reader, 0);
						byte[] data = Decompress(reader, 1);
						using (MemoryStream schemaStream = new MemoryStream(schemaxml))
						{
							using (MemoryStream dataStream = new MemoryStream(data))
							{
								resource = new Resource(schemaStream, dataStream);
								resource.TypeName = (string)reader["TypeName"];
								resource.BaseTypeId = (Guid)reader["BaseTypeId"];
							}
						}
					}
				}
			}
			return resource;
		}

        /// <summary>
        /// Edits the stored XML directly instead of loading a full Resource. It finds the
        /// scanned-date field of the barcode data class, writes the current time as UTC text, marks
        /// the ancestors as modified, and saves through SetResourceData, which also logs the
        /// change. If the XPath finds no node, nothing is written.
        /// </summary>
        public void UpdateLastScanDate(Guid resourceId)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(GetResourceData(resourceId));

            // Path r/dcs/dc/r/c: the data class element whose guid attribute is
            // DataClass.ID_BARCODE, then its field element whose id attribute is
            // ID_BARCODE_FIELD_SCANNEDDATE.
            XmlNode barcodeNode = doc.SelectSingleNode("r/dcs/dc[@guid='" + DataClass.ID_BARCODE.ToString() + "']/r/c[@id='" + DataClass.ID_BARCODE_FIELD_SCANNEDDATE + "']");

            if (barcodeNode != null)
            {
                // Format "u" produces the yyyy-MM-dd HH:mm:ssZ pattern.
                barcodeNode.InnerText = DataManager.FormatDateTimeAsUTC(DateTime.Now);

                XmlAttribute state;

                // Walks from the field up to the document element. Any state attribute that is
                // present but empty becomes "m". A non-empty state, such as an existing "m", is
                // left as it is, and nodes without the attribute are skipped.
                for (XmlNode node = barcodeNode; node != null && node.NodeType != XmlNodeType.Document; node = node.ParentNode)
                {
                    state = node.Attributes["state"];

                    //Make sure the node is modified it
                    if (state != null && state.Value.Length == 0)
                    {
                        state.Value = "m";
                    }
                }
                SetResourceData(doc.OuterXml, resourceId);
            }
        }

        /// <summary>
        /// Decompressed, UTF-8-decoded XML of one resource, or null when the id has no row.
        /// </summary>
        private string GetResourceData(Guid resourceId)
        {
            this.Connect();
            using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_DATA_XML, this.m_dbConnection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceId;
                using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read())
                    {
                        byte[] data = Decompress(reader, 0);
                        return DataEncoding.GetString(data, 0, data.Length);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the edited XML and its ChangeLog entry in one transaction, so both are stored or
        /// neither is. MD5 is cleared to an empty string on every save. If no row matches the id,
        /// the transaction is rolled back and nothing is logged, without raising an error.
        /// Exceptions are written to LogFile and rethrown.
        /// </summary>
        private void SetResourceData(string xmlData, Guid resourceId)
        {
            this.Connect();

            SqlCeTransaction transaction = null;

            byte[] data = null;
            byte[] compressedData = null;
            bool success = true;

            try
            {
                data = DataEncoding.GetBytes(xmlData);
                // Compress returns null after logging a failure; that null becomes a NULL XML
                // value below.
                compressedData = Compress(data);

                transaction = this.m_dbConnection.BeginTransaction();
                try
                {
                    using (SqlCeCommand command = new SqlCeCommand(SQL_UPDATE_RESOURCE_LAST_SCANNED_DATE, this.m_dbConnection, transaction))
                    {
                        command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceId;
                        command.Parameters.Add("@MD5", SqlDbType.NVarChar, 32).Value = "";
                        command.Parameters.Add("@XML", SqlDbType.Image).Value = compressedData ?? (object)DBNull.Value;

                        if (command.ExecuteNonQuery() == 0)
                        {
                            success = false;
                        }
                    }

                    if (success)
                    {
                        // Logged on the same connection before Commit, inside the open
                        // transaction.
                        FenriNor.Data.Synchronization.ChangeLog.LogItemChanged(m_dbConnection, RESOURCE_TABLE, resourceId, FenriNor.Data.Synchronization.ChangeType.Changed);
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                catch (SqlCeException)
                {
                    transaction.Rollback();
                    throw;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogFile.Write(RESOURCE_TABLE, ex, "Unable to save resource");
                throw;
            }
        }

		/// <summary>
		/// Serializes the resource as UTF-8 XML without a declaration and compresses it. It then
		/// writes the row and owners through WriteResource and records New or Modified in
		/// ChangeLog, all in one transaction. A false return from WriteResource rolls back without
		/// an error; exceptions roll back, are logged and are rethrown.
		/// </summary>
		internal void StoreResource(Resource resource)
		{
			this.Connect();

			byte[] compressedData = null;
            SqlCeTransaction transaction = null;
			object locationId = null;
            Guid[] owners;
            string barcode = null;
            string serial = null;
            string system = null;
			try
			{
                FenriNor.Data.Synchronization.ChangeType changeType;
                
				using (MemoryStream memoryStream = new MemoryStream())
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Encoding = DataEncoding;
					settings.OmitXmlDeclaration = true;
					using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
					{
						resource.ToXml(writer);
						writer.Flush();
						byte[] data = memoryStream.ToArray();
						compressedData = Compress(data);
					}
				}

                transaction = this.m_dbConnection.BeginTransaction();
                try
                {                    
                    //Only update the owners if this is an asset resource
                    if (ResourceType.Asset == GetBaseTypeId(resource.TypeId))
                    {
                        owners = resource.Owners.ToGuidArray();                        
                    }
                    else
                    {
                        owners = new Guid[] { };
                    }

                    // An empty location leaves locationId null, which WriteResource stores as
                    // NULL.
                    Guid loId = resource.GetLocation();
                    if (loId != Guid.Empty)
                    {
                        locationId = loId;
                    }

                    barcode = resource.GetBarcode();
                    serial = resource.GetSerialNumber();
                    system = resource.GetSystemNumber();
                    

                    // MD5 is passed as an empty string, so every local save clears it.
                    if (WriteResource(this.m_dbConnection, transaction, resource.Id, resource.Name.Value, resource.TypeId, barcode,
                                        system, serial, locationId, owners, compressedData, string.Empty, out changeType))
                    {                        
                        FenriNor.Data.Synchronization.ChangeLog.LogItemChanged(this.m_dbConnection, RESOURCE_TABLE, resource.Id, changeType);
                        transaction.Commit();                        
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                catch (SqlCeException)
                {
                    transaction.Rollback();
                    throw;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
			}
			catch (Exception ex)
			{
				LogFile.Write(RESOURCE_TABLE, ex, "Unable to save resource");
				throw;
			}
		}

        /// <summary>
        /// Insert-or-update run inside the caller's transaction. CheckIfRecordExists chooses UPDATE
        /// (Modified) or INSERT (New), reported through changeType. Null barcode, system and serial
        /// become empty strings; a null locationId or data becomes NULL. Returns false when the
        /// resource write or any owner insert affects no rows. Statements already run stay in the
        /// transaction, so the caller must roll back.
        /// </summary>
        public bool WriteResource(SqlCeConnection connection, SqlCeTransaction transaction, Guid resourceId, string name, Guid typeId, string barcode,
                                        string system, string serial, object locationId, Guid[] ownerIds, byte[] data, string md5,            
                                        out FenriNor.Data.Synchronization.ChangeType changeType)
        {            
            string sql = null;            
            bool update = FenriNor.Data.SqlDbHelper.CheckIfRecordExists(connection, DataManager.RESOURCE_TABLE, resourceId);

            if (update)
            {
                changeType = FenriNor.Data.Synchronization.ChangeType.Changed;
                sql = DataManager.SQL_UPDATE_RESOURCE;
            }
            else
            {
                changeType = FenriNor.Data.Synchronization.ChangeType.Created;
                sql = DataManager.SQL_INSERT_RESOURCE;
            }           

            using (SqlCeCommand command = new SqlCeCommand(sql, connection, transaction))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceId;                
                command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = name;
                command.Parameters.Add("@TypeId", SqlDbType.UniqueIdentifier).Value = typeId;
                command.Parameters.Add("@Barcode", SqlDbType.NVarChar, 100).Value = barcode ?? string.Empty;
                command.Parameters.Add("@System", SqlDbType.NVarChar, 100).Value = system ?? string.Empty;
                command.Parameters.Add("@Serial", SqlDbType.NVarChar, 100).Value = serial ?? string.Empty;
                command.Parameters.Add("@LocationId", SqlDbType.UniqueIdentifier).Value = locationId ?? DBNull.Value;
                command.Parameters.Add("@MD5", SqlDbType.NVarChar, 32).Value = md5;
                command.Parameters.Add("@XML", SqlDbType.Image).Value = data ?? (object)DBNull.Value;
                
                if (command.ExecuteNonQuery() == 0)
                {                   
                    return false;
                }
            }
            
            // Owners are replaced, not merged: on update all existing owner rows are deleted
            // before the new set is inserted, while a new resource has none to delete.
            if (update)
            {
                using (SqlCeCommand command = new SqlCeCommand(SQL_DELETE_RESOURCE_OWNERS, connection, transaction))
                {
                    command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceId;
                    command.ExecuteNonQuery();
                }
            }
            
            if (ownerIds != null && ownerIds.Length > 0)
            {
                // One command serves every owner; only the @OwnerId value changes between
                // executions.
                using (SqlCeCommand command = new SqlCeCommand(SQL_INSERT_RESOURCE_OWNER, connection, transaction))
                {
                    command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceId;
                    SqlCeParameter parameter = command.Parameters.Add("@OwnerId", SqlDbType.UniqueIdentifier);
                    foreach (Guid ownerId in ownerIds)
                    {
                        parameter.Value = ownerId;
                        if (command.ExecuteNonQuery() == 0)
                        {
                            
                            return false;
                        }
                    }
                }
            }

            return true;
        }

		/// <summary>
		/// Exact barcode match; returns the first by name, or null.
		/// </summary>
		internal ResourceProxy GetSingleResourceByBarcode(string barcode)
		{
			return this.GetSingleResourceBySearchFields(barcode, ResourceSearchFields.Barcode, Guid.Empty);
		}

		internal ResourceProxy GetSingleResourceBySearchFields(string scanId, ResourceSearchFields searchFields)
		{
			return this.GetSingleResourceBySearchFields(scanId, searchFields, Guid.Empty);
		}

		/// <summary>
		/// Returns the first match by name as a ResourceProxy, or null when nothing matches; the
		/// result set is disposed before the method returns.
		/// </summary>
		internal ResourceProxy GetSingleResourceBySearchFields(string scanId, ResourceSearchFields searchFields, Guid excludeId)
		{
			using (SqlCeResultSet resultSet = this.GetResourcesBySearchFields(scanId, searchFields, excludeId, true))
			{
				if (resultSet != null && resultSet.Read())
				{
					return new ResourceProxy((Guid)resultSet["Id"], (String)resultSet["Name"], (Guid)resultSet["TypeId"], (String)resultSet["TypeName"], (Guid)resultSet["BaseTypeId"]);
				}
			}
			return null;
		}
		
		private SqlCeResultSet GetResourcesBySearchFields(string scanId, ResourceSearchFields searchFields, Guid excludeId, Boolean singleResult)
		{
			this.Connect();	
			SqlCeResultSet resultSet;
			using (SqlCeCommand command = (SqlCeCommand)this.m_dbConnection.CreateCommand())
			{
				StringBuilder conditions = new StringBuilder();

				if ((searchFields & ResourceSearchFields.Barcode) == ResourceSearchFields.Barcode)
				{
					AppendSearchCondition("R", "Barcode", conditions);
					command.Parameters.Add("Barcode", SqlDbType.NVarChar, 100).Value = scanId;
				}
				if ((searchFields & ResourceSearchFields.SerialNumber) == ResourceSearchFields.SerialNumber)
				{
					AppendSearchCondition("R", "Serial", conditions);
					command.Parameters.Add("Serial", SqlDbType.NVarChar, 100).Value = scanId;
				}
				if ((searchFields & ResourceSearchFields.SystemNumber) == ResourceSearchFields.SystemNumber)
				{
					AppendSearchCondition("R", "System", conditions);
					command.Parameters.Add("System", SqlDbType.NVarChar, 100).Value = scanId;
				}
				if (excludeId != Guid.Empty)
				{
					// The parentheses stop the OR group from binding to the AND that follows.
					if (conditions.Length > 0)
					{
						conditions.Insert(0, "(").Append(") AND ");
					}
					conditions.Append("R.Id != @Id");
					command.Parameters.Add("Id", SqlDbType.UniqueIdentifier).Value = excludeId;
				}
				if (conditions.Length > 0)
				{
					conditions.Insert(0, "\nWHERE ");
				}
				// Prefixes are inserted at position 0 in reverse order: first the column list,
				// then SELECT or SELECT TOP(1) in front of it.
				conditions.Insert(0, 
@" R.Id, R.Name, R.Barcode, R.System, R.TypeId, RT.Name as TypeName, coalesce(RT.BaseId,0x0) as BaseTypeId
FROM [Resource] as R 
    INNER JOIN [ResourceType] as RT ON (R.TypeId = RT.Id)").
					Insert(0, singleResult ? "SELECT TOP(1)" : "SELECT");
				conditions.Append("\nORDER BY R.Name");
				command.CommandText = conditions.ToString();
				resultSet = command.ExecuteResultSet(ResultSetOptions.Insensitive);
			}
			return resultSet;
		}

		internal BindingList<ResourceProxy> GetResourcesBySearchFields(string scanId, ResourceSearchFields searchFields)
		{
			return this.GetResourcesBySearchFields(scanId, searchFields, Guid.Empty);
		}

		/// <summary>
		/// All matches as a read-only list, in name order.
		/// </summary>
		internal BindingList<ResourceProxy> GetResourcesBySearchFields(string scanId, ResourceSearchFields searchFields, Guid excludeId)
		{
			using (SqlCeResultSet results = GetResourcesBySearchFields(scanId, searchFields, excludeId, false))
			{
				return ConvertResourceProxiesToResources(results);
			}
		}

		/// <summary>
		/// Null in gives null out. The returned list rejects additions, edits and removals through
		/// its binding flags.
		/// </summary>
		internal BindingList<ResourceProxy> ConvertResourceProxiesToResources(SqlCeResultSet results)
		{
			if (results != null)
			{
				BindingList<ResourceProxy> resources = new BindingList<ResourceProxy>();
				while (results.Read())
				{
					resources.Add(new ResourceProxy((Guid)results["Id"], (String)results["Name"], (Guid)results["TypeId"], (String)results["TypeName"], (Guid)results["BaseTypeId"]));
				}
				resources.AllowNew = false;
				resources.AllowEdit = false;
				resources.AllowRemove = false;
				return resources;
			}
			return null;
		}

		internal SqlCeResultSet FindResources(Guid typeId, string name, string barcode, string serialNumber, string systemNumber, Guid? locationId, Guid? ownerId)
		{
			this.Connect();
			StringBuilder sbTable = new StringBuilder();
			StringBuilder sbWhere = new StringBuilder();
			SqlCeResultSet resultSet = null;
			string param;
			using(SqlCeCommand command = new SqlCeCommand())
            {
				command.Connection = this.m_dbConnection;
				sbTable.AppendFormat(CultureInfo.InvariantCulture,
					"SELECT {0}.Id, {0}.Name AS Name, {0}.TypeId, Descendant.Name AS TypeName, coalesce(Descendant.BaseId,0x0) as BaseTypeId", RESOURCE_TABLE);
				sbTable.Append(" FROM ").Append(JOIN_RESOURCE_HIERARCHY);

				if (!String.IsNullOrEmpty(name))
				{
					// The trailing % makes this a starts-with search. Wildcard characters in the
					// input are escaped first, so they match literally.
					param = GetEscapedValue(name) + "%";
					sbWhere.AppendFormat(CultureInfo.InvariantCulture, 
						" AND {0}.Name LIKE @Name ESCAPE '['", RESOURCE_TABLE);
					command.Parameters.Add("Name", param);
				}
				if (!String.IsNullOrEmpty(barcode))
				{
					param = GetEscapedValue(barcode);
					sbWhere.AppendFormat(CultureInfo.InvariantCulture,
						" AND {0}.Barcode LIKE @Barcode ESCAPE '['", RESOURCE_TABLE);
					command.Parameters.Add("Barcode", param);
				}
				if (!String.IsNullOrEmpty(serialNumber))
				{
					param = GetEscapedValue(serialNumber);
					sbWhere.AppendFormat(CultureInfo.InvariantCulture,
						" AND {0}.Serial LIKE @Serial ESCAPE '['", RESOURCE_TABLE);
					command.Parameters.Add("Serial", param);
				}
				if (!String.IsNullOrEmpty(systemNumber))
				{
					param = GetEscapedValue(systemNumber);
					sbWhere.AppendFormat(CultureInfo.InvariantCulture,
						" AND {0}.System LIKE @System ESCAPE '['", RESOURCE_TABLE);
					command.Parameters.Add("System", param);
				}
				if (locationId.HasValue && locationId.Value != Guid.Empty)
				{
					sbWhere.AppendFormat(CultureInfo.InvariantCulture, 
						" AND {0}.LocationId = @LocationId", RESOURCE_TABLE);
					// Passed as the Guid's text form rather than as a Guid.
					command.Parameters.Add("LocationId", locationId.ToString());
				}
				if (ownerId.HasValue && ownerId.Value != Guid.Empty)
				{
					// The join is added to sbTable while sbWhere is still kept apart, so it lands
					// before the WHERE clause assembled below.
					sbTable.AppendFormat(CultureInfo.InvariantCulture,
						" INNER JOIN {0} AS Owner ON ({1}.Id = Owner.Id) ", 
						RESOURCE_OWNER_TABLE, RESOURCE_TABLE);
					sbWhere.Append(" AND Owner.OwnerId = @OwnerId");
					command.Parameters.Add("OwnerId", ownerId);
				}

				sbTable.Append(" WHERE Ancestor.Id = @TypeId ").Append(sbWhere);
				command.Parameters.Add("TypeId", typeId);

				// Resource is the table name itself, matching the alias used by the joins.
				sbTable.Append(" ORDER BY Resource.Name");

				command.CommandText = sbTable.ToString();
				resultSet = command.ExecuteResultSet(ResultSetOptions.Scrollable);
            }
            
			return resultSet;
		}

		/// <summary>
		/// pageNumber is zero-based: page 2 with size 10 starts at absolute row 20 and reads up to
		/// 10 rows. A start beyond the last row gives an empty list.
		/// </summary>
		internal BindingList<ResourceProxy> GetPageResults(SqlCeResultSet resultset, int pageNumber, int pageSize)
		{
			BindingList<ResourceProxy> resources = new BindingList<ResourceProxy>();
			if (resultset.ReadAbsolute(pageNumber * pageSize))
			{
				do
				{
					resources.Add(new ResourceProxy((Guid)resultset["Id"], (String)resultset["Name"], (Guid)resultset["TypeId"], (String)resultset["TypeName"], (Guid)resultset["BaseTypeId"]));
				}
				while (resultset.Read() && resources.Count < pageSize);
			}
			return resources;
		}

		/// <summary>
		/// Escapes text for LIKE ... ESCAPE '['. '[' is doubled first, so the escapes added later
		/// for % and _ are not escaped again. For example, "50%_a[" becomes "50[%[_a[[".
		/// </summary>
		private string GetEscapedValue(string originalValue)
		{
			string escapedValue = originalValue;
			escapedValue = escapedValue.Replace("[", "[[");
			escapedValue = escapedValue.Replace("%", "[%");
			escapedValue = escapedValue.Replace("_", "[_");
			return escapedValue;
		}

		/// <summary>
		/// Creatable types under Asset, ordered by name.
		/// </summary>
		internal DataTable GetCreateableAssetTypes()
		{
			this.Connect();
			DataTable types = new DataTable();
			using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(SQL_SELECT_CREATEABLE_RESOURCE_TYPES, this.m_dbConnection))
			{
				adapter.Fill(types);
			}
			return types;
		}

        /// <summary>
        /// Returns null both when no root folder row exists and when the query throws.
        /// </summary>
        internal DataTable GetRootFolder()
        {
            this.Connect();

            DataTable rootFolder = new DataTable();

            try
            {
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(SQL_SELECT_ROOT_FOLDER, this.m_dbConnection))
                {
                    if (adapter.Fill(rootFolder) <= 0)
                    {
                        rootFolder = null;
                    }
                }
            }
            catch (Exception) { rootFolder = null; };

            return rootFolder;
        }  
		
		/// <summary>
		/// A single count from a folder and resource-type join, read by GetInventorySummary; a null
		/// result becomes 0. It does not call Connect, so the connection must already be open, as
		/// it is when GetInventorySummary calls it.
		/// </summary>
		internal Int32 GetAssetTypeCount()
		{
			string SQL_SELECT_ASSET_TYPE_COUNT = 
					@"SELECT     COUNT(Child.ParentId) AS ResourceCount
                    FROM         Folder INNER JOIN
                      Folder AS Child ON Folder.Id = Child.ParentId LEFT OUTER JOIN
                      Resource AS Resource INNER JOIN
                      ResourceType AS ResourceType ON Resource.TypeId = ResourceType.Id ON Child.Id = ResourceType.FolderId
                    WHERE     (Folder.ParentId <> '00000000-0000-0000-0000-000000000000')";

			using (SqlCeCommand cmd = new SqlCeCommand(SQL_SELECT_ASSET_TYPE_COUNT, this.m_dbConnection))
			{
			object result = cmd.ExecuteScalar();

			if(result == null) return 0;
			return (Int32) result;
			}
		}
		
		/// <summary>
		/// Child folders of parentId with ChildCount and ResourceCount. The row whose Id equals the
		/// fixed GUID in the filter has its ResourceCount replaced by GetAssetTypeCount. Any
		/// exception is swallowed, so the method returns whatever was filled so far, possibly an
		/// empty table.
		/// </summary>
		internal DataTable GetInventorySummary(Guid parentId)
		{
			this.Connect();
            DataTable folders = new DataTable();
            SqlCeCommand command = new SqlCeCommand(SQL_SELECT_CHILD_FOLDERS, this.m_dbConnection);

            try
            {
                // Folders
                command.Parameters.Add("@ParentId", SqlDbType.UniqueIdentifier).Value = parentId;
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(command))
                {
                    adapter.Fill(folders);
                    folders.TableName = FOLDER_TABLE;
                }

				int count = GetAssetTypeCount();
				DataRow[] rows = folders.Select("Id = '927f373a-da88-42bd-9d10-6dfad69cebe2'");
				// The override applies only when exactly one row carries that Id.
				if(rows != null) if(rows.Length == 1) rows[0]["ResourceCount"] = count;
            }
            catch (Exception) { }
            finally
            {
                if (command != null) command.Dispose();
            }

			return folders;
		}

        /// <summary>
        /// Scrollable result set of a folder's resources, or null when the query fails; the caller
        /// must dispose it.
        /// </summary>
        internal SqlCeResultSet GetFolderResources(Guid folderId)
        {
            this.Connect();
            SqlCeResultSet resources = null;
            SqlCeCommand command = new SqlCeCommand(SQL_SELECT_FOLDER_RESOURCES, this.m_dbConnection);
            
            try
            {
                command.Parameters.Add("@FolderId", SqlDbType.UniqueIdentifier).Value = folderId;
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(command))
                {
                    resources = command.ExecuteResultSet(ResultSetOptions.Scrollable);
                }
            }
            catch (Exception) { }
            finally
            {
                if (command != null) command.Dispose();
            }
            
            return resources;
        }

		/// <summary>
		/// Insert-or-update keyed by ScanId: the UPDATE runs first, and an INSERT with the same
		/// values follows only when it matches no row. The insert copies its values from the update
		/// parameters, so both statements always carry identical data. A missing resourceId is
		/// stored as NULL. An insert that does not add exactly one row throws ApplicationException.
		/// </summary>
		internal void WriteLocationAuditItem(string scanId, FenriNor.Scanning.ScannerType scanType, Guid locationId, Guid? resourceId)
		{
			this.Connect();
			SqlCeCommand updateCommand = null;
			SqlCeCommand insertCommand = null;
			SqlCeParameterCollection parameters = null;
			SqlCeParameter scanIdParam = null;
			SqlCeParameter scanTypeParam = null;
			SqlCeParameter locationParam = null;
			SqlCeParameter resourceParam = null;
			try
			{
				updateCommand = new SqlCeCommand(SQL_UPDATE_LOCATION_AUDIT, this.m_dbConnection);
				parameters = updateCommand.Parameters;
				scanIdParam = parameters.Add("@ScanId", SqlDbType.NVarChar, 100);
				scanTypeParam = parameters.Add("@ScanType", SqlDbType.TinyInt);
				locationParam = parameters.Add("@LocationId", SqlDbType.UniqueIdentifier);
				resourceParam = parameters.Add("@ResourceId", SqlDbType.UniqueIdentifier);
				scanIdParam.Value = scanId;
				scanTypeParam.Value = scanType;
                locationParam.Value = locationId;				
                resourceParam.Value = resourceId ?? (object)DBNull.Value;

				if (updateCommand.ExecuteNonQuery() == 0)
				{
					insertCommand = new SqlCeCommand(SQL_INSERT_LOCATION_AUDIT, this.m_dbConnection);
					parameters = insertCommand.Parameters;
					parameters.Add("@ScanId", SqlDbType.NVarChar, 100).Value = scanIdParam.Value;
					parameters.Add("@ScanType", SqlDbType.TinyInt).Value = scanTypeParam.Value;
					parameters.Add("@LocationId", SqlDbType.UniqueIdentifier).Value = locationParam.Value;
					parameters.Add("@ResourceId", SqlDbType.UniqueIdentifier).Value = resourceParam.Value;
					if (insertCommand.ExecuteNonQuery() != 1)
					{
						throw new ApplicationException("Failed to insert into AuditLocation table");
					}
				}
			}
			finally
			{
				if (updateCommand != null) updateCommand.Dispose();
				if (insertCommand != null) insertCommand.Dispose();
			}
        }

        /// <summary>
        /// Same insert-or-update as WriteLocationAuditItem, but against AuditRFID; here locationId
        /// may also be null and is then stored as NULL.
        /// </summary>
        internal void WriteRfidAuditItem(string scanId, FenriNor.Scanning.ScannerType scanType, Guid? locationId, Guid? resourceId)
        {
            this.Connect();
            SqlCeCommand updateCommand = null;
            SqlCeCommand insertCommand = null;
            SqlCeParameterCollection parameters = null;
            SqlCeParameter scanIdParam = null;
            SqlCeParameter scanTypeParam = null;
            SqlCeParameter locationParam = null;
            SqlCeParameter resourceParam = null;

            try
            {
                updateCommand = new SqlCeCommand(SQL_UPDATE_RFID_AUDIT, this.m_dbConnection);
                parameters = updateCommand.Parameters;
                scanIdParam = parameters.Add("@ScanId", SqlDbType.NVarChar, 100);
                scanTypeParam = parameters.Add("@ScanType", SqlDbType.TinyInt);
                locationParam = parameters.Add("@LocationId", SqlDbType.UniqueIdentifier);
                resourceParam = parameters.Add("@ResourceId", SqlDbType.UniqueIdentifier);
                scanIdParam.Value = scanId;
                scanTypeParam.Value = scanType;
                locationParam.Value = locationId ?? (object)DBNull.Value;
                resourceParam.Value = resourceId ?? (object)DBNull.Value;

                if (updateCommand.ExecuteNonQuery() == 0)
                {
                    insertCommand = new SqlCeCommand(SQL_INSERT_RFID_AUDIT, this.m_dbConnection);
                    parameters = insertCommand.Parameters;
                    parameters.Add("@ScanId", SqlDbType.NVarChar, 100).Value = scanIdParam.Value;
                    parameters.Add("@ScanType", SqlDbType.TinyInt).Value = scanTypeParam.Value;
                    parameters.Add("@LocationId", SqlDbType.UniqueIdentifier).Value = locationParam.Value;
                    parameters.Add("@ResourceId", SqlDbType.UniqueIdentifier).Value = resourceParam.Value;
                    if (insertCommand.ExecuteNonQuery() != 1)
                    {
                        throw new ApplicationException("Failed to insert into AuditRFID table");
                    }
                }
            }
            finally
            {
                if (updateCommand != null) updateCommand.Dispose();
                if (insertCommand != null) insertCommand.Dispose();
            }
        }

		/// <summary>
		/// Insert-or-update of an unrecognised scan in AuditUnknown: refreshes Type and LastScanned
		/// for a ScanId already stored, and inserts it otherwise. The scanner type is stored as its
		/// integer value.
		/// </summary>
		internal void WriteUnknownScanId(string scanId, FenriNor.Scanning.ScannerType scanType)
		{
			this.Connect();
			SqlCeCommand updateCommand = null;
			SqlCeCommand insertCommand = null;
			SqlCeParameter scanIdParam = null;
			SqlCeParameter scanTypeParam = null;
			try
			{
				updateCommand = new SqlCeCommand(SQL_UPDATE_UNKNOWN_SCANID, this.m_dbConnection);
				scanIdParam = updateCommand.Parameters.Add("ScanId", SqlDbType.NVarChar, 100);
				scanTypeParam = updateCommand.Parameters.Add("ScanType", SqlDbType.TinyInt);
				scanIdParam.Value = scanId;
				scanTypeParam.Value = (int)scanType;

				if (updateCommand.ExecuteNonQuery() == 0)
				{
					insertCommand = new SqlCeCommand(SQL_INSERT_UNKNOWN_SCANID, this.m_dbConnection);
					insertCommand.Parameters.Add("ScanId", SqlDbType.NVarChar, 100).Value = scanIdParam.Value;
					insertCommand.Parameters.Add("ScanType", SqlDbType.TinyInt).Value = scanTypeParam.Value;
					if (insertCommand.ExecuteNonQuery() != 1)
					{
						throw new ApplicationException("Failed to insert into AuditUnknown table");
					}
				}
			}
			finally
			{
				if (updateCommand != null) updateCommand.Dispose();
				if (insertCommand != null) insertCommand.Dispose();
			}
		}

		/// <summary>
		/// Returns true as soon as one item is an UnavailableResource placeholder, as GetResource
		/// produces for ids missing from the store.
		/// </summary>
		internal bool ContainsUnavailableResources(Reference reference)
		{
			foreach (ItemProxy item in reference)
			{
				if (item is UnavailableResource)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the placeholders first and removes them in a second loop, because removing
		/// items from the collection being enumerated would invalidate the enumerator.
		/// </summary>
		internal void RemoveUnavailableResourcesItems(Reference reference)
		{
			List<ItemProxy> itemsToRemove = new List<ItemProxy>(reference.Count);
			foreach (ItemProxy item in reference)
			{
				if (item is UnavailableResource)
				{
					itemsToRemove.Add(item);
				}
			}
			foreach (ItemProxy item in itemsToRemove)
			{
				reference.Remove(item);
			}
		}

		/// <summary>
		/// ToUniversalTime keeps a value of Kind Utc unchanged and converts Local and Unspecified
		/// values from local time.
		/// </summary>
		internal static String FormatDateTimeAsUTC(DateTime value)
		{
			return value.ToUniversalTime().ToString("u");
		}

		/// <summary>
		/// '&amp;' is replaced first, so the '&amp;' in entities added for the other characters is
		/// not escaped again. For example, a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c.
		/// </summary>
		internal static String EncodeXml(string value)
		{
            StringBuilder sb = new StringBuilder(FenriNor.StringHelper.ToSafeString(value));
			sb.Replace("&", "&amp;");
			sb.Replace("<", "&lt;");
			sb.Replace(">", "&gt;");
			sb.Replace("\"", "&#34;");
			sb.Replace("'", "&#39;");
			return sb.ToString();
		}

		/// <summary>
		/// Menu entries as typed rows, with Xml and XPD decompressed to text. A profile that is not
		/// authorised, or has no Device, is limited to the synchronisation template. A non-empty
		/// templateGroup limits rows to that group, and both filters can apply together.
		/// AcceptChanges leaves every row Unchanged, so the table starts with no pending edits.
		/// </summary>
		internal DataTable GetMenuItems(Profile profile, Guid templateGroup)
		{
			this.Connect();
			DataTable data = new DataTable("MenuItems");
			data.Columns.Add("Id", typeof(Guid));
			data.Columns.Add("Name", typeof(String)).MaxLength = 100;
			data.Columns.Add("GroupId", typeof(Guid));
			data.Columns.Add("GroupName", typeof(String)).MaxLength = 255;
			data.Columns.Add("Xml", typeof(String)).DefaultValue = null;
			data.Columns.Add("XPD", typeof(String)).DefaultValue = null;
			DataRow item = null;

			object profileId = DBNull.Value;
			if (!profile.IsAuthorized || profile.Device == null)
			{
				profileId = SYNCHRONIZATION_MENU_ITEM;
			}
			object group = DBNull.Value;
			if (templateGroup != Guid.Empty)
			{
				group = templateGroup; //Restrict queries to only a single Menu Group
			}

			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_MENU_ITEMS, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = profileId;
				command.Parameters.Add("@GroupId", SqlDbType.UniqueIdentifier).Value = group;
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						item = data.NewRow();
						item["Id"] = reader.GetGuid(0);
						item["Name"] = reader.GetString(1);
						item["GroupId"] = reader.GetGuid(2);
						item["GroupName"] = reader.GetString(3);
						// NULL template columns are skipped rather than passed to Decompress, so
						// the row keeps its default value.
						if (!reader.IsDBNull(4))
						{
							byte[] buffer = Decompress(reader, 4);
							item["Xml"] = m_encoding.GetString(buffer, 0, buffer.Length);
						}
						if (!reader.IsDBNull(5))
						{
							byte[] buffer = Decompress(reader, 5);
							item["XPD"] = m_encoding.GetString(buffer, 0, buffer.Length);
						}
						data.Rows.Add(item);
					}
				}
			}
			data.AcceptChanges();
			return data;
		}

		/// <summary>
		/// Groups that have at least one template, in DisplayOrder, with every row left Unchanged.
		/// </summary>
		internal DataTable GetMenuGroups()
		{
			this.Connect();
			DataTable data = new DataTable("GroupMenuItems");
			data.Columns.Add("Id", typeof(Guid));
			data.Columns.Add("Name", typeof(String)).MaxLength = 100;
			data.Columns.Add("DisplayOrder", typeof(int));
			DataRow item = null;

			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_GROUPMENU_ITEMS, this.m_dbConnection))
			{
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						item = data.NewRow();
						item["Id"] = reader.GetGuid(0);
						item["Name"] = reader.GetString(1);
						item["DisplayOrder"] = reader.GetInt32(2);

						data.Rows.Add(item);
					}
				}
			}
			data.AcceptChanges();
			return data;
		}

		#region Profile
		public Profile LoadProfile()
		{
			return LoadProfile(null);
		}

		/// <summary>
		/// Fills the given profile, or a new one, from the first Profile row, then replaces its
		/// permissions from ProfilePermission. The stored Device is dropped when the saved Platform
		/// differs from the profile's current Platform, or the saved UserName differs from the
		/// host's user. GetMenuItems then offers only the synchronisation template. The profile
		/// query runs without Connect, so the connection must already be open.
		/// </summary>
		public Profile LoadProfile(Profile profile)
		{
			if (profile == null)
			{
				profile = new Profile();
			}

			profile.Permissions.Clear();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_PROFILE, this.m_dbConnection))
			{
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						profile.ProfileId = (reader.IsDBNull(reader.GetOrdinal("ProfileId"))) ?
							Guid.Empty : (Guid)reader["ProfileId"];
						profile.Name = reader["ProfileName"].ToString();
						profile.UserName = reader["UserName"].ToString();
						profile.ServerName = reader["ServerName"].ToString();
						profile.SecureMode = (bool)reader["Secure"];
						profile.Language = reader["Language"].ToString();
						profile.Device = reader.IsDBNull(reader.GetOrdinal("Device")) ? null : (byte[])reader["Device"];

						// Platform is read as text and then parsed, so the column must hold an
						// integer value.
						int platform = int.Parse(reader["Platform"].ToString());
						if (platform != (int)profile.Platform) { profile.Device = null;  }
						if (profile.UserName != Program.Host.UserName) { profile.Device = null;  }
					}
				}
			}

			profile.Permissions = this.GetPermissions();

			return profile;
		}

		/// <summary>
		/// Writes the profile to every Profile row, then rewrites the permission table. Always
		/// returns true; errors surface as exceptions.
		/// </summary>
		public bool SaveProfile(Profile profile)
		{
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_UPDATE_PROFILE, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", profile.ProfileId);
				command.Parameters.Add("@Name", profile.Name ?? string.Empty);
				command.Parameters.Add("@UserName", profile.UserName ?? string.Empty);
				command.Parameters.Add("@ServerName", profile.ServerName ?? string.Empty);
				command.Parameters.Add("@Secure", profile.SecureMode);
				command.Parameters.Add("@Language", profile.Language);
				command.Parameters.Add("@Device", (object)profile.Device ?? DBNull.Value);
                command.Parameters.Add("@Platform", (int)profile.Platform);
				
				command.ExecuteNonQuery();
			}
			this.SavePermissions(profile.Permissions);
			return true;
		}

        /// <summary>
        /// Replaces all stored permissions: deletes every row, then inserts each id with one
        /// prepared command. No transaction is used, so a failure partway leaves only the ids
        /// inserted up to that point.
        /// </summary>
        public void SavePermissions(List<Guid> permissionIds)
		{
			this.ClearProfilePermissions();
			using (SqlCeCommand command = new SqlCeCommand(SQL_INSERT_PROFILE_PERMISSION, this.m_dbConnection))
			{
				SqlCeParameter param = command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier);
				command.Prepare();
				foreach (Guid id in permissionIds)
				{
					param.Value = id;
					command.ExecuteNonQuery();
				}
			}
		}

        public List<Guid> GetPermissions()
        {
            this.Connect();

            List<Guid> permissionIds = new List<Guid>();
            using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_PROFILE_PERMISSIONS, this.m_dbConnection))
            {
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        permissionIds.Add((Guid)reader["Id"]);
                    }
                }
            }
            return permissionIds;
        }

        /// <summary>
        /// Base type of a resource type, or Guid.Empty when the type id is unknown. StoreResource
        /// compares the result with ResourceType.Asset to decide whether owners are stored. This
        /// method does not call Connect.
        /// </summary>
        public Guid GetBaseTypeId(Guid typeId)
        {
            Guid baseTypeId = Guid.Empty;

            using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_BASEID, this.m_dbConnection))
            {
                command.Parameters.Add("@TypeId", typeId);

                using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read())
                    {
                        baseTypeId = (Guid)reader["BaseId"];
                    }
                }
            }

            return baseTypeId;
        }

		public void ClearProfilePermissions()
		{
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_DELETE_PROFILE_PERMISSIONS, this.m_dbConnection))
			{
				command.ExecuteNonQuery();
			}
		}
		#endregion

		/// <summary>
		/// Loads a template from a reference string; GetReferencedStream(string) handles the '#'
		/// and '@' forms.
		/// </summary>
		internal ResourceTemplate LoadTemplate(string resourceName)
		{
			ResourceTemplate template = null;
			using (Stream referencedFile = GetReferencedStream(resourceName))
			{
				template = new ResourceTemplate(referencedFile);
			}

			return template;
		}

		/// <summary>
		/// Loads a template from the Template table; the decompressed column holds either the
		/// template itself or a '#'/'@' reference to it. Returns null when the id has no row. A
		/// failed decompression gives a null array, which GetReferencedStream rejects with
		/// ArgumentNullException.
		/// </summary>
		internal ResourceTemplate LoadTemplate(Guid id)
		{
			this.Connect();
			ResourceTemplate template = null;
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_TEMPLATE_SCHEMA, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						byte[] referencedResource = Decompress(reader, 0);
						using (Stream referencedFile = GetReferencedStream(referencedResource))
						{
							template = new ResourceTemplate(referencedFile);
						}
					}
				}
			}
			return template;
		}

		private Stream GetReferencedStream(byte[] resource)
		{
			if (resource == null || resource.Length == 0) throw new ArgumentNullException("resource");
			int maxReferenceLength = m_encoding.GetMaxByteCount(MAX_PATH + 1);
			if (resource.Length < maxReferenceLength)
			{
				maxReferenceLength = resource.Length;
			}
			String resourceReference = m_encoding.GetString(resource, 0, maxReferenceLength);
			switch (resourceReference[0])
			{
				case '#':
					String resourceId = resourceReference.Substring(1);
					int colon = resourceId.LastIndexOf(':');
					switch (colon)
					{
						case -1: return FenriNor.Reflector.GetEmbeddedResource(resourceId, null);
						case 0: return FenriNor.Reflector.GetEmbeddedResource(resourceId.Substring(1), null);
						default: return FenriNor.Reflector.GetEmbeddedResource(resourceId.Substring(colon + 1), resourceId.Substring(0, colon));
					}
				case '@':
                    String fileName = Path.Combine(FenriNor.Reflector.GetApplicationStartupPath(), resourceReference.Substring(1));
					return File.Open(fileName, FileMode.Open, FileAccess.Read);
			}
			return new MemoryStream(resource);
		}

		/// <summary>
		/// String counterpart of the byte overload, following the same '#' and '@' rules; plain
		/// text is returned as its UTF-8 bytes.
		/// </summary>
		private Stream GetReferencedStream(string resource)
		{
			if (resource == null || resource.Length == 0) throw new ArgumentNullException("resource");
			String fileName;
			String resourceId;
			int colon;
			switch (resource[0])
			{
				case '#':
					resourceId = resource.Substring(1);
					colon = resourceId.LastIndexOf(':');
					switch (colon)
					{
						case -1: return FenriNor.Reflector.GetEmbeddedResource(resourceId, null);
						case 0: return FenriNor.Reflector.GetEmbeddedResource(resourceId.Substring(1), null);
						default: return FenriNor.Reflector.GetEmbeddedResource(resourceId.Substring(colon + 1), resourceId.Substring(0, colon));
					}
				case '@':
                    fileName = Path.Combine(FenriNor.Reflector.GetApplicationStartupPath(), resource.Substring(1));
					return File.Open(fileName, FileMode.Open, FileAccess.Read);
			}
			return new MemoryStream(m_encoding.GetBytes(resource));
		}

		/// <summary>
		/// Name of a type, or an empty string when the id is unknown.
		/// </summary>
		public string GetResourceTypeName(Guid resourceTypeId)
		{
			this.Connect();
			string resourceTypeName = "";
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_RESOURCE_TYPE_DATA, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = resourceTypeId;
				using (SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (reader.Read())
					{
						resourceTypeName = (String)reader["Name"];
					}
				}
			}
			return resourceTypeName;
		}

		/// <summary>
		/// Inserts every /rts/rt element with one prepared command in a single transaction, under
		/// the resource-type lock. The guid, name and fldr attributes are required. prnt and bid
		/// are optional and stored as NULL when empty. lft and rgt are parsed as integers, and crt
		/// is compared case-insensitively with "true". The xml and xpd child elements are
		/// Base64-decoded and stored still compressed. A malformed value or a zero-row insert rolls
		/// back the whole batch and rethrows.
		/// </summary>
		public void StoreResourceTypes(XmlDocument resourceTypeData)
		{
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_INSERT_RESOURCE_TYPE, this.m_dbConnection))
			{
				SqlCeParameter idParam = command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier);
				SqlCeParameter nameParam = command.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
				SqlCeParameter folderIdParam = command.Parameters.Add("@FolderId", SqlDbType.UniqueIdentifier);
				SqlCeParameter parentIdParam = command.Parameters.Add("@ParentId", SqlDbType.UniqueIdentifier);
				SqlCeParameter leftParam = command.Parameters.Add("@Left", SqlDbType.Int);
				SqlCeParameter rightParam = command.Parameters.Add("@Right", SqlDbType.Int);
				SqlCeParameter canCreateParam = command.Parameters.Add("@CanCreate", SqlDbType.Bit);
				SqlCeParameter xmlParam = command.Parameters.Add("@XML", SqlDbType.Image);
				SqlCeParameter xpdParam = command.Parameters.Add("@XPD", SqlDbType.Image);
				SqlCeParameter baseIdParam = command.Parameters.Add("@BaseId", SqlDbType.UniqueIdentifier);
				// Prepared once with typed parameters; each element changes only the parameter
				// values.
				command.Prepare();

				lock (m_resourceTypeTableSyncLock)
				{
					SqlCeTransaction transaction = this.m_dbConnection.BeginTransaction();
					command.Transaction = transaction;
					try
					{
						foreach (XmlNode typeNode in resourceTypeData.SelectNodes("/rts/rt"))
						{
							XmlElement type = (XmlElement)typeNode;
							String parentId = type.GetAttribute("prnt");
							String baseId = type.GetAttribute("bid");
							
							idParam.Value = new Guid(type.GetAttribute("guid"));
							nameParam.Value = type.GetAttribute("name");
							folderIdParam.Value = new Guid(type.GetAttribute("fldr"));
							parentIdParam.Value = String.IsNullOrEmpty(parentId) ? DBNull.Value : (Object)new Guid(parentId);
							// The server leaves lft and rgt off, as it does bid, for a type missing
							// from its hierarchy.
							leftParam.Value = String.IsNullOrEmpty(type.GetAttribute("lft")) ? DBNull.Value : (Object)int.Parse(type.GetAttribute("lft"));
							rightParam.Value = String.IsNullOrEmpty(type.GetAttribute("rgt")) ? DBNull.Value : (Object)int.Parse(type.GetAttribute("rgt"));
							canCreateParam.Value = type.GetAttribute("crt").Equals("true", StringComparison.InvariantCultureIgnoreCase);
							baseIdParam.Value = String.IsNullOrEmpty(baseId) ? DBNull.Value : (Object)new Guid(baseId);

							XmlNode schema = type["xml"];
							xmlParam.Value = (schema != null && !string.IsNullOrEmpty(schema.InnerText)) ? (Object)Convert.FromBase64String(schema.InnerText) : (Object)DBNull.Value;
							XmlNode runtimeData = type["xpd"];
							xpdParam.Value = (runtimeData != null && !String.IsNullOrEmpty(runtimeData.InnerText)) ? (Object)Convert.FromBase64String(runtimeData.InnerText) : (Object)DBNull.Value;

							if (command.ExecuteNonQuery() == 0)
							{
								throw new IOException("No rows inserted");
							}
							// If the application already holds Edit_ or View_ state for this type
							// id (in lower case), both keys are refreshed with the newly
							// decompressed XPD. Failures here, such as a NULL XPD failing the
							// byte[] cast, are ignored and do not stop the batch.
							try
							{
								if (Program.ApplicationManager.IsRegisteredState("Edit_" + idParam.Value.ToString().ToLower()) ||
										Program.ApplicationManager.IsRegisteredState("View_" + idParam.Value.ToString().ToLower()))
								{
									byte[] data = (byte[])xpdParam.Value;
									data = Decompress(data);
									Program.ApplicationManager.RegisterState("Edit_" + idParam.Value.ToString().ToLower(), m_encoding.GetString(data, 0, data.Length));
									Program.ApplicationManager.RegisterState("View_" + idParam.Value.ToString().ToLower(), m_encoding.GetString(data, 0, data.Length));
								}
							}
							catch (Exception)
							{
							}
						}
						transaction.Commit();
					}
					catch (Exception)
					{
						transaction.Rollback();
						throw;
					}
					finally
					{
						transaction.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Bulk insert of synchronised /rs/r elements through TableDirect updatable result sets,
		/// under the resource lock and without a transaction, so rows inserted before an error
		/// remain. Nothing is written to ChangeLog, so these rows are not counted as local changes.
		/// The XML payload is Base64-decoded and stored as received.
		/// </summary>
		public void StoreResources(XmlDocument resourceData)
		{
			this.Connect();
			using (SqlCeCommand resourceTable = new SqlCeCommand(RESOURCE_TABLE, this.m_dbConnection))
			using (SqlCeCommand ownerTable = new SqlCeCommand(RESOURCE_OWNER_TABLE, this.m_dbConnection))
			{
				resourceTable.CommandType = CommandType.TableDirect;
				ownerTable.CommandType = CommandType.TableDirect;

				lock (m_resourceTableSyncLock)
				{
					using (SqlCeResultSet resourceResultSet = resourceTable.ExecuteResultSet(ResultSetOptions.Updatable))
					using (SqlCeUpdatableRecord resourceRecord = resourceResultSet.CreateRecord())
					using (SqlCeResultSet ownerResultSet = ownerTable.ExecuteResultSet(ResultSetOptions.Updatable))
					using (SqlCeUpdatableRecord ownerRecord = ownerResultSet.CreateRecord())
					{
						try
						{
                        foreach (XmlNode resourceNode in resourceData.SelectNodes("/rs/r"))
						{
							XmlElement resource = (XmlElement)resourceNode;
							Guid guid = new Guid(resource.GetAttribute("guid"));
							string locationAttr = resource.GetAttribute("loc");
							Object location = DBNull.Value;
							if (!string.IsNullOrEmpty(locationAttr)) { location = new Guid(locationAttr); }
							// own is a comma-separated list; empty entries and the EMPTY_GUID text
							// are dropped, so "g1,,g2" yields two owners.
							string[] owners = resource.GetAttribute("own").Split(COMMA_SEPARATOR);
							List<Guid> ownerIds = new List<Guid>(owners.Length);
							for (int index = 0; index < owners.Length; index++)
							{
								string owner = owners[index];
								if (!string.IsNullOrEmpty(owner) && owner != EMPTY_GUID)
								{
									ownerIds.Add(new Guid(owner));
								}
							}
							Object data = DBNull.Value;
							if (!string.IsNullOrEmpty(resource.InnerText))
							{
								data = Convert.FromBase64String(resource.InnerText);
							}
							// Ordinals 0 to 8 receive the guid, name, type, bc, sys, ser,
							// location, md5 and data values in turn.
							resourceRecord.SetGuid(0, guid);
							resourceRecord.SetString(1, resource.GetAttribute("name"));
							resourceRecord.SetGuid(2, new Guid(resource.GetAttribute("type")));
							resourceRecord.SetString(3, resource.GetAttribute("bc") ?? string.Empty);
							resourceRecord.SetString(4, resource.GetAttribute("sys") ?? string.Empty);
							resourceRecord.SetString(5, resource.GetAttribute("ser") ?? string.Empty);
							resourceRecord.SetValue(6, location);
							resourceRecord.SetString(7, resource.GetAttribute("md5"));
							resourceRecord.SetValue(8, data);
							resourceResultSet.Insert(resourceRecord);

							if (ownerIds != null && ownerIds.Count > 0)
							{
								foreach (Guid ownerId in ownerIds)
								{
									ownerRecord.SetGuid(0, guid);
									ownerRecord.SetGuid(1, ownerId);
									try
									{
										ownerResultSet.Insert(ownerRecord);
									}
									catch(SqlCeException sqlEx)
									{
										if(sqlEx.NativeError == 25016)
										{
											continue;
										}
										throw;
									}
								}
							}
						}
						// Both result sets are closed explicitly on the success and error paths
						// before the using blocks dispose them.
						ownerResultSet.Close();
						resourceResultSet.Close();
						}
						catch (Exception)
						{
							ownerResultSet.Close();
							resourceResultSet.Close();
							throw;
						}
					} //using
				}
			}
		}

		/// <summary>
		/// Bulk insert of /ts/t elements into Template under the template lock, without a
		/// transaction. Ordinals 0 to 5 take guid, name, grp, ord (parsed as int), and the
		/// Base64-decoded xml and xpd payloads, NULL when absent.
		/// </summary>
		public void StoreTemplateItems(XmlDocument templateData)
		{
			this.Connect();
			using (SqlCeCommand templateTable = new SqlCeCommand(TEMPLATE_TABLE, this.m_dbConnection))
			{
				templateTable.CommandType = CommandType.TableDirect;

				lock (m_templateTableSyncLock)
				{
					using (SqlCeResultSet resultSet = templateTable.ExecuteResultSet(ResultSetOptions.Updatable))
					using (SqlCeUpdatableRecord record = resultSet.CreateRecord())
					{
						try
						{
							Object value;
							Guid guid = Guid.Empty;
							foreach (XmlNode templateNode in templateData.SelectNodes("/ts/t"))
							{
								XmlElement template = (XmlElement)templateNode;
								guid = new Guid(template.GetAttribute("guid"));
								record.SetValue(0, guid);
								record.SetValue(1, template.GetAttribute("name"));
								record.SetValue(2, new Guid(template.GetAttribute("grp")));
								record.SetValue(3, int.Parse(template.GetAttribute("ord")));
								value = DBNull.Value;
								XmlNode text = template["xml"];
								if (text != null && !String.IsNullOrEmpty(text.InnerText))
								{
									value = Convert.FromBase64String(text.InnerText);
								}
								record.SetValue(4, value);
								value = DBNull.Value;
								text = template["xpd"];
								if (text != null && !String.IsNullOrEmpty(text.InnerText))
								{
									value = Convert.FromBase64String(text.InnerText);
								}
								record.SetValue(5, value);
								resultSet.Insert(record);
								// At this point value holds the decoded xpd payload, so registered
								// state for a non-system template is refreshed from the XPD. A
								// NULL payload fails the cast, and that error is ignored.
								try
								{
									if (!SystemTemplates.Contains(guid) && Program.ApplicationManager.IsRegisteredState(guid.ToString().ToLower()))
									{
										byte[] data = (byte[])value;
										data = Decompress(data);
										Program.ApplicationManager.RegisterState(guid.ToString().ToLower(), m_encoding.GetString(data, 0, data.Length));
									}
								}
								catch (Exception)
								{
								}
							}
							resultSet.Close();
						}
						catch (Exception)
						{
							resultSet.Close();
							throw;
						}
					}
				}
			}
		}

        /// <summary>
        /// Bulk insert of /ls/l line items into Procurement under its lock, without a transaction.
        /// Attribute cN feeds record ordinal N. Empty c2 and c3 become 0, other empty typed values
        /// become NULL, and text ordinals take the attribute unchanged. Decimals travel in the
        /// invariant culture, as the server writes them; dates in universal sortable form.
        /// </summary>
        public void StoreProcurementLineItems(XmlDocument resourceData)
        {
            this.Connect();
            using (SqlCeCommand cmd = new SqlCeCommand(PROCUREMENT_TABLE, this.m_dbConnection))
            {
                cmd.CommandType = CommandType.TableDirect;

                lock (m_procurementTableSyncLock)
                {
                    using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                    using (SqlCeUpdatableRecord rec = rs.CreateRecord())
                    {
                        try
                        {
                            foreach (XmlNode liNode in resourceData.SelectNodes("/ls/l"))
                            {
                                XmlElement li = (XmlElement)liNode;
                                String x = "";

                                rec.SetValue(0, new Guid(li.GetAttribute("c0")));
                                rec.SetValue(1, new Guid(li.GetAttribute("c1")));
                                rec.SetValue(2, li.GetAttribute("c2") == string.Empty ? 0 : int.Parse(x = li.GetAttribute("c2")));
                                rec.SetValue(3, li.GetAttribute("c3") == string.Empty ? 0 : int.Parse(x = li.GetAttribute("c3")));
                                rec.SetValue(4, li.GetAttribute("c4") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c4")));
                                rec.SetString(5, li.GetAttribute("c5") ?? string.Empty);
                                rec.SetValue(6, li.GetAttribute("c6") == string.Empty ? DBNull.Value : (object)DateTime.Parse(x = li.GetAttribute("c6")));
                                rec.SetString(7, li.GetAttribute("c7") ?? string.Empty);
                                rec.SetString(8, li.GetAttribute("c8") ?? string.Empty);
                                rec.SetValue(9, li.GetAttribute("c9") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c9")));
                                rec.SetValue(10, li.GetAttribute("c10") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c10")));
                                rec.SetValue(11, li.GetAttribute("c11") == string.Empty ? DBNull.Value : (object)decimal.Parse(x = li.GetAttribute("c11"), CultureInfo.InvariantCulture));
                                rec.SetValue(12, li.GetAttribute("c12") == string.Empty ? DBNull.Value : (object)decimal.Parse(x = li.GetAttribute("c12"), CultureInfo.InvariantCulture));
                                rec.SetValue(13, li.GetAttribute("c13") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c13")));
                                rec.SetValue(14, li.GetAttribute("c14") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c14")));
                                rec.SetValue(15, li.GetAttribute("c15") == string.Empty ? DBNull.Value : (object)decimal.Parse(x = li.GetAttribute("c15"), CultureInfo.InvariantCulture));
                                rec.SetValue(16, li.GetAttribute("c16") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c16")));
                                rec.SetValue(17, li.GetAttribute("c17") == string.Empty ? DBNull.Value : (object)new Guid(x = li.GetAttribute("c17")));
                                rec.SetString(18, li.GetAttribute("c18") ?? string.Empty);
                                rec.SetString(19, li.GetAttribute("c19") ?? string.Empty);

                                rs.Insert(rec);
                            }
                            rs.Close();
                        }
                        catch (Exception)
                        {
                            rs.Close();
                            throw;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Inserts one folder row with its nested-set bounds; a null parentId is stored as NULL.
		/// </summary>
		public void AppendFolder(Guid id, String name, Guid? parentId, int left, int right)
		{
			this.Connect();
			using (SqlCeCommand command = new SqlCeCommand(SQL_INSERT_FOLDER, this.m_dbConnection))
			{
				command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
				command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = name;
				SqlCeParameter parent = command.Parameters.Add("@Parent", SqlDbType.UniqueIdentifier);
				if (parentId.HasValue)
				{
					parent.Value = parentId;
				}
				else
				{
					parent.Value = DBNull.Value;
				}
				command.Parameters.Add("@Left", SqlDbType.Int).Value = left;
				command.Parameters.Add("@Right", SqlDbType.Int).Value = right;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes every row of the named table, with the name appended to the statement text as
		/// given. There is no Connect call, so the connection must already be open.
		/// </summary>
		public void ClearDataFromTable(string tableName)
		{			
			using (SqlCeCommand command = new SqlCeCommand(SQL_DELETE_TABLE + tableName, this.m_dbConnection))
			{				
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes the resources listed in a sync manifest. Each /rs/t/r element whose state
		/// attribute is present and not "n" is removed with its owner rows and ChangeLog entry, in
		/// its own transaction. An element without a state attribute does not match the XPath and
		/// is kept. A failure rolls back only the current resource and is rethrown as
		/// SynchronizationException, so resources already handled stay deleted.
		/// </summary>
		public void DeleteResourceInManifest(XmlDocument deltaManifest)
		{
			this.Connect();

			SqlCeTransaction transaction = null;

			// Each command is prepared once and reused; only its transaction and @Id value change
			// per resource.
			SqlCeCommand cmdDeleteResource = new SqlCeCommand(SQL_DELETE_RESOURCE, this.m_dbConnection);
			SqlCeParameter parmResourceID = cmdDeleteResource.Parameters.Add("@Id", SqlDbType.UniqueIdentifier);
			cmdDeleteResource.Prepare();

			SqlCeCommand cmdDeleteOwnersForResource = new SqlCeCommand(SQL_DELETE_RESOURCE_OWNERS, this.m_dbConnection);
			SqlCeParameter parmOwnerResourceID = cmdDeleteOwnersForResource.Parameters.Add("@Id", SqlDbType.UniqueIdentifier);
			cmdDeleteOwnersForResource.Prepare();

			SqlCeCommand cmdDeleteFromChangeLog = new SqlCeCommand(SQL_DELETE_CHANGE_LOG_ENTRY, this.m_dbConnection);
			SqlCeParameter parmChangeLogResourceID = cmdDeleteFromChangeLog.Parameters.Add("@Id", SqlDbType.UniqueIdentifier);
			cmdDeleteFromChangeLog.Prepare();

			try
			{
			foreach (XmlNode resourceNode in deltaManifest.SelectNodes("/rs/t/r[@state!='n']"))
			{
				Guid tResourceID = new Guid(resourceNode.Attributes["guid"].Value);
				transaction = this.m_dbConnection.BeginTransaction();
				try
				{
					cmdDeleteResource.Transaction = transaction;
					parmResourceID.Value = tResourceID;
					cmdDeleteOwnersForResource.Transaction = transaction;
					parmOwnerResourceID.Value = tResourceID;
					cmdDeleteFromChangeLog.Transaction = transaction;
					parmChangeLogResourceID.Value = tResourceID;

					// Owner rows are deleted before the resource row, and the change log entry
					// last, all in the same transaction.
					cmdDeleteOwnersForResource.ExecuteNonQuery();
					cmdDeleteResource.ExecuteNonQuery();
					cmdDeleteFromChangeLog.ExecuteNonQuery();

					transaction.Commit();

				}
				catch (Exception exSql)
				{
					transaction.Rollback();
					throw new SynchronizationException("Unable to access data store", exSql);
				}
				finally
				{
					transaction.Dispose();
				}

			}
			}
			finally
			{
				cmdDeleteResource.Dispose();
				cmdDeleteOwnersForResource.Dispose();
				cmdDeleteFromChangeLog.Dispose();
			}
		}

		/// <summary>
		/// Ids of all stored resources, in TypeId order.
		/// </summary>
		public List<Guid> GetAllResourcesOnDevice()
		{
			this.Connect();

			List<Guid> idList = new List<Guid>();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_ALL_RESOURCES_ON_DEVICE, this.m_dbConnection))
			{
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						idList.Add((Guid)reader["Id"]);
					}
				}
			}
			return idList;
		}

		/// <summary>
		/// Groups modified resource ids by type: rows (T1,a), (T1,b), (T2,c) give manifest[T1] =
		/// [a, b] and manifest[T2] = [c]. A new list starts only when the type changes, so the
		/// ORDER BY is what keeps each type's ids in one list.
		/// </summary>
		public UploadManifest GetModifiedResourcesOnDevice()
		{
			this.Connect();

			UploadManifest manifest = new UploadManifest();
			using (SqlCeCommand command = new SqlCeCommand(SQL_SELECT_MODIFIED_RESOURCES_ON_DEVICE, this.m_dbConnection))
			{
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					Guid prevTypeId = Guid.Empty;
					Guid typeId;
					List<Guid> resourceIds = null;
					while (reader.Read())
					{
						typeId = (Guid)reader["TypeId"];
						if (typeId != prevTypeId)
						{
							prevTypeId = typeId;
							resourceIds = new List<Guid>();
							manifest[(Guid)reader["TypeId"]] = resourceIds;
						}
						resourceIds.Add((Guid)reader["Id"]);
					}
				}
			}
			return manifest;
		}

		/// <summary>
		/// Reads the Id column of any table as a list of Guids. The name is wrapped in brackets
		/// with ']' doubled, so "a]b" becomes [a]]b] and stays a single identifier; a null name
		/// becomes an empty one. Every Id value must be a Guid, or the cast throws.
		/// </summary>
		public List<Guid> GetIdsFromTable(string tableName)
		{
			this.Connect();
			List<Guid> idList = new List<Guid>();
			using (SqlCeCommand command = new SqlCeCommand(string.Format("SELECT Id FROM [{0}]", (tableName ?? string.Empty).Replace("]", "]]")), this.m_dbConnection))
			{
				using (SqlCeDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						idList.Add((Guid)reader["Id"]);
					}
				}
			}
			return idList;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns null instead of throwing when ZLibCompressionProvider fails, and writes the
        /// error to LogFile. The callers that store the result write a null as a NULL column value.
        /// </summary>
        public static byte[] Compress(byte[] inData)
        {
            byte[] results = null;
            try
            {
                FenriNor.Data.ZLibCompressionProvider provider = new FenriNor.Data.ZLibCompressionProvider();
                results = provider.Compress(inData);
            }
            catch (Exception ex)
            {
                LogFile.Write("DataManager", ex, "Unable to compress data...");
            }
            return results;
        }

        /// <summary>
        /// Returns null on failure after logging, as Compress does; callers that decode the result
        /// need a non-null array.
        /// </summary>
        public static byte[] Decompress(byte[] inData)
        {
            byte[] results = null;
            try
            {
                FenriNor.Data.ZLibCompressionProvider provider = new FenriNor.Data.ZLibCompressionProvider();
                results = provider.Decompress(inData);
            }
            catch (Exception ex)
            {
                LogFile.Write("DataManager", ex, "Unable to decompress data");
            }
            return results;
        }

		/// <summary>
		/// GetBytes with a null buffer returns the column's total length. That length sizes the
		/// array, the second call copies the whole value into it, and the bytes are then
		/// decompressed.
		/// </summary>
		public static byte[] Decompress(SqlCeDataReader reader, int ordinal)
		{
			byte[] results = null;
			byte[] compressed = new byte[reader.GetBytes(ordinal, 0, null, 0, 0)];
			reader.GetBytes(ordinal, 0, compressed, 0, compressed.Length);
			results = Decompress(compressed);
			return results;
		}

		private MemoryStream ByteArrayToMemoryStream(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			result.Write(data, 0, data.Length);
			result.Position = 0;
			return result;
		}

		private void AppendSearchCondition(String tableName, string fieldName, StringBuilder condition)
		{
			if (condition.Length > 0)
			{
				condition.Append(" OR ");
			}
			condition.Append(tableName).Append('.').Append(fieldName).Append(" = @").Append(fieldName);
        }
        #endregion        

		#region IDisposable Members
        /// <summary>
        /// Set once Dispose has run, so later calls do not release the connection again.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            //The consumer calls dispose(), not the GC.  The GC will never call dispose()
            Dispose(true);

            //Make sure the GC does nothing when GC collects this object.. just in case
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, the connection is disposed and the field set to null. From the
        /// finalizer (false), the connection is left alone, because managed objects may already
        /// have been finalized.
        /// </summary>
        public void Dispose(bool disposing)
        {
            //Check to see if this object is already Disposed
            if (!this.disposed)
            {                
                //If we are explicit calling dispose() then dasposing will be true
                if (disposing)
                {
					this.m_dbConnection.Dispose();
					this.m_dbConnection = null;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization; it
        /// releases nothing itself.
        /// </summary>
        ~DataManager()
        {
            //The GC will call this since its a destructor.. note that users and code should not call this since
            //GC can actually run at any time after there are ZERO references to this object.
            Dispose(false);
        }
		#endregion		
	}
}
