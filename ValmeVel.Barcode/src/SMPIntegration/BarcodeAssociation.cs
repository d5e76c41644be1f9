/*
 * Defines an Entity Framework entity object that an ObjectContext tracks and saves. It is keyed by
 * a 64-bit InstanceId and carries three required GUIDs, a required byte Conflict and an optional
 * byte Action. Each setter puts its assignment between ReportPropertyChanging and
 * ReportPropertyChanged, so the context's change tracker is told of every write, and passes the
 * value through StructuralObject.SetValidValue. The static factory fills only the non-nullable
 * members and leaves Action null until it is set.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// Serializable allows binary serialization. IsReference=true makes DataContractSerializer keep
    /// shared object references instead of duplicating them. The Edm attribute binds the class to
    /// the conceptual-model entity type with this namespace and name.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeAssociation")]
    public class BarcodeAssociation : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BarcodeAssociation object.
        /// </summary>
        /// <param name="instanceId">Initial value of the InstanceId property.</param>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="associationGuid">Initial value of the AssociationGuid property.</param>
        /// <param name="conflict">Initial value of the Conflict property.</param>
        public static BarcodeAssociation CreateBarcodeAssociation(global::System.Int64 instanceId, global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid associationGuid, global::System.Byte conflict)
        {
            // The new object starts detached and is only tracked once it is added to a context,
            // for example through an ObjectSet or AddObject.
            BarcodeAssociation barcodeAssociation = new BarcodeAssociation();
            barcodeAssociation.InstanceId = instanceId;
            barcodeAssociation.BatchGuid = batchGuid;
            barcodeAssociation.ResourceGuid = resourceGuid;
            barcodeAssociation.AssociationGuid = associationGuid;
            barcodeAssociation.Conflict = conflict;
            return barcodeAssociation;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// EntityKeyProperty=true makes InstanceId the whole entity key, so two BarcodeAssociation
        /// objects tracked by one context can't share a value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 InstanceId
        {
            get
            {
                return _InstanceId;
            }
            set
            {
                // The equality check skips the notifications when the same key is reassigned.
                // Entity Framework rejects key changes on an entity it already tracks, so without
                // this guard even a no-op such as InstanceId = InstanceId could throw.
                if (_InstanceId != value)
                {
                    ReportPropertyChanging("InstanceId");
                    _InstanceId = StructuralObject.SetValidValue(value, "InstanceId");
                    ReportPropertyChanged("InstanceId");
                }
            }
        }
        private global::System.Int64 _InstanceId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid BatchGuid
        {
            get
            {
                return _BatchGuid;
            }
            set
            {
                // Unlike the key setter, this and the other non-key setters raise both
                // notifications even when the new value equals the current one.
                ReportPropertyChanging("BatchGuid");
                _BatchGuid = StructuralObject.SetValidValue(value, "BatchGuid");
                ReportPropertyChanged("BatchGuid");
            }
        }
        private global::System.Guid _BatchGuid;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ResourceGuid
        {
            get
            {
                return _ResourceGuid;
            }
            set
            {
                ReportPropertyChanging("ResourceGuid");
                _ResourceGuid = StructuralObject.SetValidValue(value, "ResourceGuid");
                ReportPropertyChanged("ResourceGuid");
            }
        }
        private global::System.Guid _ResourceGuid;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AssociationGuid
        {
            get
            {
                return _AssociationGuid;
            }
            set
            {
                ReportPropertyChanging("AssociationGuid");
                _AssociationGuid = StructuralObject.SetValidValue(value, "AssociationGuid");
                ReportPropertyChanged("AssociationGuid");
            }
        }
        private global::System.Guid _AssociationGuid;

        /// <summary>
        /// IsNullable=true matches the Nullable&lt;byte&gt; type. The factory never sets Action, so
        /// an object it returns holds null here.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Byte> Action
        {
            get
            {
                return _Action;
            }
            set
            {
                ReportPropertyChanging("Action");
                _Action = StructuralObject.SetValidValue(value, "Action");
                ReportPropertyChanged("Action");
            }
        }
        private Nullable<global::System.Byte> _Action;

        /// <summary>
        /// The factory requires Conflict, but as a value type it silently defaults to 0 if the
        /// object is built with new instead.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte Conflict
        {
            get
            {
                return _Conflict;
            }
            set
            {
                ReportPropertyChanging("Conflict");
                _Conflict = StructuralObject.SetValidValue(value, "Conflict");
                ReportPropertyChanged("Conflict");
            }
        }
        private global::System.Byte _Conflict;

        #endregion
    }
}
