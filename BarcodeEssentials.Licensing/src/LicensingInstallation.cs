/*
 * Exposes a static installation path for a ProductInstallation subclass, filled with a fixed
 * default folder on first read.
 */
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Product;
using BarcodeEssentials.Licensing.Constants;

namespace BarcodeEssentials.Licensing
{
	/// <summary>
	/// Same value as Guids.ProductInstall.
	/// </summary>
	[Guid("71fb7bf3-3d45-4787-b2f7-5a1ac699c2e4")]
	public class LicensingInstallation :
        ProductInstallation
	{
		#region ProductInstallation Members
		/// <summary>
		/// Static, so it is shared by every instance; only the getter below assigns it.
		/// </summary>
		private static string _installPath;
		
		/// <summary>Specifies the path of the installation files.</summary>
		public static string InstallationPath
		{
			get
			{
				if (_installPath == null)
				{
					//Default path 
					_installPath = @"C:\Program Files\Brareza\BarcodeEssentials";
				}
				return _installPath;
			}
		}
		#endregion
    }
}
