#region

using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Product;
using BarcodeEssentials.Licensing.Constants;

#endregion

namespace BarcodeEssentials.Licensing {
	/// <summary>
	/// Implements the BarcodeEssentials.Licensing Solution
	/// </summary>
	[Serializable]
	[Guid( "5a74ab1d-ccc8-4a02-8c65-d9c395edffea" )]
	public class LicensingSolution : Solution {
        /// <summary>
        /// Looks the item up by Guids.Product, not by this class's own Guid attribute. The cast
        /// throws if the item found there is of another type.
        /// </summary>
        public static LicensingSolution Solution => (LicensingSolution) GetItem(Guids.Product);

	    protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage ) => "/Brareza/images/icn20Tasks.gif";

	    /// <summary>
	    /// The start page sits under /Brareza/Licensing/, not under the Strings.ApplicationUrl
	    /// folder that LicenseUsageItem uses.
	    /// </summary>
	    protected override string OnGetBaseUrl( Hashtable args ) => "/Brareza/Licensing/Default.aspx";
	}
}
