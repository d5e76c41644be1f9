/*
 * A dictionary that maps each Guid key to a list of Guids.
 */
using System;
using System.Collections.Generic;

namespace Brareza.Barcoder
{
    public class UploadManifest : Dictionary<Guid, List<Guid>>
    {
    }
}
