namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeDataClass")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeDataClass : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeDataClass object.
        /// </summary>
        /// <param name="instanceId">Initial value of the InstanceId property.</param>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="dataClassGuid">Initial value of the DataClassGuid property.</param>
        /// <param name="conflict">Initial value of the Conflict property.</param>
        /// <param name="exists">Initial value of the Exists property.</param>
        public static BarcodeDataClass CreateBarcodeDataClass(global::System.Int64 instanceId, global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid dataClassGuid, global::System.Byte conflict, global::System.Boolean exists)
        {
            BarcodeDataClass barcodeDataClass = new BarcodeDataClass();
            barcodeDataClass.InstanceId = instanceId;
            barcodeDataClass.BatchGuid = batchGuid;
            barcodeDataClass.ResourceGuid = resourceGuid;
            barcodeDataClass.DataClassGuid = dataClassGuid;
            barcodeDataClass.Conflict = conflict;
            barcodeDataClass.Exists = exists;
            return barcodeDataClass;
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
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte Conflict
        {
            get
            {
                return this._Conflict;
            }
            set
            {
                this.ReportPropertyChanging("Conflict");
                this._Conflict = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Conflict");
                this.ReportPropertyChanged("Conflict");
            }
        }
        private global::System.Byte _Conflict;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Exists
        {
            get
            {
                return this._Exists;
            }
            set
            {
                this.ReportPropertyChanging("Exists");
                this._Exists = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Exists");
                this.ReportPropertyChanged("Exists");
            }
        }
        private global::System.Boolean _Exists;
    }
}
