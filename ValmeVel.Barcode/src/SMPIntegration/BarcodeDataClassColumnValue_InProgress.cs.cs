/*
 * Defines an Entity Framework entity whose rows are identified by the pair DataClassInstanceId and
 * ShortName, and which carries an optional text Value and an optional integer Hash. Each property
 * setter runs in the same order: the Changing hook, ReportPropertyChanging, a SetValidValue check,
 * ReportPropertyChanged, then the Changed hook. This lets the object context and any partial-class
 * code see every edit. The two key setters skip all of this when the new value equals the old,
 * while the Value and Hash setters always run it.
 */
namespace ValmeVel.Barcode.SMPIntegration {
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeDataClassColumnValue_InProgress")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class BarcodeDataClassColumnValue_InProgress : EntityObject {
        /// <summary>
        /// Create a new BarcodeDataClassColumnValue_InProgress object.
        /// </summary>
        /// <param name="dataClassInstanceId">Initial value of the DataClassInstanceId property.</param>
        /// <param name="shortName">Initial value of the ShortName property.</param>
        public static BarcodeDataClassColumnValue_InProgress CreateBarcodeDataClassColumnValue_InProgress(global::System.Int64 dataClassInstanceId, global::System.String shortName) {
            // Only the two key properties are set here, so a new object has Value and Hash as
            // null. For example, passing 5 and "ABC" gives key (5, "ABC") with no value or hash.
            BarcodeDataClassColumnValue_InProgress barcodeDataClassColumnValue_InProgress = new BarcodeDataClassColumnValue_InProgress();
            barcodeDataClassColumnValue_InProgress.DataClassInstanceId = dataClassInstanceId;
            barcodeDataClassColumnValue_InProgress.ShortName = shortName;
            return barcodeDataClassColumnValue_InProgress;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 DataClassInstanceId {
            get {
                return this._DataClassInstanceId;
            }
            set {
                // If the same id is assigned again, no hooks run and no change is reported.
                if ((this._DataClassInstanceId != value)) {
                    this.OnDataClassInstanceIdChanging(value);
                    this.ReportPropertyChanging("DataClassInstanceId");
                    // A non-nullable Int64 has no invalid value here, so the value passes through
                    // unchanged.
                    this._DataClassInstanceId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DataClassInstanceId");
                    this.ReportPropertyChanged("DataClassInstanceId");
                    this.OnDataClassInstanceIdChanged();
                }
            }
        }
        private global::System.Int64 _DataClassInstanceId;
        /// <summary>
        /// The call to a partial method with no implementation is removed, so these hooks cost
        /// nothing unless another part of the class defines them.
        /// </summary>
        partial void OnDataClassInstanceIdChanging(global::System.Int64 value);
        partial void OnDataClassInstanceIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ShortName {
            get {
                return this._ShortName;
            }
            set {
                // The string != operator compares text, so assigning an equal string with a
                // different reference is still skipped.
                if ((this._ShortName != value)) {
                    this.OnShortNameChanging(value);
                    this.ReportPropertyChanging("ShortName");
                    // Passing false makes SetValidValue reject null, which matches
                    // IsNullable=false on this key column.
                    this._ShortName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ShortName");
                    this.ReportPropertyChanged("ShortName");
                    this.OnShortNameChanged();
                }
            }
        }
        private global::System.String _ShortName;
        partial void OnShortNameChanging(global::System.String value);
        partial void OnShortNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Value {
            get {
                return this._Value;
            }
            set {
                // There is no equality check here, so assigning the current value still runs both
                // hooks and both change reports.
                this.OnValueChanging(value);
                this.ReportPropertyChanging("Value");
                // Passing true lets null through, matching IsNullable=true.
                this._Value = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Value");
                this.ReportPropertyChanged("Value");
                this.OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> Hash {
            get {
                return this._Hash;
            }
            set {
                // Like Value, this setter has no equality guard, so null or an unchanged number is
                // still reported as a change.
                this.OnHashChanging(value);
                this.ReportPropertyChanging("Hash");
                this._Hash = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Hash");
                this.ReportPropertyChanged("Hash");
                this.OnHashChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _Hash;
        partial void OnHashChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnHashChanged();
    }
}
