/*
 * Defines an Entity Framework entity whose only members are the two parts of a composite key: a
 * 64-bit AssociationInstanceId and a ChildResourceGuid. The factory sets both key parts. Each key
 * setter notifies the change tracker only when the value actually differs.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// The class declares no navigation properties, so any link between this object and other
    /// entities exists only through the key values it holds.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeAssociationValue")]
    public class BarcodeAssociationValue : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BarcodeAssociationValue object.
        /// </summary>
        /// <param name="associationInstanceId">Initial value of the AssociationInstanceId property.</param>
        /// <param name="childResourceGuid">Initial value of the ChildResourceGuid property.</param>
        public static BarcodeAssociationValue CreateBarcodeAssociationValue(global::System.Int64 associationInstanceId, global::System.Guid childResourceGuid)
        {
            BarcodeAssociationValue barcodeAssociationValue = new BarcodeAssociationValue();
            barcodeAssociationValue.AssociationInstanceId = associationInstanceId;
            barcodeAssociationValue.ChildResourceGuid = childResourceGuid;
            return barcodeAssociationValue;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// Both this property and ChildResourceGuid carry EntityKeyProperty=true, so identity is
        /// the pair. For example, (5, G1) and (5, G2) are different entities, while a second object
        /// with (5, G1) clashes with the first in the same context.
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
                // Guid compares by value, so assigning an equal GUID skips ReportPropertyChanging.
                // This matters because Entity Framework refuses changes to key members of a
                // tracked entity.
                if (_ChildResourceGuid != value)
                {
                    ReportPropertyChanging("ChildResourceGuid");
                    _ChildResourceGuid = StructuralObject.SetValidValue(value, "ChildResourceGuid");
                    ReportPropertyChanged("ChildResourceGuid");
                }
            }
        }
        private global::System.Guid _ChildResourceGuid;

        #endregion
    }
}
