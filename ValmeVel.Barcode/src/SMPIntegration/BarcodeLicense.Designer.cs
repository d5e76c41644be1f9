namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeLicense")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeLicense : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeLicense object.
        /// </summary>
        /// <param name="guid">Initial value of the Guid property.</param>
        /// <param name="deviceId">Initial value of the DeviceId property.</param>
        /// <param name="createdDate">Initial value of the CreatedDate property.</param>
        /// <param name="modifiedDate">Initial value of the ModifiedDate property.</param>
        /// <param name="deviceType">Initial value of the DeviceType property.</param>
        /// <param name="isDeleted">Initial value of the IsDeleted property.</param>
        public static BarcodeLicense CreateBarcodeLicense(global::System.Guid guid, global::System.String deviceId, global::System.DateTime createdDate, global::System.DateTime modifiedDate, global::System.Int32 deviceType, global::System.Boolean isDeleted)
        {
            BarcodeLicense barcodeLicense = new BarcodeLicense();
            barcodeLicense.Guid = guid;
            barcodeLicense.DeviceId = deviceId;
            barcodeLicense.CreatedDate = createdDate;
            barcodeLicense.ModifiedDate = modifiedDate;
            barcodeLicense.DeviceType = deviceType;
            barcodeLicense.IsDeleted = isDeleted;
            return barcodeLicense;
        }
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Guid
        {
            get
            {
                return this._Guid;
            }
            set
            {
                this.ReportPropertyChanging("Guid");
                this._Guid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Guid");
                this.ReportPropertyChanged("Guid");
            }
        }
        private global::System.Guid _Guid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String DeviceId
        {
            get
            {
                return this._DeviceId;
            }
            set
            {
                if (this._DeviceId != value)
                {
                    this.ReportPropertyChanging("DeviceId");
                    this._DeviceId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "DeviceId");
                    this.ReportPropertyChanged("DeviceId");
                }
            }
        }
        private global::System.String _DeviceId;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String DeviceName
        {
            get
            {
                return this._DeviceName;
            }
            set
            {
                this.ReportPropertyChanging("DeviceName");
                this._DeviceName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "DeviceName");
                this.ReportPropertyChanged("DeviceName");
            }
        }
        private global::System.String _DeviceName;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String LastUserId
        {
            get
            {
                return this._LastUserId;
            }
            set
            {
                this.ReportPropertyChanging("LastUserId");
                this._LastUserId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "LastUserId");
                this.ReportPropertyChanged("LastUserId");
            }
        }
        private global::System.String _LastUserId;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime CreatedDate
        {
            get
            {
                return this._CreatedDate;
            }
            set
            {
                this.ReportPropertyChanging("CreatedDate");
                this._CreatedDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "CreatedDate");
                this.ReportPropertyChanged("CreatedDate");
            }
        }
        private global::System.DateTime _CreatedDate;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime ModifiedDate
        {
            get
            {
                return this._ModifiedDate;
            }
            set
            {
                this.ReportPropertyChanging("ModifiedDate");
                this._ModifiedDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ModifiedDate");
                this.ReportPropertyChanged("ModifiedDate");
            }
        }
        private global::System.DateTime _ModifiedDate;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 DeviceType
        {
            get
            {
                return this._DeviceType;
            }
            set
            {
                this.ReportPropertyChanging("DeviceType");
                this._DeviceType = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DeviceType");
                this.ReportPropertyChanged("DeviceType");
            }
        }
        private global::System.Int32 _DeviceType;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IsDeleted
        {
            get
            {
                return this._IsDeleted;
            }
            set
            {
                this.ReportPropertyChanging("IsDeleted");
                this._IsDeleted = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsDeleted");
                this.ReportPropertyChanged("IsDeleted");
            }
        }
        private global::System.Boolean _IsDeleted;
    }
}
