namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeBatch_InProgress")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeBatch_InProgress : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeBatch_InProgress object.
        /// </summary>
        /// <param name="guid">Initial value of the Guid property.</param>
        /// <param name="dateUploaded">Initial value of the DateUploaded property.</param>
        /// <param name="deviceId">Initial value of the DeviceId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        public static BarcodeBatch_InProgress CreateBarcodeBatch_InProgress(global::System.Guid guid, global::System.DateTime dateUploaded, global::System.String deviceId, global::System.String userId)
        {
            BarcodeBatch_InProgress barcodeBatch_InProgress = new BarcodeBatch_InProgress();
            barcodeBatch_InProgress.Guid = guid;
            barcodeBatch_InProgress.DateUploaded = dateUploaded;
            barcodeBatch_InProgress.DeviceId = deviceId;
            barcodeBatch_InProgress.UserId = userId;
            return barcodeBatch_InProgress;
        }
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Guid
        {
            get
            {
                return this._Guid;
            }
            set
            {
                if (this._Guid != value)
                {
                    this.ReportPropertyChanging("Guid");
                    this._Guid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Guid");
                    this.ReportPropertyChanged("Guid");
                }
            }
        }
        private global::System.Guid _Guid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateUploaded
        {
            get
            {
                return this._DateUploaded;
            }
            set
            {
                this.ReportPropertyChanging("DateUploaded");
                this._DateUploaded = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateUploaded");
                this.ReportPropertyChanged("DateUploaded");
            }
        }
        private global::System.DateTime _DateUploaded;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String DeviceId
        {
            get
            {
                return this._DeviceId;
            }
            set
            {
                this.ReportPropertyChanging("DeviceId");
                this._DeviceId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "DeviceId");
                this.ReportPropertyChanged("DeviceId");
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
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                this.ReportPropertyChanging("UserId");
                this._UserId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "UserId");
                this.ReportPropertyChanged("UserId");
            }
        }
        private global::System.String _UserId;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> ProfileGuid
        {
            get
            {
                return this._ProfileGuid;
            }
            set
            {
                this.ReportPropertyChanging("ProfileGuid");
                this._ProfileGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ProfileGuid");
                this.ReportPropertyChanged("ProfileGuid");
            }
        }
        private global::System.Nullable<global::System.Guid> _ProfileGuid;
    }
}
