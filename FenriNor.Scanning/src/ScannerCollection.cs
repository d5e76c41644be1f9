/*
 * A List<Scanner> with no added behavior; the list-taking constructor copies the elements, which
 * is how ScanManager hands out snapshots of its scanner lists.
 */
using System;
using System.Collections.Generic;

namespace FenriNor.Scanning
{
	/// <summary>
	/// A type-specific collection of scanner objects
	/// </summary>
	public class ScannerCollection : System.Collections.Generic.List<Scanner>
	{
		#region Object Construction
		public ScannerCollection() { }
		public ScannerCollection(System.Collections.Generic.List<Scanner> scanners) : base(scanners) { }
		public ScannerCollection(int capacity) : base(capacity) { }
		#endregion
	}
}
