/*
 * Extends the resource details editor so that each data class and association control is styled as
 * it is built, according to which of four Guid sets holds its item. Items in a conflict set get
 * the conflict style and a click handler that calls doResolve with the Guid and a kind code, DC or
 * AS. Items found only in a no-conflict set get the change style, and all other items are left as
 * they are. Marking happens only when a control is created, so the sets must be filled before
 * that.
 */
namespace ValmeVel.Barcode.Web.UI.Controls
{
    using System;
    using System.Web.UI.WebControls;
    using Brareza.AssetContractCommon.Controls.EditControls;
    using Brareza.Common.Collections.Generic;
    using Brareza.Resource;

    /// <summary>
    /// The resource editor of the conflict viewer: data classes and associations that an uploaded
    /// batch changed are marked, those in conflict so that a click opens their resolution
    /// (doResolve), as the name is marked on the page.
    /// </summary>
    [System.Web.UI.ToolboxData("<{0}:BarcodeEditCreateResource runat=server></{0}:BarcodeEditCreateResource>")]
    public class BarcodeEditCreateResource : ResourceDetailsEditCtrl
    {
        /// <summary>
        /// The page fills these through the read-only properties below; each set stays the same
        /// object and only its contents change.
        /// </summary>
        private readonly Set<Guid> dataClassChangesWithConflict = new Set<Guid>();
        private readonly Set<Guid> dataClassChangesWithNoConflict = new Set<Guid>();
        private readonly Set<Guid> associationChangesWithConflict = new Set<Guid>();
        private readonly Set<Guid> associationChangesWithNoConflict = new Set<Guid>();

        public Set<Guid> DataClassChangesWithConflict { get { return dataClassChangesWithConflict; } }

        public Set<Guid> DataClassChangesWithNoConflict { get { return dataClassChangesWithNoConflict; } }

        public Set<Guid> AssociationChangesWithConflict { get { return associationChangesWithConflict; } }

        public Set<Guid> AssociationChangesWithNoConflict { get { return associationChangesWithNoConflict; } }

        protected override IDataClassEditControl CreateControlForDataClass(ResourceDataClass dcItem, bool bDataClassPresentationSupported)
        {
            IDataClassEditControl control = base.CreateControlForDataClass(dcItem, bDataClassPresentationSupported);
            // The cast yields null for a control that is not a WebControl, and Mark then skips it.
            Mark(control as WebControl, dcItem.Guid, "DC", dataClassChangesWithConflict, dataClassChangesWithNoConflict);
            return control;
        }

        protected override IAssociationTypeEditControl CreateAnAssociationControl(ResourceAssociationType assocType, bool isReverse, ResourceAssociationsCollection associationsCollections)
        {
            IAssociationTypeEditControl control = base.CreateAnAssociationControl(assocType, isReverse, associationsCollections);
            Mark(control as WebControl, assocType.Guid, "AS", associationChangesWithConflict, associationChangesWithNoConflict);
            return control;
        }

        private static void Mark(WebControl control, Guid itemGuid, string kind, Set<Guid> withConflict, Set<Guid> withNoConflict)
        {
            if (control == null)
                return;
            // Conflict wins: a Guid in both sets is treated as a conflict.
            if (withConflict.Contains(itemGuid))
            {
                control.CssClass = "HasConflictDCInner";
                // For a data class with Guid g this renders onclick as doResolve('g','DC','');,
                // and the third argument is always empty.
                control.Attributes.Add("onclick", string.Format("doResolve('{0}','{1}','');", itemGuid, kind));
            }
            else if (withNoConflict.Contains(itemGuid))
            {
                control.CssClass = "HasChangeDCInner";
            }
        }
    }
}
