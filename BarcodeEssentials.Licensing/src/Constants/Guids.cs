#region

using System;

#endregion

namespace BarcodeEssentials.Licensing.Constants
{
	/// <summary>
	/// Identifies all guids used in the project.
	/// </summary>
	public class Guids
	{
        /// <summary>
        /// Module Guid
        /// </summary>
        public static readonly Guid Product = new Guid("D7627201-1A88-47D6-86D1-06709C997EDE");

		/// <summary>
		/// InstallGuid
		/// </summary>
		public static readonly Guid ProductInstall = new Guid("71fb7bf3-3d45-4787-b2f7-5a1ac699c2e4");

		/// <summary>
		/// Msi product code for installation of the BarcodeEssentials.Licensing
		/// </summary>
		public static readonly Guid MsiProductCode = new Guid( "C6DCD557-B8B2-4FE5-8674-161ED8ADC146" );
    }
}
