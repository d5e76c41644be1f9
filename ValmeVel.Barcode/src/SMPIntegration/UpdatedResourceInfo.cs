/*
 * A resource as an inventory message names it, for the duplicate merge after an upload.
 */
using System;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// A resource as an inventory message named it: its Guid, type and name.
    /// </summary>
    public class UpdatedResourceInfo
    {
        public Guid Guid { get; set; }

        public Guid TypeGuid { get; set; }

        public string Name { get; set; }
    }
}
