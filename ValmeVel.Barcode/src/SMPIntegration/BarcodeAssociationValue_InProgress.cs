/*
 * Defines a separate Entity Framework entity type with the same two-part key shape: an Int64
 * AssociationInstanceId plus a ChildResourceGuid. It is mapped under its own name in the
 * conceptual model, so its objects belong to their own entity set. The factory assigns both parts.
 * Each setter validates through SetValidValue and reports a change only when the new value
 * differs.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ValmeVel.Barcode.SMPIntegration
{
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeAssociationValue_InProgress")]
    public class BarcodeAssociationValue_InProgress : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BarcodeAssociationValue_InProgress object.
        /// </summary>
        /// <param name="associationInstanceId">Initial value of the AssociationInstanceId property.</param>
        /// <param name="childResourceGuid">Initial value of the ChildResourceGuid property.</param>
        public static BarcodeAssociationValue_InProgress CreateBarcodeAssociationValue_InProgress(global::System.Int64 associationInstanceId, global::System.Guid childResourceGuid)
        {
            // Until the assignments below run, both key parts hold their type defaults. Both are
            // value types, so neither can be null at any point.
            BarcodeAssociationValue_InProgress barcodeAssociationValue_InProgress = new BarcodeAssociationValue_InProgress();
            barcodeAssociationValue_InProgress.AssociationInstanceId = associationInstanceId;
            barcodeAssociationValue_InProgress.ChildResourceGuid = childResourceGuid;
            return barcodeAssociationValue_InProgress;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// This is the first of two key parts; together with ChildResourceGuid it must be unique
        /// per context. For example, instances with (7, G) and (7, H) can coexist, but two with (7,
        /// G) cannot.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 AssociationInstanceId
        {
            get
            {
                return _AssociationInstanceId;
            }
            set
            {
                // Skipping the notifications on an equal value keeps a no-op assignment from being
                // treated as a key change, which Entity Framework refuses for tracked entities.
                if (_AssociationInstanceId != value)
                {
                    ReportPropertyChanging("AssociationInstanceId");
                    _AssociationInstanceId = StructuralObject.SetValidValue(value, "AssociationInstanceId");
                    ReportPropertyChanged("AssociationInstanceId");
                }
            }
        }
        private global::System.Int64 _AssociationInstanceId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ChildResourceGuid
        {
            get
            {
                return _ChildResourceGuid;
            }
            set
            {
                if (_ChildResourceGuid != value)
                {
                    ReportPropertyChanging("ChildResourceGuid");
                    // SetValidValue for a non-nullable Guid has no null case to reject, so it
                    // returns the value as given.
                    _ChildResourceGuid = StructuralObject.SetValidValue(value, "ChildResourceGuid");
                    ReportPropertyChanged("ChildResourceGuid");
                }
            }
        }
        private global::System.Guid _ChildResourceGuid;

        #endregion
    }
}
