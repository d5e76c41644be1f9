/*
 * Points an Item subclass at the license view page inside the shared Strings application folder.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using BarcodeEssentials.Licensing.Constants;

namespace BarcodeEssentials.Licensing
{
	[Guid("f2725b1d-9ddc-4d2d-b83a-9296f9ad6d2d")]
	public class LicenseUsageItem : Item
	{
		/// <summary>
		/// The args table is ignored, so every call yields the same URL.
		/// </summary>
		protected override string OnGetBaseUrl(Hashtable args)
		{
			// Appends the page name straight onto ApplicationUrl, giving
			// /Brareza/BarcodeEssentials/ViewLicensePage.aspx.
			return Strings.ApplicationUrl + "ViewLicensePage.aspx";
		}
	}
}
