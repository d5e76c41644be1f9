/*
 * Flags: Inherit is 3, Auto is 12, and AutoWrapLabel uses the separate bit 16.
 */
namespace FenriNor.Forms
{
	using System;

	[Flags]
	public enum SizeMode
	{
		None = 0,
		InheritWidth = 1,
		InheritHeight = InheritWidth << 1,
		Inherit = InheritWidth | InheritHeight,

		AutoWidth = 1 << 2,
		AutoHeight = AutoWidth << 1,
		Auto = AutoWidth | AutoHeight,

		AutoWrapLabel = 1 << 4
	}
}
