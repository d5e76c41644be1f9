namespace ValmeVel.Barcode.SMPIntegration
{
    #region Entities
    #region BarcodeResource
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeResource")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class BarcodeResource : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new BarcodeResource object.
        /// </summary>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="resourceTypeGuid">Initial value of the ResourceTypeGuid property.</param>
        /// <param name="conflict">Initial value of the Conflict property.</param>
        /// <param name="exists">Initial value of the Exists property.</param>
        public static BarcodeResource CreateBarcodeResource(global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid resourceTypeGuid, global::System.Byte conflict, global::System.Boolean exists)
        {
            BarcodeResource barcodeResource = new BarcodeResource();
            barcodeResource.BatchGuid = batchGuid;
            barcodeResource.ResourceGuid = resourceGuid;
            barcodeResource.ResourceTypeGuid = resourceTypeGuid;
            barcodeResource.Conflict = conflict;
            barcodeResource.Exists = exists;
            return barcodeResource;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid BatchGuid
        {
            get
            {
                return _BatchGuid;
            }
            set
            {
                if (_BatchGuid != value)
                {
                    OnBatchGuidChanging(value);
                    ReportPropertyChanging("BatchGuid");
                    _BatchGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "BatchGuid");
                    ReportPropertyChanged("BatchGuid");
                    OnBatchGuidChanged();
                }
            }
        }
        private global::System.Guid _BatchGuid;
        partial void OnBatchGuidChanging(global::System.Guid value);
        partial void OnBatchGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ResourceGuid
        {
            get
            {
                return _ResourceGuid;
            }
            set
            {
                if (_ResourceGuid != value)
                {
                    OnResourceGuidChanging(value);
                    ReportPropertyChanging("ResourceGuid");
                    _ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ResourceGuid");
                    ReportPropertyChanged("ResourceGuid");
                    OnResourceGuidChanged();
                }
            }
        }
        private global::System.Guid _ResourceGuid;
        partial void OnResourceGuidChanging(global::System.Guid value);
        partial void OnResourceGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ResourceTypeGuid
        {
            get
            {
                return _ResourceTypeGuid;
            }
            set
            {
                OnResourceTypeGuidChanging(value);
                ReportPropertyChanging("ResourceTypeGuid");
                _ResourceTypeGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ResourceTypeGuid");
                ReportPropertyChanged("ResourceTypeGuid");
                OnResourceTypeGuidChanged();
            }
        }
        private global::System.Guid _ResourceTypeGuid;
        partial void OnResourceTypeGuidChanging(global::System.Guid value);
        partial void OnResourceTypeGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> OwnerNS
        {
            get
            {
                return _OwnerNS;
            }
            set
            {
                OnOwnerNSChanging(value);
                ReportPropertyChanging("OwnerNS");
                _OwnerNS = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "OwnerNS");
                ReportPropertyChanged("OwnerNS");
                OnOwnerNSChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _OwnerNS;
        partial void OnOwnerNSChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnOwnerNSChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Version
        {
            get
            {
                return _Version;
            }
            set
            {
                OnVersionChanging(value);
                ReportPropertyChanging("Version");
                _Version = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Version");
                ReportPropertyChanged("Version");
                OnVersionChanged();
            }
        }
        private global::System.String _Version;
        partial void OnVersionChanging(global::System.String value);
        partial void OnVersionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Byte> Action
        {
            get
            {
                return _Action;
            }
            set
            {
                OnActionChanging(value);
                ReportPropertyChanging("Action");
                _Action = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Action");
                ReportPropertyChanged("Action");
                OnActionChanged();
            }
        }
        private global::System.Nullable<global::System.Byte> _Action;
        partial void OnActionChanging(global::System.Nullable<global::System.Byte> value);
        partial void OnActionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte Conflict
        {
            get
            {
                return _Conflict;
            }
            set
            {
                OnConflictChanging(value);
                ReportPropertyChanging("Conflict");
                _Conflict = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Conflict");
                ReportPropertyChanged("Conflict");
                OnConflictChanged();
            }
        }
        private global::System.Byte _Conflict;
        partial void OnConflictChanging(global::System.Byte value);
        partial void OnConflictChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Exists
        {
            get
            {
                return _Exists;
            }
            set
            {
                OnExistsChanging(value);
                ReportPropertyChanging("Exists");
                _Exists = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Exists");
                ReportPropertyChanged("Exists");
                OnExistsChanged();
            }
        }
        private global::System.Boolean _Exists;
        partial void OnExistsChanging(global::System.Boolean value);
        partial void OnExistsChanged();

        #endregion
    }

    #endregion
    
    #region Inv_Barcode
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="Inv_Barcode")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Inv_Barcode : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Inv_Barcode object.
        /// </summary>
        /// <param name="c_id">Initial value of the C_id property.</param>
        /// <param name="c_ResourceGuid">Initial value of the C_ResourceGuid property.</param>
        public static Inv_Barcode CreateInv_Barcode(global::System.Int64 c_id, global::System.Guid c_ResourceGuid)
        {
            Inv_Barcode inv_Barcode = new Inv_Barcode();
            inv_Barcode.C_id = c_id;
            inv_Barcode.C_ResourceGuid = c_ResourceGuid;
            return inv_Barcode;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 C_id
        {
            get
            {
                return _C_id;
            }
            set
            {
                if (_C_id != value)
                {
                    OnC_idChanging(value);
                    ReportPropertyChanging("C_id");
                    _C_id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_id");
                    ReportPropertyChanged("C_id");
                    OnC_idChanged();
                }
            }
        }
        private global::System.Int64 _C_id;
        partial void OnC_idChanging(global::System.Int64 value);
        partial void OnC_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid C_ResourceGuid
        {
            get
            {
                return _C_ResourceGuid;
            }
            set
            {
                if (_C_ResourceGuid != value)
                {
                    OnC_ResourceGuidChanging(value);
                    ReportPropertyChanging("C_ResourceGuid");
                    _C_ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_ResourceGuid");
                    ReportPropertyChanged("C_ResourceGuid");
                    OnC_ResourceGuidChanged();
                }
            }
        }
        private global::System.Guid _C_ResourceGuid;
        partial void OnC_ResourceGuidChanging(global::System.Guid value);
        partial void OnC_ResourceGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Barcode
        {
            get
            {
                return _Barcode;
            }
            set
            {
                OnBarcodeChanging(value);
                ReportPropertyChanging("Barcode");
                _Barcode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Barcode");
                ReportPropertyChanged("Barcode");
                OnBarcodeChanged();
            }
        }
        private global::System.String _Barcode;
        partial void OnBarcodeChanging(global::System.String value);
        partial void OnBarcodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> Last_Barcode_Scan
        {
            get
            {
                return _Last_Barcode_Scan;
            }
            set
            {
                OnLast_Barcode_ScanChanging(value);
                ReportPropertyChanging("Last_Barcode_Scan");
                _Last_Barcode_Scan = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Last_Barcode_Scan");
                ReportPropertyChanged("Last_Barcode_Scan");
                OnLast_Barcode_ScanChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _Last_Barcode_Scan;
        partial void OnLast_Barcode_ScanChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnLast_Barcode_ScanChanged();

        #endregion
    }

    #endregion
    
    #region Inv_Barcode_Audit
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="Inv_Barcode_Audit")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Inv_Barcode_Audit : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Inv_Barcode_Audit object.
        /// </summary>
        /// <param name="c_id">Initial value of the C_id property.</param>
        /// <param name="c_ResourceGuid">Initial value of the C_ResourceGuid property.</param>
        public static Inv_Barcode_Audit CreateInv_Barcode_Audit(global::System.Int64 c_id, global::System.Guid c_ResourceGuid)
        {
            Inv_Barcode_Audit inv_Barcode_Audit = new Inv_Barcode_Audit();
            inv_Barcode_Audit.C_id = c_id;
            inv_Barcode_Audit.C_ResourceGuid = c_ResourceGuid;
            return inv_Barcode_Audit;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 C_id
        {
            get
            {
                return _C_id;
            }
            set
            {
                if (_C_id != value)
                {
                    OnC_idChanging(value);
                    ReportPropertyChanging("C_id");
                    _C_id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_id");
                    ReportPropertyChanged("C_id");
                    OnC_idChanged();
                }
            }
        }
        private global::System.Int64 _C_id;
        partial void OnC_idChanging(global::System.Int64 value);
        partial void OnC_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid C_ResourceGuid
        {
            get
            {
                return _C_ResourceGuid;
            }
            set
            {
                if (_C_ResourceGuid != value)
                {
                    OnC_ResourceGuidChanging(value);
                    ReportPropertyChanging("C_ResourceGuid");
                    _C_ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_ResourceGuid");
                    ReportPropertyChanged("C_ResourceGuid");
                    OnC_ResourceGuidChanged();
                }
            }
        }
        private global::System.Guid _C_ResourceGuid;
        partial void OnC_ResourceGuidChanging(global::System.Guid value);
        partial void OnC_ResourceGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> LocationGuid
        {
            get
            {
                return _LocationGuid;
            }
            set
            {
                OnLocationGuidChanging(value);
                ReportPropertyChanging("LocationGuid");
                _LocationGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "LocationGuid");
                ReportPropertyChanged("LocationGuid");
                OnLocationGuidChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _LocationGuid;
        partial void OnLocationGuidChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnLocationGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> Scan_Date
        {
            get
            {
                return _Scan_Date;
            }
            set
            {
                OnScan_DateChanging(value);
                ReportPropertyChanging("Scan_Date");
                _Scan_Date = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Scan_Date");
                ReportPropertyChanged("Scan_Date");
                OnScan_DateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _Scan_Date;
        partial void OnScan_DateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnScan_DateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Username
        {
            get
            {
                return _Username;
            }
            set
            {
                OnUsernameChanging(value);
                ReportPropertyChanging("Username");
                _Username = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Username");
                ReportPropertyChanged("Username");
                OnUsernameChanged();
            }
        }
        private global::System.String _Username;
        partial void OnUsernameChanging(global::System.String value);
        partial void OnUsernameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Barcode
        {
            get
            {
                return _Barcode;
            }
            set
            {
                OnBarcodeChanging(value);
                ReportPropertyChanging("Barcode");
                _Barcode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Barcode");
                ReportPropertyChanged("Barcode");
                OnBarcodeChanged();
            }
        }
        private global::System.String _Barcode;
        partial void OnBarcodeChanging(global::System.String value);
        partial void OnBarcodeChanged();

        #endregion
    }

    #endregion
    
    #region Inv_Barcode_Audit_Unknown
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="Inv_Barcode_Audit_Unknown")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Inv_Barcode_Audit_Unknown : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Inv_Barcode_Audit_Unknown object.
        /// </summary>
        /// <param name="c_id">Initial value of the C_id property.</param>
        /// <param name="c_ResourceGuid">Initial value of the C_ResourceGuid property.</param>
        public static Inv_Barcode_Audit_Unknown CreateInv_Barcode_Audit_Unknown(global::System.Int64 c_id, global::System.Guid c_ResourceGuid)
        {
            Inv_Barcode_Audit_Unknown inv_Barcode_Audit_Unknown = new Inv_Barcode_Audit_Unknown();
            inv_Barcode_Audit_Unknown.C_id = c_id;
            inv_Barcode_Audit_Unknown.C_ResourceGuid = c_ResourceGuid;
            return inv_Barcode_Audit_Unknown;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 C_id
        {
            get
            {
                return _C_id;
            }
            set
            {
                if (_C_id != value)
                {
                    OnC_idChanging(value);
                    ReportPropertyChanging("C_id");
                    _C_id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_id");
                    ReportPropertyChanged("C_id");
                    OnC_idChanged();
                }
            }
        }
        private global::System.Int64 _C_id;
        partial void OnC_idChanging(global::System.Int64 value);
        partial void OnC_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid C_ResourceGuid
        {
            get
            {
                return _C_ResourceGuid;
            }
            set
            {
                OnC_ResourceGuidChanging(value);
                ReportPropertyChanging("C_ResourceGuid");
                _C_ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_ResourceGuid");
                ReportPropertyChanged("C_ResourceGuid");
                OnC_ResourceGuidChanged();
            }
        }
        private global::System.Guid _C_ResourceGuid;
        partial void OnC_ResourceGuidChanging(global::System.Guid value);
        partial void OnC_ResourceGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> ScanDate
        {
            get
            {
                return _ScanDate;
            }
            set
            {
                OnScanDateChanging(value);
                ReportPropertyChanging("ScanDate");
                _ScanDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ScanDate");
                ReportPropertyChanged("ScanDate");
                OnScanDateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _ScanDate;
        partial void OnScanDateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnScanDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Username
        {
            get
            {
                return _Username;
            }
            set
            {
                OnUsernameChanging(value);
                ReportPropertyChanging("Username");
                _Username = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Username");
                ReportPropertyChanged("Username");
                OnUsernameChanged();
            }
        }
        private global::System.String _Username;
        partial void OnUsernameChanging(global::System.String value);
        partial void OnUsernameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Barcode
        {
            get
            {
                return _Barcode;
            }
            set
            {
                OnBarcodeChanging(value);
                ReportPropertyChanging("Barcode");
                _Barcode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Barcode");
                ReportPropertyChanged("Barcode");
                OnBarcodeChanged();
            }
        }
        private global::System.String _Barcode;
        partial void OnBarcodeChanging(global::System.String value);
        partial void OnBarcodeChanged();

        #endregion
    }

    #endregion
    
    #region Inv_Barcode_Procurement
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="Inv_Barcode_Procurement")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Inv_Barcode_Procurement : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Inv_Barcode_Procurement object.
        /// </summary>
        /// <param name="c_id">Initial value of the C_id property.</param>
        /// <param name="c_ResourceGuid">Initial value of the C_ResourceGuid property.</param>
        public static Inv_Barcode_Procurement CreateInv_Barcode_Procurement(global::System.Int64 c_id, global::System.Guid c_ResourceGuid)
        {
            Inv_Barcode_Procurement inv_Barcode_Procurement = new Inv_Barcode_Procurement();
            inv_Barcode_Procurement.C_id = c_id;
            inv_Barcode_Procurement.C_ResourceGuid = c_ResourceGuid;
            return inv_Barcode_Procurement;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 C_id
        {
            get
            {
                return _C_id;
            }
            set
            {
                if (_C_id != value)
                {
                    OnC_idChanging(value);
                    ReportPropertyChanging("C_id");
                    _C_id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_id");
                    ReportPropertyChanged("C_id");
                    OnC_idChanged();
                }
            }
        }
        private global::System.Int64 _C_id;
        partial void OnC_idChanging(global::System.Int64 value);
        partial void OnC_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid C_ResourceGuid
        {
            get
            {
                return _C_ResourceGuid;
            }
            set
            {
                if (_C_ResourceGuid != value)
                {
                    OnC_ResourceGuidChanging(value);
                    ReportPropertyChanging("C_ResourceGuid");
                    _C_ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "C_ResourceGuid");
                    ReportPropertyChanged("C_ResourceGuid");
                    OnC_ResourceGuidChanged();
                }
            }
        }
        private global::System.Guid _C_ResourceGuid;
        partial void OnC_ResourceGuidChanging(global::System.Guid value);
        partial void OnC_ResourceGuidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> Date_Uploaded
        {
            get
            {
                return _Date_Uploaded;
            }
            set
            {
                OnDate_UploadedChanging(value);
                ReportPropertyChanging("Date_Uploaded");
                _Date_Uploaded = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Date_Uploaded");
                ReportPropertyChanged("Date_Uploaded");
                OnDate_UploadedChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _Date_Uploaded;
        partial void OnDate_UploadedChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDate_UploadedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String User_Name
        {
            get
            {
                return _User_Name;
            }
            set
            {
                OnUser_NameChanging(value);
                ReportPropertyChanging("User_Name");
                _User_Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "User_Name");
                ReportPropertyChanged("User_Name");
                OnUser_NameChanged();
            }
        }
        private global::System.String _User_Name;
        partial void OnUser_NameChanging(global::System.String value);
        partial void OnUser_NameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Device_Name
        {
            get
            {
                return _Device_Name;
            }
            set
            {
                OnDevice_NameChanging(value);
                ReportPropertyChanging("Device_Name");
                _Device_Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Device_Name");
                ReportPropertyChanged("Device_Name");
                OnDevice_NameChanged();
            }
        }
        private global::System.String _Device_Name;
        partial void OnDevice_NameChanging(global::System.String value);
        partial void OnDevice_NameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> Profile_Id
        {
            get
            {
                return _Profile_Id;
            }
            set
            {
                OnProfile_IdChanging(value);
                ReportPropertyChanging("Profile_Id");
                _Profile_Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Profile_Id");
                ReportPropertyChanged("Profile_Id");
                OnProfile_IdChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _Profile_Id;
        partial void OnProfile_IdChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnProfile_IdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> Receiving_Slip
        {
            get
            {
                return _Receiving_Slip;
            }
            set
            {
                OnReceiving_SlipChanging(value);
                ReportPropertyChanging("Receiving_Slip");
                _Receiving_Slip = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Receiving_Slip");
                ReportPropertyChanged("Receiving_Slip");
                OnReceiving_SlipChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _Receiving_Slip;
        partial void OnReceiving_SlipChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnReceiving_SlipChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> Resource_Id
        {
            get
            {
                return _Resource_Id;
            }
            set
            {
                OnResource_IdChanging(value);
                ReportPropertyChanging("Resource_Id");
                _Resource_Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Resource_Id");
                ReportPropertyChanged("Resource_Id");
                OnResource_IdChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _Resource_Id;
        partial void OnResource_IdChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnResource_IdChanged();

        #endregion
    }

    #endregion
    #endregion
}
