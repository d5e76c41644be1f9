namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeDataClass_InProgress")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeDataClass_InProgress : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeDataClass_InProgress object.
        /// </summary>
        /// <param name="instanceId">Initial value of the InstanceId property.</param>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="dataClassGuid">Initial value of the DataClassGuid property.</param>
        public static BarcodeDataClass_InProgress CreateBarcodeDataClass_InProgress(global::System.Int64 instanceId, global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid dataClassGuid)
        {
            BarcodeDataClass_InProgress barcodeDataClass_InProgress = new BarcodeDataClass_InProgress();
            barcodeDataClass_InProgress.InstanceId = instanceId;
            barcodeDataClass_InProgress.BatchGuid = batchGuid;
            barcodeDataClass_InProgress.ResourceGuid = resourceGuid;
            barcodeDataClass_InProgress.DataClassGuid = dataClassGuid;
            return barcodeDataClass_InProgress;
        }
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 InstanceId
        {
            get
            {
                return this._InstanceId;
            }
            set
            {
                if (this._InstanceId != value)
                {
                    this.ReportPropertyChanging("InstanceId");
                    this._InstanceId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "InstanceId");
                    this.ReportPropertyChanged("InstanceId");
                }
            }
        }
        private global::System.Int64 _InstanceId;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid BatchGuid
        {
            get
            {
                return this._BatchGuid;
            }
            set
            {
                this.ReportPropertyChanging("BatchGuid");
                this._BatchGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "BatchGuid");
                this.ReportPropertyChanged("BatchGuid");
            }
        }
        private global::System.Guid _BatchGuid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ResourceGuid
        {
            get
            {
                return this._ResourceGuid;
            }
            set
            {
                this.ReportPropertyChanging("ResourceGuid");
                this._ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ResourceGuid");
                this.ReportPropertyChanged("ResourceGuid");
            }
        }
        private global::System.Guid _ResourceGuid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid DataClassGuid
        {
            get
            {
                return this._DataClassGuid;
            }
            set
            {
                this.ReportPropertyChanging("DataClassGuid");
                this._DataClassGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DataClassGuid");
                this.ReportPropertyChanged("DataClassGuid");
            }
        }
        private global::System.Guid _DataClassGuid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Byte> Action
        {
            get
            {
                return this._Action;
            }
            set
            {
                this.ReportPropertyChanging("Action");
                this._Action = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Action");
                this.ReportPropertyChanged("Action");
            }
        }
        private global::System.Nullable<global::System.Byte> _Action;
    }
}
