/*
 * Flags: Inherit is 3, Auto is 12, and AutoWrapLabel uses the separate bit 16. The layout engine's
 * words for the same modes (bm:Size) are aliases: Implicit is None, Fill stretches to the parent
 * like Inherit, Fit sizes to the children like Auto.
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

		AutoWrapLabel = 1 << 4,

		Implicit = None,
		FillWidth = InheritWidth,
		FillHeight = InheritHeight,
		FitWidth = AutoWidth,
		FitHeight = AutoHeight
	}
}
