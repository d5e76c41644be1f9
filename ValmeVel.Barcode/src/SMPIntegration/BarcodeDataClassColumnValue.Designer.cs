namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeDataClassColumnValue")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeDataClassColumnValue : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeDataClassColumnValue object.
        /// </summary>
        /// <param name="dataClassInstanceId">Initial value of the DataClassInstanceId property.</param>
        /// <param name="shortName">Initial value of the ShortName property.</param>
        public static BarcodeDataClassColumnValue CreateBarcodeDataClassColumnValue(global::System.Int64 dataClassInstanceId, global::System.String shortName)
        {
            BarcodeDataClassColumnValue barcodeDataClassColumnValue = new BarcodeDataClassColumnValue();
            barcodeDataClassColumnValue.DataClassInstanceId = dataClassInstanceId;
            barcodeDataClassColumnValue.ShortName = shortName;
            return barcodeDataClassColumnValue;
        }
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 DataClassInstanceId
        {
            get
            {
                return this._DataClassInstanceId;
            }
            set
            {
                if (this._DataClassInstanceId != value)
                {
                    this.ReportPropertyChanging("DataClassInstanceId");
                    this._DataClassInstanceId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DataClassInstanceId");
                    this.ReportPropertyChanged("DataClassInstanceId");
                }
            }
        }
        private global::System.Int64 _DataClassInstanceId;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ShortName
        {
            get
            {
                return this._ShortName;
            }
            set
            {
                if (this._ShortName != value)
                {
                    this.ReportPropertyChanging("ShortName");
                    this._ShortName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ShortName");
                    this.ReportPropertyChanged("ShortName");
                }
            }
        }
        private global::System.String _ShortName;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this.ReportPropertyChanging("Value");
                this._Value = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Value");
                this.ReportPropertyChanged("Value");
            }
        }
        private global::System.String _Value;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> Hash
        {
            get
            {
                return this._Hash;
            }
            set
            {
                this.ReportPropertyChanging("Hash");
                this._Hash = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Hash");
                this.ReportPropertyChanged("Hash");
            }
        }
        private global::System.Nullable<global::System.Int32> _Hash;
    }
}
