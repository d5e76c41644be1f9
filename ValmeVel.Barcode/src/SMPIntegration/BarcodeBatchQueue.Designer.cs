namespace ValmeVel.Barcode.SMPIntegration
{
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeBatchQueue")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class BarcodeBatchQueue : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new BarcodeBatchQueue object.
        /// </summary>
        /// <param name="guid">Initial value of the Guid property.</param>
        public static BarcodeBatchQueue CreateBarcodeBatchQueue(global::System.Guid guid)
        {
            BarcodeBatchQueue barcodeBatchQueue = new BarcodeBatchQueue();
            barcodeBatchQueue.Guid = guid;
            return barcodeBatchQueue;
        }
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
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
    }
}
