/*
 * Maps database tables to objects for LINQ to SQL. The data context exposes three tables, and the
 * DeviceLicense and LicenseFile entities map properties to columns through attributes, raising
 * change notifications that the context's change tracking listens to. DeviceLicense also adds
 * display-only properties (status text, CSS class name, date strings) derived from Status and
 * RecycleBy. For licensed devices these ask a DeviceLicenseCRUD instance whether the device is
 * sufficiently licensed, so reading those properties can reach the data layer.
 */
namespace ValmeVel.DAL
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="Symantec_CMDB")]
	public class ValmeVelDBDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// One attribute-based mapping source is shared by every context instance, so the mapping
		/// metadata is built once and then reused.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    	/// <summary>
    	/// Reads a named connection string from the application configuration file.
    	/// </summary>
    	public ValmeVelDBDataContext() : 
    			base(global::System.Configuration.ConfigurationManager.ConnectionStrings["Symantec_CMDBConnectionString"].ConnectionString, mappingSource)
        {
		}
		
		public ValmeVelDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public ValmeVelDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Uses the mapping source the caller passes in instead of the shared static one.
		/// </summary>
		public ValmeVelDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public ValmeVelDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Returns a queryable table; queries built from it run only when they are enumerated.
		/// </summary>
		public System.Data.Linq.Table<DeviceLicense> DeviceLicenses
		{
			get
			{
				return this.GetTable<DeviceLicense>();
			}
		}

        
		public System.Data.Linq.Table<LicenseFile> LicenseFiles
		{
			get
			{
				return this.GetTable<LicenseFile>();
			}
		}

		
		public System.Data.Linq.Table<EventJournal> EventJournals
		{
			get
			{
				return this.GetTable<EventJournal>();
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.BCELSDeviceLicense")]
	public class DeviceLicense : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// The same empty-named args are reused for every PropertyChanging event, so listeners are
		/// not told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        public DeviceLicense()
        { }
		
		private System.Guid _DeviceLicenseId;
		
		private string _DeviceId;
		
		private string _DeviceName;
		
		private System.DateTime _CreatedDate;
		
		private System.Nullable<System.DateTime> _ModifiedDate;
		
		private byte _Status;
		
		private System.Nullable<System.DateTime> _RecycleBy;
		
		private string _Username;

        /// <summary>
        /// Each entity instance gets its own DeviceLicenseCRUD, which StatusString and
        /// StyleByStatus use for the sufficiency check.
        /// </summary>
        DeviceLicenseCRUD deviceLicenseCrud = new DeviceLicenseCRUD();
		
		/// <summary>
		/// The property name differs from the column name BCELSDeviceLicenseId; as the primary key,
		/// it is what LINQ to SQL uses to track entity identity.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="BCELSDeviceLicenseId", Storage="_DeviceLicenseId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid DeviceLicenseId
		{
			get
			{
				return this._DeviceLicenseId;
			}
			set
			{
				// Events fire only on a real change: Changing before the field is written and
				// Changed after, which is the order change tracking depends on.
				if ((this._DeviceLicenseId != value))
				{
					this.SendPropertyChanging();
					this._DeviceLicenseId = value;
					this.SendPropertyChanged("DeviceLicenseId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceId", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string DeviceId
		{
			get
			{
				return this._DeviceId;
			}
			set
			{
				if ((this._DeviceId != value))
				{
					this.SendPropertyChanging();
					this._DeviceId = value;
					this.SendPropertyChanged("DeviceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string DeviceName
		{
			get
			{
				return this._DeviceName;
			}
			set
			{
				if ((this._DeviceName != value))
				{
					this.SendPropertyChanging();
					this._DeviceName = value;
					this.SendPropertyChanged("DeviceName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedDate", DbType="DateTime NOT NULL")]
        public System.DateTime CreatedDate
		{
			get
			{
				return this._CreatedDate;
			}
			set
			{
				if ((this._CreatedDate != value))
				{
					this.SendPropertyChanging();
					this._CreatedDate = value;
					this.SendPropertyChanged("CreatedDate");
				}
			}
		}
		
		/// <summary>
		/// Backed by the _ModifiedDate field, but with no column name given, so the column name
		/// defaults to the property name AccessedDate.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> AccessedDate
		{
			get
			{
				return this._ModifiedDate;
			}
			set
			{
				if ((this._ModifiedDate != value))
				{
					this.SendPropertyChanging();
					this._ModifiedDate = value;
					this.SendPropertyChanged("AccessedDate");
				}
			}
		}
		
		/// <summary>
		/// 1 means licensed, 2 not licensed and 3 trial; StatusString and StyleByStatus treat any
		/// other value as available.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="TinyInt NOT NULL")]
        public byte Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
				}
			}
		}
		
		/// <summary>
		/// For a licensed device, any non-null value means a recycle is pending.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RecycleBy", DbType="DateTime NULL")]
        public System.Nullable<System.DateTime> RecycleBy
		{
			get
			{
				return this._RecycleBy;
			}
			set
			{
				if ((this._RecycleBy != value))
				{
					this.SendPropertyChanging();
					this._RecycleBy = value;
					this.SendPropertyChanged("RecycleBy");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Username", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
        public string Username
		{
			get
			{
				return this._Username;
			}
			set
			{
				if ((this._Username != value))
				{
					this.SendPropertyChanging();
					this._Username = value;
					this.SendPropertyChanged("Username");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// Compares the localized status text rather than Status, so evaluating it runs
        /// StatusString, including the sufficiency check for licensed devices.
        /// </summary>
        public string DeviceIdString
        {
            get 
            {
                if (this.StatusString == ValmeVel.Properties.Resources.String_Status_Available)
                    return "";
                else
                    return this.DeviceId;
            }
        }

        /// <summary>
        /// For example, Status 1 with RecycleBy set gives RecyclePending; Status 1 with RecycleBy
        /// null gives Licensed or Insufficiently_Licensed depending on the CRUD check; Status 7
        /// gives Available.
        /// </summary>
        public string StatusString
        {
            get 
            {
                byte testStatus=this.Status;
                DateTime? testRecycleBy = this.RecycleBy;
                //1:Licensed(checked whether it will be recycled later)
                if (testStatus == 1)
                {
                    if(this.WillDeviceLicenseRecycle(testRecycleBy))
                        return ValmeVel.Properties.Resources.String_Status_RecyclePending;
                    else
                    {
                        // Runs on every read of this property, so each bound row with Status 1 and
                        // no RecycleBy triggers its own check.
                        if (deviceLicenseCrud.IsDeviceSufficientlyLicensed(this.DeviceId))
                            return ValmeVel.Properties.Resources.String_Status_Licensed;
                        else
                            return ValmeVel.Properties.Resources.String_Status_Insufficiently_Licensed;
                    }
                }
                    
                //2:NotLicensed
                else if (testStatus == 2)
                    return ValmeVel.Properties.Resources.String_Status_NotLicensed;
                //3:Trial
                else if (testStatus == 3)
                    return ValmeVel.Properties.Resources.String_Status_FreeTrial;
                else
                    return ValmeVel.Properties.Resources.String_Status_Available;
            }
        }

        public string CreatedDateString
        {
            get 
            {
                // A CreatedDate equal to DateTime.MinValue (whose Date is itself) or a
                // not-licensed status gives a blank; otherwise the default culture-dependent
                // ToString is used.
                if(this.CreatedDate==DateTime.MinValue.Date || this.Status==2)
                    return "";
                else
                    return this.CreatedDate.ToString();
            }
        }

        public string AccessedDateString 
        {
            get 
            {
                // ToString on a null Nullable<DateTime> gives an empty string rather than
                // throwing.
                return this.AccessedDate.ToString();
            }
        }

        /// <summary>
        /// Follows the same branches as StatusString but returns CSS class names, so the two must
        /// change together to keep the style matching the text.
        /// </summary>
        public string StyleByStatus
        {
            get 
            {
                byte testStatus=this.Status;
                DateTime? testRecycleBy = this.RecycleBy;
                if (testStatus == 1)
                {
                    if(this.WillDeviceLicenseRecycle(testRecycleBy))
                        return "dlug-recyclePending";
                    else
                    {
                        if (deviceLicenseCrud.IsDeviceSufficientlyLicensed(this.DeviceId))
                            return "dlug-licensed";
                        else
                            return "dlug-insufficientlyLicensed";
                    }
                }
                else if (testStatus == 2)
                    return "dlug-notLicensed";
                else if (testStatus == 3)
                    return "dlug-freeTrial";
                else
                    return "dlug-available";
            }
        }

        /// <summary>
        /// A null DateTime? boxes to a null reference, so a RecycleBy of null gives false;
        /// DBNull.Value is also treated as no date.
        /// </summary>
        protected bool WillDeviceLicenseRecycle(object value)
        {
            if (value != null && value != System.DBNull.Value)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Property names as strings, for code that refers to these members by name.
        /// </summary>
        public static class Fields
        {
            public static string DeviceId { get { return "DeviceId"; } }
            public static string StatusString { get { return "StatusString"; } }

        }
    }
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.BCELSLicenseFile")]
	public class LicenseFile : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _LicenseFileId;
		
		private System.Data.Linq.Binary _Binary;
		
		private System.Nullable<System.DateTime> _ModifiedDate;
		
		public LicenseFile()
		{
		}
		
		/// <summary>
		/// The database generates this identity key, and AutoSync.OnInsert copies the new value
		/// back into the entity after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="BCELSLicenseFileId", Storage="_LicenseFileId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int LicenseFileId
		{
			get
			{
				return this._LicenseFileId;
			}
			set
			{
				if ((this._LicenseFileId != value))
				{
					this.SendPropertyChanging();
					this._LicenseFileId = value;
					this.SendPropertyChanged("LicenseFileId");
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never leaves this image column out of the optimistic concurrency comparison
		/// on update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Binary", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary Binary
		{
			get
			{
				return this._Binary;
			}
			set
			{
				if ((this._Binary != value))
				{
					this.SendPropertyChanging();
					this._Binary = value;
					this.SendPropertyChanged("Binary");
				}
			}
		}
		
		/// <summary>
		/// Backed by the _ModifiedDate field; the column name defaults to the property name
		/// InstalledDate.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> InstalledDate
		{
			get
			{
				return this._ModifiedDate;
			}
			set
			{
				if ((this._ModifiedDate != value))
				{
					this.SendPropertyChanging();
					this._ModifiedDate = value;
					this.SendPropertyChanged("InstalledDate");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// The property name as a string, for code that refers to LicenseFileId by name.
        /// </summary>
        public static class Fields
        {
            public static string LicenseFileId { get { return "LicenseFileId"; } }

        }
    }
}
