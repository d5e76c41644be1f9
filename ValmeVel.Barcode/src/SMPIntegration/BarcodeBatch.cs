/*
 * Defines an Entity Framework entity keyed by a single Guid that holds upload data: a required
 * DateUploaded, required DeviceId and UserId strings, an Accepted flag, and optional DeviceName,
 * ProfileGuid and Conflicts. The string setters pass an explicit nullability flag to
 * StructuralObject.SetValidValue, so the required strings throw on null while DeviceName accepts
 * it. The factory sets every non-nullable member, so a null deviceId or userId fails inside the
 * factory before any object is returned.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ValmeVel.Barcode.SMPIntegration
{
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ValmeVel.Barcode.SMPIntegration", Name="BarcodeBatch")]
    public class BarcodeBatch : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BarcodeBatch object.
        /// </summary>
        /// <param name="guid">Initial value of the Guid property.</param>
        /// <param name="dateUploaded">Initial value of the DateUploaded property.</param>
        /// <param name="deviceId">Initial value of the DeviceId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="accepted">Initial value of the Accepted property.</param>
        public static BarcodeBatch CreateBarcodeBatch(global::System.Guid guid, global::System.DateTime dateUploaded, global::System.String deviceId, global::System.String userId, global::System.Boolean accepted)
        {
            // The assignments run in the order shown. If deviceId is null, the ConstraintException
            // from the DeviceId setter stops the factory before UserId and Accepted are set.
            BarcodeBatch barcodeBatch = new BarcodeBatch();
            barcodeBatch.Guid = guid;
            barcodeBatch.DateUploaded = dateUploaded;
            barcodeBatch.DeviceId = deviceId;
            barcodeBatch.UserId = userId;
            barcodeBatch.Accepted = accepted;
            return barcodeBatch;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// The Guid is the only key member, so no two BarcodeBatch objects in one context may carry
        /// the same value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Guid
        {
            get
            {
                return _Guid;
            }
            set
            {
                // The equality check lets a same-value key assignment pass silently. A real change
                // of key on a tracked entity would be refused by Entity Framework.
                if (_Guid != value)
                {
                    ReportPropertyChanging("Guid");
                    _Guid = StructuralObject.SetValidValue(value, "Guid");
                    ReportPropertyChanged("Guid");
                }
            }
        }
        private global::System.Guid _Guid;

        /// <summary>
        /// SetValidValue returns a DateTime unchanged, so the value is stored with whatever Kind
        /// the caller supplied.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateUploaded
        {
            get
            {
                return _DateUploaded;
            }
            set
            {
                ReportPropertyChanging("DateUploaded");
                _DateUploaded = StructuralObject.SetValidValue(value, "DateUploaded");
                ReportPropertyChanged("DateUploaded");
            }
        }
        private global::System.DateTime _DateUploaded;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String DeviceId
        {
            get
            {
                return _DeviceId;
            }
            set
            {
                ReportPropertyChanging("DeviceId");
                // The false argument marks DeviceId as non-nullable, so null raises a
                // ConstraintException and the old value stays in place. ReportPropertyChanging has
                // already run by then, but ReportPropertyChanged does not.
                _DeviceId = StructuralObject.SetValidValue(value, false, "DeviceId");
                ReportPropertyChanged("DeviceId");
            }
        }
        private global::System.String _DeviceId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String DeviceName
        {
            get
            {
                return _DeviceName;
            }
            set
            {
                ReportPropertyChanging("DeviceName");
                // Passing true lets DeviceName be null, matching IsNullable=true on its attribute.
                _DeviceName = StructuralObject.SetValidValue(value, true, "DeviceName");
                ReportPropertyChanged("DeviceName");
            }
        }
        private global::System.String _DeviceName;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                ReportPropertyChanging("UserId");
                // UserId follows the same rule as DeviceId: null throws. So a batch created
                // through the factory always has a non-null user value.
                _UserId = StructuralObject.SetValidValue(value, false, "UserId");
                ReportPropertyChanged("UserId");
            }
        }
        private global::System.String _UserId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ProfileGuid
        {
            get
            {
                return _ProfileGuid;
            }
            set
            {
                ReportPropertyChanging("ProfileGuid");
                // ProfileGuid is a Nullable<Guid> that the factory does not set, so a new batch
                // holds null here until it is assigned.
                _ProfileGuid = StructuralObject.SetValidValue(value, "ProfileGuid");
                ReportPropertyChanged("ProfileGuid");
            }
        }
        private Nullable<global::System.Guid> _ProfileGuid;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Accepted
        {
            get
            {
                return _Accepted;
            }
            set
            {
                // Accepted is required in the model, but as a bool it can never hold null. It
                // defaults to false if the object is built with new.
                ReportPropertyChanging("Accepted");
                _Accepted = StructuralObject.SetValidValue(value, "Accepted");
                ReportPropertyChanged("Accepted");
            }
        }
        private global::System.Boolean _Accepted;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Conflicts
        {
            get
            {
                return _Conflicts;
            }
            set
            {
                ReportPropertyChanging("Conflicts");
                // Conflicts is nullable, so null and 0 are distinct stored values. The factory
                // leaves it null.
                _Conflicts = StructuralObject.SetValidValue(value, "Conflicts");
                ReportPropertyChanged("Conflicts");
            }
        }
        private Nullable<global::System.Int32> _Conflicts;

        #endregion
    }
}
