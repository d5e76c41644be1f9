using System;

namespace ValmeVel.Barcode.SMPIntegration
{
    #region Entities
    /// <summary>
    /// Metadata information for the entity BarcodeResource_InProgress
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeResource_InProgress")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class BarcodeResource_InProgress : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new BarcodeResource_InProgress object.
        /// </summary>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="resourceTypeGuid">Initial value of the ResourceTypeGuid property.</param>
        public static BarcodeResource_InProgress CreateBarcodeResource_InProgress(global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid resourceTypeGuid)
        {
            return new BarcodeResource_InProgress
            {
                BatchGuid = batchGuid,
                ResourceGuid = resourceGuid,
                ResourceTypeGuid = resourceTypeGuid,
            };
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
        public Nullable<global::System.Guid> OwnerNS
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
        private Nullable<global::System.Guid> _OwnerNS;
        partial void OnOwnerNSChanging(Nullable<global::System.Guid> value);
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
        public Nullable<global::System.Byte> Action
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
        private Nullable<global::System.Byte> _Action;
        partial void OnActionChanging(Nullable<global::System.Byte> value);
        partial void OnActionChanged();
        #endregion

    
    }

    /// <summary>
    /// Metadata information for the entity Inv_Barcode_Scanner
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="Inv_Barcode_Scanner")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Inv_Barcode_Scanner : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new Inv_Barcode_Scanner object.
        /// </summary>
        /// <param name="c_id">Initial value of the C_id property.</param>
        /// <param name="c_ResourceGuid">Initial value of the C_ResourceGuid property.</param>
        public static Inv_Barcode_Scanner CreateInv_Barcode_Scanner(global::System.Int64 c_id, global::System.Guid c_ResourceGuid)
        {
            return new Inv_Barcode_Scanner
            {
                C_id = c_id,
                C_ResourceGuid = c_ResourceGuid,
            };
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
        public global::System.String Last_Scanned_By
        {
            get
            {
                return _Last_Scanned_By;
            }
            set
            {
                OnLast_Scanned_ByChanging(value);
                ReportPropertyChanging("Last_Scanned_By");
                _Last_Scanned_By = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Last_Scanned_By");
                ReportPropertyChanged("Last_Scanned_By");
                OnLast_Scanned_ByChanged();
            }
        }
        private global::System.String _Last_Scanned_By;
        partial void OnLast_Scanned_ByChanging(global::System.String value);
        partial void OnLast_Scanned_ByChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                OnUserNameChanging(value);
                ReportPropertyChanging("UserName");
                _UserName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "UserName");
                ReportPropertyChanged("UserName");
                OnUserNameChanged();
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LoadDate
        {
            get
            {
                return _LoadDate;
            }
            set
            {
                OnLoadDateChanging(value);
                ReportPropertyChanging("LoadDate");
                _LoadDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "LoadDate");
                ReportPropertyChanged("LoadDate");
                OnLoadDateChanged();
            }
        }
        private Nullable<global::System.DateTime> _LoadDate;
        partial void OnLoadDateChanging(Nullable<global::System.DateTime> value);
        partial void OnLoadDateChanged();
        #endregion

    
    }
        #endregion
    
}
