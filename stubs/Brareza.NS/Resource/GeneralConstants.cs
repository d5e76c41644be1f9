/*
 * Stands in for the resource model's constants (Brareza.Resource.Constants.GeneralConstants): the
 * item classes of editable data classes and association types (this stand-in's own classes), and
 * the base resource type (the device's Resource type).
 */
using System;

namespace Brareza.Resource.Constants
{
    public static class GeneralConstants
    {
        public static readonly Guid EditableResourceDataClassGuid = new Guid("b2e4f6a8-1c3d-4e7f-9a2b-4c6d8e0f2a31");
        public static readonly Guid EditableResourceAssociationTypeGuid = new Guid("e5b7c9d1-4f6a-4bac-8d5e-7f9ab1c3d564");
        public static readonly Guid constBaseResourceTypeGuid = new Guid("4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f");
    }
}
