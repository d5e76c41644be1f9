namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeDeviceManifest")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeDeviceManifest : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeDeviceManifest object.
        /// </summary>
        /// <param name="processGuid">Initial value of the ProcessGuid property.</param>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="resourceTypeGuid">Initial value of the ResourceTypeGuid property.</param>
        public static BarcodeDeviceManifest CreateBarcodeDeviceManifest(global::System.Guid processGuid, global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid resourceTypeGuid)
        {
            BarcodeDeviceManifest barcodeDeviceManifest = new BarcodeDeviceManifest();
            barcodeDeviceManifest.ProcessGuid = processGuid;
            barcodeDeviceManifest.BatchGuid = batchGuid;
            barcodeDeviceManifest.ResourceGuid = resourceGuid;
            barcodeDeviceManifest.ResourceTypeGuid = resourceTypeGuid;
            return barcodeDeviceManifest;
        }
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ProcessGuid
        {
            get
            {
                return this._ProcessGuid;
            }
            set
            {
                if (this._ProcessGuid != value)
                {
                    this.ReportPropertyChanging("ProcessGuid");
                    this._ProcessGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ProcessGuid");
                    this.ReportPropertyChanged("ProcessGuid");
                }
            }
        }
        private global::System.Guid _ProcessGuid;
    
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
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ResourceGuid
        {
            get
            {
                return this._ResourceGuid;
            }
            set
            {
                if (this._ResourceGuid != value)
                {
                    this.ReportPropertyChanging("ResourceGuid");
                    this._ResourceGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ResourceGuid");
                    this.ReportPropertyChanged("ResourceGuid");
                }
            }
        }
        private global::System.Guid _ResourceGuid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ResourceTypeGuid
        {
            get
            {
                return this._ResourceTypeGuid;
            }
            set
            {
                this.ReportPropertyChanging("ResourceTypeGuid");
                this._ResourceTypeGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ResourceTypeGuid");
                this.ReportPropertyChanged("ResourceTypeGuid");
            }
        }
        private global::System.Guid _ResourceTypeGuid;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String DeviceMD5
        {
            get
            {
                return this._DeviceMD5;
            }
            set
            {
                this.ReportPropertyChanging("DeviceMD5");
                this._DeviceMD5 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "DeviceMD5");
                this.ReportPropertyChanged("DeviceMD5");
            }
        }
        private global::System.String _DeviceMD5;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ServerMD5
        {
            get
            {
                return this._ServerMD5;
            }
            set
            {
                this.ReportPropertyChanging("ServerMD5");
                this._ServerMD5 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ServerMD5");
                this.ReportPropertyChanged("ServerMD5");
            }
        }
        private global::System.String _ServerMD5;
    }
}
