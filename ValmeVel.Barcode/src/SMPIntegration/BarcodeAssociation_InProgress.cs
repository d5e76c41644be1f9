/*
 * Defines an Entity Framework entity with the same members as BarcodeAssociation except Conflict:
 * a 64-bit InstanceId key, three required GUIDs and an optional byte Action. The type is
 * registered under its own name in the conceptual model, so its objects are tracked and queried
 * separately even when their values match a BarcodeAssociation. Every setter calls
 * ReportPropertyChanging, StructuralObject.SetValidValue and ReportPropertyChanged in that order,
 * so the tracker is told before and after each write.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// IsReference=true makes DataContractSerializer give this object an id and refer back to it on
    /// repeat, so a graph holding the same instance twice writes it once.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeAssociation_InProgress")]
    public class BarcodeAssociation_InProgress : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BarcodeAssociation_InProgress object.
        /// </summary>
        /// <param name="instanceId">Initial value of the InstanceId property.</param>
        /// <param name="batchGuid">Initial value of the BatchGuid property.</param>
        /// <param name="resourceGuid">Initial value of the ResourceGuid property.</param>
        /// <param name="associationGuid">Initial value of the AssociationGuid property.</param>
        public static BarcodeAssociation_InProgress CreateBarcodeAssociation_InProgress(global::System.Int64 instanceId, global::System.Guid batchGuid, global::System.Guid resourceGuid, global::System.Guid associationGuid)
        {
            // The factory takes one argument for each non-nullable member, four in all, and leaves
            // Action null.
            BarcodeAssociation_InProgress barcodeAssociation_InProgress = new BarcodeAssociation_InProgress();
            barcodeAssociation_InProgress.InstanceId = instanceId;
            barcodeAssociation_InProgress.BatchGuid = batchGuid;
            barcodeAssociation_InProgress.ResourceGuid = resourceGuid;
            barcodeAssociation_InProgress.AssociationGuid = associationGuid;
            return barcodeAssociation_InProgress;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// InstanceId alone is the key, so within one context it picks out a single object of this
        /// type. The same number can also appear in the BarcodeAssociation set, because that is a
        /// different entity type.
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
                // Only the key setter compares first, so reassigning an equal key does nothing.
                // This avoids the error Entity Framework raises when key members of a tracked
                // entity change.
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
                // Non-key setters always report, so writing the current BatchGuid again still goes
                // through both change notifications.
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
        /// Action may be null, matching IsNullable=true, and SetValidValue passes null through for
        /// the nullable byte.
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

        #endregion
    }
}
